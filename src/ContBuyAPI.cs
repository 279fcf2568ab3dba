/*
 * Posts a mission id to cont_buy.php and stores the "crystal" value from the reply's result,
 * readable through GetCrystal once ParseData has run.
 */
using UnityEngine;
using SimpleJSON;

public class ContBuyAPI : APIBase 
{
	string session_key;
	int mission_id;
	
	int crystal;
	
	public ContBuyAPI (string session_key, int mission_id)
	{
		this.session_key = session_key;
		this.mission_id = mission_id;
	}
	
	public void Start ()
	{		
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", session_key);
		wwwForm.AddField("mission_id", mission_id);
		
		CoroutineController.GetInstance().MAStartCoroutine(Start("cont_buy.php", wwwForm));
	}
	
	protected override bool ParseData(JSONNode json)
	{
		crystal = json["result"]["crystal"].AsInt;
		return true;
	}
	
	public int GetCrystal()
	{
		return crystal;
	}
}

/*
 * Asks tour_list.php, with the session key, for tournament information and hands the whole result
 * object to the TourInfo constructor, which does all the reading. GetTourInfo is null until then.
 */
using UnityEngine;
using SimpleJSON;

public class TourListAPI : APIBase 
{
	string session_key;
	
	TourInfo tourInfo;
	
	public TourListAPI (string session_key)
	{
		this.session_key = session_key;
	}
	
	public void Start ()
	{		
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", session_key);
		
		CoroutineController.GetInstance().MAStartCoroutine(Start("tour_list.php", wwwForm));
	}
	
	protected override bool ParseData(JSONNode json)
	{
		tourInfo = new TourInfo(json["result"]);
		return true;
	}
	
	public TourInfo GetTourInfo()
	{
		return tourInfo;
	}
}

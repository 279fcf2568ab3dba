using UnityEngine;
using SimpleJSON;

public class SerialGetAPI : APIBase 
{
	string session_key;
	string serial;
	
	// Read in the error callback too: the end time of an expired serial, or when a used one was
	// taken.
	public int time;
	
	public SerialGetAPI (string session_key, string serial)
	{
		this.session_key = session_key;
		this.serial = serial;
	}
	
	public void Start ()
	{		
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", session_key);
		wwwForm.AddField("serial", serial);
		
		CoroutineController.GetInstance().MAStartCoroutine(Start("serial_get.php", wwwForm));
	}
	
	protected override bool ParseData(JSONNode json)
	{
		time = json["result"]["time"].AsInt;
		return true;
	}
}

/*
 * Posts the player's chosen request actions to request_send.php and keeps the MP total the server
 * sends back. The constructor stores the session key, four id lists and the invitation choice.
 * Start turns each list into JSON array text for the form. ParseData then reads result.mp_now,
 * which GetMPNow returns once the call has finished.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class RequestSendAPI : APIBase 
{
	string session_key;
	List<int> mp_check;
	List<int> mp_delete;
	List<int> unlock_check;
	List<int> unlock_delete;
	int invite;
	
	int mp_now;
	
	public RequestSendAPI (string session_key, List<int> mp_check, List<int> mp_delete, List<int> unlock_check, List<int> unlock_delete, int invite)
	{
		this.session_key = session_key;
		this.mp_check = mp_check;
		this.mp_delete = mp_delete;
		this.unlock_check = unlock_check;
		this.unlock_delete = unlock_delete;
		this.invite = invite;
	}
	
	public void Start ()
	{		
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", session_key);
		wwwForm.AddField("mp_check", ToJsonArray(mp_check));
		wwwForm.AddField("mp_delete", ToJsonArray(mp_delete));
		wwwForm.AddField("unlock_check", ToJsonArray(unlock_check));
		wwwForm.AddField("unlock_delete", ToJsonArray(unlock_delete));
		// -1 means no invitation is chosen.
		wwwForm.AddField("invite", invite);
		
		CoroutineController.GetInstance().MAStartCoroutine(Start("request_send.php", wwwForm));
	}
	
	// A null list is sent as an empty array.
	string ToJsonArray(List<int> ids)
	{
		JSONArray data = new JSONArray();
		for (int i = 0; ids != null && i < ids.Count; i++)
		{
			// Writing through index -1 appends a new element, so ids 3 and 7 become a two-element
			// array in list order.
			data[-1].AsInt = ids[i];
		}
		return data.ToString();
	}
	
	protected override bool ParseData(JSONNode json)
	{
		mp_now = json["result"]["mp_now"].AsInt;
		return true;
	}
	
	public int GetMPNow()
	{
		// Reads 0 until ParseData has run.
		return mp_now;
	}
}

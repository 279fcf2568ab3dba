using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class RequestListAPI : APIBase 
{
	string session_key;
	
	List<RequestObject> requestObjectList;
	
	public RequestListAPI (string session_key)
	{
		this.session_key = session_key;
	}
	
	public void Start ()
	{		
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", session_key);
		
		CoroutineController.GetInstance().MAStartCoroutine(Start("request_list.php", wwwForm));
	}
	
	protected override bool ParseData(JSONNode json)
	{
		// Requests to the player, its granted requests, and invitations whose sender may get points,
		// in that order.
		requestObjectList = new List<RequestObject>();
		for (int i = 0; i < json["result"]["request"].Count; i++)
		{
			requestObjectList.Add(new RequestObject(json["result"]["request"][i], RequestObject.MessageType.REQUEST));
		}
		for (int i = 0; i < json["result"]["granted"].Count; i++)
		{
			requestObjectList.Add(new RequestObject(json["result"]["granted"][i], RequestObject.MessageType.GRANTED));
		}
		for (int i = 0; i < json["result"]["get_point"].Count; i++)
		{
			JSONNode pointJson = json["result"]["get_point"][i];
			RequestObject request = new RequestObject(pointJson, RequestObject.MessageType.GET_POINT);
			// SetJsonData finds the shown user only for REQUEST and GRANTED; here it is the sender.
			request.showUser = GlobalObjects.GetPlayer().fbFriendList.Find(x => x.user_id == pointJson["FromUserId"].AsInt);
			requestObjectList.Add(request);
		}
		return true;
	}
	
	public List<RequestObject> GetRequestObjectList()
	{
		return requestObjectList;
	}
}

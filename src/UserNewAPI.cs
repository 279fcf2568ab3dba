/*
 * Registers a new player by posting the device uuid, the chosen nickname, the first card number
 * and an invite code to user_new.php. ParseData reads nothing, so this object keeps no data from
 * the reply.
 */
using UnityEngine;
using SimpleJSON;

public class UserNewAPI : APIBase 
{
	string uuid;
	string nickname;
	int firstCard;
	string inviteId;
	
	public UserNewAPI (string uuid, string nickname, int firstCard, string inviteId)
	{
		this.uuid = uuid;
		this.nickname = nickname;
		this.firstCard = firstCard;
		this.inviteId = inviteId;
	}
	
	public void Start ()
	{		
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("uuid", uuid);
		wwwForm.AddField("name", nickname);
		wwwForm.AddField("first_card", firstCard);
		wwwForm.AddField("invite", inviteId);
		
		CoroutineController.GetInstance().MAStartCoroutine(Start("user_new.php", wwwForm));
	}
	
	protected override bool ParseData(JSONNode json)
	{
		return true;
	}
}

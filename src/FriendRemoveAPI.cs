/*
 * Posts the session key and a target user id to friend_remove.php through APIBase; ParseData
 * returns true without reading the reply.
 */
using SimpleJSON;
using UnityEngine;

public class FriendRemoveAPI : APIBase {

	private string session_key;
	private int user_id;

	public FriendRemoveAPI(string session_key, int user_id)
	{
		this.session_key = session_key;
		this.user_id = user_id;
	}

	public void Start()
	{
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", this.session_key);
		wwwForm.AddField("user_id", this.user_id);

		CoroutineController.GetInstance().MAStartCoroutine(Start("friend_remove.php", wwwForm));
	}
	protected override bool ParseData(JSONNode json)
	{
		return true;
	}
}

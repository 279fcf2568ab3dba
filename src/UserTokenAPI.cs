/*
 * Binds a token of the given type to the logged-in account by posting it with the session key to
 * user_token.php. Nothing is kept from the reply.
 */
using UnityEngine;
using SimpleJSON;

public class UserTokenAPI : APIBase 
{
	string session_key;
	string type;
	string token;
	
	public UserTokenAPI (string session_key, string type, string token)
	{
		this.session_key = session_key;
		this.type = type;
		this.token = token;
	}
	
	public void Start ()
	{		
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", session_key);
		wwwForm.AddField("type", type);
		wwwForm.AddField("token", token);
		
		CoroutineController.GetInstance().MAStartCoroutine(Start("user_token.php", wwwForm));
	}
	
	protected override bool ParseData(JSONNode json)
	{
		return true;
	}
}

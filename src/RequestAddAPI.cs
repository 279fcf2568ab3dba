/*
 * Sends a request of one RequestType to request_add.php with free-form value and data strings;
 * ParseData returns true without reading the reply.
 */
using SimpleJSON;
using UnityEngine;

public class RequestAddAPI : APIBase {

	/// <summary>
	/// These numbers, 1 to 3, are what goes out under type, so renumbering a member changes the
	/// request.
	/// </summary>
	public enum RequestType
	{
		MP_Request = 1,
		New_User_Request = 2,
		Unlock_Card_Request = 3
	}

	private string session_key;
	private RequestType type;
	private string value;
	private string data;

	public RequestAddAPI(string session_key, RequestType type, string value, string data)
	{
		this.session_key = session_key;
		this.type = type;
		this.value = value;
		this.data = data;
	}

	public void Start()
	{
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", this.session_key);
		wwwForm.AddField("type", (int)this.type);
		wwwForm.AddField("value", this.value);
		wwwForm.AddField("data", this.data);

		CoroutineController.GetInstance().MAStartCoroutine(Start("request_add.php", wwwForm));
	}

	protected override bool ParseData(JSONNode json)
	{
		return true;
	}
}

/*
 * Sends one message text to several users through message_send.php, with the recipients as a JSON
 * array of user ids.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class MessageSendAPI : APIBase
{
	private string session_key;
	private List<int> to;
	private string m;

	public MessageSendAPI(string session_key, List<int> to, string m)
	{
		this.session_key = session_key;
		this.to = to;
		this.m = m;
	}

	public void Start()
	{
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", this.session_key);

		// Recipients are appended at index -1 of a SimpleJSON array, so ids 2 and 5 give a
		// two-element array, sent as text under the field to.
		var unit = JSON.Parse("{\"ids\":[]}");
		for(int i = 0;i < this.to.Count;i++)
		{
			var ints = unit["ids"];
			ints[-1].AsInt = this.to[i];
		}

		wwwForm.AddField("to", unit["ids"].AsArray.ToString());

		wwwForm.AddField("message", this.m);

		CoroutineController.GetInstance().MAStartCoroutine(Start("message_send.php", wwwForm));
	}
}

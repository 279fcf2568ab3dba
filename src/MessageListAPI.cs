/*
 * Fetches conversations from message_list.php and flattens every message of every conversation
 * into one list, which is rebuilt on each parse.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class MessageListAPI : APIBase {

	private string session_key;
	private List<Message> messageList;

	public MessageListAPI(string session_key)
	{
		this.session_key = session_key;
	}

	public void Start()
	{
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", this.session_key);

		CoroutineController.GetInstance().MAStartCoroutine(Start("message_list.php", wwwForm));
	}

	protected override bool ParseData(JSONNode json)
	{
		messageList = new List<Message>();

		for ( int i = 0; i < json["result"]["list"].Count; i++ )
		{
			for ( int j = 0; j < json["result"]["list"][i]["message"].Count; j++ )
			{
				Message message = new Message();
				// Each message is a pair: element 0 names a key of the conversation object and
				// element 1 is the text, so the pair ["from", "hi"] takes user_id from
				// list[i]["from"]. target_user_id is the conversation's profile id and is the same
				// for all of its messages.
				message.user_id = json["result"]["list"][i][(string)json["result"]["list"][i]["message"][j][0]].AsInt;
				message.text = (string)json["result"]["list"][i]["message"][j][1];
				message.target_user_id = json["result"]["list"][i]["profile"]["id"].AsInt;
				this.messageList.Add(message);
			}
		}

		return true;
	}

	public List<Message> GetMessageList()
	{
		return this.messageList;
	}
}

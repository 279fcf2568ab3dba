/*
 * Gets helper players from fb_helper.php and turns each entry into an OtherPlayer of type FB, with
 * a leader card set to the reported level and, when present, answer rates.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class FBHelperAPI : APIBase 
{
	string session_key;
	
    List<OtherPlayer> fbHelperList;
	
	public FBHelperAPI (string session_key)
	{
		this.session_key = session_key;
	}
	
	public void Start ()
	{		
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", session_key);
		
		CoroutineController.GetInstance().MAStartCoroutine(Start("fb_helper.php", wwwForm));
	}
	
	protected override bool ParseData(JSONNode json)
	{
		fbHelperList = new List<OtherPlayer>();
		// A missing result leaves an empty list rather than null.
		if (json["result"] != null)
		{
			for (int i = 0; i < json["result"].Count; i++)
			{
				OtherPlayer p = new OtherPlayer();
                JSONNode tmpJson = json["result"][i];
				p.playerType = OtherPlayer.PlayerType.FB;
				p.SetJsonData (tmpJson);
                p.leader = new MySpirit(GlobalObjects.allCardData.Find(delegate(MySpirit c) {
                    return c.id == tmpJson["captain_card"].AsInt;
                }));
				p.leader.SetLv (tmpJson["captain_card_lv"].AsInt, false);
				
				// answer_rate arrives as a JSON-encoded string and is parsed a second time; keys
				// "1" to "6" map to list positions 0 to 5, and a missing key still adds a default
				// AnswerRate, so the list always has six entries.
				if (tmpJson["answer_rate"] != null && tmpJson["answer_rate"] != string.Empty)
				{
					p.answerRateList = new List<AnswerRate>(6);
					JSONNode answer_rate = JSON.Parse ((string)tmpJson["answer_rate"]);
					for (int j=0;j<6;j++)
					{
						AnswerRate answer = new AnswerRate();
						if (answer_rate[(j+1).ToString()] != null)
						{
							answer.SetJsonData(answer_rate[(j+1).ToString()]);
						}
						p.answerRateList.Add(answer);
					}
				}
				
				fbHelperList.Add(p);				
			}
		}
		return true;
	}	
	
	public List<OtherPlayer> GetFBHelperList()
	{
		return fbHelperList;
	}
}

/*
 * Requests the friend list from friend_list.php and turns each element of result into an
 * OtherPlayer marked as Following. Each player gets a leader card built from the global card data
 * and an optional six-slot answer-rate list. ParseData rebuilds the list on every call, and
 * GetFriendList reads it.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class FriendListAPI: APIBase {

	private string session_key;
	private List<OtherPlayer> friendList;

	public FriendListAPI(string session_key)
	{
		this.session_key = session_key;
	}

	public void Start()
	{
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", this.session_key);

		CoroutineController.GetInstance().MAStartCoroutine(Start("friend_list.php", wwwForm));
	}



	protected override bool ParseData(JSONNode json)
	{
		// A fresh list on each parse; a missing result leaves it empty, not null.
		friendList = new List<OtherPlayer>();

		if ( json["result"] != null )
		{
			for ( int i = 0; i < json["result"].Count; i++ )
			{
				JSONNode friendJson = json["result"][i];
				OtherPlayer player = new OtherPlayer();

				player.playerType = OtherPlayer.PlayerType.Following;

				player.SetJsonData(friendJson);

				// The leader is the card in GlobalObjects.allCardData whose id equals
				// captain_card, set to level captain_card_lv.
				player.leader = new MySpirit(GlobalObjects.allCardData.Find( c => c.id == friendJson["captain_card"].AsInt));
				player.leader.SetLv(friendJson["captain_card_lv"].AsInt);

				if ( null != friendJson["answer_rate"] && ( string.Empty != friendJson["answer_rate"] ) )
				{
					player.answerRateList = new List<AnswerRate>(6);

					// answer_rate holds JSON as a string and is parsed again. Slots are keyed "1"
					// to "6", and a missing key leaves a default AnswerRate, so the list always
					// has six entries; with only keys 1 and 3 present, entries 0 and 2 are filled.
					JSONNode answerRateJson = JSON.Parse(friendJson["answer_rate"]);

					for ( int j = 0; j < 6; j++ )
					{
						AnswerRate answerRate = new AnswerRate();

						if ( null != answerRateJson[(j+1).ToString()] )
						{
							answerRate.SetJsonData(answerRateJson[(j+1).ToString()]);
						}

						player.answerRateList.Add(answerRate);
					}

				}

				friendList.Add(player);
			}
		}

		return true;
	}

	public List<OtherPlayer> GetFriendList()
	{
		return this.friendList;
	}
}

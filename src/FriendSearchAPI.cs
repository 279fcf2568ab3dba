/*
 * Searches players through friend_search.php by invite code and name, both sent as given, and
 * builds an OtherPlayer for each element of result. Unlike FriendListAPI, it sets name, comment,
 * level and user id one by one instead of calling SetJsonData. The leader card and the answer-rate
 * parsing follow the same rules as there.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class FriendSearchAPI : APIBase {

	private string session_key;
	private string invite;
	private string name;

	private List<OtherPlayer> friendList;

	public FriendSearchAPI(string session_key, string invite, string name)
	{
		this.session_key = session_key;
		this.invite = invite;
		this.name = name;
	}

	public void Start()
	{
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", this.session_key);
		wwwForm.AddField("invite", this.invite);
		wwwForm.AddField("name", this.name);

		CoroutineController.GetInstance().MAStartCoroutine(Start("friend_search.php", wwwForm));
	}

	protected override bool ParseData(JSONNode json)
	{
		// A fresh list per call; an empty result array yields an empty list, not null.
		friendList = new List<OtherPlayer>();

		for ( int i = 0; i < json["result"].Count; i++ )
		{
			JSONNode friendJson = json["result"][i];
			OtherPlayer player = new OtherPlayer();
			player.comment = (string)friendJson["comment"];
			player.name = (string)friendJson["name"];
			player.isMutual = false;
			player.lv = friendJson["lv"].AsInt;
			player.user_id = friendJson["user_id"].AsInt;

			player.leader = new MySpirit(GlobalObjects.allCardData.Find( c => c.id == friendJson["captain_card"].AsInt));
			player.leader.SetLv(friendJson["captain_card_lv"].AsInt);

			// Search hits start with no follow relation in either direction, and isMutual is false
			// as well.
			player.isFollower = false;
			player.isFollowing = false;

			if ( null != friendJson["answer_rate"] && ( string.Empty != friendJson["answer_rate"] ) )
			{
				player.answerRateList = new List<AnswerRate>(6);

				JSONNode answerRateJson = JSON.Parse(friendJson["answer_rate"]);

				// Six slots keyed "1" to "6"; missing keys stay as default AnswerRate objects, so
				// the list length is always six.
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

		return true;
	}

	public List<OtherPlayer> GetFriendList()
	{
		return this.friendList;
	}
}

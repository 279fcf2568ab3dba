/*
 * Logs a device in by posting its uuid, the client version and a Facebook token to user_login.php.
 * From the reply it keeps the session key for later calls, three base URLs, the offset of the
 * server clock from the client's, and a MyPlayer filled from the user object. The getters return
 * null or a zero offset until ParseData has run, and GetMyPlayer stays null when the reply carries
 * no user.
 */
using UnityEngine;
using System;
using SimpleJSON;

public class UserLoginAPI : APIBase 
{
	string uuid;
	string version;
	string fbToken;
	
	string session_key;
	string picURL;
	string newsURL;
	string dataURL;
	/// <summary>
	/// Add this to DateTime.UtcNow to get server time; for example, a server time of 12:00:05 read
	/// when the client says 12:00:00 gives +5 seconds.
	/// </summary>
	TimeSpan timeOffset;
	MyPlayer myPlayer;
	
	public UserLoginAPI (string uuid, string version, string fbToken)
	{
		this.uuid = uuid;
		this.version = version;
		this.fbToken = fbToken;
	}
	
	public void Start ()
	{		
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("uuid", uuid);
		wwwForm.AddField("version", version);
		wwwForm.AddField("token", fbToken);
		
		CoroutineController.GetInstance().MAStartCoroutine(Start("user_login.php", wwwForm));
	}
	
	protected override bool ParseData(JSONNode json)
	{
		session_key = json["result"]["session_key"];
		picURL = json["result"]["pic_url"];
		newsURL = json["result"]["news_url"];
		dataURL = json["result"]["data_url"];
		// Server clock minus client clock, from the server's unix time.
		timeOffset = DateTimeUtil.GetDateTime(json["result"]["time"].AsInt) - DateTime.UtcNow;
		
		JSONNode user = json["result"]["user"];
		// An error reply has no user, and the exp chart cannot be read for level 0.
		if (user != null)
		{
			myPlayer = new MyPlayer();
			// user_id, lv, name, comment and answerRateList.
			myPlayer.SetJsonData(user);
			// exp is the total exp; the player keeps the exp within the current level.
			myPlayer.exp_now = user["exp"].AsInt - GlobalObjects.GetLvUpExp(myPlayer.lv - 1);
			myPlayer.coin = user["coin"].AsInt;
			myPlayer.crystal = user["crystal"].AsInt;
			myPlayer.friend_point = user["friend_point"].AsInt;
			myPlayer.mp_now = user["mp_now"].AsInt;
			myPlayer.mp_time = user["mp_time"].AsInt;
			myPlayer.mp_limit = user["mp_limit"].AsInt;
			// The reply's pool_limit becomes the player's bag limit.
			myPlayer.bag_limit = user["pool_limit"].AsInt;
			myPlayer.deck_limit = user["deck_limit"].AsInt;
			myPlayer.deck_id = user["active_deck"].AsInt;
			myPlayer.tour_now = user["tour_now"].AsInt;
			myPlayer.bp_now = user["bp_now"].AsInt;
			myPlayer.invite_code = user["invite_code"];
			myPlayer.daily_count = user["daily_count"].AsInt;
			myPlayer.free_draw = user["free_draw"].AsBool;
			myPlayer.mpbuy_count = user["mpbuy_count"].AsInt;
			myPlayer.follower_count = user["follower_count"].AsInt;
			myPlayer.following_count = user["following_count"].AsInt;
			// is_advance_user arrives as a number, and only 1 counts as true.
			myPlayer.is_advance_user = user["is_advance_user"].AsInt == 1;
		}
		return true;
	}
	
	public string GetSessionKey ()
	{
		return session_key;
	}
	
	public string GetPicURL ()
	{
		return picURL;
	}
	
	public string GetNewsURL ()
	{
		return newsURL;
	}
	
	public string GetDataURL ()
	{
		return dataURL;
	}
	
	public TimeSpan GetTimeOffset ()
	{
		return timeOffset;
	}
	
	public MyPlayer GetMyPlayer ()
	{
		return myPlayer;
	}
}

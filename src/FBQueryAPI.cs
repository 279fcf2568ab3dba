/*
 * Sends a uuid and a token to fb_query.php and, when the reply names a user, builds a MyPlayer
 * from the result fields.
 */
using UnityEngine;


public class FBQueryAPI : APIBase 
{
	string uuid;
	string token;
	
	MyPlayer myPlayer;
	
	public FBQueryAPI (string uuid, string token)
	{
		this.uuid = uuid;
		this.token = token;
	}
	
	public void Start ()
	{		
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("uuid", uuid);
		wwwForm.AddField("token", token);
		
		CoroutineController.GetInstance().MAStartCoroutine(Start("fb_query.php", wwwForm));
	}
	
	protected override bool ParseData (SimpleJSON.JSONNode json)
	{		
		// A missing or zero user_id leaves myPlayer unset, so GetMyPlayer returns null unless an
		// earlier reply on this instance set it.
		if (json["result"]["user_id"] != null && json["result"]["user_id"].AsInt != 0)
		{
			myPlayer = new MyPlayer ();
			myPlayer.coin = json ["result"] ["coin"].AsInt;
			myPlayer.comment = (string)json ["result"] ["comment"];
			myPlayer.crystal = json ["result"] ["crystal"].AsInt;
			myPlayer.deck_id = json ["result"] ["active_deck"].AsInt;
			myPlayer.friend_point = json ["result"] ["friend_point"].AsInt;
			myPlayer.invite_code = (string)json ["result"] ["invite_code"];
			// Only the value 1 counts as true; any other number gives false.
			myPlayer.is_advance_user = json ["result"] ["is_advance_user"].AsInt == 1;
			myPlayer.lv = json ["result"] ["lv"].AsInt;
			// The server sends total exp; subtracting GetLvUpExp(lv - 1) gives progress within the
			// current level, so exp 1500 with GetLvUpExp returning 1200 gives 300.
			myPlayer.exp_now = json ["result"] ["exp"].AsInt - GlobalObjects.GetLvUpExp (myPlayer.lv - 1);
			myPlayer.name = (string)json ["result"] ["name"];
			myPlayer.user_id = json ["result"] ["user_id"].AsInt;
			myPlayer.mp_now = json ["result"] ["mp_now"].AsInt;
			myPlayer.mp_limit = json ["result"] ["mp_limit"].AsInt;
			myPlayer.bag_limit = json ["result"] ["pool_limit"].AsInt;
			myPlayer.follower_count = json ["result"] ["follower_count"].AsInt;
			myPlayer.following_count = json ["result"] ["following_count"].AsInt;
			myPlayer.tour_now = json ["result"] ["tour_now"].AsInt;
			myPlayer.deck_limit = json ["result"] ["deck_limit"].AsInt;
		}
		return true;
	}	
	
	public MyPlayer GetMyPlayer()
	{
		return myPlayer;
	}
}

/*
 * Sends the session key and the finished tournament log to tour_end.php as a form, running the
 * request through CoroutineController's coroutine starter. ParseData reads every value from the
 * reply's "result" node, and the getters hand those values out. Until a reply has been parsed, the
 * getters give null or 0. The caller builds the object, calls Start, and reads the getters
 * afterwards.
 */
using UnityEngine;
using SimpleJSON;

/// <summary>
/// Reports a finished tournament log, then stores the reward, the BP and points won and the
/// updated player state.
/// </summary>
public class TourEndAPI : APIBase 
{
	string session_key;
	MissionLog log;
	
	/// <summary>
	/// The tournament's results come first. From lv_now on, the fields hold the player's state
	/// after the tournament. lv_now has no getter and serves only the exp conversion.
	/// </summary>
	MissionReward reward;
	int bp;
	int pt;
	int pt_total;
	int lv_now;
	int exp_now;
	int mp_now;
	int mp_time;
	int mp_limit;
	int deck_limit;
	int bp_now;
	
	public TourEndAPI (string session_key, MissionLog log)
	{
		this.session_key = session_key;
		this.log = log;
	}
	
	public void Start ()
	{		
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", session_key);
		// The whole log travels as a single JSON text field.
		wwwForm.AddField("log", log.GetJsonClass().ToString());
		
		CoroutineController.GetInstance().MAStartCoroutine(Start("tour_end.php", wwwForm));
	}
	
	protected override bool ParseData(JSONNode json)
	{
		// MissionReward reads its own fields from the reward node.
		reward = new MissionReward(json["result"]["reward"]);
		bp = json["result"]["bp"].AsInt;
		pt = json["result"]["pt"].AsInt;
		pt_total = json["result"]["pt_total"].AsInt;
		
		lv_now = json["result"]["user"]["lv_now"].AsInt;
		// As in MissionEndAPI, total exp becomes exp within the current level; lv_now must be set
		// first.
		exp_now = json["result"]["user"]["exp_now"].AsInt - GlobalObjects.GetLvUpExp(lv_now - 1);
		mp_now = json["result"]["user"]["mp_now"].AsInt;
		mp_time = json["result"]["user"]["mp_time"].AsInt;
		mp_limit = json["result"]["user"]["mp_limit"].AsInt;
		deck_limit = json["result"]["user"]["deck_limit"].AsInt;
		bp_now = json["result"]["user"]["bp_now"].AsInt;
		return true;
	}
	
	public MissionReward GetReward()
	{
		return reward;
	}
	
	public int GetBP()
	{
		return bp;
	}
	
	public int GetPT()
	{
		return pt;
	}
	
	public int GetTotalPT()
	{
		return pt_total;
	}
	
	public int GetPlayerExp()
	{
		return exp_now;
	}
	
	public int GetPlayerMp()
	{
		return mp_now;
	}
	
	public int GetPlayerMpTime()
	{
		return mp_time;
	}
	
	public int GetPlayerMpLimit()
	{
		return mp_limit;
	}
	
	public int GetPlayerDeckLimit()
	{
		return deck_limit;
	}
	
	public int GetPlayerBp()
	{
		return bp_now;
	}
}

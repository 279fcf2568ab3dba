/*
 * Reports a finished mission to mission_end.php by sending the MissionLog as JSON text. ParseData
 * keeps the reward and the player's updated level, experience, MP and deck values for the getters.
 * When the reward carries coins, it also logs a mission_complete event to Google Analytics and
 * Flurry.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class MissionEndAPI: APIBase{

	private string session_key;
	private MissionLog log;

	//API OUTPUT
	private MissionReward reward;
	private int lv_now;
	private int exp_now;
	private int mp_now;
	private int mp_time;
	private int mp_limit;
	private int deck_limit;

	public MissionEndAPI(string session_key, MissionLog log)
	{
		this.session_key = session_key;
		this.log = log;
	}

	public void Start()
	{
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", this.session_key);
		// The log goes out as the text of GetJsonClass, and the same text is written to the info
		// log.
		wwwForm.AddField("log", log.GetJsonClass().ToString());
		LogUtil.Info(log.GetJsonClass().ToString());


		CoroutineController.GetInstance().MAStartCoroutine(Start("mission_end.php", wwwForm));
	}

	protected override bool ParseData(JSONNode json)
	{
		reward = new MissionReward(json["result"]["reward"]);
		
		this.lv_now = json["result"]["user"]["lv_now"].AsInt;
		// Experience is kept relative to GetLvUpExp(lv_now - 1), so lv_now must be assigned on the
		// line above first, as in MissionCrystalAPI.
		this.exp_now = json["result"]["user"]["exp_now"].AsInt - GlobalObjects.GetLvUpExp(lv_now - 1);
		this.mp_now = json["result"]["user"]["mp_now"].AsInt;

		this.mp_time = json["result"]["user"]["mp_time"].AsInt;
		this.mp_limit = json["result"]["user"]["mp_limit"].AsInt;
		this.deck_limit = json["result"]["user"]["deck_limit"].AsInt;

		// A zero coin reward skips both events. The mission name comes from
		// GlobalObjects.battleRelatedData and the level from the current player, not from the
		// reply.
		if(reward.coin!=0){
			GoogleAnalytics.instance.LogEvent("user_mission","mission_complete",GlobalObjects.battleRelatedData.missionName,GlobalObjects.GetPlayer().lv);
			Dictionary<string,string> para = new Dictionary<string, string>();
			para.Add("mission_name",GlobalObjects.battleRelatedData.missionName);
			para.Add("player_lv",GlobalObjects.GetPlayer().lv.ToString());
			FlurryAgent.Instance.logEvent("mission_complete",para);
		}

		return true;
	}

	public MissionReward GetReward()
	{
		return reward;
	}

	public int GetPlayerLv()
	{
		return lv_now;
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

}

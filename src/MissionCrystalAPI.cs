/*
 * Posts a mission id to mission_crystal.php and collects the reward and the player's new level,
 * experience, MP and deck limit into one MissionCrystalData.
 */
using SimpleJSON;
using UnityEngine;

public class MissionCrystalAPI : APIBase {

	private string session_key;
	private int id;
	private MissionCrystalData missionCrystalData;

	public MissionCrystalAPI(string session_key, int id)
	{
		this.session_key = session_key;
		this.id = id;
	}

	public void Start()
	{
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", this.session_key);
		wwwForm.AddField("id", this.id);

		CoroutineController.GetInstance().MAStartCoroutine(Start("mission_crystal.php", wwwForm));
	}

	protected override bool ParseData(JSONNode json)
	{
		missionCrystalData = new MissionCrystalData();
		missionCrystalData.reward = new MissionReward(json["result"]["reward"]);
		missionCrystalData.lv_now = json["result"]["user"]["lv_now"].AsInt;
		// lv_now must be set first: experience is stored relative to GetLvUpExp(lv_now - 1). With
		// lv_now 5, exp_now 1200 and GetLvUpExp(4) returning 1000, the stored value is 200.
		missionCrystalData.exp_now = json["result"]["user"]["exp_now"].AsInt - GlobalObjects.GetLvUpExp(missionCrystalData.lv_now - 1);
		missionCrystalData.mp_now = json["result"]["user"]["mp_now"].AsInt;
		missionCrystalData.mp_time = json["result"]["user"]["mp_time"].AsInt;
		missionCrystalData.mp_limit = json["result"]["user"]["mp_limit"].AsInt;
		missionCrystalData.deck_limit = json["result"]["user"]["deck_limit"].AsInt;

		return true;
	}

	public MissionCrystalData GetMissionCrystalData()
	{
		return missionCrystalData;
	}
}

/*
 * Starts a mission through mission_start.php with the mission id, the deck and the helper id,
 * which is sent under the field name helper. ParseData wraps result in MissionData. It logs a
 * mission_start event with the mission name and player level to Google Analytics and to Flurry,
 * each only when its instance exists.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class MissionStartAPI : APIBase {

	private string session_key;
	private int id;
	private int deck;
	private int helper_id;
	private MissionData missionData;

	public MissionStartAPI(string session_key, int id, int deck, int helper_id)
	{
		this.session_key = session_key;
		this.id = id;
		this.deck = deck;
		this.helper_id = helper_id;
	}

	public void Start()
	{
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", this.session_key);
		wwwForm.AddField("id", this.id);
		wwwForm.AddField("deck", this.deck);
		wwwForm.AddField("helper", this.helper_id);

		CoroutineController.GetInstance().MAStartCoroutine(Start("mission_start.php", wwwForm));
	}

	protected override bool ParseData(JSONNode json)
	{
		missionData = new MissionData(json["result"]);

		// The name is searched in every city: when several cities hold the id the last one wins,
		// and when none does the events carry an empty name.
		string missionN = string.Empty;
		for(int i = 0;i < GlobalObjects.allCityData.Count;i++)
		{
			if(GlobalObjects.allCityData[i].FindMission(id) != null)
			{
				missionN = GlobalObjects.allCityData[i].FindMission(id).name;
			}
		}

		if(GoogleAnalytics.instance!=null){
			GoogleAnalytics.instance.LogEvent("user_mission","mission_start",missionN,GlobalObjects.GetPlayer().lv);
		}
		if(FlurryAgent.Instance!=null){
			Dictionary<string,string> para = new Dictionary<string, string>();
			para.Add("mission_name",missionN);
			para.Add("player_lv",GlobalObjects.GetPlayer().lv.ToString());
			FlurryAgent.Instance.logEvent("mission_start",para);
		}

		return true;
	}

	public MissionData GetMissionData()
	{
		return missionData;
	}
}

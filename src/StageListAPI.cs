using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class StageListAPI : APIBase 
{
	string session_key;
	
	List<int> enableMissionIDs;
	List<bool> isClearList;
	List<Stage> eventList;
	List<OtherPlayer> recommendHelperList;
	
	public StageListAPI (string session_key)
	{
		this.session_key = session_key;
	}
	
	public void Start ()
	{		
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", session_key);
		
		CoroutineController.GetInstance().MAStartCoroutine(Start("stage_list.php", wwwForm));
	}
	
	protected override bool ParseData(JSONNode json)
	{
		// The ids and the clear flags are kept in two parallel lists.
		enableMissionIDs = new List<int>();
		isClearList = new List<bool>();
		JSONNode missionJson = json["result"]["mission_list"];
		for (int i = 0; i < missionJson.Count; i++)
		{
			enableMissionIDs.Add(missionJson[i]["id"].AsInt);
			isClearList.Add(missionJson[i]["is_clear"].AsBool);
		}
		
		// Event stages come with the keys of the stage master data; the reply marks their open missions itself,
		// since SetMissionEnable reaches only the missions of allCityData.
		eventList = new List<Stage>();
		JSONNode eventJson = json["result"]["event_list"];
		for (int i = 0; i < eventJson.Count; i++)
		{
			Stage stage = new Stage(eventJson[i]);
			stage.IsEvent = true;
			eventList.Add(stage);
		}
		
		recommendHelperList = new List<OtherPlayer>();
		JSONNode helperJson = json["result"]["helper_list"];
		for (int i = 0; i < helperJson.Count; i++)
		{
			OtherPlayer p = new OtherPlayer();
			p.playerType = OtherPlayer.PlayerType.Recommend;
			p.SetJsonData(helperJson[i]);
			// The leader is the catalog card of captain_card at captain_card_lv.
			p.leader = new MySpirit(GlobalObjects.allCardData.Find(c => c.id == p.captain_card));
			p.leader.SetLv(p.captain_card_lv, false);
			recommendHelperList.Add(p);
		}
		return true;
	}
	
	public List<int> GetEnableMissionIDs()
	{
		return enableMissionIDs;
	}
	
	public List<bool> GetIsClearList()
	{
		return isClearList;
	}
	
	public List<Stage> GetEventList()
	{
		return eventList;
	}
	
	public List<OtherPlayer> GetRecommendHelperList()
	{
		return recommendHelperList;
	}
}

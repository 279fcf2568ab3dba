/*
 * Represents a stage and its missions built from JSON, with lookups by ID or order and an
 * event-window check against DateTimeUtil's current timestamp.
 */
using SimpleJSON;
using System.Collections.Generic;

public class Stage
{
	public int id;
	
	public int city;

	public int order;
	
	public string name;
		
	public string descr;
	
	public List<Mission> missions;

	public bool isClear;

	public bool is_routine;

	private bool isEvent;

	private bool isEnable;

	public int start_time = -1;

	public int end_time = -1;

	public int timestamp = -1;

	public Stage()
	{
		missions = new List<Mission>();
		isEnable = false;
		isClear = false;
		timestamp = -1;
	}

	/// <summary>
	/// A stage of the master data or of stage_list's events, with its missions; each key is the name of the field
	/// it fills.
	/// </summary>
	public Stage(JSONNode json) : this()
	{
		id = json["id"].AsInt;
		city = json["city"].AsInt;
		order = json["order"].AsInt;
		name = json["name"];
		descr = json["descr"];
		is_routine = json["is_routine"].AsBool;
		// The JSON key here is IsEvent, with a capital I.
		isEvent = json["IsEvent"].AsBool;
		start_time = json["start_time"].AsInt;
		end_time = json["end_time"].AsInt;
		// Each array entry becomes a new Mission filled field by field. An absent missions key
		// gives a count of 0 and an empty list.
		for (int i = 0; i < json["missions"].Count; i++)
		{
			JSONNode m = json["missions"][i];
			Mission mission = new Mission();
			mission.id = m["id"].AsInt;
			mission.city = m["city"].AsInt;
			mission.stage = m["stage"].AsInt;
			mission.order = m["order"].AsInt;
			mission.name = m["name"];
			mission.mp_cost = m["mp_cost"].AsInt;
			mission.rank_limit = m["rank_limit"].AsInt;
			mission.direct_pass_crystal = m["direct_pass_crystal"].AsInt;
			mission.isEnable = m["isEnable"].AsBool;
			mission.isClear = m["isClear"].AsBool;
			missions.Add(mission);
		}
	}

	public bool IsEvent
	{
		set { isEvent = value; }
		get { return isEvent; }
	}

    public Mission FindMission(int missionID)
    {
        return missions.Find(m=>m.id == missionID);
    }

	public Mission FindMissionByOrder(int order)
	{
        return missions.Find(m=>m.order == order);
    }

	/// <summary>
	/// Passing true sets only this stage's flag. Passing false leaves the flag unchanged and
	/// deactivates every mission.
	/// </summary>
	public void SetActive(bool isActive)
	{
		if(isActive)
		{
			isEnable = true;
		}
		else
		{
			missions.ForEach(m=>m.SetActive(false));
		}
	}

	/// <summary>
	/// Open only for an event stage before end_time; after that it opens once now passes
	/// start_time. A routine stage is also open in the final day before end_time, as computed
	/// through DateTimeUtil, whatever start_time is. Example: with start_time in the future and now
	/// two hours before end_time, a routine stage gives true and a non-routine stage gives false.
	/// </summary>
	public bool IsEventOpen()
	{
		if(IsEvent && DateTimeUtil.GetNowTimestamp() < end_time) {
			if(is_routine) {
				if(DateTimeUtil.GetNowTimestamp() > DateTimeUtil.GetTimestamp(DateTimeUtil.GetDateTime(end_time).AddDays(-1))) {
					return true;
				} else {
					return DateTimeUtil.GetNowTimestamp() > start_time;
				}
			} else {
				return DateTimeUtil.GetNowTimestamp() > start_time;
			}
		}
		return false;
	}

    public bool IsActive()
    {
        return isEnable;
    }
}

/*
 * Fetches the player's tournament history from tour_history.php with the session key. Each entry
 * of result becomes one TourRecord with its id, tour name, tour time, rank and points, kept in
 * reply order. GetTourRecordList is null until ParseData has run.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class TourHistoryAPI : APIBase 
{
	string session_key;
	
	List<TourRecord> tourRecordList;
	
	public TourHistoryAPI (string session_key)
	{
		this.session_key = session_key;
	}
	
	public void Start ()
	{		
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", session_key);
		
		CoroutineController.GetInstance().MAStartCoroutine(Start("tour_history.php", wwwForm));
	}
	
	protected override bool ParseData(JSONNode json)
	{
		// result is an array of records; TourRecord has no JSON reading, so it is filled here.
		tourRecordList = new List<TourRecord>();
		for (int i = 0; i < json["result"].Count; i++)
		{
			TourRecord record = new TourRecord();
			record.id = json["result"][i]["id"].AsInt;
			record.tourName = json["result"][i]["tour_name"];
			record.tourTime = json["result"][i]["tour_time"];
			record.rank = json["result"][i]["rank"].AsInt;
			record.point = json["result"][i]["point"].AsInt;
			tourRecordList.Add(record);
		}
		return true;
	}
	
	public List<TourRecord> GetTourRecordList()
	{
		return tourRecordList;
	}
}

/*
 * Enters a tournament: posts the session key, the deck number and the tournament id to
 * tour_start.php. The reply's result is passed whole to TournamentData, which GetTournamentData
 * returns, null before the reply.
 */
using UnityEngine;
using SimpleJSON;

public class TourStartAPI : APIBase 
{
	string session_key;
	int deck;
	int id;
	
	TournamentData tournamentData;
	
	public TourStartAPI (string session_key, int deck, int id)
	{
		this.session_key = session_key;
		this.deck = deck;
		this.id = id;
	}
	
	public void Start ()
	{		
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", session_key);
		wwwForm.AddField("deck", deck);
		wwwForm.AddField("id", id);
		
		CoroutineController.GetInstance().MAStartCoroutine(Start("tour_start.php", wwwForm));
	}
	
	protected override bool ParseData(JSONNode json)
	{
		tournamentData = new TournamentData(json["result"]);
		return true;
	}
	
	public TournamentData GetTournamentData()
	{
		return tournamentData;
	}
}

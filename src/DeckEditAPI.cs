/*
 * Saves one deck to deck_edit.php: the deck id is sent as "active" and its card ids as a JSON
 * object keyed by that id. The reply's result, an array of card-id arrays, becomes the list of all
 * decks.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class DeckEditAPI : APIBase 
{
	string session_key;
	int deck_id;
	List<int> deck;

	List<List<int>> deckList;

	public DeckEditAPI (string session_key, int deck_id, List<int> deck)
	{
		this.session_key = session_key;
		this.deck_id = deck_id;
		this.deck = deck;
	}
	
	public void Start ()
	{		
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", session_key);
		wwwForm.AddField("active", deck_id);
		JSONClass deckData = new JSONClass();
		for (int i=0;i<deck.Count;i++)
		{
			// For example deck_id 2 with cards {5, 9} serializes to {"2":[5,9]}.
			deckData[deck_id.ToString()][-1].AsInt = deck[i];
		}
		wwwForm.AddField("deck", deckData.ToString());
		
		CoroutineController.GetInstance().MAStartCoroutine(Start("deck_edit.php", wwwForm));
	}
	
	protected override bool ParseData(JSONNode json)
	{
		deckList = new List<List<int>>();
		for (int i=0;i<json["result"].Count;i++)
		{
			List<int>deck = new List<int>();
			for (int j=0;j<json["result"][i].Count;j++)
			{
				deck.Add(json["result"][i][j].AsInt);
			}
			deckList.Add(deck);
		}
		return true;
	} 
	
	public List<List<int>> GetDeckList()
	{
		return deckList;
	}
}

/*
 * Loads every deck from deck_list.php as lists of card ids in server order, together with the id
 * the server reports as active.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class DeckListAPI : APIBase 
{
	string session_key;
	
	List<List<int>> deckList;
	int active_deck_id;
	
	public DeckListAPI (string session_key)
	{
		this.session_key = session_key;
	}
	
	public void Start ()
	{		
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", session_key);
		
		CoroutineController.GetInstance().MAStartCoroutine(Start("deck_list.php", wwwForm));
	}
	
	protected override bool ParseData(JSONNode json)
	{
		deckList = new List<List<int>>();
		// Unlike the deck_edit.php reply, the decks sit under result.deck and the active id under
		// result.active.
		for (int i=0;i<json["result"]["deck"].Count;i++)
		{
			List<int>deck = new List<int>();
			for (int j=0;j<json["result"]["deck"][i].Count;j++)
			{
				deck.Add(json["result"]["deck"][i][j].AsInt);
			}
			deckList.Add(deck);
		}
		active_deck_id = json["result"]["active"].AsInt;
		return true;
	} 
	
	public List<List<int>> GetDeckList()
	{
		return deckList;
	}
	
	public int GetActiveDeckID ()
	{
		return active_deck_id;
	}	
}

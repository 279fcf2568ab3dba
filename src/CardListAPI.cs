/*
 * Fetches the player's card pool from card_list.php and unpacks the active deck id, each deck as a
 * list of card ids, and the owned cards rebuilt as MySpirit objects from the master card data.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class CardListAPI : APIBase 
{
	string session_key;
	
	List<List<int>> deckPoolIDList;
    List<MySpirit> cardList;
	int active_deck;
	
	public CardListAPI (string session_key)
	{
		this.session_key = session_key;
	}
	
	public void Start ()
	{		
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", session_key);
		
		CoroutineController.GetInstance().MAStartCoroutine(Start("card_list.php", wwwForm));
	}
	
	protected override bool ParseData(JSONNode json)
	{
		active_deck = json["result"]["active_deck"].AsInt;
		deckPoolIDList = new List<List<int>>();
		// deck_list is an array of arrays; for example [[4,9],[2]] becomes two lists, {4, 9} and
		// {2}, in server order.
		for (int i = 0;i < json["result"]["deck_list"].Count;i++)
		{
			List<int>cardIDList = new List<int>();
			for (int j = 0;j < json["result"]["deck_list"][i].Count;j++)
			{
				cardIDList.Add(json["result"]["deck_list"][i][j].AsInt);
			}
			deckPoolIDList.Add(cardIDList);
		}
        cardList = new List<MySpirit>();
        JSONNode cardListJson = json["result"]["card_list"];
        for (int i = 0; i < cardListJson.Count; i++)
		{
            // A card id absent from allCardData makes Find return null, which is what the MySpirit
            // constructor then receives.
            MySpirit tmpCard = new MySpirit( GlobalObjects.allCardData.Find(delegate(MySpirit c) {
                return c.id == cardListJson[i]["id"].AsInt; }));
			tmpCard.SetJsonData(cardListJson[i]);
			cardList.Add(tmpCard);
        }
		return true;
	} 

    public List<List<int>> GetDeckPoolIDList()
    {
        return this.deckPoolIDList;
    }
	
	public List<MySpirit> GetCardList()
	{
		return cardList;
	}

	public int GetActiveDeckID ()
	{
		return active_deck;
	}	
}

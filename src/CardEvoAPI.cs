/*
 * Posts material card ids and a target card id to card_evo.php; ParseData stores the remaining
 * coin, the refreshed card list and the value of "new_card", each exposed by a getter. The body is
 * built as in the enhancement call, with source_id as a JSON array string.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class CardEvoAPI : APIBase 
{
	string session_key;
	List<int>source_id;
	int target_id;
	
	int coin;
    List<MySpirit> cardList;
	int new_card;
	
	public CardEvoAPI (string session_key, List<int>source_id, int target_id)
	{
		this.session_key = session_key;
		this.source_id = source_id;
		this.target_id = target_id;
	}
	
	public void Start ()
	{		
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", session_key);
		JSONClass data = new JSONClass();
		for (int i=0;i<source_id.Count;i++)
		{
			data["data"][-1].AsInt = source_id[i];
		}
		wwwForm.AddField("source_id", data["data"].AsArray.ToString());
		wwwForm.AddField("target_id", target_id);
		
		CoroutineController.GetInstance().MAStartCoroutine(Start("card_evo.php", wwwForm));
	}
	
	protected override bool ParseData(JSONNode json)
	{
		coin = json["result"]["coin_now"].AsInt;
        cardList = new List<MySpirit>();
        JSONNode cardListJson = json["result"]["card_list"];
        for (int i = 0; i < cardListJson.Count; i++)
		{
            // Each reply entry is matched by id against allCardData to build a MySpirit, which
            // then takes the entry's own fields through SetJsonData.
            MySpirit tmpCard = new MySpirit(GlobalObjects.allCardData.Find(delegate(MySpirit c) {
                return c.id == cardListJson[i]["id"].AsInt;
            }));
			tmpCard.SetJsonData(cardListJson[i]);
			cardList.Add(tmpCard);
        }
		new_card = json["result"]["new_card"].AsInt;
		return true;
	} 

    public List<MySpirit> GetCardList()
    {
        return this.cardList;
    }
	
	public int GetCoin()
	{
		return coin;
	}	
	
	public int GetNewCardID()
	{
		return new_card;
	}
}

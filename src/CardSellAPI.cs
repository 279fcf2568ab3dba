/*
 * Posts the ids of cards to sell to card_sell.php and keeps the coin total and card list returned
 * after the sale.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class CardSellAPI : APIBase 
{
	string session_key;
	List<int> ids;

	int coin;
    List<MySpirit> cardList;
	
	public CardSellAPI (string session_key, List<int> ids)
	{
		this.session_key = session_key;
		this.ids = ids;
	}
	
	public void Start ()
	{		
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", session_key);
		// This local shadows the ids field, so the loop reads the list through this.ids; for
		// example {5, 8} is sent as [5,8].
		JSONClass ids = new JSONClass();
		for (int i=0;i<this.ids.Count;i++)
		{
			ids["data"][-1].AsInt = this.ids[i];
		}
		wwwForm.AddField("ids", ids["data"].AsArray.ToString());
		
		CoroutineController.GetInstance().MAStartCoroutine(Start("card_sell.php", wwwForm));
	}
	
	protected override bool ParseData(JSONNode json)
	{
		coin = json["result"]["coin_now"].AsInt;
        cardList = new List<MySpirit>();
        JSONNode cardListJson = json["result"]["card_list"];
        for (int i = 0; i < cardListJson.Count; i++)
		{
            // The id lookup runs synchronously inside Find, so the closure over i sees the current
            // index.
            MySpirit tmpCard = new MySpirit(GlobalObjects.allCardData.Find(delegate(MySpirit c) {
                return c.id == cardListJson[i]["id"].AsInt;
            }));
            tmpCard.SetJsonData(cardListJson[i]);
            cardList.Add(tmpCard);
        }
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
}

/*
 * Sends the material card ids (source_id) and a target card id to card_enh.php, then keeps the
 * coin total and a card list rebuilt from the reply. The getters hold values only after ParseData
 * has run.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class CardEnhAPI : APIBase 
{
	string session_key;
	List<int>source_id;
	int target_id;
	
	int coin;
    List<MySpirit> cardList;
	
	public CardEnhAPI (string session_key, List<int>source_id, int target_id)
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
			// Indexing with -1 appends to a SimpleJSON array, so ids {3, 7} are sent as the string
			// [3,7].
			data["data"][-1].AsInt = source_id[i];
		}
		wwwForm.AddField("source_id", data["data"].AsArray.ToString());
		wwwForm.AddField("target_id", target_id);
		
		CoroutineController.GetInstance().MAStartCoroutine(Start("card_enh.php", wwwForm));
	}
	
	protected override bool ParseData(JSONNode json)
	{
		coin = json["result"]["coin_now"].AsInt;
        cardList = new List<MySpirit>();
        JSONNode cardListJson = json["result"]["card_list"];
        for (int i = 0; i < cardListJson.Count; i++)
		{
            // Find runs inside the same iteration, so capturing i is sound; an id absent from
            // allCardData hands null to the MySpirit constructor.
            MySpirit card = new MySpirit(GlobalObjects.allCardData.Find(delegate(MySpirit c) {
                return c.id == cardListJson[i]["id"].AsInt;
            }));
            card.SetJsonData(cardListJson[i]);
            cardList.Add(card);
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

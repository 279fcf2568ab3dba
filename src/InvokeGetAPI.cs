/*
 * Performs a draw through invoke_get.php for the given id and count, and keeps the drawn cards
 * plus one updated balance. Each card comes from the global card data with its level applied.
 * Which balance ParseData reads depends on id.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class InvokeGetAPI: APIBase {

	private List<MySpirit> cardList;

	private string session_key;
	private int id;
	private int count;

	private int crystal;
	private int friendpoint;

	public InvokeGetAPI(string session_key, int id, int count)
	{
		this.session_key = session_key;
		this.id = id;
		this.count = count;
	}

	public void Start()
	{
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", this.session_key);
		wwwForm.AddField("id", this.id);
		wwwForm.AddField("count", this.count);

		CoroutineController.GetInstance().MAStartCoroutine(Start("invoke_get.php", wwwForm));
	}

	protected override bool ParseData(JSONNode json)
	{
		//兌換成功
		if ( null != json["result"]["cards"] )
		{
			// The list exists only when the reply has cards; otherwise GetInvokeCardList returns
			// null.
			cardList = new List<MySpirit>();

			for (int i = 0; i < json["result"]["cards"].Count; i++ )
			{
				// Each card is the allCardData entry whose id matches, with lv applied afterwards.
				MySpirit card = new MySpirit(GlobalObjects.allCardData.Find(c => c.id == json["result"]["cards"][i]["id"].AsInt));
				card.SetLv(json["result"]["cards"][i]["lv"].AsInt);
				
				cardList.Add(card);
			}
		}

		// With id 1 only friend_point is read and crystal keeps its value; any other id reads
		// crystal instead, so id 2 leaves friendpoint at 0 on a new instance.
		if ( this.id == 1 )		//友情
		{
			if ( null != json["result"]["friend_point"] )
			{
				friendpoint = json["result"]["friend_point"].AsInt;
			}
		}
		else					//結晶
		{
			if ( null != json["result"]["crystal"] )
			{
				crystal = json["result"]["crystal"].AsInt;
			}
		}
		
		return true;
	}

	public List<MySpirit> GetInvokeCardList()
	{
		return cardList;
	}

	public int GetFriendPoint()
	{
		return friendpoint;
	}

	public int GetCrystal()
	{
		return crystal;
	}
}

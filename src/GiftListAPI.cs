/*
 * Fetches the gift box from gift_list.php and maps each element of result to a Gift holding its
 * description, id, value, type and creation time.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class GiftListAPI : APIBase {

	private string session_key;
	private List<Gift> giftList;

	public GiftListAPI(string session_key)
	{
		this.session_key = session_key;
	}

	public void Start()
	{
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", this.session_key);

		CoroutineController.GetInstance().MAStartCoroutine(Start("gift_list.php", wwwForm));
	}

	protected override bool ParseData(JSONNode json)
	{
		giftList = new List<Gift>();

		for ( int i = 0; i < json["result"].Count; i++ )
		{
			Gift gift = new Gift();
			gift.descr = (string)json["result"][i]["descr"];
			gift.id = json["result"][i]["id"].AsInt;
			gift.value = json["result"][i]["value"].AsInt;
			// type is a raw integer cast to Gift.Type; enum casts do not check range, so a number
			// with no matching member is kept as it is.
			gift.type = (Gift.Type)json["result"][i]["type"].AsInt;
			// create_time is read from the key named create.
			gift.create_time = json["result"][i]["create"].AsInt;
			this.giftList.Add(gift);
		}

		return true;
	}

	public List<Gift> GetGiftList()
	{
		return this.giftList;
	}
}

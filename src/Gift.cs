/*
 * Reads a gift record from JSON and builds its display name from the gift type and value.
 */
using System;

using SimpleJSON;

public class Gift
{
    public enum Type
	{
		Card = 1,
		Crystal = 2,
		Coin = 3,
		FriendPoint = 4,
		MPFull = 5,
		UnlockSpirit = 6
	}

	public int id;

	public string descr;

	public Type type;

	public int value;

	public int create_time;

	/// <summary>
	/// A numeric field changes only when its key holds a positive number, so a missing or zero
	/// value keeps what the field already had. descr is taken whenever it is present.
	/// </summary>
	public void SetJsonData(JSONNode json)
	{
		if(json["id"] != null && json["id"].AsInt > 0)
		{
			id = json["id"].AsInt;
		}
		if(json["descr"] != null)
		{
			descr = (string)json["descr"];
		}
		
		if(json["type"] != null && json["type"].AsInt > 0)
		{
			type = (Gift.Type)json["type"].AsInt;
		}
		if(json["value"] != null && json["value"].AsInt > 0)
		{
			value = json["value"].AsInt;
		}
		
		if(json["create_time"] != null && json["create_time"].AsInt > 0)
		{
			create_time = json["create_time"].AsInt;
		}
	}

	public string GetGiftName()
	{
		return GetGiftName(type, value);
	}
	/// <summary>
	/// For Card and UnlockSpirit, amount is a card ID looked up in GlobalObjects.allCardData. For
	/// the currency types, amount is the count put into the label; for example, Coin with 5 gives
	/// 金幣5元. MPFull ignores amount. An unmatched type or a null allCardData returns an empty
	/// string.
	/// </summary>
	public static string GetGiftName(Gift.Type type, int amount = 1)
	{
		string giftName = string.Empty;
		
		switch(type)
		{
		case Gift.Type.Card:
		case Gift.Type.UnlockSpirit:
			MySpirit giftSpirit = null;
			
			if(GlobalObjects.allCardData != null)
			{
				giftSpirit = new MySpirit(GlobalObjects.allCardData.Find(s => s.id == amount));
			}
			
			if(giftSpirit != null)
			{
				giftName = giftSpirit.name;
			}
			
			break;
		case Gift.Type.Crystal:
			giftName = "聖水" + amount.ToString() + "瓶";
			break;
		case Gift.Type.Coin:
			giftName = "金幣" + amount.ToString() + "元";
			break;
		case Gift.Type.FriendPoint:
			giftName = "友情點數" + amount.ToString() + "點";
			break;
		case Gift.Type.MPFull:
			giftName = "麵包 1 個";
			break;
		}

		return giftName;
	}
}

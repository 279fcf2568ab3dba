/*
 * Asks shop_list.php, with the session key, for the shop's items and builds one ShopItem per entry
 * of result, each reading its own fields through SetJsonData. GetShopItemList returns null until a
 * reply has been parsed.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class ShopListAPI : APIBase 
{
	string session_key;
	
	List<ShopItem> shopItemList;
	
	public ShopListAPI (string session_key)
	{
		this.session_key = session_key;
	}
	
	public void Start ()
	{		
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", session_key);
		
		CoroutineController.GetInstance().MAStartCoroutine(Start("shop_list.php", wwwForm));
	}
	
	protected override bool ParseData(JSONNode json)
	{
		// result is an array of shop items.
		shopItemList = new List<ShopItem>();
		for (int i = 0; i < json["result"].Count; i++)
		{
			ShopItem item = new ShopItem();
			item.SetJsonData(json["result"][i]);
			shopItemList.Add(item);
		}
		return true;
	}
	
	public List<ShopItem> GetShopItemList()
	{
		return shopItemList;
	}
}

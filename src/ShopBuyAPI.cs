/*
 * Buys a store purchase: posts the session key, the shop item id and the purchase's SKU and token
 * to shop_buy.php through the shared coroutine runner. From the reply's result it keeps the
 * crystal count and the once-only flag for the getters. Until ParseData has run, these read 0 and
 * false.
 */
using UnityEngine;
using OnePF;
using SimpleJSON;

public class ShopBuyAPI : APIBase 
{
	string session_key;
	int id;
	Purchase purchase;
	
	int crystal;
	bool is_once;
	
	public ShopBuyAPI (string session_key, int id, Purchase purchase)
	{
		this.session_key = session_key;
		this.id = id;
		this.purchase = purchase;
	}
	
	public void Start ()
	{		
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", session_key);
		wwwForm.AddField("id", id);
		wwwForm.AddField("sku", purchase.Sku);
		wwwForm.AddField("token", purchase.Token);
		
		CoroutineController.GetInstance().MAStartCoroutine(Start("shop_buy.php", wwwForm));
	}
	
	protected override bool ParseData(JSONNode json)
	{
		crystal = json["result"]["crystal"].AsInt;
		is_once = json["result"]["is_once"].AsBool;
		return true;
	}
	
	// The purchase sent, so the caller can consume it in the store or drop its saved copy.
	public Purchase GetPurchase()
	{
		return purchase;
	}
	
	public int GetCrystalNum()
	{
		return crystal;
	}
	
	public bool IsOnceItem()
	{
		return is_once;
	}
}

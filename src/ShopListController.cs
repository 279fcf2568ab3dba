/*
 * Builds the shop list from ShopListAPI and handles the Google Play purchase lifecycle through
 * OpenIAB events, which are subscribed only while enabled. A successful purchase is first saved
 * locally in the PurchaseData string array as "id,sku,token" and then reported with ShopBuyAPI.
 * After the server grants it, items that are not once-only are consumed, and the local record is
 * removed when the consume succeeds or the server call fails. On the first list load of the run,
 * SKUs are mapped and the inventory is queried so that earlier unreported purchases are sent
 * again.
 */
using UnityEngine;
using System.Collections.Generic;
using OnePF;

public class ShopListController : MonoBehaviour {
	/// <summary>
	/// The server list; it is the source for SKU mapping and for matching purchases back to items.
	/// </summary>
	private List<ShopItem> shopItemList;

	public GameObject itemPrefab;

	public GameObject eventItemPrefab;

	public GameObject termsPrefab;

	public GameObject itemParent;
	public UIScrollView scrollView;

	public GameObject detailPanel;
	public GameObject termsPanel;

	private List<ShopItemController> itemList;

	private GameObject termsButtonObject;

	/// <summary>
	/// The item most recently sent from the inventory query. OnShopBuyComplete reads it for the
	/// success analytics.
	/// </summary>
	private ShopItem shopItem;

	/// <summary>
	/// Vertical gap between rows, in local units.
	/// </summary>
	int spacing = 10;

	/// <summary>
	/// Static, so SKU mapping and the inventory query run once per app run even if the component is
	/// enabled again.
	/// </summary>
	static bool isSKUMapped = false;

	void OnEnable(){
		LogUtil.Info ("ShopListController: OnEnable");
		// Listen to all events for illustration purposes
		OpenIABEventManager.billingSupportedEvent += billingSupportedEvent;
		OpenIABEventManager.billingNotSupportedEvent += billingNotSupportedEvent;
		OpenIABEventManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
		OpenIABEventManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
		OpenIABEventManager.purchaseSucceededEvent += purchaseSucceededEvent;
		OpenIABEventManager.purchaseFailedEvent += purchaseFailedEvent;
		OpenIABEventManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
		OpenIABEventManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;

		// Every enable fetches and rebuilds the list.
		UpdateShopList ();
	}

	void OnDisable(){
		LogUtil.Info ("ShopListController: OnDisable");
		OpenIABEventManager.billingSupportedEvent -= billingSupportedEvent;
		OpenIABEventManager.billingNotSupportedEvent -= billingNotSupportedEvent;
		OpenIABEventManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
		OpenIABEventManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
		OpenIABEventManager.purchaseSucceededEvent -= purchaseSucceededEvent;
		OpenIABEventManager.purchaseFailedEvent -= purchaseFailedEvent;
		OpenIABEventManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
		OpenIABEventManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
	}

	void billingSupportedEvent() {
		LogUtil.Info ("billingSupportedEvent");
		// Read by ShopItemController before a purchase, and read here before the inventory query.
		GlobalObjects.isBillingSupport = true;
	}

	void billingNotSupportedEvent(string error) {
		LogUtil.Info ("billingNotSupportedEvent: " + error);
	}

	void queryInventorySucceededEvent(Inventory inventory) {
		LogUtil.Info ("queryInventorySucceededEvent: " + inventory);
		
		List<Purchase> purchaseList = inventory.GetAllPurchases();
		
		string[] purchaseArray = PlayerPrefsX.GetStringArray("PurchaseData");
		if(purchaseArray != null && purchaseArray.Length > 0){
			for(int i = 0; i < purchaseArray.Length; i++){
				string[] purchaseData = purchaseArray[i].Split(',');
				for(int j = 0; j < purchaseList.Count ; j++){
					Purchase purchase = purchaseList[j];
					// Field 2 of a saved "id,sku,token" record is the token. A match is resent
					// with the saved id (field 0).
					if(purchase.Token == purchaseData[2]){
						shopItem = new ShopItem();
						shopItem.id = int.Parse(purchaseData[0]);
						shopItem.iap_id = purchaseData[1];
						ShopBuyAPI api = new ShopBuyAPI(GlobalObjects.GetSessionKey(),int.Parse(purchaseData[0]),purchase);
						api.SetCallBack(OnShopBuyComplete,OnShopBuyError);
						api.Start();
					}
					purchaseList.Remove(purchase);
				}
			}
		}

		// Purchases with no saved record: the item is found by SKU, or else its id is parsed from
		// the third '_' part of the SKU, so a SKU ending in _12 gives id 12.
		for(int i = 0; i < purchaseList.Count ; i++){
			Purchase purchase = purchaseList[i];
			
			shopItem = GetShopItemFromPurchaseData(purchase);
			if(shopItem == null){
				shopItem = new ShopItem();
				string[] sku = purchase.Sku.Split('_');
				shopItem.iap_id = purchase.Sku;
				shopItem.id = int.Parse(sku[2]);
			}
			ShopBuyAPI api = new ShopBuyAPI(GlobalObjects.GetSessionKey(),shopItem.id,purchase);
			api.SetCallBack(OnShopBuyComplete,OnShopBuyError);
			api.Start();
			
			purchaseList.Remove(purchase);
		}
	}
	
	void queryInventoryFailedEvent(string error) {
		LogUtil.Info ("queryInventoryFailedEvent: " + error);
	}

	void purchaseSucceededEvent(Purchase purchase) {
		LogUtil.Info ("purchaseSucceededEvent: " + purchase);

		ShopItem item = GetShopItemFromPurchaseData (purchase);
		
		if(item == null){
			item = new ShopItem();
			string[] sku = purchase.Sku.Split('_');
			item.iap_id = purchase.Sku;
			item.id = int.Parse(sku[2]);
		}
		
		string[] purchaseArray = PlayerPrefsX.GetStringArray("PurchaseData");
		
		//Save to local with id, sku and token
		if (purchaseArray != null && purchaseArray.Length == 0) {
			purchaseArray = new string[1];
			purchaseArray[0] = item.id + "," + item.iap_id + "," + purchase.Token;
		} else {
			string[] tempArray = new string[purchaseArray.Length + 1];
			int i =0;
			for(i = 0; i < purchaseArray.Length; i ++){
				tempArray[i] = purchaseArray[i];
			}
			tempArray[i] = item.id + "," + item.iap_id + "," + purchase.Token;
			purchaseArray = tempArray;
		}
		PlayerPrefsX.SetStringArray("PurchaseData",purchaseArray);
		
		// The mask is hidden before the server report starts.
		LoadingAPIMaskController.Hide();
		
		ShopBuyAPI api = new ShopBuyAPI(GlobalObjects.GetSessionKey(),item.id,purchase);
		api.SetCallBack(OnShopBuyComplete,OnShopBuyError);
		api.Start();
	}
	
	void purchaseFailedEvent(string error) {
		LogUtil.Info ("purchaseFailedEvent: " + error);
		LoadingAPIMaskController.Hide();
	}

	void consumePurchaseSucceededEvent(Purchase purchase) {
		LogUtil.Info ("consumePurchaseSucceededEvent: " + purchase);

		ShopItem item = GetShopItemFromPurchaseData (purchase);

		// The item is looked up before the record is removed, so the success analytics can still
		// use it.
		RemovePurchaseData (purchase);

		LoadingAPIMaskController.Hide();

		Singleton<DialogManager>.Instance.ShowAlertDialog ("購買成功！","聖水購買成功！","確認",()=>{
			UpdateShopList();

			if(item != null){
				EventProperties properties = new EventProperties();
				properties.AddProperty("water", item.item_value.ToString());
				properties.AddProperty("price", item.price_value.ToString());
				properties.AddProperty("store", "googleplay");
				AnalyticsManager.TrackEvent(string.Format("purchase_{0}_Success",item.item_value),properties);
				
				//Track purchase event to af.
				if(AnalyticsManager.isAppsFlyerEnable){
					EventProperties af_properties = new EventProperties();
					af_properties.AddProperty("af_currency","TWD");
					// The revenue reported is the item's price_value, and the quantity is its
					// item_value.
					af_properties.AddProperty("af_revenue",item.price_value.ToString());
					af_properties.AddProperty("af_quantity",item.item_value.ToString());
					AppsFlyer.trackRichEvent("af_purchase", af_properties.GetProperties());
				}
			}
		});
	}
	
	void consumePurchaseFailedEvent(string error) {
		LogUtil.Info ("consumePurchaseFailedEvent: " + error);
		LoadingAPIMaskController.Hide();
		Singleton<DialogManager>.Instance.ShowAlertDialog ("購買失敗","購買失敗！","確認",null);
	}

	void RemovePurchaseData(Purchase purchase){
		ShopItem item = GetShopItemFromPurchaseData (purchase);
		
		string[] purchaseArray = PlayerPrefsX.GetStringArray("PurchaseData");
		
		// Builds an array one entry shorter that leaves out records containing the token. For
		// example, 3 records with one match become 2 saved records. If nothing matches, nothing is
		// saved, and the j guard keeps writes inside the shorter array.
		if(purchaseArray.Length > 0){
			string[] tempArray = new string[purchaseArray.Length - 1];
			int j = 0;
			bool found = false;
			for(int i = 0; i < purchaseArray.Length ; i++){
				if(!purchaseArray[i].Contains(purchase.Token)){
					if(j < tempArray.Length)
						tempArray[j++] = purchaseArray[i];
				}
				else
					found = true;
			}
			
			if(found)
				PlayerPrefsX.SetStringArray("PurchaseData",tempArray);
		}
	}
	
	ShopItem GetShopItemFromPurchaseData(Purchase purchase){
		ShopItem item = null;
		
		// The third '_' part of the SKU is compared as text with each item id; the method returns
		// null when no item matches.
		string[] purchaseDataValues = purchase.Sku.Split('_');
		string purchaseDataPackageId = purchaseDataValues[2];//itemIndex _ itemId
		
		for(int i = 0 ; i < shopItemList.Count ; i ++){
			if(purchaseDataPackageId == shopItemList[i].id.ToString()){
				item = shopItemList[i];
				break;
			}
		}
		
		return item;
	}

	void InstantiateList(List<ShopItem> items){
		// The previous rows and terms button are hidden and destroyed before the list is rebuilt.
		if (itemList != null) {
			for(int i = 0 ; i < itemList.Count;i ++){
				itemList [i].gameObject.SetActive(false);
			}
			termsButtonObject.SetActive(false);
			for(int i = 0 ;i < itemList.Count;i ++){
				Destroy(itemList[i].gameObject);
			}
			itemList.Clear ();
			Destroy(termsButtonObject);
		}
		
		itemList = new List<ShopItemController> ();

		ShopItemController controller = null;
		if (items != null) {
			int height = 0;


			for(int i = 0 ; i < items.Count;i ++){
				// Expired timed items are skipped. Live timed items use the event prefab.
				if(items[i].end_time > 0){
					if(items[i].end_time < DateTimeUtil.GetNowTimestamp()){
						continue;
					}else{
						controller = NGUITools.AddChild(itemParent, eventItemPrefab).GetComponent<ShopItemController>();
					}
				}else{
						controller = NGUITools.AddChild(itemParent, itemPrefab).GetComponent<ShopItemController>();	
				}
				controller.Init(items[i],detailPanel);

				// Rows are centred on their positions. With two 100-high rows and spacing 10, the
				// rows land at 0 and -110, and the terms button at -220, using the last row's
				// height.
				if(i>0)
					height -= controller.GetItemHeight()/2;
				controller.transform.localPosition = new Vector3(0, height, 0);
				height -= controller.GetItemHeight()/2 + spacing;
				itemList.Add(controller);
			}


			termsButtonObject = NGUITools.AddChild(itemParent, termsPrefab);
			if(controller != null)
				height -= controller.GetItemHeight()/2;
			termsButtonObject.transform.localPosition = new Vector3(0,height,0);

ButtonControl.AddEventListenerComponent(termsButtonObject,OnTermsButtonClick);
		}
	}

	void OnShopBuyComplete(APIBase api){
		ShopBuyAPI shopBuyApi = (ShopBuyAPI)api;
		// The crystal count comes from the server's reply.
		GlobalObjects.GetPlayer().crystal = shopBuyApi.GetCrystalNum();

		LoadingAPIMaskController.GetInstance ();
		// Once-only items show success here. Other items are consumed first, and
		// consumePurchaseSucceededEvent shows the dialog.
		if (shopBuyApi.IsOnceItem ()) {
			Singleton<DialogManager>.Instance.ShowAlertDialog ("購買成功！","聖水購買成功！","確認",()=>{
				UpdateShopList();
				if(shopItem != null){
					EventProperties properties = new EventProperties();
					properties.AddProperty("water", shopItem.item_value.ToString());
					properties.AddProperty("price", shopItem.price_value.ToString());
					properties.AddProperty("store", "googleplay");
					AnalyticsManager.TrackEvent(string.Format("purchase_{0}_Success",shopItem.item_value),properties);
				}
			});
		} else {
			OnePF.OpenIAB.consumeProduct (shopBuyApi.GetPurchase ());
		}
	}

	void UpdateShopList(){
		ShopListAPI api = new ShopListAPI (GlobalObjects.GetSessionKey ());
		api.SetCallBack (OnGetShopListComplete, OnGetShopListError);
		api.Start ();
	}

	void OnShopBuyError(APIBase api,int status, string message){
		LogUtil.Info (message);
		Purchase purchase = ((ShopBuyAPI)api).GetPurchase();
		
		// Dropping the record keeps the next inventory query from resending this purchase.
		RemovePurchaseData (purchase);
	}
	
	void OnGetShopListComplete(APIBase api){
		shopItemList = ((ShopListAPI)api).GetShopItemList();

		InstantiateList (shopItemList);

		itemParent.GetComponent<UIScrollView>().ResetPosition ();


		if (isSKUMapped == false) {
			//Map sku first, or it cannot find the data from SKU
			for (int i = 0; i < itemList.Count; i++) {
					LogUtil.Info ("Map Sku: " + shopItemList [i].iap_id);
					// Each iap_id is mapped to itself as the Google store SKU.
					OpenIAB.mapSku (shopItemList [i].iap_id, OpenIAB_Android.STORE_GOOGLE, shopItemList [i].iap_id);
			}
			isSKUMapped = true;

			//After SKU mapped, query inventory for buy nonconsume items.
			if (GlobalObjects.isBillingSupport) {
				OnePF.OpenIAB.queryInventory ();
			} else {
				Singleton<DialogManager>.Instance.ShowAlertDialog ("錯誤", "您的裝置無法儲值", "確認", null);
			}
		}
	}
	
	void OnGetShopListError(APIBase api,int status, string message){
		LogUtil.Info (message);
	}

	private void OnTermsButtonClick(GameObject go){
		if (termsPanel != null) {
			termsPanel.SetActive (true);
			termsPanel.GetComponentInChildren<MAWebView>().url = "http://www.qs.gamesite.example/provision.html";
			termsPanel.GetComponent<TweenScale> ().PlayForward ();
		}
	}
}

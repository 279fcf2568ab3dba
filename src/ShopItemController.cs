/*
 * Fills one shop row from a ShopItem: name and price, and for timed items (end_time > 0) the
 * remaining time and description, plus an icon downloaded from GlobalObjects.PicURL. Tapping the
 * row starts an OpenIAB purchase when billing is supported, but refuses a timed item whose end
 * time has passed. The optional detail button opens a shared web-view panel, and GetItemHeight
 * tells the list how tall the row is.
 */
using UnityEngine;
using System;

public class ShopItemController : MonoBehaviour {

	public UILabel nameLabel;

	public UILabel priceLabel;

	public UILabel timeLeftLabel;

	public UILabel descriptionLabel;
	
	public UI2DSprite iconSprite;

	public GameObject detailButton;
	
	public UISprite backgroundSprite;

	private ShopItem shopItem;

	private GameObject detailPanel;

	public void Init(ShopItem item, GameObject detailPanel){
		shopItem = item;
		this.detailPanel = detailPanel;

		if (shopItem.end_time > 0) {
			// Remaining time is the end timestamp converted to a DateTime minus UtcNow. If
			// GetTimeLeft returns empty, the label keeps its prefab text.
			string timeLeft = DateTimeUtil.GetTimeLeft((DateTimeUtil.GetDateTime(item.end_time) - DateTime.UtcNow));
			if(timeLeft != string.Empty)
				timeLeftLabel.text = "剩餘\n"+ timeLeft; 
			descriptionLabel.text = item.descr; 
		}

		nameLabel.text = item.name;
		priceLabel.text = item.price;

		//Check if has detail button
		if(detailButton != null){
			ButtonControl.AddEventListenerComponent (detailButton,OnDetailClick);
		}
		
		DownloadFileComponent downloadFileComponent = new DownloadFileComponent ();
		// The download completes asynchronously, so the icon is assigned after Init has returned.
		downloadFileComponent.DownloadSprite (gameObject, GlobalObjects.PicURL + item.pic, "shop/",item.pic, DownloadFileComponent.FileType.PNG, (r) => {
			iconSprite.sprite2D = r;
		},new Rect(0,0,78,84),new Vector2(0.5f,0.5f));
	}

	private void OnClick(){
		if (GlobalObjects.isBillingSupport) {
				if(shopItem.end_time > 0){
					// A negative value means the event has ended, so the purchase is refused.
					double secondLeft = (DateTimeUtil.GetDateTime(shopItem.end_time) - DateTime.UtcNow).TotalSeconds;
					if(secondLeft < 0){
						Singleton<DialogManager>.Instance.ShowAlertDialog("錯誤","活動已結束","確認",null);
						return;
					}
				}
				// The purchase-result handlers in ShopListController call
				// LoadingAPIMaskController.Hide when the purchase finishes.
				LoadingAPIMaskController.GetInstance ();
				OnePF.OpenIAB.purchaseProduct (shopItem.iap_id, shopItem.payload);
				LogUtil.Info("payload: " + shopItem.payload);
			
				EventProperties properties = new EventProperties();
				properties.AddProperty("water", shopItem.item_value.ToString());
				properties.AddProperty("price", shopItem.price_value.ToString());
				properties.AddProperty("store", "googleplay");
				AnalyticsManager.TrackEvent(string.Format("tap_Purchase_{0}",shopItem.item_value),properties);
			} else {
				Singleton<DialogManager>.Instance.ShowAlertDialog("錯誤", "您的裝置無法儲值", "確認", null);
			}
	}

	private void OnDetailClick(GameObject go){
		LogUtil.Info ("Detail Click");

		if (detailPanel != null) {
			detailPanel.SetActive (true);
			// The literal text "null" also counts as no URL, so the default page is used instead.
			if(shopItem.detail_url != null && shopItem.detail_url != string.Empty && shopItem.detail_url != "null"){
				detailPanel.GetComponentInChildren<MAWebView>().url = shopItem.detail_url;
			}
			else{
				detailPanel.GetComponentInChildren<MAWebView>().url = "http://qs.gamesite.example/";
			}
			detailPanel.GetComponent<TweenScale> ().PlayForward ();
		}
	}

	/// <summary>
	/// Returns 0 without a background sprite, so the list then separates rows only by its spacing.
	/// </summary>
	public int GetItemHeight(){
		if (backgroundSprite != null)
						return backgroundSprite.height;
				else
						return 0;
	}
}

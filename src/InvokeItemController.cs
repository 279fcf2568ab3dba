/*
 * Drives one entry in the summon list. It binds whichever buttons are present and shows either
 * friend-point text or the entry's description. For non-friendship entries it downloads the
 * promoted spirits' sprites and cycles through them on a five-second timer. A click runs a cost
 * check (200 friend points or 50 crystals per spirit), plus a bag-space check for friendship, then
 * a confirm dialog, then DoInvoke. On success it saves any pending newbie flag and stores the
 * server's balance. It then chains CardList and InfoList requests to refresh counters and the
 * button sprite, and hands the drawn cards to the InvokeCore object for the animation.
 */
using System;
using UnityEngine;

public class InvokeItemController : MonoBehaviour
{
	public GameObject friendshipInvokeButton;

	public GameObject megaFriendshipInvokeButton;

	public GameObject crystalInvokeButton;

	public GameObject megaCrystalInvokeButton;

	public GameObject spiritInfoButton;

	public GameObject eventDetailButton;

	public UILabel messageLabel;

	public UI2DSprite promoteSprite;

	public UILabel promoteSpiritNameLabel;

	public UILabel promoteSpiritHPLabel;

	public UILabel promoteSpiritATKLabel;

	public UILabel promoteSpiritASLabel;

	public UILabel promoteSpiritSSLabel;

	public UILabel timeLeftLabel;

	public UISprite itemBgSprite;

	public InvokeObject invoke;

	/// <summary>
	/// Counts promote sprite downloads not yet reported at 100%. When it reaches zero, the rotation
	/// coroutine starts.
	/// </summary>
	private int downloadFlag;

	/// <summary>
	/// Index into promoteList and promoteSpiritsList of the spirit shown now. It wraps to zero
	/// after the last one.
	/// </summary>
	private int promoteSpiritIndex;

	/// <summary>
	/// Filled by a single AddRange once every promote sprite has arrived. Its count stays zero
	/// until then, and afterwards matches promoteList.
	/// </summary>
	private System.Collections.Generic.List<Sprite> promoteSpiritsList;

	private SpiritInforPanelController infoPanelController;

	private SpiritInforPanel10Controller spiritInforPanel10Controller;

	private WebviewPanelController webviewPanelController;

	/// <summary>
	/// The spirit currently on the promote display. The info button does nothing while this is
	/// null.
	/// </summary>
	private MySpirit currentSpirit;

	private bool useFreeDraw;

	private InvokeAnimControl invokeAnimControl;

	private Texture2D texture2D;

	/// <summary>
	/// These three flags are set by the newbie tutorial entry points. The first successful draw
	/// clears them and saves the matching tutorial flag; a failed request leaves them set.
	/// </summary>
	private bool isNewbieFriendshipInvokeFree = false;

	private bool isNewbieFriendshipInvoke = false;

	private bool isNewbieCrystalInvoke = false;

	private System.Collections.Generic.List<MySpirit> invokeSpiritList;

	private NewAudioController audioController;

	/// <summary>
	/// Buttons missing from the prefab are skipped, so one item prefab can carry any subset of
	/// them.
	/// </summary>
	private void Start()
	{
		this.audioController = base.GetComponent<MAComponent>().GetNewAudioController();
		if (this.friendshipInvokeButton != null)
		{
			ButtonControl.AddEventListenerComponent(this.friendshipInvokeButton, new UIEventListener.VoidDelegate(this.OnFriendshipInvokeButtonClick));
		}
		if (this.megaFriendshipInvokeButton != null)
		{
			ButtonControl.AddEventListenerComponent(this.megaFriendshipInvokeButton, new UIEventListener.VoidDelegate(this.OnMegaFriendshipInvokeButtonClick));
		}
		if (this.crystalInvokeButton != null)
		{
			ButtonControl.AddEventListenerComponent(this.crystalInvokeButton, new UIEventListener.VoidDelegate(this.OnCrystalInvokeButtonClick));
		}
		if (this.megaCrystalInvokeButton != null)
		{
			ButtonControl.AddEventListenerComponent(this.megaCrystalInvokeButton, new UIEventListener.VoidDelegate(this.OnMegaCrystalInvokeButtonClick));
		}
		if (this.eventDetailButton != null)
		{
			ButtonControl.AddEventListenerComponent(this.eventDetailButton, new UIEventListener.VoidDelegate(this.OnEventDetailButtonClick));
		}
		if (this.spiritInfoButton != null)
		{
			ButtonControl.AddEventListenerComponent(this.spiritInfoButton, new UIEventListener.VoidDelegate(this.OnSpiritInfoButtonClick));
		}
	}

	private void Update()
	{
		// Refreshes the countdown every frame, but only while the expiry lies in the future. After
		// that the label keeps its last text.
		if (this.timeLeftLabel != null && this.invoke.GetExpireTime().Subtract(DateTime.UtcNow).TotalSeconds > 0.0)
		{
			this.timeLeftLabel.text = this.GetTimeLeft();
		}
	}

	private void OnEnable()
	{
		// Unsubscribed in OnDisable. Removal works because a new delegate for the same instance
		// and method compares equal to the one added.
		MyPlayer.updateFriendPointEvent += new Action<int>(this.UpdateFriendPointMessage);
	}

	private void OnDisable()
	{
		MyPlayer.updateFriendPointEvent -= new Action<int>(this.UpdateFriendPointMessage);
	}

	/// <summary>
	/// Must run before any click or Update, since both read invoke. Friendship entries get the
	/// free-draw or normal button sprite plus the friend-point text. Other entries get the
	/// description and, when promoteList is set, one download per promoted spirit.
	/// </summary>
	public void Init(InvokeObject invoke, SpiritInforPanelController infoPanelController = null, SpiritInforPanel10Controller spiritInforPanel10Controller = null, WebviewPanelController webviewPanelController = null)
	{
		this.invoke = invoke;
		this.infoPanelController = infoPanelController;
		this.spiritInforPanel10Controller = spiritInforPanel10Controller;
		this.webviewPanelController = webviewPanelController;
		if (invoke.type == InvokeObject.InvokeType.Friendship)
		{
			if (CheckIsFreeDraw())
			{
				friendshipInvokeButton.GetComponent<UISprite>().spriteName = "invoke_btn_03";
				friendshipInvokeButton.GetComponent<UIButton>().normalSprite = "invoke_btn_03";
			}
			else
			{
				friendshipInvokeButton.GetComponent<UISprite>().spriteName = "invoke_btn_05";
				friendshipInvokeButton.GetComponent<UIButton>().normalSprite = "invoke_btn_05";
			}
			UpdateFriendPointMessage();
		}
		else
		{
			if (invoke.promoteList != null)
			{
				DownloadFileComponent downloadFileComponent = new DownloadFileComponent();
				// Counted down by DownloadProgress. With an empty promoteList it starts at zero,
				// no download runs, and the rotation never starts.
				this.downloadFlag = invoke.promoteList.Count;
				promoteSpiritsList = new System.Collections.Generic.List<Sprite>();
				Sprite[] sprites = new Sprite[invoke.promoteList.Count];
				int received = 0;
				for (int i = 0; i < invoke.promoteList.Count; i++)
				{
					// Sprites are kept at the index of their spirit in promoteList and added to the
					// list together once all have arrived.
					int index = i;
					downloadFileComponent.DownloadMASprite(null, invoke.promoteList[i].id, Spirit.SpriteType.Middle, delegate(Sprite r)
					{
						sprites[index] = r;
						received++;
						if (received == sprites.Length)
						{
							promoteSpiritsList.AddRange(sprites);
						}
					}, new UIEventListener.FloatDelegate(DownloadProgress));
				}
			}
			if (messageLabel != null)
			{
				messageLabel.text = invoke.descr;
			}
		}
	}

	/// <summary>
	/// Progress callbacks arrive per spirit, and only those at 100 count; the last one starts the
	/// rotation. A sprite callback may land after its progress callback, which
	/// PlayPromoteSpiritAnimation waits out.
	/// </summary>
	private void DownloadProgress(GameObject go, float progress)
	{
		if (progress >= 100f)
		{
			this.downloadFlag--;
			LogUtil.Info("download count : " + this.downloadFlag);
			if (this.downloadFlag == 0)
			{
				base.StartCoroutine(this.PlayPromoteSpiritAnimation());
			}
		}
	}

	private System.Collections.IEnumerator PlayPromoteSpiritAnimation()
	{
		// Waits frame by frame until the AddRange in Init has filled the list, so the indexes
		// below line up with promoteList.
		while (this.promoteSpiritsList.Count != invoke.promoteList.Count)
		{
			yield return null;
		}
		this.promoteSpiritIndex = 0;
		while (true)
		{
			if (this.promoteSprite != null && this.promoteSpiritsList != null)
			{
				this.currentSpirit = invoke.promoteList[this.promoteSpiritIndex];
				this.promoteSprite.sprite2D = this.promoteSpiritsList[this.promoteSpiritIndex];
				this.promoteSpiritNameLabel.text = this.currentSpirit.name;
				this.promoteSpiritHPLabel.text = this.currentSpirit.hp_now.ToString();
				this.promoteSpiritATKLabel.text = this.currentSpirit.atk_now.ToString();
				this.promoteSpiritASLabel.text = this.currentSpirit.ans_skill.name;
				this.promoteSpiritSSLabel.text = this.currentSpirit.spe_skill.name;
			}
			// Cycles through every promoted spirit. For example, with three spirits the index runs
			// 0, 1, 2, 0, and each is shown for five seconds.
			this.promoteSpiritIndex = (this.promoteSpiritIndex + 1) % this.promoteSpiritsList.Count;
			yield return new WaitForSeconds(5f);
		}
	}

	private bool CheckBagSpace(int count)
	{
		// True when the draw still fits in the bag. For example, 95 spirits plus 10 with a limit
		// of 100 gives 105 and fails.
		return GlobalObjects.GetPlayer().spiritsArray.Count + count <= GlobalObjects.GetPlayer().bag_limit;
	}

	private bool CheckFriendshipPoint(int count)
	{
		// Each friendship draw costs 200 points, so a ten-draw needs 2000.
		return GlobalObjects.GetPlayer().friend_point >= count * 200;
	}

	private bool CheckIsFreeDraw()
	{
		return GlobalObjects.GetPlayer().free_draw;
	}

	/// <summary>
	/// Checks points first, then bag space, and only when both pass does a confirm dialog lead to
	/// DoInvoke. Cancelling hands control back to InvokeCore.CheckNewbieInvoke. A full bag instead
	/// offers to jump to the spirit menu.
	/// </summary>
	private void FriendshipInvoke(int count)
	{
		if (this.CheckFriendshipPoint(count))
		{
			if (this.CheckBagSpace(count))
			{
				int num = count * 200;
				Singleton<DialogManager>.Instance.ShowConfirmDialog("友情召喚", "可用 " + num.ToString() + " 友情點數進行召喚，你現在有 " + GlobalObjects.GetPlayer().friend_point.ToString() + " 友情值。", "確定", "取消", delegate
				{
					this.DoInvoke(invoke.id, count);
				}, delegate
				{
					GameObject gameObject = GameObject.Find("InvokeCore");
					gameObject.GetComponent<InvokeCore>().CheckNewbieInvoke();
				}, false);
			}
			else
			{
				Singleton<DialogManager>.Instance.ShowConfirmDialog("背包容量不足", "您的背包容量不足，無法進行此次召喚，是否要到精靈功能去整理或擴大背包？", "確定", "取消", delegate
				{
					MenuButtonsController.instance.spiritSceneButton.SendMessage("OnClick");
				}, null, false);
			}
		}
		else
		{
			int num2 = count * 200;
			Singleton<DialogManager>.Instance.ShowAlertDialog("友情點數不足", "您需要 " + num2.ToString() + " 友情點數進行召喚，但您只有" + GlobalObjects.GetPlayer().friend_point + "友情點數。", "確定", null);
		}
	}

	/// <summary>
	/// When a free draw is available, this asks to spend it and clears free_draw locally before the
	/// request goes out. Otherwise it falls through to a paid single friendship draw.
	/// </summary>
	private void OnFriendshipInvokeButtonClick(GameObject go)
	{
		this.useFreeDraw = false;
		if (this.CheckIsFreeDraw())
		{
			if (this.CheckBagSpace(1))
			{
				Singleton<DialogManager>.Instance.ShowConfirmDialog("免費召喚", "使用每天一次的免費召喚？", "確定", "取消", delegate
				{
					this.useFreeDraw = true;
					GlobalObjects.GetPlayer().free_draw = false;
					this.DoInvoke(invoke.id, 1);
				}, delegate
				{
					GameObject gameObject = GameObject.Find("InvokeCore");
					gameObject.GetComponent<InvokeCore>().CheckNewbieInvoke();
				}, false);
			}
			else
			{
				Singleton<DialogManager>.Instance.ShowConfirmDialog("背包容量不足", "您的背包容量不足，無法進行此次召喚，是否要到精靈功能去整理或擴大背包？", "確定", "取消", delegate
				{
					MenuButtonsController.instance.spiritSceneButton.SendMessage("OnClick");
				}, null, false);
			}
		}
		else
		{
			this.FriendshipInvoke(1);
		}
	}

	/// <summary>
	/// Tutorial free draw. It skips the bag check and confirm dialog, and marks the draw so the
	/// completion handler saves the InvokeFriendFree flag.
	/// </summary>
	public void OnNewbieFriendshipInvokeButton1Click(GameObject go)
	{
		this.isNewbieFriendshipInvokeFree = true;
		this.useFreeDraw = true;
		GlobalObjects.GetPlayer().free_draw = false;
		this.DoInvoke(invoke.id, 1);
	}

	public void OnNewbieFriendshipInvokeButton2Click(GameObject go)
	{
		this.isNewbieFriendshipInvoke = true;
		this.FriendshipInvoke(1);
	}

	/// <summary>
	/// Tutorial crystal draw. It first calls FirstInvokeAPI, stores the crystal balance that comes
	/// back, and then runs the normal single crystal draw.
	/// </summary>
	public void OnNewbieCrystalInvokeButtonClick(GameObject go)
	{
		this.isNewbieCrystalInvoke = true;
		this.GetNewbieCrystal();
	}

	private void GetNewbieCrystal()
	{
		FirstInvokeAPI firstInvokeAPI = new FirstInvokeAPI(GlobalObjects.GetSessionKey());
		firstInvokeAPI.SetCallBack(new APIDelegate.APICompleteDelegate(this.OnFirstInvokeAPIComplete), new APIDelegate.APIErrorDelegate(this.OnFirstInvokeAPIError));
		firstInvokeAPI.Start();
	}

	private void OnFirstInvokeAPIComplete(APIBase api)
	{
		GlobalObjects.GetPlayer().crystal = ((FirstInvokeAPI)api).GetCrystal();
		this.audioController.PlayMySE(NewAudioController.SE.UseWater, 0f, false);
		this.CrystalInvoke(1);
	}

	private void OnFirstInvokeAPIError(APIBase api, int status, string message)
	{
		LogUtil.Info(message);
	}

	private void CrystalInvoke(int count)
	{
		// Costs 50 crystals per spirit, so the ten-draw from OnMegaCrystalInvokeButtonClick needs
		// 500. No bag-space check is made on this path.
		int num = 50 * count;
		if (GlobalObjects.GetPlayer().crystal >= num)
		{
			Singleton<DialogManager>.Instance.ShowConfirmDialog("聖水召喚", "確定要用" + num.ToString() + "聖水，召喚" + count.ToString() + "隻精靈？", "確定", "取消", delegate
			{
				this.DoInvoke(invoke.id, count);
			}, delegate
			{
				GameObject gameObject = GameObject.Find("InvokeCore");
				gameObject.GetComponent<InvokeCore>().CheckNewbieInvoke();
			}, false);
		}
		else
		{
			// When crystals are short, confirming sends a click to the shop menu button.
			Singleton<DialogManager>.Instance.ShowConfirmDialog("聖水不足", "您沒有足夠的聖水進行精靈召喚，是否要購買聖水？", "確定", "取消", delegate
			{
				MenuButtonsController.instance.shopSceneButton.SendMessage("OnClick");
			}, null, false);
		}
	}

	public void OnCrystalInvokeButtonClick(GameObject go)
	{
		this.CrystalInvoke(1);
	}

	public void OnMegaCrystalInvokeButtonClick(GameObject go)
	{
		this.CrystalInvoke(10);
	}

	public void OnMegaFriendshipInvokeButtonClick(GameObject go)
	{
		this.FriendshipInvoke(10);
	}

	/// <summary>
	/// Every draw path ends here. The result is handled by OnInvokeGetAPIComplete or
	/// OnInvokeGetAPIError.
	/// </summary>
	private void DoInvoke(int id, int count)
	{
		InvokeGetAPI invokeGetAPI = new InvokeGetAPI(GlobalObjects.GetSessionKey(), id, count);
		invokeGetAPI.SetCallBack(new APIDelegate.APICompleteDelegate(this.OnInvokeGetAPIComplete), new APIDelegate.APIErrorDelegate(this.OnInvokeGetAPIError));
		invokeGetAPI.Start();
	}

	/// <summary>
	/// At most one newbie flag is saved per success, checked in this order: free friendship, paid
	/// friendship, crystal.
	/// </summary>
	private void OnInvokeGetAPIComplete(APIBase api)
	{
		if (this.isNewbieFriendshipInvokeFree)
		{
			NewbieFlagManager.LoadFlag();
			NewbieFlagManager.SetFlagOn(NewbieFlagManager.FlagType.InvokeFriendFree);
			NewbieFlagManager.SaveFlag();
			this.isNewbieFriendshipInvokeFree = false;
		}
		else if (this.isNewbieFriendshipInvoke)
		{
			NewbieFlagManager.LoadFlag();
			NewbieFlagManager.SetFlagOn(NewbieFlagManager.FlagType.InvokeFriend);
			NewbieFlagManager.SaveFlag();
			this.isNewbieFriendshipInvoke = false;
		}
		else if (this.isNewbieCrystalInvoke)
		{
			NewbieFlagManager.LoadFlag();
			NewbieFlagManager.SetFlagOn(NewbieFlagManager.FlagType.InvokeCrystle);
			NewbieFlagManager.SaveFlag();
			this.isNewbieCrystalInvoke = false;
		}
		// The server's balance replaces the local one for whichever currency this entry spends.
		if (invoke.type == InvokeObject.InvokeType.Friendship)
		{
			GlobalObjects.GetPlayer().friend_point = ((InvokeGetAPI)api).GetFriendPoint();
			this.UpdateFriendPointMessage(0);
		}
		else
		{
			GlobalObjects.GetPlayer().crystal = ((InvokeGetAPI)api).GetCrystal();
			this.audioController.PlayMySE(NewAudioController.SE.UseWater, 0f, false);
		}
		// The card list refresh runs asynchronously and is not awaited before the animation
		// starts.
		this.UpdateCardList();
		GameObject gameObject = GameObject.Find("InvokeCore");
		gameObject.GetComponent<InvokeCore>().DoInvokeAnim(invoke, ((InvokeGetAPI)api).GetInvokeCardList());
	}

	private void OnInvokeGetAPIError(APIBase api, int status, string message)
	{
		LogUtil.Info(message);
		// Two status codes get an alert dialog; any other failure is only logged.
		if (status == -203)
		{
			Singleton<DialogManager>.Instance.ShowAlertDialog(string.Empty, "此活動已經結束囉！", "OK", null);
		}
		else if (status == -101)
		{
			Singleton<DialogManager>.Instance.ShowAlertDialog(string.Empty, "卡片背包已滿！", "OK", null);
		}
	}

	/// <summary>
	/// The point argument is ignored, and the text always reads the player's current friend_point.
	/// Non-friendship entries keep their description.
	/// </summary>
	private void UpdateFriendPointMessage(int point = 0)
	{
		if (invoke.type == InvokeObject.InvokeType.Friendship)
		{
			messageLabel.text = "每日可換免費召喚一次\n現有友情值＝" + GlobalObjects.GetPlayer().friend_point + "\n也可以一次大量召喚10隻精靈";
		}
	}

	private void UpdateCardList()
	{
		CardListAPI cardListAPI = new CardListAPI(GlobalObjects.GetSessionKey());
		cardListAPI.SetCallBack(new APIDelegate.APICompleteDelegate(this.OnGetCardListComplete), new APIDelegate.APIErrorDelegate(this.OnGetCardListError));
		cardListAPI.Start();
	}

	/// <summary>
	/// Replaces the player's spirit list with the server's, then requests the info list so the
	/// counters update after the cards.
	/// </summary>
	private void OnGetCardListComplete(APIBase api)
	{
		CardListAPI cardListAPI = (CardListAPI)api;
		GlobalObjects.GetPlayer().spiritsArray = cardListAPI.GetCardList();
		InfoListAPI infoListAPI = new InfoListAPI(GlobalObjects.GetSessionKey());
		infoListAPI.SetCallBack(new APIDelegate.APICompleteDelegate(this.OnInfoListComplete), new APIDelegate.APIErrorDelegate(this.OnInfoListError));
		infoListAPI.Start();
	}

	private void OnInfoListComplete(APIBase api)
	{
		GlobalObjects.giftCount = ((InfoListAPI)api).GetGiftCount();
		GlobalObjects.requestCount = ((InfoListAPI)api).GetRequestCount();
		MenuButtonsController.SetGiftCounter(GlobalObjects.giftCount);
		MenuButtonsController.SetFriendRequestCounter(GlobalObjects.requestCount);
		int num = 0;
		// The summon badge shows how many friendship draws the points can pay for; for example,
		// 450 points gives 2.
		num += GlobalObjects.GetPlayer().friend_point / 200;
		MenuButtonsController.SetInvokeCounter(num);
		// Re-picks the friendship button sprite, since a free draw may just have been used.
		if (invoke.type == InvokeObject.InvokeType.Friendship)
		{
			if (this.CheckIsFreeDraw())
			{
				friendshipInvokeButton.GetComponent<UISprite>().spriteName = "invoke_btn_03";
				friendshipInvokeButton.GetComponent<UIButton>().normalSprite = "invoke_btn_03";
			}
			else
			{
				friendshipInvokeButton.GetComponent<UISprite>().spriteName = "invoke_btn_05";
				friendshipInvokeButton.GetComponent<UIButton>().normalSprite = "invoke_btn_05";
			}
		}
	}

	private void OnInfoListError(APIBase api, int status, string message)
	{
		LogUtil.Info(message);
	}

	private void OnGetCardListError(APIBase api, int status, string message)
	{
		LogUtil.Info(message);
	}

	private void OnEventDetailButtonClick(GameObject go)
	{
		if (this.webviewPanelController != null)
		{
			this.webviewPanelController.OpenWebview("http://www.google.com");
		}
	}

	private void OnSpiritInfoButtonClick(GameObject go)
	{
		// Opens the info panel for the promoted spirit currently shown. This needs an info panel
		// to have been passed to Init.
		if (this.infoPanelController != null && this.currentSpirit != null)
		{
			this.infoPanelController.gameObject.SetActive(true);
			this.infoPanelController.Init(this.currentSpirit, false, true, true, null);
		}
	}

	/// <summary>
	/// Shows only the largest non-zero unit: 1 day 5 hours shows days, and 0 days 3 hours 20
	/// minutes shows hours. An expireTime of zero or less, or an expiry already past, gives an
	/// empty string.
	/// </summary>
	private string GetTimeLeft()
	{
		if (invoke.expireTime > 0)
		{
			TimeSpan timeSpan = invoke.GetExpireTime().Subtract(DateTime.UtcNow);
			if (timeSpan.TotalSeconds < 0.0)
			{
				return string.Empty;
			}
			string text = "剩下";
			if (timeSpan.Days > 0)
			{
				text = text + timeSpan.Days.ToString() + "天!";
			}
			else if (timeSpan.Hours > 0)
			{
				text = text + timeSpan.Hours.ToString() + "小時!";
			}
			else if (timeSpan.Minutes > 0)
			{
				text = text + timeSpan.Minutes.ToString() + "分!";
			}
			else
			{
				text = text + timeSpan.Seconds.ToString() + "秒!";
			}
			return text;
		}
		return string.Empty;
	}

	public void OnUnlockAC(bool result)
	{
		LogUtil.Info("GPGUI: OnUnlockAC " + result);
	}

	public int GetItemHeight()
	{
		return this.itemBgSprite.height;
	}
}

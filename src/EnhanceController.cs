/*
 * Runs the card enhancement screen. The player picks one main spirit plus up to eight material
 * spirits from a pool list, and the screen shows the experience they would give, the coin cost and
 * the level change. AddMaterial and RemoveMaterial are handed to the pool controller in Init, and
 * each change sends the selected pool ids back to it through UpdateAllEnhanceState. The start
 * button sends the selection to the server through CardEnhAPI. The reply replaces the player's
 * spirit list and coin, plays the absorb animation, then shows the before/after panel and rebuilds
 * the screen with Init. A newbie path chains owl dialogs and tip panels around the first
 * enhancement.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class EnhanceController : MonoBehaviour {
	public GameObject materialPrefab;
	public GameObject mainItemPrefab;
	public UITable materialTable;
	public GameObject mainItemContainer;
	public PoolController poolController;
	public UILabel gainExpLabel;
	public UILabel requireCoinLabel;
	public UILabel nowCoinLabel;
	public UILabel lvLabel;
	public UIButton startEnhanceButton;
	public SpiritInforPanelController spiritInforPanelController;
	public EnhanceObjectController enhObjectController;
	public TopPanelConrtoller topPanelController;
	public GameObject centerPanelController;
	/// <summary>
	/// Spirit enhanced last time, kept only while it is still below its level cap; Init re-adds it
	/// as the main spirit so the player can keep feeding it.
	/// </summary>
	public MySpirit lastEnhanceSpirit;

	NewAudioController audioController;

	/// <summary>
	/// Selected material items. This list stays index-aligned with poolIds, which RemoveMaterial
	/// relies on when it removes both at the same index.
	/// </summary>
	List<MaterialItemController> materialList;
	TeamMemberItemController mainSpirit;

	List<int> poolIds;
	/// <summary>
	/// Pool id of the main spirit, or -1 when the main slot is empty.
	/// </summary>
	int mainPoolId;

	#region newbie
	public GameObject newbieTips502;
	public GameObject newbieTips502Btn;
	public UI2DSprite newbieSourceSpirit;
	public UI2DSprite newbieSourceSpiritTop;
	public TeamMemberItemController newbieTargetSpiritTop;
	public GameObject newbieTips503;
	public GameObject newbieTips503Btn;
	public UILabel newbieTips503Text1;
	public UILabel newbieTips503Text2;
	public GameObject newbieTips504;
	public GameObject newbieTips504Btn;
	public UI2DSprite notNewbieSourceSpirit;
	/// <summary>
	/// Set when the newbie tip starts the first enhancement. It later chooses the follow-up owl
	/// dialog and the info panel opened with all flags false.
	/// </summary>
	bool isFirstTimeEnhance = false;
	#endregion

	public EnhanceInfoController enhanceInfoController;
	/// <summary>
	/// The main spirit's level and exp captured when the request is sent, plus the exp the
	/// selection was shown to give; the result panel animates from these.
	/// </summary>
	int oldExp;
	int oldLv;
	int gainExp;

	// Use this for initialization
	void Awake () {
		if(audioController == null) {
			audioController = GameObject.Find("NewAudioController").GetComponent<NewAudioController>();
		}
	}

	/// <summary>
	/// Rebuilds the screen from scratch: destroys the old main and material items, resets the
	/// labels, then refills the main slot from lastEnhanceSpirit if it is set. It runs when the
	/// screen opens and again after each enhancement result.
	/// </summary>
	public void Init() {
		MenuButtonsController.SetInforPanelActive (false);
		topPanelController.gameObject.SetActive (true);
		centerPanelController.SetActive (true);
		Singleton<AndroidBackManager>.Instance.AddObject (topPanelController.gameObject);

		if (mainSpirit != null) {
			Destroy(mainSpirit.gameObject);
			mainSpirit = null;
		}

		if (materialList != null && materialList.Count > 0) {
			for(int i = materialList.Count - 1; i >= 0; i--)
			{
				Destroy(materialList[i].gameObject);
			}
		}
		materialList = new List<MaterialItemController> ();
		ResetMaterialExpAndCoin ();
		
		ButtonControl.AddEventListenerComponent (startEnhanceButton.gameObject, OnEnhanceButtonClick);
		
		// poolIds and mainPoolId must be reset before AddMaterial runs; resetting mainPoolId to -1
		// afterwards would overwrite the pool id AddMaterial just stored.
		poolIds = new List<int> ();
		mainPoolId = -1;
		
		if (lastEnhanceSpirit != null) {
			AddMaterial (lastEnhanceSpirit);
		}
		
		// The pool controller calls back into AddMaterial and RemoveMaterial when the player taps
		// entries.
		poolController.Init (AddMaterial, RemoveMaterial);
		poolController.UpdateAllEnhanceState (poolIds, mainPoolId);
	}

	/// <summary>
	/// The owl dialog appears only while the enhancement newbie flag is off; the tip button
	/// listener is attached either way.
	/// </summary>
	public void OwlDialog502Start() {
		NewbieFlagManager.LoadFlag ();

		// 如果 material 強化區 沒有強化過
		if(!NewbieFlagManager.GetFlag(NewbieFlagManager.FlagType.Enhance)) {
			OwlDialogControl dialogControl = Singleton<ResourceLoadManager>.Instance.GetInst<OwlDialogControl>(this.gameObject, ResourcePreb.OwlDialog);
			dialogControl.AddString("先選擇想要「強化」的精靈，\n再選擇被吸收的素材精靈。\n要注意強化後素材精靈會不見去，\n並扣取所需的金幣，\n請大人一定要看仔細！", OwlDialogControl.Type.Hello2);
			dialogControl.SetCallBack(OnDialog502End);
		}
		ButtonControl.AddEventListenerComponent(newbieTips502Btn, OnNewbieTips502BtnClick);
	}

	/// <summary>
	/// The first AddMaterial fills the empty main slot, so spirit index 0 becomes the main and
	/// index 3 its material. The three downloads fill the tip panel images asynchronously.
	/// </summary>
	void OnDialog502End() {
		Singleton<ResourceLoadManager>.Instance.DestroyUI (ResourcePreb.OwlDialog);

		int deckId = GlobalObjects.GetPlayer().deck_id;

		int materialIndex = 0;
		int sourceIndex = 3;
		int notNewbieIndex = 6;

		AddMaterial (GlobalObjects.GetPlayer ().spiritsArray [materialIndex]);
		AddMaterial (GlobalObjects.GetPlayer ().spiritsArray [sourceIndex]);

		DownloadFileComponent downFile = new DownloadFileComponent();

		downFile.DownloadMASprite(null, GlobalObjects.GetPlayer().spiritsArray[sourceIndex].id, Spirit.SpriteType.Small,
		                          (Sprite r) => 
		                          { 
			newbieSourceSpirit.sprite2D = r; 
		});
		
		downFile.DownloadMASprite(null, GlobalObjects.GetPlayer().spiritsArray[sourceIndex].id, Spirit.SpriteType.Small,
		                          (Sprite r) => 
		                          { 
			newbieSourceSpiritTop.sprite2D = r; 
		});
		
		downFile.DownloadMASprite(null, GlobalObjects.GetPlayer().spiritsArray[notNewbieIndex].id, Spirit.SpriteType.Small,
		                          (Sprite r) => 
		                          { 
			notNewbieSourceSpirit.sprite2D = r; 
		});
		newbieTargetSpiritTop.Init(GlobalObjects.GetPlayer().spiritsArray[materialIndex]);

		newbieTips502.SetActive (true);
	}
	
	/// <summary>
	/// Starts the enhancement directly from the tip, then marks the tutorial flag on and saves it
	/// so the dialog does not appear again.
	/// </summary>
	void OnNewbieTips502BtnClick(GameObject go) {
		newbieTips502.SetActive (false);
		OnEnhanceButtonClick (go);
		isFirstTimeEnhance = true;
		NewbieFlagManager.SetFlagOn (NewbieFlagManager.FlagType.Enhance);
		NewbieFlagManager.SaveFlag ();
	}

	void OnNewbieTips503BtnClick(GameObject go) {
		spiritInforPanelController.OnEscButtonClick (this.gameObject);
		newbieTips503.SetActive (false);
		newbieTips504.SetActive (true);
		ButtonControl.AddEventListenerComponent (newbieTips504Btn, OnNewbieTips504BtnClick);
	}
	
	void OnNewbieTips504BtnClick(GameObject go) {
		newbieTips504.SetActive (false);
		topPanelController.OnBackButtonClick (null);
	}

	/// <summary>
	/// State for an empty main slot: zero totals, the player's current coin, a hidden level label
	/// and a disabled start button.
	/// </summary>
	void ResetMaterialExpAndCoin() {
		gainExpLabel.text = "0";
		requireCoinLabel.text = "0";
		nowCoinLabel.text = GlobalObjects.GetPlayer ().coin.ToString ();
		lvLabel.gameObject.SetActive (false);
		startEnhanceButton.isEnabled = false;
		requireCoinLabel.applyGradient = false;
	}

	/// <summary>
	/// The main slot is filled first, and every later spirit goes to the material table until eight
	/// are held. After that it returns false and adds nothing. It returns true whenever an item was
	/// created.
	/// </summary>
	public bool AddMaterial(MySpirit spirit) {
		if (mainSpirit == null) {
			// Add main item
			TeamMemberItemController newSpirit = NGUITools.AddChild(mainItemContainer, mainItemPrefab).GetComponent<TeamMemberItemController>();
			newSpirit.Init(spirit, RemoveMaterial, spiritInforPanelController);
			mainSpirit = newSpirit;
			mainPoolId = spirit.pool_id;
			lvLabel.gameObject.SetActive(true);
			UpdateMaterialExpAndCoin();
			poolController.UpdateAllEnhanceState(poolIds, mainPoolId);
			return true;
		} else {
			// Add material
			if (materialList.Count < 8) {
				MaterialItemController newSpirit = NGUITools.AddChild(materialTable.gameObject, materialPrefab).GetComponent<MaterialItemController>();
				newSpirit.Init(spirit, RemoveMaterial, spiritInforPanelController);
				materialList.Add(newSpirit);
				poolIds.Add(spirit.pool_id);
				materialTable.repositionNow = true;
				UpdateMaterialExpAndCoin();
				poolController.UpdateAllEnhanceState(poolIds, mainPoolId);
				return true;
			} else {
				return false;
			}
		}
	}

	/// <summary>
	/// Looks up the pool id in the main slot before the materials. Clearing the main slot keeps the
	/// materials but resets the totals and disables the button. Returns false when no item has the
	/// id.
	/// </summary>
	public bool RemoveMaterial(int pool_id) {
		if (mainSpirit != null && mainSpirit.GetSpiritData().pool_id == pool_id) {
			Destroy(mainSpirit.gameObject);
			mainSpirit = null;
			mainPoolId = -1;
			ResetMaterialExpAndCoin();
			poolController.UpdateAllEnhanceState(poolIds, mainPoolId);
			return true;
		} else {
			for(int i = 0 ; i < materialList.Count ; i ++) {
				if (materialList[i].GetSpiritData().pool_id == pool_id) {
					Destroy(materialList[i].gameObject);
					materialList.RemoveAt(i);
					poolIds.RemoveAt(i);
					materialTable.repositionNow = true;
					UpdateMaterialExpAndCoin();
					poolController.UpdateAllEnhanceState(poolIds, mainPoolId);
					return true;
				}
			}
			return false;
		}
	}
	
	/// <summary>
	/// Recomputes the gained exp, the coin cost, the level preview and the button state. It does
	/// nothing while the main slot is empty.
	/// </summary>
	void UpdateMaterialExpAndCoin() {
		if (mainSpirit != null) {
			Spirit.Type mainSpiritType = mainSpirit.GetSpiritData().type;

			gainExp = 0;
			int cost = 0;
			for(int i = 0 ; i < materialList.Count ; i ++) {
				MySpirit spirit = materialList[i].GetSpiritData();
				// Each material gives feed_exp plus feed_exp_diff for each level above 1. On a
				// type match with the main spirit this is multiplied by 1.25 and rounded away from
				// zero. Example: feed_exp 100, diff 10, level 5 gives 140, or 175 on a match.
				if (spirit.type == mainSpiritType) {
					gainExp +=(int)Math.Round((double) ((spirit.feed_exp + spirit.feed_exp_diff * (spirit.lv - 1)) * 1.25f), MidpointRounding.AwayFromZero);
				} else {
					gainExp += spirit.feed_exp + spirit.feed_exp_diff * (spirit.lv - 1);
				}

				// The cost term depends only on the main spirit but is added once per material:
				// level times rank factor times (deck_cost + 30), rounded up. Ranks not listed
				// keep factor 1. Example: level 10, rank B (1.5), deck_cost 10 gives 600 per
				// material, so 1800 for three.
				Spirit.Rank rank = mainSpirit.GetSpiritData().rank;
				float mag = 1.0f;
				switch(rank) {
				case Spirit.Rank.B:
					mag = 1.5f;
					break;
				case Spirit.Rank.Bp:
					mag = 2.0f;
					break;
				case Spirit.Rank.A:
					mag = 3.0f;
					break;
				case Spirit.Rank.Ap:
					mag = 8.0f;
					break;
				case Spirit.Rank.S:
					mag = 14.0f;
					break;
				case Spirit.Rank.Sp:
					mag = 16.0f;
					break;
				}

				cost += Mathf.CeilToInt(mainSpirit.GetSpiritData().lv * mag * (mainSpirit.GetSpiritData().deck_cost + 30));
			}
			gainExpLabel.text = gainExp.ToString();
			requireCoinLabel.text = cost.ToString();
			// The gradient on the cost label marks that the player's coin is short.
			if (GlobalObjects.GetPlayer().coin >= cost) {
				requireCoinLabel.applyGradient = false;
			} else {
				requireCoinLabel.applyGradient = true;
			}
			string newLv = string.Empty;
			string aftLv = string.Empty;
			// The level cap is the rank's integer value times 10.
			if (mainSpirit.GetSpiritData().lv == (int)mainSpirit.GetSpiritData().rank * 10) {
				newLv = "Max";
				aftLv = "Max";
			} else {
				newLv = mainSpirit.GetSpiritData().lv.ToString();
				int tempLv = mainSpirit.GetSpiritData().lv;
				// This loop has an empty body. It steps tempLv up while the running total exp
				// reaches that level's threshold, stopping at the cap, so the thresholds are
				// compared against the total rather than against leftover exp.
				for(int exp = mainSpirit.GetSpiritData().exp + gainExp ; exp >= GlobalObjects.GetSpiritLvUpExp(tempLv)
				    && tempLv < (int)mainSpirit.GetSpiritData().rank * 10; tempLv ++) {
				}
				if (tempLv >= (int)mainSpirit.GetSpiritData().rank * 10) {
					aftLv = "Max";
				} else {
					aftLv = tempLv.ToString();
				}
			}
			lvLabel.text = "[FFE9BC]" + newLv + "->" + aftLv + "[-]";
			
			// Enabled only when the main spirit is below its cap, at least one material is held
			// and the coin covers the cost.
			if (mainSpirit != null &&
			    mainSpirit.GetSpiritData().lv < (int)mainSpirit.GetSpiritData().rank * 10 &&
			    materialList.Count > 0 &&
			    GlobalObjects.GetPlayer().coin >= cost) {
				startEnhanceButton.isEnabled = true;
			} else {
				startEnhanceButton.isEnabled = false;
			}

			// Any recompute with a capped main spirit, including the moment it is added, shows
			// this alert.
			if(newLv == "Max")
			{
				Singleton<DialogManager>.Instance.ShowAlertDialog(string.Empty, "此精靈等級已滿，不用再強化，可嘗試去進化。", "確定", null);
			}
		}
	}

	/// <summary>
	/// Asks for confirmation when any material's rank value is above 2; otherwise the request is
	/// sent straight away.
	/// </summary>
	void OnEnhanceButtonClick(GameObject go) {
		requireCoinLabel.applyGradient = false;

		bool isWarn = false;
		for(int i = 0 ; i < materialList.Count ; i ++) {
			if ((int)(materialList[i].GetSpiritData().rank) > 2) {
				isWarn = true;
				break;
			}
		}
		if (isWarn) {
			Singleton<DialogManager>.Instance.ShowConfirmDialog(string.Empty, "您有B等級以上卡片作為強化素材，是否確定強化？", "確定", "取消",
			                                                    () => { StartEnhance(); }, null);
		} else {
			StartEnhance();
		}
	}

	/// <summary>
	/// Sends the material and main pool ids to the server, then records the main spirit's current
	/// level and exp for the result panel; the callbacks run later.
	/// </summary>
	void StartEnhance() {
		LogUtil.Info ("StartEnhance");
		List<int> materialPoolIds = new List<int> ();
		for(int i = 0 ; i < materialList.Count ; i ++) {
			materialPoolIds.Add(materialList[i].GetSpiritData().pool_id);
		}
		CardEnhAPI api = new CardEnhAPI(GlobalObjects.GetSessionKey(), materialPoolIds, mainSpirit.GetSpiritData().pool_id);
		api.SetCallBack(OnCardEnhAPIComplete, OnCardEnhAPIError);
		api.Start();

		oldLv = mainSpirit.GetSpiritData().lv;
		oldExp = mainSpirit.GetSpiritData().exp;
	}

	/// <summary>
	/// Follow-up tip after the first enhancement, showing the number and name of spirit index 0.
	/// </summary>
	void OnDialog503End() {
		Singleton<ResourceLoadManager>.Instance.DestroyUI (ResourcePreb.OwlDialog);
		
		newbieTips503.SetActive(true);
		ButtonControl.AddEventListenerComponent (newbieTips503Btn, OnNewbieTips503BtnClick);
		newbieTips503Text1.text = "NO." + GlobalObjects.GetPlayer ().spiritsArray [0].no.ToString ();
		newbieTips503Text2.text = GlobalObjects.GetPlayer ().spiritsArray [0].name;
	}


	/// <summary>
	/// Handles a successful enhancement: logs the analytics event, swaps in the server's card list
	/// and coin, then plays the animation with the consumed materials. The material ids and the
	/// main pool id are captured first because the Init inside the animation callback destroys the
	/// current items.
	/// </summary>
	void OnCardEnhAPIComplete(APIBase api) {
		LogUtil.Info ("OnCardEnhAPIComplete");
		//强化结果事件
		EventProperties paramMap = new EventProperties();
		paramMap.AddProperty("time", DateTimeUtil.GetNowTimestamp().ToString());
		AnalyticsManager.TrackEvent("result_Enhance", paramMap);

		if (isFirstTimeEnhance) {
			OwlDialogControl dialogControl = Singleton<ResourceLoadManager>.Instance.GetInst<OwlDialogControl>(this.gameObject, ResourcePreb.OwlDialog);
			dialogControl.AddString("精靈變得更強了！\n請大人有閒就來強化精靈兼清包包喔！", OwlDialogControl.Type.Hello1);
			dialogControl.SetCallBack(OnDialog503End);
		}

		List<int> expIds = new List<int> ();
		for(int i = 0 ; i < materialList.Count ; i ++) {
			expIds.Add(materialList[i].GetSpiritData().id);
		}
		int oldMainSpiritPoolId = mainSpirit.GetSpiritData().pool_id;

		// A null list leaves the local spirit list unchanged.
		List<MySpirit> newSpiritList = ((CardEnhAPI) api).GetCardList();

		if (null != newSpiritList) 
		{
			GlobalObjects.GetPlayer().spiritsArray = newSpiritList;
			GlobalObjects.GetPlayer().deckData.UpdateDeckList();
		}

		MySpirit enhSpirit = GlobalObjects.GetPlayer().spiritsArray.Find(s => s.pool_id == mainSpirit.GetSpiritData().pool_id);
		// Only a spirit below its cap is kept, so the next Init refills the main slot with it; a
		// capped spirit leaves the slot empty.
		if(enhSpirit.lv < (int)enhSpirit.rank * 10)
		{
			lastEnhanceSpirit = enhSpirit;
		}
		else
		{
			lastEnhanceSpirit = null;
		}
		GlobalObjects.GetPlayer().coin = ((CardEnhAPI) api).GetCoin();



		topPanelController.gameObject.SetActive (false);
		centerPanelController.SetActive (false);
		enhObjectController.gameObject.SetActive (true);

		audioController.PlayMySE(NewAudioController.SE.FriendCardJoin, 0, false);
		MenuButtonsController.SetMainOptionPanelActive(false);

		// Runs once the animation ends or is tapped. It shows the before/after panel, rebuilds the
		// screen and opens the info panel for the enhanced spirit, passing all flags false on the
		// first-time path.
		enhObjectController.Init (mainSpirit.GetSpiritData (), expIds, delegate() {
			enhanceInfoController.Init (mainSpirit.GetSpiritData (), oldLv, oldExp, gainExp);
			MenuButtonsController.SetMenuButtonActive(true);
			Init();
			if (isFirstTimeEnhance) {
				spiritInforPanelController.Init(GlobalObjects.GetPlayer().spiritsArray.Find(s => s.pool_id == oldMainSpiritPoolId), false, false, false);
			} else {
				spiritInforPanelController.Init(GlobalObjects.GetPlayer().spiritsArray.Find(s => s.pool_id == oldMainSpiritPoolId), true, true, true);
			}
			enhObjectController.gameObject.SetActive(false);
		});
	}
	
	/// <summary>
	/// Errors are only logged, and the selection stays as it was.
	/// </summary>
	void OnCardEnhAPIError(APIBase api, int status, string message) {
		LogUtil.Info ("Error: " + message);
	}
}

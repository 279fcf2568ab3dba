/*
 * Drives the evolution screen: one spirit is picked from the pool as the main item, its required
 * materials are matched against the player's owned spirits, and the coin cost is shown. Init hands
 * AddCard and RemoveCard to the pool controller, and every change to the selection sends the
 * chosen pool ids back through UpdateAllEvolveState. The start button checks level, materials and
 * coin, then sends the pool ids to CardEvoAPI. On success the player's spirits and coin are
 * replaced, and EvolveObjectController plays the animation; its callback calls Init again to
 * rebuild the screen.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class EvolveController : MonoBehaviour {
	public GameObject materialPrefab;
	public GameObject mainItemPrefab;
	public UITable materialTable;
	public GameObject mainItemContainer;
	public PoolController poolController;
	public UILabel requireCoinLabel;
	public UILabel nowCoinLabel;
	public UIButton startEvolveButton;
	public SpiritInforPanelController spiritInforPanelController;
	public EvolveObjectController evoObjectController;
	public GameObject topPanelController;
	public GameObject centerPanelController;

	/// <summary>
	/// Material slots under materialTable, in the order of the main spirit's evo_material list;
	/// rebuilt on every Init and whenever the main item is removed.
	/// </summary>
	private List<MaterialItemController> materialList;
	private TeamMemberItemController mainSpirit;
	/// <summary>
	/// Absolute pool ids of owned spirits claimed as materials, passed with mainPoolId so the pool
	/// can mark them; materials the player does not own add nothing here.
	/// </summary>
	private List<int> poolIds;
	/// <summary>
	/// -1 means no main spirit is selected.
	/// </summary>
	private int mainPoolId;
	/// <summary>
	/// Cleared once any material is missing, in a deck or a favourite; only read when the start
	/// button is clicked.
	/// </summary>
	private bool isEvolvable;
	private UISprite startButtonSprite;
	/// <summary>
	/// Copy of the player's spirits sorted by level descending, searched by GetMateialPoolId.
	/// </summary>
	private List<MySpirit> cardList;

	public GameObject newbieTips1602;
	public GameObject newbieTips1602Btn;
	public UI2DSprite newbieSourceSpirit1;
	public UI2DSprite newbieSourceSpirit2;
	public UI2DSprite newbieTargetSpirit;
	public UI2DSprite newbieSourceSpiritTop1;
	public UI2DSprite newbieSourceSpiritTop2;
	public TeamMemberItemController newbieTargetSpiritTop;

	/// <summary>
	/// Resets the screen to an empty selection, destroying main and material items left from an
	/// earlier pass; it also runs after each finished evolution so the screen reflects the new
	/// spirit list.
	/// </summary>
	public void Init() {
		MenuButtonsController.SetInforPanelActive(false);
		topPanelController.SetActive(true);
		centerPanelController.SetActive(true);

		Singleton<AndroidBackManager>.Instance.AddObject(topPanelController);

		evoObjectController.gameObject.SetActive(false);
        
		if (mainSpirit != null) {
			Destroy(mainSpirit.gameObject);
			mainSpirit = null;
		}
        
		if(materialList != null && materialList.Count > 0) {
			for(int i = materialList.Count -1; i >= 0; i--) {
				Destroy(materialList[i].gameObject);
			}
		}
        
		materialList = new List<MaterialItemController>();

		ResetCoin();

		ButtonControl.AddEventListenerComponent(startEvolveButton.gameObject, OnEvolveButtonClick);

		startButtonSprite = startEvolveButton.GetComponent<UISprite>();

		// A separate list, so sorting leaves the order of spiritsArray untouched.
		cardList = new List<MySpirit>();
		for(int i = 0; i < GlobalObjects.GetPlayer ().spiritsArray.Count; i++){
			cardList.Add(GlobalObjects.GetPlayer ().spiritsArray[i]);
		}

		// Descending by level, e.g. levels 5, 30, 20 become 30, 20, 5; equal levels may end in any
		// order because List.Sort is not stable.
		cardList.Sort(delegate(MySpirit x, MySpirit y) {
			if (x.lv > y.lv) {
				return -1;
			} else if (x.lv < y.lv) {
				return 1;
			} else {
				return 0;
			}
		});

		poolIds = new List<int>();
		mainPoolId = -1;

		// The pool calls back into AddCard and RemoveCard when the player taps spirits.
		poolController.Init(AddCard, RemoveCard);
		poolController.UpdateAllEvolveState(poolIds, mainPoolId);
	}

	/// <summary>
	/// Shows the tutorial dialog only while the EvolutionMenu flag is off; the tips button listener
	/// is attached either way.
	/// </summary>
	public void OwlDialog1502Start() {
		NewbieFlagManager.LoadFlag ();

		if (!NewbieFlagManager.GetFlag (NewbieFlagManager.FlagType.EvolutionMenu)) {
			OwlDialogControl owlDialogControl = Singleton<ResourceLoadManager>.Instance.GetInst<OwlDialogControl> (
				                                   this.gameObject, ResourcePreb.OwlDialog);

			owlDialogControl.AddString ("先選擇想要「進化」的精靈，\n" +
				"上面會自動顯示需要的素材精靈。\n" +
				"要注意進化後素材精靈會不見去，\n" +
				"並扣取所需的金幣，\n" +
				"請大人一定要看仔細！", OwlDialogControl.Type.Idle3);
			
			owlDialogControl.SetCallBack (OnDialog1602End);
		}

		ButtonControl.AddEventListenerComponent(newbieTips1602Btn, OnNewbieTips1602BtnClick);
	}

	/// <summary>
	/// Fills the tutorial tips with sprites for fixed entries of spiritsArray and selects entry 8
	/// as the main spirit through AddCard, so the array must hold at least nine spirits here.
	/// </summary>
	private void OnDialog1602End () {
		Singleton<ResourceLoadManager>.Instance.DestroyUI (ResourcePreb.OwlDialog);
		newbieTips1602.SetActive (true);

		DownloadFileComponent download = new DownloadFileComponent ();
		download.DownloadMASprite (null, GlobalObjects.GetPlayer().spiritsArray[7].id,
			Spirit.SpriteType.Small, delegate(Sprite resultSprite) {
				newbieSourceSpirit1.sprite2D = resultSprite;
			});

		download.DownloadMASprite (null, GlobalObjects.GetPlayer().spiritsArray[6].id,
			Spirit.SpriteType.Small, delegate(Sprite resultSprite) {
				newbieSourceSpirit2.sprite2D = resultSprite;
			});

		download.DownloadMASprite (null, GlobalObjects.GetPlayer().spiritsArray[7].id,
			Spirit.SpriteType.Small, delegate(Sprite resultSprite) {
				newbieSourceSpiritTop1.sprite2D = resultSprite;
			});

		download.DownloadMASprite (null, GlobalObjects.GetPlayer().spiritsArray[6].id,
			Spirit.SpriteType.Small, delegate(Sprite resultSprite) {
				newbieSourceSpiritTop2.sprite2D = resultSprite;
			});
			
		download.DownloadMASprite (null, GlobalObjects.GetPlayer().spiritsArray[8].id,
			Spirit.SpriteType.Small, delegate(Sprite resultSprite) {
				newbieTargetSpirit.sprite2D = resultSprite;
			});
		
		newbieTargetSpiritTop.Init(GlobalObjects.GetPlayer().spiritsArray[8]);

		AddCard (GlobalObjects.GetPlayer ().spiritsArray [8]);
	}

	/// <summary>
	/// Starts the evolution directly, without the checks OnEvolveButtonClick makes, then saves the
	/// flag so the tutorial dialog is not shown again.
	/// </summary>
	private void OnNewbieTips1602BtnClick(GameObject go) {
		newbieTips1602.SetActive (false);
		StartEvolve ();

		NewbieFlagManager.SetFlagOn (NewbieFlagManager.FlagType.EvolutionMenu);
		NewbieFlagManager.SaveFlag ();
	}

	/// <summary>
	/// A disabled button with no gradient is the no-selection state.
	/// </summary>
	private void ResetCoin() {
		requireCoinLabel.text = "0";
		nowCoinLabel.text = GlobalObjects.GetPlayer ().coin.ToString ();

		startEvolveButton.isEnabled = false;
		requireCoinLabel.applyGradient = false;
	}

	/// <summary>
	/// Acts only when no main spirit is set; a second pick returns false and changes nothing. For
	/// each evo_material id it creates a slot. A positive id from GetMateialPoolId is a usable
	/// owned spirit, a negative one is owned but in a deck, and 0 means none is owned, shown as a
	/// placeholder.
	/// </summary>
	public bool AddCard(MySpirit spirit) {
		if(mainSpirit == null) {
			TeamMemberItemController mainItem = NGUITools.AddChild(mainItemContainer, mainItemPrefab).GetComponent<TeamMemberItemController>();
			mainItem.Init(spirit, RemoveCard, spiritInforPanelController);

			mainPoolId = spirit.pool_id;
			mainSpirit = mainItem;

			// Starts true and is cleared by any slot that cannot be consumed.
			isEvolvable = true;

			for(int i = 0; i < spirit.evo_material.Count; i++) {
				MaterialItemController item = NGUITools.AddChild(materialTable.gameObject, materialPrefab).GetComponent<MaterialItemController>();
				MySpirit tempSpirit = null;

				// mainSpirit is already set above, which GetMateialPoolId needs in order to skip
				// the main card itself.
				int tempPoolId = GetMateialPoolId(spirit.evo_material[i]);

				if(tempPoolId != 0) {
					// The sign only encodes the deck state, so Abs recovers the real pool id.
					tempSpirit = new MySpirit( GlobalObjects.GetPlayer().spiritsArray.Find(delegate(MySpirit c) { 
						return c.pool_id == Mathf.Abs(tempPoolId); 
					}));

					item.Init(tempSpirit, null, spiritInforPanelController);

					materialList.Add(item);
					poolIds.Add(Mathf.Abs(tempPoolId));

					// Deck members get a status label; favourites are masked without one.
					if(tempPoolId < 0) {
						isEvolvable = false;
						item.ShowDisableMask(true);
						item.ShowStatusLabel("隊伍");
					} else if(tempSpirit.is_fav) {
						isEvolvable = false;
						item.ShowDisableMask(true);
					} else {
						item.ShowDisableMask(false);
					}
                    
				} else {
					// Not owned: a copy of the catalogue entry is shown for display only, and no
					// pool id is recorded.
					tempSpirit = new MySpirit(GlobalObjects.allCardData.Find(delegate(MySpirit c) {
						return c.id == spirit.evo_material[i];
					}));

					item.Init(tempSpirit, null, spiritInforPanelController);

					materialList.Add(item);
					isEvolvable = false;

					item.ShowDisableMask(true);
				}
			}

			poolController.UpdateAllEvolveState(poolIds, mainPoolId);

			materialTable.repositionNow = true;

			// Must follow the assignment of mainSpirit, because UpdateCoin reads its evo_price.
			UpdateCoin();

			return true;
		}
        
		return false;
	}

	/// <summary>
	/// Null deck slots are skipped; a match in any deck counts.
	/// </summary>
	private bool CheckIsInDeck(int pool_id) {
		for(int i = 0; i < GlobalObjects.GetPlayer ().deckData.deckList.Count ; i++) {
			List<MySpirit> tempList = GlobalObjects.GetPlayer ().deckData.deckList[i];

			for(int j = 0; j < tempList.Count; j++) {
				MySpirit tempSpirit = tempList[j];
				if(tempSpirit == null) continue;
            
				if(pool_id == tempSpirit.pool_id) {
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Picks an owned copy of material_id. Copies already used as a material or as the main are
	/// dropped. Scanning from the end of the level-sorted cardList tries the lowest levels first
	/// and returns the first copy that is neither in a deck nor a favourite. Otherwise the
	/// remaining copies are checked in order: a deck member returns its pool id negated, and a
	/// favourite returns it unchanged. Example: copies at level 30 (deck) and 5 (favourite) give
	/// the level-30 pool id negated. Returns 0 when no copy remains.
	/// </summary>
	private int GetMateialPoolId(int material_id) {
		List<MySpirit> tList = cardList.FindAll(delegate(MySpirit c) {
			return c.id == material_id;
		});

		for(int i = tList.Count -1; i >= 0; i--) {
			MySpirit temp = tList[i];

			if(materialList.Find(delegate(MaterialItemController m) {
				return m.GetSpiritData().pool_id == temp.pool_id;
			}) != null || mainSpirit.GetSpiritData().pool_id == temp.pool_id) {
				tList.RemoveAt(i);
				continue;
			}

			if(!CheckIsInDeck(temp.pool_id) && !temp.is_fav) {
				return temp.pool_id;
			}
		}

		for(int i = 0; i < tList.Count; i++) {
			MySpirit temp = tList[i];

			if(CheckIsInDeck(temp.pool_id)) {
				return -1 * temp.pool_id;
			}

			if(temp.is_fav) {
				return temp.pool_id;
			}
		}

		return 0;
	}

	/// <summary>
	/// Only the main spirit can be removed; any other pool id returns false. Removing it also
	/// clears every material slot and the claimed pool ids, since they depend on the main spirit.
	/// </summary>
	public bool RemoveCard(int pool_id) {
		if(mainSpirit != null && mainSpirit.GetSpiritData().pool_id == pool_id) {
			Destroy(mainSpirit.gameObject);
			mainSpirit = null;

			ResetCoin();
            
			for(int i = 0; i < materialList.Count; i++) {
				Destroy(materialList[i].gameObject);
			}

			materialList = new List<MaterialItemController>();

			mainPoolId = -1;
			poolIds = new List<int>();
			poolController.UpdateAllEvolveState(poolIds, mainPoolId);

			return true;	
		}

		return false;
	}

	/// <summary>
	/// The gradient marks a coin shortfall, yet the button is enabled anyway; the coin check is
	/// repeated on click.
	/// </summary>
	void UpdateCoin() {
		int needCoin = mainSpirit.GetSpiritData().evo_price;

		requireCoinLabel.text = needCoin.ToString();

		if(GlobalObjects.GetPlayer().coin >= needCoin) {
			requireCoinLabel.applyGradient = false;

		} else {
			requireCoinLabel.applyGradient = true;

		}

		startEvolveButton.isEnabled = true;
	}

	private void ShowEvolveAlert() {
		Singleton<DialogManager>.Instance.ShowAlertDialog("無法進化", 
		                                                  "若精靈等級還沒滿級、還未擁有所需素材、金幣不足、所需素材在隊伍中或被設為最愛，" +
		                                                  "都無法進行進化喔！", "確定", null);
	}

	/// <summary>
	/// Evolution needs the main spirit at max level, which is rank times ten (rank 3 needs level
	/// 30), every material usable and enough coin; otherwise an alert lists these reasons.
	/// </summary>
	private void OnEvolveButtonClick(GameObject go) {
		int needCoin = mainSpirit.GetSpiritData().evo_price;

		if(mainSpirit != null && mainSpirit.GetSpiritData().lv == (int)(mainSpirit.GetSpiritData().rank)*10 && isEvolvable &&
		   GlobalObjects.GetPlayer().coin >= needCoin) {
			StartEvolve();
		} else {
			ShowEvolveAlert();
		}
	}

	/// <summary>
	/// Collects the pool id of every material slot and sends them with the main spirit's pool id;
	/// the reply arrives in OnCardEvoAPIComplete or OnCardEvoAPIError.
	/// </summary>
	private void StartEvolve() {
		List<int> poolIdsInt = new List<int>();

		for(int i = 0; i < materialList.Count; i++) {
			poolIdsInt.Add(materialList[i].GetSpiritData().pool_id);
		}

		CardEvoAPI api = new CardEvoAPI (GlobalObjects.GetSessionKey(), poolIdsInt, mainSpirit.GetSpiritData().pool_id);
		api.SetCallBack (OnCardEvoAPIComplete, OnCardEvoAPIError);
		api.Start ();
	}

	private void OnCardEvoAPIComplete(APIBase api) {
		EventProperties properties = new EventProperties ();
		requireCoinLabel.applyGradient = false;
		properties.AddProperty ("time", DateTimeUtil.GetNowTimestamp ().ToString());
		AnalyticsManager.TrackEvent ("result_Evolve", properties);

		// Read before spiritsArray is replaced, so the evolved spirit can be found by this pool id
		// after Init has rebuilt the screen.
		int oldMainSpiritPoolId = mainSpirit.GetSpiritData().pool_id;

		List<MySpirit> result = ((CardEvoAPI)api).GetCardList ();
        
		// A null card list leaves the old spirits and decks in place; the coin is updated either
		// way.
		if (result != null) {
			GlobalObjects.GetPlayer ().spiritsArray = result;
			GlobalObjects.GetPlayer().deckData.UpdateDeckList();
		}

		GlobalObjects.GetPlayer ().coin = ((CardEvoAPI)api).GetCoin ();

		topPanelController.SetActive(false);
		centerPanelController.SetActive(false);
		evoObjectController.gameObject.SetActive(true);

		MenuButtonsController.SetMainOptionPanelActive(false);

		// The callback restores the panels through Init, then opens the info panel on the entry
		// with the pre-evolution pool id in the refreshed array.
		evoObjectController.Init(mainSpirit.GetSpiritData(), delegate() {
			MenuButtonsController.SetMainOptionPanelActive(true);
			Init();

			spiritInforPanelController.Init(GlobalObjects.GetPlayer().spiritsArray.Find(delegate(MySpirit s) {
				return s.pool_id == oldMainSpiritPoolId;
			}), true, true, true);

			evoObjectController.gameObject.SetActive(false);
		});
	}

	/// <summary>
	/// Only logs; the selection and labels stay as they were.
	/// </summary>
	private void OnCardEvoAPIError(APIBase api, int status, string message) {
        
		LogUtil.Info("Error: " + message);
	}
}

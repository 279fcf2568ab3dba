/*
 * Draws one card slot in a scrolling spirit grid and reuses it across a whole list of spirits.
 * nowSpiritFlag picks which entry the slot shows, while per-entry state, in-deck flags and
 * downloaded sprites live in parallel lists indexed the same way. When the slot leaves the drag
 * trigger it steps the index up or down and redraws through ResetData, which sets the label,
 * masks, grid position and image. Clicks and long presses act on the current entry according to
 * its State, calling the add or remove delegates, the seal unlock UI or the info panel. The
 * Reset*State methods recompute every entry's state for the deck, enhance, evolve and sell
 * screens.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/**
 * 精靈物件
 * */
public class SpiritItemController : MonoBehaviour {
	public UI2DSprite cardSprite;
	public UISprite frameSprite; 

	public GameObject selectedMask; 
	
	public GameObject disableMask;
	public GameObject sealLock;
	public UILabel inforLabel;
	public UILabel statusLabel;
	public GameObject favSprite;
	public GameObject newSprite;
	public GameObject evoSprite;
	public UISprite rankSprite;
	public UISprite friendCompleteMask;

	private NewAudioController audioController;

    /// <summary>
    /// spiritsData, state, isInDeck and spiritSprites are parallel lists: index i in each refers to
    /// the same spirit, and all are sized in Init from spiritsData.Count.
    /// </summary>
    private List<MySpirit> spiritsData;
	private List<State> state;
	private InforType infor;
	private List<bool> isInDeck;
    
	private Sprite[] spiritSprites;

	/// <summary>
	/// Index of the entry this slot currently displays; Init and OnTriggerExit keep it between 0
	/// and Count - 1.
	/// </summary>
	private int nowSpiritFlag;
    /// <summary>
    /// Grid cell number for each entry, indexed like spiritsData and turned into a position by
    /// ResetPosition.
    /// </summary>
    private List<int> order;
    private Vector3 globalPos;

    public delegate bool AddSpiritDelegate(MySpirit spirit);
    private AddSpiritDelegate addSpiritDelegate;
    /// <summary>
    /// OnClick passes the spirit's pool_id to this delegate, not a list index, and ignores the
    /// return value.
    /// </summary>
    public delegate bool RemoveSpiritDelegate(int i);
    private RemoveSpiritDelegate removeSpiritDelegate;
    public enum State {
        Disable,
        Idle,
        Selected,
        Selected_Main,
        Seal,
        Selected_Seal,
		Sell_Seal
    }
    public enum InforType {
        Lv, Atk, Hp, DC
    }

	void Awake() {
		if (audioController == null) {
			// Finds the audio controller by object name, so the scene must contain an object named
			// NewAudioController carrying that component.
			audioController = GameObject.Find("NewAudioController").GetComponent<NewAudioController>();
		}
	}

	void OnEnable() {
		// Redraws on reactivation, but only once Init has supplied data.
		if (spiritsData != null) {
			ResetData();
		}
	}
    
    /// <summary>
    /// Optional references replace the stored ones only when non-null, so a later call with nulls
    /// keeps earlier delegates and controllers. Every state starts Idle, locked spirits then become
    /// Seal, in-deck flags are computed from the player's decks, and the slot is drawn.
    /// nowSpiritFlag survives unless it no longer fits the new list: index 7 with a list of 5
    /// resets to 0. spiritSprites is recreated, so images download again. order needs an entry for
    /// every index.
    /// </summary>
    public void Init(List<MySpirit> spiritsData, List<int> order, InforType infor, 
                     AddSpiritDelegate addSpiritDelegate = null, 
                     RemoveSpiritDelegate removeSpiritDelegate = null, 
                     SpiritInforPanelController spiritInforPanelController = null,
                     PoolController poolController = null,
					 SealUnLockUIController sealUnlockController = null)
    {
        if (addSpiritDelegate != null) {
            this.addSpiritDelegate = addSpiritDelegate;
        }
        if (removeSpiritDelegate != null) {
            this.removeSpiritDelegate = removeSpiritDelegate;
        }
        if (spiritInforPanelController != null) {
            this.spiritInforPanelController = spiritInforPanelController;
        }
        if (poolController != null) {
            this.poolController = poolController;
        }
		if (sealUnlockController != null) {
            this.sealUnlockController = sealUnlockController;
        }
       
        spiritSprites = new Sprite[spiritsData.Count];
        this.spiritsData = spiritsData;
        if (nowSpiritFlag >= spiritsData.Count) {
            nowSpiritFlag = 0;
        }
        this.order = order;
		this.infor = infor;
		
		state = new List<State>(spiritsData.Count);
		for (int i = 0; i < spiritsData.Count; i++) {
			state.Add(State.Idle);
		}

		SetSealState ();
		CheckIsInDeck();
		
		ResetData();
    }

	private void OnTriggerExit(Collider collider) {
		if (collider.gameObject.name == "DragScrollViewPanel") {
			// Estimates the slot's position in the scroll view by adding its own local position to
			// those of its parent and grandparent.
			globalPos = (transform.localPosition + transform.parent.localPosition + transform.parent.parent.localPosition);

			// Leaving the trigger above the center (y > 0) advances to the next entry, otherwise
			// the slot steps back one. Both directions stop at the list ends, so the index stays
			// in range.
			if (globalPos.y > 0) {
				if (nowSpiritFlag < spiritsData.Count - 1) {
					nowSpiritFlag += 1;					
					ResetData();
				}
			} else {
				if (nowSpiritFlag > 0) {
					nowSpiritFlag -= 1;
					ResetData();
				}
			}
		}
	}

	private void ResetData() {
		// Shows the team marker when the entry belongs to any of the player's decks.
		if (isInDeck[nowSpiritFlag] == true) {
			statusLabel.text = "隊伍";
		} else {
			statusLabel.text = string.Empty;
		}
	
		// reset information
		UpdateSpriteInfor(infor);
		UpdateMasks();
		// Moving the slot to its entry's grid cell is what places the reused slot correctly in the
		// grid.
		ResetPosition(order[nowSpiritFlag]);
		LoadSprite();
	}
	
	// Load sprite
	public void LoadSprite() {
		// The image is cleared and the frame defaults to the one used for Fire before the element
		// switch. A rank outside the listed cases keeps the previous rank icon.
		cardSprite.sprite2D = null;
		frameSprite.spriteName = "spirits_frame_07";
		
		switch (spiritsData[nowSpiritFlag].type) {
		case Spirit.Type.Fire:
			frameSprite.spriteName = "spirits_frame_07";
			break;
		case Spirit.Type.Thunder:
			frameSprite.spriteName = "spirits_frame_08";
			break;
		case Spirit.Type.Water:
			frameSprite.spriteName = "spirits_frame_09";
			break;
		}

		switch (spiritsData[nowSpiritFlag].rank) {
		case Spirit.Rank.A: rankSprite.spriteName = "spirits_icon_20"; break;
		case Spirit.Rank.Ap: rankSprite.spriteName = "spirits_icon_21"; break;
		case Spirit.Rank.B: rankSprite.spriteName = "spirits_icon_18"; break;
		case Spirit.Rank.Bp: rankSprite.spriteName = "spirits_icon_19"; break;
		case Spirit.Rank.C: rankSprite.spriteName = "spirits_icon_16"; break;
		case Spirit.Rank.Cp: rankSprite.spriteName = "spirits_icon_17"; break;
		case Spirit.Rank.S: rankSprite.spriteName = "spirits_icon_22"; break;
		};
		
		// 小圖片
		if (spiritSprites[nowSpiritFlag] == null) {
			DownloadFileComponent downloadFileComponent = new DownloadFileComponent();		
			// index is captured so the callback stores the sprite for the entry that requested it,
			// even if nowSpiritFlag changes before the download ends. OnSpriteDownload applies the
			// sprite afterwards.
			int index = nowSpiritFlag;
			downloadFileComponent.DownloadMASprite(null, spiritsData[nowSpiritFlag].id, Spirit.SpriteType.Small, (r) => {						
				spiritSprites[index] = r;			
			}, OnSpriteDownload);
		} else {
			cardSprite.sprite2D = spiritSprites[nowSpiritFlag];	
		}
	}
	
	private void OnSpriteDownload(GameObject go, float progress) {
		// Acts only when the truncated progress equals 100, meaning values from 100 up to just
		// below 101, and only while the slot is active, because a coroutine cannot start on an
		// inactive object.
		if ((int)progress == 100 && this.gameObject.activeInHierarchy == true) {
			// AddSprite與creating Sprite不同order的問題，需要等下個frame, 不確定到底是什麼造成這個問題...
			StartCoroutine(SetSpriteNextUpdate());
		}
	}
	
	private IEnumerator SetSpriteNextUpdate() {
		// After one physics step, shows the cached sprite of whichever entry the slot displays at
		// that moment.
		yield return new WaitForFixedUpdate();
		
		if (this.gameObject.activeInHierarchy == true) {
			cardSprite.sprite2D = spiritSprites[nowSpiritFlag];
		}
	}
    
    private void ResetPosition(int order) {
        // Five columns 110 units apart, with rows running downward. For example, order 7 gives
        // column 2, row 1, so the position is (220, -110, 0).
        transform.localPosition = new Vector3(((order % 5) * 110), ((order / 5) * -110), 0);
    }
	
	public void OnClick() {
		LogUtil.Info ("Click " + this.name);

		//播音效
		audioController.PlayMySE(NewAudioController.SE.OK, 0f, false);

		MySpirit spirit = spiritsData[nowSpiritFlag];

        // Selected states remove the spirit by pool_id and Idle adds it. Seal opens the unlock UI,
        // while Sell_Seal adds the spirit on the sell screen and otherwise opens the unlock UI.
        // Disable does nothing.
        switch (state[nowSpiritFlag]) {
            case State.Selected:
            case State.Selected_Main:
			case State.Selected_Seal:
                if (removeSpiritDelegate != null) {
                  removeSpiritDelegate(spirit.pool_id);
                }
                break;
            case State.Idle:
                if (addSpiritDelegate != null) {
                    addSpiritDelegate(spirit);
                }
                break;
			case State.Seal:
				LogUtil.Info("Unlock Seal Page");
				// The unlock UI reads the top and center controllers through
				// spiritInforPanelController, so both it and sealUnlockController must have been
				// passed to Init.
				sealUnlockController.Init(spiritsData[nowSpiritFlag], -1, spiritInforPanelController.topPanelController, spiritInforPanelController.centerPanelController, poolController);
				break;
			case State.Sell_Seal:
				// if it is the sell mode,
				if (poolController.NowSceneType == PoolController.SceneType.Sell) {
					if (addSpiritDelegate != null) {
						addSpiritDelegate(spirit);
					}
				} else {
					LogUtil.Info("Unlock Seal Page");
					sealUnlockController.Init(spiritsData[nowSpiritFlag], -1, spiritInforPanelController.topPanelController, spiritInforPanelController.centerPanelController, poolController);
				}
				break;
            default:
                break;
        }
	}

	/// <summary>
	/// Long-press tracking: OnPress records when the press changed, and Update acts once it has
	/// lasted longer than holdingTime seconds.
	/// </summary>
	private bool isPress = false;
	private float pressStartTime = 0f;
	private float holdingTime = 1f;

	private SpiritInforPanelController spiritInforPanelController;
	private PoolController poolController;
	private SealUnLockUIController sealUnlockController;

	// On ItemSprite Press. (Press the spirit, it show the infor page)
	void OnPress(bool isPress) {
		// A release also resets the time, and setting isPress to false stops Update from firing.
		this.pressStartTime = Time.time;
		this.isPress = isPress;
	}

	void Update() {
		// Waiting holdingTime to execute
		if (!spiritsData[nowSpiritFlag].is_lock && isPress && Time.time - pressStartTime > holdingTime) {
			//播音效
			audioController.PlayMySE(NewAudioController.SE.OK, 0f, false);
			
			// An unlocked spirit opens the info panel, with the favourite button enabled unless
			// the entry is Selected. Clearing isPress makes it open once per press.
			spiritInforPanelController.Init(spiritsData[nowSpiritFlag], state[nowSpiritFlag] != State.Selected, true, true, null);
			this.isPress = false;			
		} // 按住鎖住的精靈的時候
		else if (spiritsData[nowSpiritFlag].is_lock && isPress && Time.time - pressStartTime > holdingTime && spiritInforPanelController != null) {
			// A locked spirit opens the unlock UI instead; this branch also requires
			// spiritInforPanelController, because it reads its controllers.
			LogUtil.Info("UnLock Seal Page");
			this.isPress = false;
			sealUnlockController.Init(spiritsData[nowSpiritFlag], -1, spiritInforPanelController.topPanelController, spiritInforPanelController.centerPanelController, poolController);
		}
	}

    // Return spirit data
    public List<MySpirit> GetSpiritsData() {
        // Returns the stored list reference itself, not a copy.
        return spiritsData;
    }
    
    // Update numeral infor type
    private void UpdateSpriteInfor(InforType inforType) {
        infor = inforType;
        UpdateInfor();
    }

    // Update infor sprite
    private void UpdateInfor() {
        MySpirit spirit = spiritsData[nowSpiritFlag];
        switch (infor) {
			case InforType.Atk:
				inforLabel.text = spirit.atk_now.ToString();
				break;
			case InforType.Hp:
				inforLabel.text = spirit.hp_now.ToString();
				break;
			case InforType.DC:
				inforLabel.text = spirit.deck_cost.ToString();
				break;
			case InforType.Lv:
				// The level shows Max when it equals the rank value times ten, the same cap the
				// info panel shows. For example, with rank value 4, lv 40 shows Max and lv 39
				// shows Lv.39.
				if (spirit.lv == (int)spirit.rank * 10) {
					inforLabel.text = "Max";
				} else {
					inforLabel.text = "Lv." + spirit.lv.ToString();
				}
				break;
			default:
				break;
        }
    }
    
    /// <summary>
    /// Masks redraw only when the changed entry is the one on display; other entries take effect
    /// when the slot scrolls to them.
    /// </summary>
    public void UpdateSpriteState(State state, int index) {
        this.state[index] = state;
		if (nowSpiritFlag == index) {
			UpdateMasks();
		}
	}
    
	public void UpdateMasks() {
        favSprite.SetActive(spiritsData[nowSpiritFlag].is_fav);
        evoSprite.SetActive(spiritsData[nowSpiritFlag].is_evo);
		// Selected states show the selection mask, Disable and Seal show the disable mask, and
		// every seal state shows the lock and may show the friend mask. Favourite and evolution
		// badges follow the data, not the state.
		switch (state[nowSpiritFlag]) {
		case State.Selected:
		case State.Selected_Main:
			selectedMask.SetActive(true);
			disableMask.SetActive(false);
			sealLock.SetActive(false);
			friendCompleteMask.gameObject.SetActive(false);
			break;
		case State.Idle:
			selectedMask.SetActive(false);
			disableMask.SetActive(false);
			sealLock.SetActive(false);
			friendCompleteMask.gameObject.SetActive(false);
			break;
		case State.Disable:
			selectedMask.SetActive(false);
			disableMask.SetActive(true);
			sealLock.SetActive(false);
			friendCompleteMask.gameObject.SetActive(false);
			break;
		case State.Seal:
			selectedMask.SetActive(false);
			disableMask.SetActive(true);
			sealLock.SetActive(true);		
			CheckFriendCompleteMask();
			break;
		case State.Sell_Seal:
			selectedMask.SetActive(false);
			disableMask.SetActive(false);
			sealLock.SetActive(true);
			CheckFriendCompleteMask();
			break;		
		case State.Selected_Seal:
			selectedMask.SetActive(true);
			disableMask.SetActive(false);
			sealLock.SetActive(true);
			CheckFriendCompleteMask();

			break;
		default:
			// do nothing
			break;
		}
	}	

	private void CheckFriendCompleteMask() {
		MySpirit spirit = spiritsData[nowSpiritFlag];
		// Marks seals that have at least three unlocked friends: two friends hide the mask, three
		// show it.
		friendCompleteMask.gameObject.SetActive(spirit.unlock_friends.Count >= 3);
	}

	private void SetSealState(){
		for (int i = 0; i < spiritsData.Count; i++) {
			// Only locked entries change here; the others keep the Idle state set in Init.
			if (spiritsData[i].is_lock == true) {
				state[i] = State.Seal;
			} 
		}
	}
	
	// Check whether each spirit is in a deck
	private void CheckIsInDeck() {
		isInDeck = new List<bool>(spiritsData.Count);
		for (int i = 0; i < spiritsData.Count; i++) {
			isInDeck.Add(CheckSpiritIsInDeck(spiritsData[i]));
		}
	}
	
	private bool CheckSpiritIsInDeck(MySpirit spiritData) {
		// Compares by pool_id across every slot of every deck, skipping empty slots, and returns
		// on the first match.
		for (int i = 0; i < GlobalObjects.GetPlayer().deckData.deckList.Count; i++) {
			List<MySpirit> deckArray = GlobalObjects.GetPlayer().deckData.deckList[i];
			for (int j = 0; j < deckArray.Count; j++) {
				MySpirit tempSpirit = deckArray[j];
				if (tempSpirit == null) continue;
				if (spiritData.pool_id == tempSpirit.pool_id) {
					return true;
				}
			}
		}
		
		return false;
	}

	public void ResetDeckState(List<int> poolIds) {
		// The team status label is hidden on this screen.
		statusLabel.gameObject.SetActive(false);

		for (int i = 0; i < spiritsData.Count; i++) {
			
			MySpirit spirit = spiritsData[i];
			
			if (spiritsData[i].is_lock == true) {
				UpdateSpriteState(SpiritItemController.State.Seal, i);			
			} else {				
				// Once five pool ids are chosen, every other unlocked entry becomes Disable. The
				// loop below then marks each chosen entry Selected_Main, locked ones included.
				if (poolIds.Count == 5) {
					UpdateSpriteState(SpiritItemController.State.Disable, i);		
				} else {
					UpdateSpriteState(SpiritItemController.State.Idle, i);
				}
			}


			for (int j = 0; j < poolIds.Count; j++) {
				if (poolIds[j] == spirit.pool_id) {
					UpdateSpriteState(SpiritItemController.State.Selected_Main, i);
					break;
				}
			}
		}
	}

	public void ResetEnhanceState(List<int> poolIds, int mainPoolId) {
		// mainPoolId -1 means no main spirit is chosen yet: entries become Seal or Idle, and those
		// in poolIds become Selected.
		if (mainPoolId == -1) {
			for (int i = 0; i < spiritsData.Count; i++) {
				if (spiritsData[i].is_lock == true) {
					UpdateSpriteState(SpiritItemController.State.Seal, i);
				} else {
					UpdateSpriteState(SpiritItemController.State.Idle, i);
				}

				for (int j = 0; j < poolIds.Count; j++) {
					if (poolIds[j] == spiritsData[i].pool_id) {
						UpdateSpriteState(SpiritItemController.State.Selected, i);
						break;
					}
				}
			}			
		} else {
			for (int i = 0; i < spiritsData.Count; i++) {
				MySpirit spirit = spiritsData[i];
				// With a main chosen, each entry starts Idle. The main becomes Selected_Main and
				// locked entries become Seal. Favourites, deck members, and every remaining entry
				// once eight are chosen become Disable. A match in poolIds finally overrides all
				// of these with Selected.
				UpdateSpriteState(SpiritItemController.State.Idle, i);
				if (spirit.pool_id == mainPoolId) {
					UpdateSpriteState(SpiritItemController.State.Selected_Main, i);
				} else if (spiritsData[i].is_lock) {
					UpdateSpriteState(SpiritItemController.State.Seal, i);
				} else if (spirit.is_fav || isInDeck[i] || poolIds.Count == 8) {
					UpdateSpriteState(SpiritItemController.State.Disable, i);
				}
				

				for (int j = 0; j < poolIds.Count; j++) {
					if (poolIds[j] == spiritsData[i].pool_id) {
						UpdateSpriteState(SpiritItemController.State.Selected, i);
						break;
					}
				}
			}
		}
	}
	
	public void ResetEvolveState(List<int> poolIds, int mainPoolId) {
		// Without a main spirit, only unlocked entries that list evolution materials remain
		// choosable.
		if (mainPoolId == -1) {
			for (int i = 0; i < spiritsData.Count; i++) {				
				if (spiritsData[i].is_lock == true) {
					UpdateSpriteState(SpiritItemController.State.Seal, i);
				} else if (spiritsData[i].evo_material.Count == 0) {
					UpdateSpriteState(SpiritItemController.State.Disable, i);
				} else {
					UpdateSpriteState(SpiritItemController.State.Idle, i);
				}
			}			
		} else {
			
			for (int i = 0; i < spiritsData.Count; i++) {
				MySpirit spirit = spiritsData[i];
				// After a main is chosen, every other entry becomes Disable or Seal unless it
				// appears in poolIds, which makes it Selected.
				if (spirit.pool_id == mainPoolId) {
					UpdateSpriteState(SpiritItemController.State.Selected_Main, i);
				} else if (spiritsData[i].is_lock) {
					UpdateSpriteState(SpiritItemController.State.Seal, i);
				} else {
					UpdateSpriteState(SpiritItemController.State.Disable, i);
				}
				
				for (int j = 0; j < poolIds.Count; j++) {
					if (poolIds[j] == spirit.pool_id) {
						UpdateSpriteState(SpiritItemController.State.Selected, i);
						break;
					}
				}
			}
		}
	}
	
	public void ResetSellState(List<int> poolIds) {		
		for (int i = 0; i < spiritsData.Count; i++) {			
			// Ten chosen entries is the limit. Below it, locked entries stay Sell_Seal so they can
			// still be picked. At the limit, locked entries become Seal and unlocked ones Disable.
			// Favourites and deck members are Disable unless already chosen.
			if (spiritsData[i].is_lock && poolIds.Count != 10) {
				UpdateSpriteState(SpiritItemController.State.Sell_Seal, i);
			} else if (spiritsData[i].is_lock && poolIds.Count == 10) {
				UpdateSpriteState(SpiritItemController.State.Seal, i);
			} else if (spiritsData[i].is_fav || isInDeck[i] || poolIds.Count == 10) {
				UpdateSpriteState(SpiritItemController.State.Disable, i);
			} else {
				UpdateSpriteState(SpiritItemController.State.Idle, i);
			}
			
			for (int j = 0; j < poolIds.Count; j++) {
				// A chosen locked entry becomes Selected_Seal, and a chosen unlocked one becomes
				// Selected.
				if (poolIds[j] == spiritsData[i].pool_id && spiritsData[i].is_lock) {
					UpdateSpriteState(SpiritItemController.State.Selected_Seal, i);
				} else if (poolIds[j] == spiritsData[i].pool_id) {
					UpdateSpriteState(SpiritItemController.State.Selected, i);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Only switches between Idle and Disable; selected, main and sealed entries keep their state.
	/// </summary>
	public void SetClickable(bool isClickable) {
		for (int i = 0; i < spiritsData.Count; i++) {
			if (!isClickable && state[i] == State.Idle) {
				UpdateSpriteState(State.Disable, i);
			} else if (isClickable && state[i] == State.Disable) {
				UpdateSpriteState(State.Idle, i);
			}
		}
	}
}

/*
 * Fills a detail panel for one owned spirit and hides the surrounding pool, center and top panels
 * while it is open; the escape handler reopens them and hides the panel again. Init wires button
 * listeners, writes stats, skills, evolution pips and friend seals, then starts the middle-size
 * image download through ChangeState. Downloads only store their result in a field, and Update
 * copies whichever cached sprite matches spriteState into the displayed sprite, so switching back
 * to an already cached size needs no new download. Sharing captures the screen into a PNG buffer
 * that the confirm button later hands to FBController, whose photo event is subscribed only while
 * the panel is enabled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/**
 * 精靈資訊面板
 * */
public class SpiritInforPanelController : MonoBehaviour {
	public UI2DSprite spiritSprite;
	public UILabel idLabel;
	public UILabel nameLabel;
	public UILabel lvLabel;
	public UILabel costLabel;
	public UILabel atkLabel;
	public UILabel hpLabel;
	
	// description
	public UILabel descrLabel;
	public UILabel ansSkillNameLabel;
	public UILabel ansSkillDescrLabel;
	public UILabel speSkillNameLabel;
	public UILabel speSkillDescrLabel;
	
	// button
	public GameObject escButton;
	public GameObject favButton;
	public GameObject appearButton;
	public GameObject shareButton;

	// evoSprites
	public List<UISprite> evoSprite;
	public List<UISprite> evoColoredSprite;

	// photo share
	public UIInput photoShareInput;
	public TweenScale photoSharePanelTween;
	
	public List<SealSpriteController> friendPicSpriteList;

	/// <summary>
	/// Cached downloads for the current spirit. Init clears both so the previous spirit's image
	/// cannot reappear, and Update reads them every frame.
	/// </summary>
	private Sprite sprite_middle;
	private Sprite sprite_big;
	/// <summary>
	/// Which cached sprite Update should display; ChangeState sets it and Init resets it to Middle.
	/// </summary>
	private Spirit.SpriteType spriteState = Spirit.SpriteType.Middle;
	private MySpirit spiritData;

	/// <summary>
	/// PNG bytes of the last capture, written by ScreenshotCoroutine and sent by
	/// OnShareConfirmButtonClick; null until the first capture.
	/// </summary>
	private byte[] screenshot;

	// Register photo shared listener
	void OnEnable() {
		FBController.sendPhotoEvent += OnPhotoShared;
	}
	
	// Unregister photo shared listener
	void OnDisable() {
		FBController.sendPhotoEvent -= OnPhotoShared;
	}

	public delegate void CallbackFunction();

	public PoolController poolController;
	public TopPanelConrtoller topPanelController;
	public CenterPanelController centerPanelController;
	public GameObject collectionCenterPoolPanel;
	public CardAppearListController cardAppearListController;
	/// <summary>
	/// Optional action that OnEscButtonClick runs first, before the surrounding panels are
	/// reopened.
	/// </summary>
	private CallbackFunction callbackFunction;

	/// <summary>
	/// The three flags only enable or disable the favourite, share and appearance buttons; the
	/// buttons stay visible either way. spiritSprite, nameLabel, lvLabel, costLabel, atkLabel,
	/// hpLabel and both skill name labels are used without null checks and must be assigned.
	/// </summary>
	public void Init(MySpirit spiritData, bool isSetFavable = true, bool isShareButton = true, bool isAppearButton = true, CallbackFunction callbackFunction = null) {
		if (escButton) {
			ButtonControl.AddEventListenerComponent(escButton, OnEscButtonClick);
		}
		
		if (favButton) {
			ButtonControl.AddEventListenerComponent(favButton, OnFavButtonClick);
		}
		
		if (shareButton) {
			ButtonControl.AddEventListenerComponent(shareButton, OnShareButtonClick);
		}
		
		if (appearButton) {
			ButtonControl.AddEventListenerComponent(appearButton, OnAppearButtonClick);
		}

		if (spiritSprite) {
			ButtonControl.AddEventListenerComponent(spiritSprite.gameObject, OnSpiritClick);
		}
	
		if (favButton) {
			favButton.GetComponent<UIButton>().isEnabled = isSetFavable;
		}
		
		this.callbackFunction = callbackFunction;
		spriteState = Spirit.SpriteType.Middle;
		this.spiritData = spiritData;
		
		// Clearing the shown sprite and both caches before ChangeState(false) forces a fresh
		// middle-size download for this spirit and leaves the image blank until Update applies it.
		spiritSprite.sprite2D = null;
		sprite_big = null;
		sprite_middle = null;
		ChangeState(false);
		
		if (idLabel) {
			idLabel.text = "NO." + spiritData.no;
		}
		
		nameLabel.text = spiritData.name;
		// The level cap is the rank's integer value times ten; for example lv 23 with a rank whose
		// value is 4 shows "23/40".
		lvLabel.text = spiritData.lv + "/" + ((int)spiritData.rank * 10);
		costLabel.text = spiritData.deck_cost.ToString();
		atkLabel.text = spiritData.atk_now.ToString();
		hpLabel.text = spiritData.hp_now.ToString();

		if (descrLabel) {
			descrLabel.text = spiritData.descr;		
		}

		// Set faved button
		ResetFavButton();

		if (spiritData.ans_skill != null) {
			ansSkillNameLabel.text = spiritData.ans_skill.name;
			if (ansSkillDescrLabel) {
				ansSkillDescrLabel.text = spiritData.ans_skill.descr;
			}
		} else {
			// A missing skill shows the same placeholder text in both its name and its description
			// label.
			ansSkillNameLabel.text = "無";
			
			if (ansSkillDescrLabel) {
				ansSkillDescrLabel.text = "無";
			}
		}

		if (spiritData.spe_skill != null) {
			speSkillNameLabel.text = spiritData.spe_skill.name;
			
			if (speSkillDescrLabel) {
				speSkillDescrLabel.text = spiritData.spe_skill.descr;
			}
		} else {
			speSkillNameLabel.text = "無";
			
			if (speSkillDescrLabel) {
				speSkillDescrLabel.text = "無";
			}
		}

		// 進化狀態
		for (int i = 0; i < evoSprite.Count; i++) {
			// Those ones is showing can be evolved
			if (i < spiritData.evo_max) {
				// Each pip below evo_max is shown with an empty icon chosen by element. For
				// example, evo_max 3 and evo_now 1 over five pips shows three pips, colours the
				// first one and hides the last two.
				evoSprite[i].gameObject.SetActive(true);
				
				switch (spiritData.type) {
				case Spirit.Type.Water:
					evoSprite[i].spriteName = "spirits_icon_14";
					break;
				case Spirit.Type.Thunder:
					evoSprite[i].spriteName = "spirits_icon_15";
					break;
				case Spirit.Type.Fire:
					evoSprite[i].spriteName = "spirits_icon_13";
					break;
				}

				// Those ones is showing have evolved
				if (i < spiritData.evo_now) {
					// The coloured overlay at the same index marks an evolution already reached,
					// so evoColoredSprite is indexed in step with evoSprite.
					evoColoredSprite[i].gameObject.SetActive(true);
					
					switch (spiritData.type) {
					case Spirit.Type.Water:
						evoColoredSprite[i].spriteName = "spirits_icon_11";
						break;
					case Spirit.Type.Thunder:
						evoColoredSprite[i].spriteName = "spirits_icon_12";
						break;
					case Spirit.Type.Fire:
						evoColoredSprite[i].spriteName = "spirits_icon_10";
						break;
					}
				} else {
					evoColoredSprite[i].gameObject.SetActive(false);
				}
			} else {
				evoSprite[i].gameObject.SetActive(false);
			}
		}
		
		FriendSealSpriteUpdate ();
	
		// 如果有poolPanel的話，就設成隱藏
		if (poolController != null) {
			// Hiding these panels here and restoring them in OnEscButtonClick makes the two
			// methods a pair; each reference is skipped when unassigned.
			poolController.poolPanel.SetActive(false);
		}

		// close center panel
		if (centerPanelController != null) {
			centerPanelController.CloseAllPanel();
			centerPanelController.confirmButton.gameObject.SetActive(false);
		}

		if (collectionCenterPoolPanel != null) {
			collectionCenterPoolPanel.SetActive(false);
		}

		// close top panel
		if (topPanelController != null) {
			topPanelController.gameObject.SetActive(false);
		}

		gameObject.SetActive(true);

		// 判斷是否要不要秀出分享功能
		if (shareButton) {
			if (isShareButton) {
				shareButton.GetComponent<UIButton>().isEnabled = true;
			} else {
				shareButton.GetComponent<UIButton>().isEnabled = false;
			}
		}

		if (appearButton) {
			if (isAppearButton) {
				appearButton.GetComponent<UIButton>().isEnabled = true;
			} else {
				appearButton.GetComponent<UIButton>().isEnabled = false;
			}
		}
	}

	public void ChangeToBigSprite() {
		ChangeState(true);
	}
	
	public void ChangeToMiddleSprite() {
		ChangeState(false);
	}

	// Change spirit sprite state
	public void ChangeState(bool isBig) {
		// Blanking first hides the old size until Update finds the requested one cached; if it is
		// already cached, Update shows it on the next frame without a download.
		spiritSprite.sprite2D = null;
		spriteState = isBig ? Spirit.SpriteType.Big : Spirit.SpriteType.Middle;
		
		// The download callback only stores the sprite in the cache field and does not touch
		// spiritSprite itself.
		DownloadFileComponent downloadFileComponent = new DownloadFileComponent();
		
		if (isBig == true) {
			if (sprite_big == null) {
				downloadFileComponent.DownloadMASprite(null, spiritData.id, Spirit.SpriteType.Big, (r) => {						
						sprite_big = r;
					}, null);
			}
		} else {
			if (sprite_middle == null) {
				downloadFileComponent.DownloadMASprite(null, spiritData.id, Spirit.SpriteType.Middle, (r) => {						
					sprite_middle = r;
				}, null);
			}
		}
	}
	
	/// <summary>
	/// Polling every frame lets download callbacks finish at any time. The inequality check avoids
	/// reassigning the same sprite on every frame.
	/// </summary>
	void Update() {
		// Apply the downloaded sprite once it is ready
		if (spriteState == Spirit.SpriteType.Middle && sprite_middle != null && spiritSprite.sprite2D != sprite_middle) {
			spiritSprite.sprite2D = sprite_middle;
		} else if (spriteState == Spirit.SpriteType.Big && sprite_big != null && spiritSprite.sprite2D != sprite_big) {
			spiritSprite.sprite2D = sprite_big;
		}
	}

	// Friend seal pictures
	private void FriendSealSpriteUpdate(){
		// Fills one seal slot per unlocked friend in order and clears the remaining slots. For
		// example, three friends and five slots fill slots 0 to 2 and clear slots 3 and 4.
		for (int i = 0; i < friendPicSpriteList.Count; i++){
			if ( i < spiritData.unlock_friends.Count) {
				friendPicSpriteList[i].Init(spiritData.unlock_friends[i]);
			} else {
				friendPicSpriteList[i].RemoveSprite();
			}
		}
	}

	// 設定faved的button, data & sprite state
	private void ResetFavButton() {
		if (favButton == null) {
			return ;
		}

		// Only the button's normal sprite reflects the favourite flag; Init sets whether the
		// button is enabled.
		if (spiritData.is_fav == true) {
			favButton.GetComponent<UIButton>().normalSprite = "spirits_btn_51";
		} else {	
			favButton.GetComponent<UIButton>().normalSprite = "spirits_btn_19";	
		}
	}

	private void OnFavButtonClick(GameObject go) {
		// The request sends a one-item list and asks for the opposite of the current flag: 1 when
		// the spirit is not a favourite, 0 when it is.
		List<int> poolIds = new List<int>();
		poolIds.Add(spiritData.pool_id);
		// no = 0 toggle favted
		// no = 1 faved
		CardFavAPI api = new CardFavAPI(GlobalObjects.GetSessionKey(), poolIds, spiritData.is_fav ? 0 : 1);
		api.SetCallBack(OnCardFavComplete, OnCardFavError);
		api.Start();
	}

	private void OnCardFavComplete(APIBase api) {
		// The local flag flips only after the server call succeeds. On error the message is only
		// logged and the button keeps its old look.
		spiritData.is_fav = !spiritData.is_fav;
		ResetFavButton();
	}

	private void OnCardFavError(APIBase api, int status, string message) {
		LogUtil.Info(message);
	}
	
	private void OnShareButtonClick(GameObject go) {
		// Without a stored Facebook binding, the user is offered a return to the Logo scene;
		// otherwise the screen is captured.
		if (PlayerPrefsX.GetBool("isFBBind", false) == false) {
			GetComponent<MAComponent>().ShowConfirmDialog("未登入Facebook", "需登入FB才能使用分享功能", "回首頁登入", "取消", delegate {
				StartCoroutine(BackToLogo());
			}, null);
		} else {
			// 截圖
			StartCoroutine(ScreenshotCoroutine());
		}
	}
	
	private IEnumerator BackToLogo() {
		// Waits for the duration returned when the transition mask starts, then loads the scene.
		yield return new WaitForSeconds(TransitionMaskController.TransitionStart(false));
		Application.LoadLevel("Logo");
	}

	private IEnumerator ScreenshotCoroutine() {
		// We should only read the screen after all rendering is complete
		yield return new WaitForEndOfFrame();
		// Captures the whole screen into an RGB texture without mipmaps, and the PNG replaces any
		// earlier screenshot. The share panel is activated only after the capture, so it does not
		// appear in the image.
		int width = Screen.width;
		int height = Screen.height;
		Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
		// Read screen contents into the texture
		tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
		tex.Apply();
		screenshot = tex.EncodeToPNG();

		photoSharePanelTween.gameObject.SetActive(true);
		photoSharePanelTween.PlayForward();
	}

	public void OnShareConfirmButtonClick() {
		// Sends the latest screenshot with the typed caption; if no capture has run yet, the
		// buffer is null.
		FBController.GetInstance().SendPhoto(screenshot, photoShareInput.value);
	}

	private void OnPhotoShared(FBResult result) {
		// Every raised photo event shows the success dialog; the result is not inspected.
		GetComponent<MAComponent>().ShowAlertDialog(string.Empty, "發佈成功！", "確認", null);
	}

	private void OnSpiritClick(GameObject go) {
		Animator animator = GetComponent<Animator>();
		// Plays the click animation through the Animator trigger, which needs an Animator on this
		// object.
		animator.SetTrigger("OnClick");
	}

	private void OnAppearButtonClick(GameObject go) {
		cardAppearListController.gameObject.SetActive(true);
		// Opens the appearance list for this spirit and records a tap event carrying the current
		// timestamp.
		cardAppearListController.Init(spiritData, this);

		EventProperties properties = new EventProperties();
		properties.AddProperty("time", DateTimeUtil.GetNowTimestamp().ToString());
		AnalyticsManager.TrackEvent("tap_whereCatch", properties);
	}

	/// <summary>
	/// Reverses what Init hid. It runs the callback, reshows the pool panel and refreshes its
	/// items, reopens the center panel with its confirm button, then the collection pool panel and
	/// the top panel, and finally hides this panel.
	/// </summary>
	public void OnEscButtonClick(GameObject go) {
		if (callbackFunction != null) {
			callbackFunction();
		}

		if (poolController != null) {
			poolController.poolPanel.SetActive(true);
			poolController.ResetItemData();
		}
			
		if (centerPanelController != null) {
			centerPanelController.OpenPanel();
			centerPanelController.confirmButton.gameObject.SetActive(true);
		}

		if (collectionCenterPoolPanel != null) {
			collectionCenterPoolPanel.SetActive(true);
		}

		if (topPanelController != null) {
			topPanelController.gameObject.SetActive(true);
		}

		gameObject.SetActive(false);
	}
}

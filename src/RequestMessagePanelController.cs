/*
 * Drives one reusable row that shows a single request message at a time from a shared list. Init
 * stores the list, the slot order and a selection callback, and sizes two per-message sprite
 * caches. ResetData then moves the row to its slot, clears the pictures and calls LoadData. When
 * the row leaves the scroll view's trigger, the row steps one message forward or back and reloads.
 * Download-complete callbacks copy the cached sprite for whichever message is current one fixed
 * step later.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class RequestMessagePanelController : MonoBehaviour {

	/// <summary>
	/// Receives the new selection state each time one message's isSelect actually changes.
	/// </summary>
	public delegate void BoolDelegate (bool isSelected);

	public GameObject mpMessageObject;
	public GameObject helpMessageObject;
	public UI2DSprite spiritSprite;
	public UISprite spiritFrameSprite;
	public UI2DSprite friendFBPic;
	public UILabel nameLabel;
	public UILabel descLabel;
	public UISprite selectSprite;
	public GameObject chceckBox;
	public UISprite requestTypeSprite;

	public UILabel helpMessageLabel;

	/// <summary>
	/// The caller's list: isSelect is flipped on its elements in place, so the caller sees every
	/// change.
	/// </summary>
	List<RequestListController.RequestMessage> messages;
	List<int> order;
	/// <summary>
	/// Caches indexed like messages and filled by download callbacks, so revisiting a message
	/// reuses its sprite instead of downloading again.
	/// </summary>
	Sprite[] friendFBPics;
	Sprite[] spiritSprites;
	/// <summary>
	/// Index into messages of the message shown now; order[nowIndex] gives the slot the row sits
	/// in.
	/// </summary>
	int nowIndex;

	Vector3 globalPos;

	BoolDelegate onSelectedDelegate;

	/// <summary>
	/// Must run before anything else, since every other method reads the messages, order and caches
	/// set here.
	/// </summary>
	public	void Init (List<RequestListController.RequestMessage> messages, List<int> order, BoolDelegate onSelectedDelegate) {
		ButtonControl.AddEventListenerComponent (chceckBox, OnCheckboxClick);
		this.messages = messages;
		this.order = order;
		this.onSelectedDelegate = onSelectedDelegate;
		friendFBPics = new Sprite[messages.Count];
		spiritSprites = new Sprite[messages.Count];
		nowIndex = 0;
		ResetData ();
	}

	/// <summary>
	/// The callback fires once per changed message, not once per call: with 5 messages and 2
	/// already selected, SelectAll(true) calls it 3 times. Only the shown message's check sprite is
	/// refreshed, because the others are not on screen.
	/// </summary>
	public void SelectAll (bool select) {
		for (int i = 0; i < messages.Count; i++) {
			if (messages [i].isSelect != select) {
				messages [i].isSelect = select;
				if (onSelectedDelegate != null) {
					onSelectedDelegate (select);
				}
				if (i == nowIndex) {
					selectSprite.gameObject.SetActive (messages[nowIndex].isSelect);
				}
			}
		}
		Common.GetAudioContorller ().PlayMySE (NewAudioController.SE.Select);
	}

	void ResetData () {
		// The slot comes from order, not from nowIndex, so the list order and the row position can
		// differ.
		ResetPosition (order [nowIndex]);

		// 初始化頭像
		spiritSprite.sprite2D = null;
		friendFBPic.sprite2D = null;

		LoadData (nowIndex);
	}

	void ResetPosition (int index) {
		// Each slot is 116 units below the previous one: slot 0 sits at y 0, slot 3 at y -348.
		transform.localPosition = new Vector3 (0, index * -116, 0);
	}

	void LoadData (int index) {
		DownloadFileComponent downloadF = new DownloadFileComponent();

		// The request kind picks the description, the type icon and whether the spirit picture and
		// frame appear. Both are hidden first, so only the unlock kinds show them.
		selectSprite.gameObject.SetActive (messages[index].isSelect);
	
		nameLabel.text = messages [index].request.showUser.name;
	
		spiritSprite.gameObject.SetActive(false);
		spiritFrameSprite.gameObject.SetActive(false);
	
		if (RequestObject.IsMP_Request (messages [index])) {
			descLabel.text = "幫他補 3 體力";
			requestTypeSprite.spriteName = "friends_icon_14";
		} else if (RequestObject.IsMP_Grant (messages [index])) {
			if (messages [index].request.request_type == RequestObject.RequestType.ADD_3_MP) {
				descLabel.text = "幫你補體力 +3";
				requestTypeSprite.spriteName = "friends_icon_14";
			}
		} else if (RequestObject.IsMPAll_Request (messages [index])) {			
			if (messages [index].request.request_type == RequestObject.RequestType.ADD_ALL_MP) {
				descLabel.text = "邀請你加入遊戲";
				requestTypeSprite.spriteName = "friends_icon_13";
			}
		} else if (RequestObject.IsMPAll_Grant (messages [index])) {
			if (messages [index].request.request_type == RequestObject.RequestType.ADD_ALL_MP) {
				descLabel.text = "已加入遊戲，獲得獎勵！";
				requestTypeSprite.spriteName = "friends_icon_13";
			}
		} else if (RequestObject.IsUnlock_Request (messages [index])) {
			descLabel.text = "求你解精靈封印";
			// The spirit id is the second '_'-separated part of request_value, so a value such as
			// "u_12" gives 12.
			int spiritID = int.Parse (messages [index].request.request_value.Split (new char[] { '_' })[1]);
			requestTypeSprite.spriteName = string.Empty;
			spiritSprite.gameObject.SetActive(true);
			spiritFrameSprite.gameObject.SetActive(true);
			// Captures the message being loaded. If nowIndex has moved on before the download
			// finishes, the late sprite is dropped rather than drawn on another message.
			RequestListController.RequestMessage shown = messages [index];
			downloadF.DownloadMASprite(this.gameObject, spiritID, Spirit.SpriteType.Small, delegate (Sprite r) {
				if (messages [nowIndex] == shown) {
					spiritSprite.sprite2D = r;
				}
			}, null);
			MySpirit s = new MySpirit(GlobalObjects.allCardData.Find(c => c.id == spiritID));
			// The frame follows the spirit's type: Fire uses frame 02, Thunder uses 03, and any
			// other type uses 04.
			if (s.type == Spirit.Type.Fire) {
				spiritFrameSprite.spriteName = "general_frame_02";
			} else if (s.type == Spirit.Type.Thunder) {
				spiritFrameSprite.spriteName = "general_frame_03";
			} else {
				spiritFrameSprite.spriteName = "general_frame_04";
			}
		} else if (RequestObject.IsUnlock_Grant (messages [index])) {
			descLabel.text = "幫你解精靈封印";
			int spiritID = int.Parse (messages [index].request.request_value.Split (new char[] { '_' })[1]);
			requestTypeSprite.spriteName = string.Empty;
			spiritSprite.gameObject.SetActive(true);
			spiritFrameSprite.gameObject.SetActive(true);
			// On the first visit the download callback fills the cache and OnSpiritSpriteDownload
			// displays it. Later visits assign the cached sprite directly.
			if (spiritSprites[index] == null) {
				downloadF.DownloadMASprite (this.gameObject, spiritID, Spirit.SpriteType.Small, delegate (Sprite r) {
					spiritSprites[index] = r;
				}, this.OnSpiritSpriteDownload);
			} else {
				spiritSprite.sprite2D = spiritSprites[index];
			}

			MySpirit s = new MySpirit(GlobalObjects.allCardData.Find(c => c.id == spiritID));
			if (s.type == Spirit.Type.Fire) {
				spiritFrameSprite.spriteName = "general_frame_02";
			} else if (s.type == Spirit.Type.Thunder) {
				spiritFrameSprite.spriteName = "general_frame_03";
			} else {
				spiritFrameSprite.spriteName = "general_frame_04";
			}
		}

		// The picture is downloaded only when it is not cached yet and the user has one. Otherwise
		// the cache entry is assigned, which can be null.
		if (friendFBPics[index] == null && messages [index].request.showUser.fbUser.picture != null) {
			downloadF.DownloadFBSprite (this.gameObject, messages [index].request.showUser.fbUser.id, messages [index].request.showUser.fbUser.picture, delegate (Sprite r) {
				friendFBPics[index] = r;
			}, this.OnFBSpriteDownload);
		} else {
			friendFBPic.sprite2D = friendFBPics [index];
		}
	}

	void OnFBSpriteDownload (GameObject go, float progress) {
		// Truncating progress to int means only a report of exactly 100, a finished download,
		// starts the deferred assignment.
		if ((int)progress == 100) {
			this.StartCoroutine (SetFBSpriteNextUpdate ());
		}
	}

	System.Collections.IEnumerator SetFBSpriteNextUpdate () {
		// Reads the cache one fixed step later, using nowIndex at that moment. If the row has
		// moved to a message that has no cached picture yet, the sprite is left unchanged.
		yield return new WaitForFixedUpdate ();
		if (friendFBPics[nowIndex] != null) {
			friendFBPic.sprite2D = friendFBPics[nowIndex];
		}
	}

	void OnSpiritSpriteDownload (GameObject go, float progress) {
		if ((int)progress == 100) {
			this.StartCoroutine (SetSpiritSpriteNextUpdate ());
		}
	}

	System.Collections.IEnumerator SetSpiritSpriteNextUpdate () {
		yield return new WaitForFixedUpdate ();
		if (spiritSprites[nowIndex] != null) {
			spiritSprite.sprite2D = spiritSprites[nowIndex];
		}
	}

	void OnCheckboxClick (GameObject go) {
		// Toggles only the shown message and reports its new state to the callback.
		messages [nowIndex].isSelect = !messages [nowIndex].isSelect;
		selectSprite.gameObject.SetActive (messages[nowIndex].isSelect);
		if (onSelectedDelegate != null) {
			onSelectedDelegate (messages [nowIndex].isSelect);
		}
		Common.GetAudioContorller ().PlayMySE (NewAudioController.SE.Select);
	}

	void OnTriggerExit (Collider collider) {
		// Only exits from the scroll view's collider count. A positive combined y means the row
		// left through the top, so it shows the next message; otherwise it shows the previous one.
		// For example, the row at -116 under a parent at 200 gives y 84, so nowIndex increases.
		// The first and last messages are the limits.
		if (collider.name == "RequestMessageDragScrollView") {
			globalPos = this.transform.localPosition + this.transform.parent.localPosition;
			if (globalPos.y > 0) {
				if (nowIndex < messages.Count - 1) {
					nowIndex++;
					ResetData ();
				}
			} else {
				if (nowIndex > 0) {
					nowIndex--;
					ResetData ();
				}
			}
		}
	}
}

/*
 * A single collection grid cell that is reused for every 75th card. When it leaves the drag
 * panel's trigger, it steps to the next or previous card in its share and moves to that card's
 * grid slot. For owned cards it shows the number, a frame by element type and a small sprite. The
 * sprite is downloaded once per entry and cached. Holding an owned card for over a second opens
 * the spirit info panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CollectionItemController : MonoBehaviour {
	public UILabel idLabel;
	public UI2DSprite cardSprite;
	public UISprite frameSprite;

	private List<bool> isShow;
	private List<MySpirit> spiritsData;
	private Sprite[] spiritSprites;
	private int nowSpiritFlag;
	private List<int> order;
	private Vector3 globalPos;

	private SpiritInforPanelController spiritInforPanelController;
	private bool isPress;
	private float pressStartTime;
	private float holdingTime = 1;

	void OnTriggerExit(Collider collider) {
		if (collider.gameObject.name == "DragScrollViewPanel") {
			// The position relative to the drag panel adds three levels of local position: the
			// cell, its parent and the grandparent.
			this.globalPos = this.transform.localPosition + this.transform.parent.localPosition + this.transform.parent.parent.localPosition;
			if (this.globalPos.y > 0) {
				if (this.nowSpiritFlag < this.spiritsData.Count - 1) {
					this.nowSpiritFlag ++;
					this.ResetData();
				}
			} else {
				if (this.nowSpiritFlag > 0) {
					this.nowSpiritFlag --;
					this.ResetData();
				}
			}
		}
	}

	public void Init(List<MySpirit> spiritsData, List<bool> isShow, List<int> order, SpiritInforPanelController spiritInforPanelController = null) {
		this.order = order;
		this.isShow = isShow;
		this.spiritsData = spiritsData;
		if (spiritInforPanelController != null) {
			this.spiritInforPanelController = spiritInforPanelController;
		}

		// A sprite cache with one slot per entry, filled in as downloads finish.
		this.spiritSprites = new Sprite[spiritsData.Count];

		this.nowSpiritFlag = 0;

		this.ResetData();
	}

	private void ResetData() {
		this.idLabel.text = "No." + this.spiritsData[this.nowSpiritFlag].no;
		this.ResetPosition(this.order[this.nowSpiritFlag]);
		this.LoadSprite();
	}

	public void LoadSprite() {
		// The image is cleared and the frame set to the default first, so a card that is not
		// owned, or has another type, never shows the previous card's look.
		this.cardSprite.sprite2D = null;
		this.frameSprite.spriteName = "spirits_frame_20";
		if (this.isShow[this.nowSpiritFlag]) {
			switch (this.spiritsData[this.nowSpiritFlag].type) {
			case Spirit.Type.Fire:
				this.frameSprite.spriteName = "spirits_frame_07";
				break;
			case Spirit.Type.Thunder:
				this.frameSprite.spriteName = "spirits_frame_08";
				break;
			case Spirit.Type.Water:
				this.frameSprite.spriteName = "spirits_frame_09";
				break;
			}

			if (this.spiritSprites[this.nowSpiritFlag] == null) {
				var com = new DownloadFileComponent();
				// The download callback writes into the captured index, not nowSpiritFlag. The
				// cell may scroll to another card before the download ends.
				var temp = this.nowSpiritFlag;
				com.DownloadMASprite(null, this.spiritsData[this.nowSpiritFlag].id, Spirit.SpriteType.Small, (r) => {
					this.spiritSprites[temp] = r;
				}, OnSpriteDownload);
			} else {
				this.cardSprite.sprite2D = this.spiritSprites[this.nowSpiritFlag];
			}
		}
	}

	void OnSpriteDownload(GameObject go, float progress) {
		// Once progress reaches 100, the sprite is applied one fixed update later. It is read from
		// the slot of whichever card is current at that moment.
		if ((int)progress == 100) {
			StartCoroutine(this.SetSpriteNextUpdate());
		}
	}

	IEnumerator SetSpriteNextUpdate() {
		yield return new WaitForFixedUpdate();
		this.cardSprite.sprite2D = this.spiritSprites[this.nowSpiritFlag];
	}

	private void ResetPosition(int order) {
		// Five cards per row, 116 units apart. Position 12 lands at x = 232, y = -232.
		this.transform.localPosition = new Vector3(order % 5 * 116, order / 5 * -116, 0);
	}

	void OnPress(bool isPress) {
		// The start time resets on both press and release. Update only uses it while isPress is
		// true.
		this.pressStartTime = Time.time;
		this.isPress = isPress;
	}

	void Update() {
		// A hold longer than holdingTime on an owned card opens the info panel once. Clearing
		// isPress stops it from reopening until the next press.
		if (this.isPress && Time.time - this.pressStartTime > this.holdingTime && this.isShow[this.nowSpiritFlag]) {
			this.spiritInforPanelController.Init(this.spiritsData[this.nowSpiritFlag], false, true, true, null);
			this.isPress = false;
		}
	}
}

/*
 * Shows one row of a spirit's appearance list and reuses that row object for several entries. Init
 * gets this row's share of the entries plus their positions in the full list, wires the button and
 * shows entry 0. When the row leaves the scroll view's trigger, it steps forward or back through
 * its share, moves to that entry's slot and reloads the labels. A click stores the chosen
 * mission's city, stage and mission IDs in GlobalObjects, destroys the objects tagged with the
 * current scene and loads the quest scene additively.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CardAppearItemController : MonoBehaviour {
	public GameObject buttonSprite;
	public UILabel cityNameLabel;
	public UILabel missionNameLabel;
	public UILabel statusLabel;
	private List<CardAppearListController.AppearData> appearDataList;
	/// <summary>
	/// For each entry in appearDataList, its position in the full sorted list. The list controller
	/// sends positions i, i+15, i+30 and so on.
	/// </summary>
	private List<int> order;
	/// <summary>
	/// Shared index into both appearDataList and order. It always names the entry currently shown.
	/// </summary>
	private int nowIndex;
	private Vector3 globalPos;

	private string availableString = "可進入";
	private string unavailableString = "未開放";

	private string availableColorString = "75FF3E";
	private string remainColorString = "FFD12E";
	private string unavailableColorString = "ADADAD";

	public void Init(List<CardAppearListController.AppearData> appearDataList, List<int> order) {
		this.appearDataList = appearDataList;
		this.order = order;

		ButtonControl.AddEventListenerComponent(this.buttonSprite, this.OnButtonClick);
		// The button stays disabled until LoadData decides whether the first entry can be entered.
		this.buttonSprite.GetComponent<UIButton>().isEnabled = false;

		this.nowIndex = 0;
		this.ResetData();
	}

	private void ResetData() {
		this.ResetPosition(this.order[this.nowIndex]);
		this.LoadData(this.nowIndex);
	}

	private void ResetPosition(int index) {
		// Rows are 105 units apart, so list position 3 is placed at y = -315.
		this.transform.localPosition = new Vector3(0, index * -105, 0);
	}

	private void LoadData(int index) {
		var appearData = this.appearDataList[index];
		this.cityNameLabel.text = appearData.city.name;
		this.missionNameLabel.text = appearData.mission.name;

		// An event stage shows the stage name in place of the city. It is enterable only while the
		// event is open and the mission is enabled, and then the status shows the time left.
		if (appearData.stage.IsEvent) {
			this.cityNameLabel.text = appearData.stage.name;
			if (appearData.stage.IsEventOpen() && appearData.mission.isEnable) {
				// Time left runs from the current UTC time to the stage's end_time.
				var timeSpan = DateTimeUtil.GetDateTime(appearData.stage.end_time) - DateTime.UtcNow;
				// Status text uses NGUI colour markup: [RRGGBB] opens a colour and [-] closes it.
				this.statusLabel.text = string.Format("[{0}]{1}[-]", this.remainColorString, "剩" + DateTimeUtil.GetTimeLeft(timeSpan));
				this.buttonSprite.GetComponent<UIButton>().isEnabled = true;
			} else {
				this.statusLabel.text = string.Format("[{0}]{1}[-]", this.unavailableColorString, this.unavailableString);
				this.buttonSprite.GetComponent<UIButton>().isEnabled = false;
			}
		} else {
			if (appearData.mission.isEnable) {
				this.statusLabel.text = string.Format("[{0}]{1}[-]", this.availableColorString, this.availableString);
				this.buttonSprite.GetComponent<UIButton>().isEnabled = true;
			} else {
				this.statusLabel.text = string.Format("[{0}]{1}[-]", this.unavailableColorString, this.unavailableString);
				this.buttonSprite.GetComponent<UIButton>().isEnabled = false;
			}
		}
	}

	void OnTriggerExit(Collider collider) {
		if (collider.name == "CardAppearDragScrollView") {
			// The row's position relative to the scroll panel is its own local position plus the
			// parent's local position.
			this.globalPos = this.transform.localPosition + this.transform.parent.localPosition;
			// Leaving above the view (y > 0) moves to the next entry in this row's share, and
			// leaving below moves to the previous one. Both steps are bounded by the list ends, so
			// an edge entry stays put.
			if (this.globalPos.y > 0) {
				if (this.nowIndex < this.appearDataList.Count - 1) {
					this.nowIndex++;
					this.ResetData();
				}
			} else {
				if (this.nowIndex > 0) {
					this.nowIndex--;
					this.ResetData();
				}
			}
		}
	}

	private void OnButtonClick(GameObject go) {
		var appearData = this.appearDataList[this.nowIndex];
		var mission = appearData.mission;

		GlobalObjects.nowCityId = mission.city;
		GlobalObjects.nowStageId = mission.stage;
		GlobalObjects.nowMissionId = mission.id;
		string scene = "QuestsCity";

		// Objects tagged with the old scene name are gathered before nowScene is overwritten.
		// After that the tag would name the new scene.
		GameObject[] gos = GameObject.FindGameObjectsWithTag(GlobalObjects.nowScene);
		GlobalObjects.nowScene = scene;

		MenuButtonsController.SetInforPanelActive(true);
		if (gos != null) {
			for (int i = 0; i < gos.Length; i++) {
				Destroy(gos[i]);
			}
			gos = null;
		}

		TransitionMaskController.DestroyMe();
		// The new scene loads additively and asynchronously, so the menu panels are set up while
		// it is still loading.
		Application.LoadLevelAdditiveAsync(scene);
		MenuButtonsController.SetMainOptionPanelActive(true);
		MenuButtonsController.UpdateMainOptionButtonsSprite();
	}
}

/*
 * Lists the stages where a spirit appears and shows them in a recycled scroll list. Init hides the
 * spirit info panel and wires the escape button. If the spirit has an appear list, it also starts
 * a stage-list request. On success, the callback rebuilds the global helper list and the mission
 * enable and clear state. SortAppearList then resolves each mission ID to its city, stage and
 * mission, and orders the results. InstantiateItem creates up to allLine row objects, and each row
 * cycles through every allLine-th entry. OnEnable clears old rows and shows the empty label. The
 * escape button hides this panel and brings the info panel back.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CardAppearListController : MonoBehaviour {
	public GameObject itemParent;
	public GameObject itemPrefab;
	public GameObject escButton;
	public GameObject emptyLabel;
	private MySpirit spiritData;
	private List<AppearData> appearDataList;
	private List<CardAppearItemController> itemList;
	private SpiritInforPanelController spiritInforPanelController;

	/// <summary>
	/// Number of row objects built. Each row holds every 15th entry of the sorted list.
	/// </summary>
	private int allLine = 15;
	private int showLine = 7;

	void  OnEnable() {
		this.ClearItem();
		this.emptyLabel.SetActive(true);
	}

	public void Init(MySpirit spirit, SpiritInforPanelController spiritInforPanelController) {
		this.spiritData = spirit;
		this.spiritInforPanelController = spiritInforPanelController;
		if (this.spiritInforPanelController != null) {
			this.spiritInforPanelController.gameObject.SetActive(false);
		}

		ButtonControl.AddEventListenerComponent(this.escButton, this.OnEscButtonClick);

		// With no appear list, the empty label shown in OnEnable stays visible and no request is
		// made.
		if (this.spiritData.appearList != null) {
			this.emptyLabel.SetActive(false);
			this.UpdateStageList();
		}
	}

	private void ClearItem() {
		if (this.itemList != null && this.itemList.Count > 0) {
			for (int i = this.itemList.Count - 1; i >= 0; i--) {
				Destroy(this.itemList[i].gameObject);
			}
			// The list is only replaced when it held rows. A null or empty list is left as it is.
			this.itemList = new List<CardAppearItemController>();
		}
	}

	private void UpdateStageList() {
		var api = new StageListAPI(GlobalObjects.GetSessionKey());
		api.SetCallBack(this.OnStageListAPIComplete, this.OnStageListAPIError);
		api.Start();
	}

	private void OnStageListAPIComplete(APIBase api) {
		LogUtil.Info("StageListComplete");
		var missionIDs = ((StageListAPI)api).GetEnableMissionIDs();
		var isClears = ((StageListAPI)api).GetIsClearList();

		GlobalObjects.eventList = ((StageListAPI)api).GetEventList();

		var friendList = new List<OtherPlayer>();

		if (GlobalObjects.GetPlayer().fbFriendList != null) {
			friendList.AddRange(GlobalObjects.GetPlayer().fbFriendList);
		}

		if (GlobalObjects.GetPlayer().followingList != null) {
			friendList.AddRange(GlobalObjects.GetPlayer().followingList);
		}

		if (((StageListAPI)api).GetRecommendHelperList() != null) {
			friendList.AddRange(((StageListAPI)api).GetRecommendHelperList());
		}

		// Helpers with a help_count of 3 or more are dropped.
		friendList.RemoveAll((OtherPlayer f) => {
			return f.help_count > 2;
		});

		// Helpers of the same type are ordered by leader level, highest first. Across types, FB
		// comes before Following, which comes before other types. For example, an FB helper at
		// level 10 sorts ahead of a Following helper at level 50.
		friendList.Sort((x, y) => {
			if (x.playerType == y.playerType) {
				if (x.leader.lv > y.leader.lv) {
					return -1;
				} else if (x.leader.lv < y.leader.lv) {
					return 1;
				}
				return 0;
			}

			if (x.playerType == OtherPlayer.PlayerType.FB) {
				return -1;
			}
			if (y.playerType == OtherPlayer.PlayerType.FB) {
				return 1;
			}
			if (x.playerType == OtherPlayer.PlayerType.Following) {
				return -1;
			}
			return 1;
		});

		GlobalObjects.SetHelpers(friendList);

		// The first mission (order 1) of each event is set with false before the server list is
		// applied.
		foreach (var e in GlobalObjects.eventList) {
			GlobalObjects.SetMissionEnable (e.FindMissionByOrder (1).id, false);
		}

		// missionIDs and isClears are read as parallel lists with one clear flag per returned
		// mission ID.
		for (int i = 0; i < missionIDs.Count; i++) {
			GlobalObjects.SetMissionEnable(missionIDs[i], isClears[i]);
		}

		GlobalObjects.UpdateMissionClear();
		this.SortAppearList();
	}

	private void OnStageListAPIError(APIBase api, int status, string message) {
		LogUtil.Info(message);
	}

	private void SortAppearList() {
		var appearDataList = new List<AppearData>();
		for (int i = 0; i < this.spiritData.appearList.Count; i++) {
			var missionID = this.spiritData.appearList[i];
			var appearData = new AppearData();
			// Each mission ID is searched across all cities and stages, and the first match wins.
			// The inner break ends the stage loop, and the check below ends the city loop.
			for (int j = 0; j < GlobalObjects.allCityData.Count; j++) {
				for (int k = 0; k < GlobalObjects.allCityData[j].stages.Count; k++) {
					var mission = GlobalObjects.allCityData[j].stages[k].FindMission(missionID);
					if (mission != null) {
						appearData.mission = mission;
						appearData.stage = GlobalObjects.allCityData[j].stages[k];
						appearData.city = GlobalObjects.allCityData[j];
						break;
					}
				}
				if (appearData.mission != null) {
					break;
				}
			}
			// IDs with no matching mission are logged and skipped.
			if (appearData.mission == null) {
				LogUtil.Info("Cannot find mission");
				continue;
			}
			appearDataList.Add(appearData);
		}

		// Events come before normal stages. Among events, open ones come before closed ones. Among
		// open events, enabled missions come first, and two enabled missions are ordered by the
		// soonest end time. An event ending in 2 hours precedes one ending in 5 hours. All other
		// ties fall back to ascending mission ID.
		appearDataList.Sort((x, y) => {
			if (x.stage.IsEvent) {
				if (y.stage.IsEvent) {
					if (x.stage.IsEventOpen()) {
						if (y.stage.IsEventOpen()) {
							if (x.mission.isEnable) {
								if (y.mission.isEnable) {
									var now = DateTime.UtcNow;
									var tX = DateTimeUtil.GetDateTime(x.stage.end_time) - now;
									var tY = DateTimeUtil.GetDateTime(y.stage.end_time) - now;

									return tX.CompareTo(tY);
								}
								return -1;
							} else {
								if (y.mission.isEnable) {
									return 1;
								}

								return x.CompareMissionID(y);
							}
						} else {
							return -1;
						}
					} else {
						if (y.stage.IsEventOpen()) {
							return 1;
						}

						return x.CompareMissionID(y);
					}
				} else {
					return -1;
				}
			} else {
				if (y.stage.IsEvent) {
					return 1;
				}

				return x.CompareMissionID(y);
			}
		});

		this.InstantiateItem(appearDataList);
		// The scroll view is reset only after the rows exist, so it starts at the top of the new
		// content.
		this.itemParent.GetComponent<UIScrollView>().ResetPosition();
	}

	private void InstantiateItem(List<AppearData> appearDataList) {
		this.itemList = new List<CardAppearItemController>();
		// Builds min(15, count) rows, and row i gets entries i, i+15, i+30 and so on. With 32
		// entries, row 1 holds entries 1, 16 and 31, and those are also its positions.
		for (int i = 0; i < Mathf.Min(this.allLine, appearDataList.Count); i++) {
			var itemController = NGUITools.AddChild(this.itemParent, this.itemPrefab).GetComponent<CardAppearItemController>();
			// D5 zero-pads the index, so row 3 is named item00003.
			itemController.name = "item" + i.ToString("D5");

			var appearDataTemp = new List<AppearData>();
			var tempItemCenterOrder = new List<int>();
			for (int j = i; j < appearDataList.Count; j += this.allLine) {
				appearDataTemp.Add(appearDataList[j]);
				tempItemCenterOrder.Add(j);
			}
			itemController.Init(appearDataTemp, tempItemCenterOrder);
			this.itemList.Add(itemController);
		}
	}

	private void OnEscButtonClick(GameObject go) {
		this.gameObject.SetActive(false);
		if (this.spiritInforPanelController != null) {
			this.spiritInforPanelController.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// The city, stage and mission found for one mission ID in the spirit's appear list.
	/// </summary>
	public class AppearData {
		public City city;
		public Stage stage;
		public Mission mission;

		/// <summary>
		/// Sort function. Use for comparitions.
		/// </summary>
		public int CompareMissionID(AppearData data) {
			if (this.mission.id > data.mission.id) {
				return 1;
			} else if (this.mission.id < data.mission.id) {
				return -1;
			}
			return 0;
		}
	}
}

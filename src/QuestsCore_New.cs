/*
 * Sets up the quest world map when its scene opens: it hides the menu's sub panels, plays map
 * music and fades the transition mask out. It then requests the stage list, and the reply rebuilds
 * the helper list, the enabled missions and which cities show. The tour and event buttons unlock
 * only after city 0's stage at order 2 is cleared.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(MAComponent))]
public class QuestsCore_New : MonoBehaviour
{
		
		private NewAudioController audioController;
		
		/// <summary>
		/// Made active in Awake so that it is on before any Start runs.
		/// </summary>
		public GameObject questsScenesObj;
		public UIButton tourBtn;
		public UIButton eventBtn;
		/// <summary>
		/// Paired with GlobalObjects.allCityData by index, so that list must hold at least as many
		/// entries as this array.
		/// </summary>
		public GameObject[] cities = null;	
		
		private void Awake ()
		{	
				questsScenesObj.SetActive (true);
				audioController = this.GetComponent<MAComponent> ().GetNewAudioController ();
		}
	
		private void Start ()
		{
				MenuButtonsController.SetSubOptionPanelActive(false);
				MenuButtonsController.SetEventPanelActive(false);
				StartCoroutine (StartAnimation ());	
		
				audioController.PlayMyBGM (NewAudioController.BGM.WorldMap, true, true, 0.0f, 0.0f, true);
			
				UpdateStageList ();
				MenuButtonsController.instance.SetMaskActive (false);
				
				// Replaces any click handler already on the event button, not adding to it.
				eventBtn.GetComponent<UIEventListener> ().onClick = OnEventClick;
				
				if (!GlobalObjects.allCityData [0].FindStageByOrder (2).isClear) {
						tourBtn.isEnabled = false;
						eventBtn.isEnabled = false;
				} else {
						tourBtn.isEnabled = true;
						eventBtn.isEnabled = true;
				}
		}

		IEnumerator StartAnimation ()
		{
				yield return new WaitForSeconds (TransitionMaskController.TransitionEnd ());
		}

		private void UpdateStageList ()
		{
				StageListAPI api = new StageListAPI (GlobalObjects.GetSessionKey ());
				api.SetCallBack (OnStageListComplete, OnStageListError);
				api.Start ();
		}

		private void OnStageListComplete (APIBase api)
		{
				LogUtil.Info ("StageListComplete");							
			
				List<int> ids = ((StageListAPI)api).GetEnableMissionIDs ();
				List<bool> isClearList = ((StageListAPI)api).GetIsClearList ();
			
				GlobalObjects.eventList = ((StageListAPI)api).GetEventList ();
			
				//相關好友─取出列表，挑選出可以幫忙的人物
				List<OtherPlayer> hList = new List<OtherPlayer> ();
				if (GlobalObjects.GetPlayer ().fbFriendList != null) {
						hList.AddRange (GlobalObjects.GetPlayer ().fbFriendList);
				}
				if (GlobalObjects.GetPlayer ().followingList != null) {
						hList.AddRange (GlobalObjects.GetPlayer ().followingList);
				}
				if (((StageListAPI)api).GetRecommendHelperList () != null) {
						hList.AddRange (((StageListAPI)api).GetRecommendHelperList ());
				}
				// Keeps only players with a help_count of 2 or less.
				hList.RemoveAll (f => f.help_count > 2);
				//依等級排序
				hList.Sort (delegate(OtherPlayer x, OtherPlayer y) {
						if (x.playerType == y.playerType) {
								if (x.leader.lv > y.leader.lv) {
										return -1;
								} else if (x.leader.lv < y.leader.lv) {
										return 1;
								} else {
										return 0;
								}
						} else {
								if (x.playerType == OtherPlayer.PlayerType.FB) {
										return -1;
								} else if (y.playerType == OtherPlayer.PlayerType.FB) {
										return 1;
								} else if (x.playerType == OtherPlayer.PlayerType.Following) {
										return -1;
								} else {
										return 1;
								}
						}
				});			
				GlobalObjects.SetHelpers (hList);
			
				//事件關可能是空的
				for (int i = 0; i < GlobalObjects.eventList.Count; i++) {
						GlobalObjects.SetMissionEnable (GlobalObjects.eventList [i].FindMissionByOrder (1).id, false);
				}
			
				for (int i = 0; i < ids.Count; i++) {
						GlobalObjects.SetMissionEnable (ids [i], isClearList [i]);
				}			
			
				GlobalObjects.UpdateMissionClear ();
			
				CityItem[] citys = FindObjectsOfType<CityItem> ();
				for (int i = 0; i < citys.Length; i++) {
						// Matches each CityItem to its city data by id, not by array position.
						citys [i].SetKanbanOn (GlobalObjects.allCityData.Find (c => c.id == citys [i].id).IsActive ());
				}

				for (int i = 0; i < cities.Length; i++) {
						// Shows a city object only when its data reports it as active.
						if (GlobalObjects.allCityData[i].IsActive()) {
								cities[i].SetActive(true);
						} else {
								cities[i].SetActive(false);
						}
				}
		}

		private void OnStageListError (APIBase api, int status, string message)
		{
				LogUtil.Info (message);
		}

		void OnEventClick (GameObject go)
		{
				// Ends on the highest active index, e.g. with cities 0 and 2 active it picks 2; if
				// none is active it stays at 0.
				int isActiveCity = 0;
				for (int i = 0; i < cities.Length; i++) {
						if (GlobalObjects.allCityData [i].IsActive ()) {
								isActiveCity = i;
						}
				}
				CityButton citybtn = cities [isActiveCity].GetComponent<CityButton> ();
				citybtn.OnClick ();
				// Set after the button's click runs, so the flag is only seen by code that reads
				// it afterwards.
				PlayerPrefsX.SetBool("IsAutoOpenEventPanel", true);
		}
	
		private void OnUnlockAC (bool result)
		{
				LogUtil.Info ("GPGUI: OnUnlockAC " + result);
		}
	
		private void OnDestroy ()
		{
				// Turns every city's kanban off when this map goes away, undoing what the stage
				// reply turned on.
				CityItem[] citys = FindObjectsOfType<CityItem> ();
				for (int i = 0; i < citys.Length; i++) {
						citys [i].SetKanbanOn (false);
				}
		}
}

/*
 * Drives one row in a scrolling mission list, showing a mission's name and costs, sliding the row
 * in and out, and running the crystal "direct pass" flow. Init must run first: it stores the
 * mission, the row index and the parent used by Enter, Enter2 and GoDown. Clicking the crystal
 * button either opens a pass confirmation or, when MP is short, an MP refill dialog; each
 * confirmed choice starts an API call. Successful calls update the shared player data in
 * GlobalObjects and may change scene.
 */
using UnityEngine;
using System.Collections;

public class MissionItem : MonoBehaviour
{		
		public UILabel nameLabel;
		public UILabel mpCostLabel;	
		public GameObject missionButton;
		public GameObject missionCrystalButton;	
		public GameObject clearedSprite;	
		public GameObject highlightSprite;	
	
		/// <summary>
		/// Set by Init; every other member reads it, so Init must run before them.
		/// </summary>
		private Mission mission;
		private int id;
		private GameObject initParent;
		/// <summary>
		/// Fetched in Start, so sound calls made before Start would find it null.
		/// </summary>
		private NewAudioController audioController;
	
		private void Start ()
		{
				audioController = this.GetComponent<MAComponent> ().GetNewAudioController ();
		}
	
		public void Init (Mission mission, int id, bool enterFromRight, bool isHighlight = false)
		{
				// Remembered so Enter, Enter2 and GoDown can re-parent the row after it has been
				// moved elsewhere.
				initParent = transform.parent.gameObject;
				this.id = id;
				this.mission = mission;
				nameLabel.text = mission.name;
				mpCostLabel.text = "擂台等級 " + mission.rank_limit.ToString () + "/MP 消耗 " + mission.mp_cost.ToString ();
		
				// Starts off-screen to the right, one 110-unit slot per index, e.g. id 2 gives
				// (800, -220); Enter then slides it to x = 0.
				transform.localPosition = new Vector3 (800, -110.0f * id, 0);
				// Adds a listener on each call, so calling Init twice on one row may fire the
				// click handler twice.
				ButtonControl.AddEventListenerComponent (missionCrystalButton, OnMissionCrystalButtonClick);
				if (clearedSprite != null) {
						clearedSprite.SetActive (mission.isClear);
				}
				// The pass button works only for a cleared mission with a positive crystal price;
				// EnableMissionButton applies the same rule.
				missionCrystalButton.GetComponent<UIButton> ().isEnabled = mission.isClear;
				if (mission.direct_pass_crystal <= 0) {
						missionCrystalButton.GetComponent<UIButton> ().isEnabled = false;
				}
		
				highlightSprite.SetActive (isHighlight);
		}
	
		public Mission GetMission ()
		{
				return mission;
		}
	
		public void Enter ()
		{
				transform.parent = initParent.transform;
				// Resets to the right-hand start slot, so the 800-unit slide always ends at x = 0,
				// whatever the current position.
				transform.localPosition = new Vector3 (800, -110.0f * id, 0);
				StartCoroutine (EnterAnimation ());
		}
	
		private IEnumerator EnterAnimation ()
		{
				yield return StartCoroutine (AnimationControl.Move (transform.localPosition, transform.localPosition - new Vector3 (800, 0, 0), this.gameObject, 0.3f));
		}
	
		public void Enter2 ()
		{
				transform.parent = initParent.transform;
				// Mirror of Enter: starts at x = -800 and slides right to x = 0.
				transform.localPosition = new Vector3 (-800, -110.0f * id, 0);
				StartCoroutine (Enter2Animation ());
		}
	
		private IEnumerator Enter2Animation ()
		{
				yield return StartCoroutine (AnimationControl.Move (transform.localPosition, transform.localPosition + new Vector3 (800, 0, 0), this.gameObject, 0.3f));
		}
	
		public void Leave ()
		{
				StartCoroutine (LeaveAnimation ());
		}
	
		private IEnumerator LeaveAnimation ()
		{
				// Moves relative to the current position, so a row that is still sliding ends up
				// off by that amount.
				yield return StartCoroutine (AnimationControl.Move (transform.localPosition, transform.localPosition + new Vector3 (-800, 0, 0), this.gameObject, 0.3f));
		}
	
		public void Leave2 ()
		{
				StartCoroutine (Leave2Animation ());
		}
	
		private IEnumerator Leave2Animation ()
		{
				yield return StartCoroutine (AnimationControl.Move (transform.localPosition, transform.localPosition + new Vector3 (800, 0, 0), this.gameObject, 0.3f));
				// Leave2 is the only exit that destroys the row; after Leave the object stays
				// alive off-screen.
				GameObject.Destroy (this.gameObject);
		}
	
		public void GoUp ()
		{
				// White disabled tint and colliders off keep the lifted row looking normal while
				// it ignores taps.
				missionButton.GetComponent<UIButton> ().disabledColor = Color.white;
				missionCrystalButton.GetComponent<UIButton> ().disabledColor = Color.white;
				missionButton.GetComponent<Collider> ().enabled = false;
				missionCrystalButton.GetComponent<Collider> ().enabled = false;
				// Turning the object off and on makes Unity run its components' disable and enable
				// handlers again, so the new button settings are picked up at once.
				gameObject.SetActive (false);
				gameObject.SetActive (true);
				// Absolute target (0, 360), not tied to the row index; GoDown returns it to (0,
				// -110 * id).
				StartCoroutine (AnimationControl.Move (transform.localPosition, new Vector3 (0, 360, 0), this.gameObject, 0.6f));
		}
	
		public void GoDown ()
		{
				StartCoroutine (GoDownAnimation ());
		}
	
		private IEnumerator GoDownAnimation ()
		{
				transform.parent = initParent.transform;
				// Re-enabling waits until the move ends, so the row can't be tapped mid-flight.
				yield return StartCoroutine (AnimationControl.Move (transform.localPosition, new Vector3 (0, -110.0f * id, 0), this.gameObject, 0.6f));
				missionButton.GetComponent<UIButton> ().disabledColor = new Color (0.2f, 0.2f, 0.2f, 1.0f);
				missionCrystalButton.GetComponent<UIButton> ().disabledColor = new Color (0.2f, 0.2f, 0.2f, 1.0f);
				missionButton.GetComponent<Collider> ().enabled = true;
				missionCrystalButton.GetComponent<Collider> ().enabled = true;
				gameObject.SetActive (false);
				gameObject.SetActive (true);
		}
	
		public void EnableMissionButton (bool isEnable)
		{
				missionButton.GetComponent<UIButton> ().isEnabled = isEnable;
				// The pass button needs the caller's flag plus the same cleared and positive-price
				// checks as Init.
				missionCrystalButton.GetComponent<UIButton> ().isEnabled = isEnable && mission.isClear && mission.direct_pass_crystal > 0;
		}
	
		private void OnMissionCrystalButtonClick (GameObject go)
		{
				// MP is checked first: with too little MP the player gets the refill dialog even
				// when they have crystals.
				if (GlobalObjects.GetPlayer ().mp_now >= mission.mp_cost) {
						if (GlobalObjects.GetPlayer ().crystal >= mission.direct_pass_crystal) {
								// The pass request is sent only from the confirm callback;
								// cancelling sends nothing.
								Singleton<DialogManager>.Instance.ShowConfirmDialog ("聖水掃蕩", "您有 " + GlobalObjects.GetPlayer ().crystal + " 聖水，用 " + mission.direct_pass_crystal + " 聖水可直接掃蕩不用戰鬥。", "用聖水掃蕩", "取消", () => {
										MissionCrystalAPI api = new MissionCrystalAPI (GlobalObjects.GetSessionKey (), mission.id);
										api.SetCallBack (OnMissionCrystalAPIComplete, OnMissionCrystalAPIError);
										api.Start ();
								}, null);
						} else {
								Singleton<DialogManager>.Instance.ShowConfirmDialog ("聖水掃蕩", "您現有 " + GlobalObjects.GetPlayer ().crystal + " 聖水，聖水不足。", "商店購買聖水", "取消", () => {
										StartCoroutine (ChangeToShopScene ());						
								}, null);
						}
				} else {
			
						// Refill price: 10 crystals for the first three buys of the day (count 0
						// to 2), then (count - 1) * 10, e.g. count 3 costs 20 and count 5 costs
						// 40.
						int mpbuycount = GlobalObjects.GetPlayer ().mpbuy_count;
						int mpbuycost = 10;
						if (mpbuycount > 2) {
								mpbuycost = (mpbuycount - 1) * 10;
						}
			
						// Left button goes to friends; the right button's callback runs the
						// crystal refill.
						Singleton<DialogManager>.Instance.ShowConfirmDialog ("體力不足", "可請求fb朋友，獲得體力+3幫助，也可使用[FFE9BC] " + mpbuycost.ToString () + "[-] 聖水補滿體力！您本日已 [FFE9BC]" + mpbuycount.ToString () + "[-] 次用聖水補體力。", "找朋友幫", "用聖水補", GoToFriendScene, () => {
								// Only checks for a positive balance, not the shown price; a
								// CrystalNotEnough error from the request is handled in
								// MPBuyAPIError.
								if (GlobalObjects.GetPlayer ().crystal > 0) {				
										MPBuyAPI api = new MPBuyAPI (GlobalObjects.GetSessionKey ());
										api.SetCallBack (MPBuyAPIComplete, MPBuyAPIError);
										api.Start ();	
								} else {
										Singleton<DialogManager>.Instance.ShowConfirmDialog ("聖水不足", "您現有 " + GlobalObjects.GetPlayer ().crystal + " 聖水，聖水不足。", "商店購買聖水", "取消", () => {
												StartCoroutine (ChangeToShopScene ());						
										}, null);
								}						
			
						}, true);				
				}
				// Runs on every tap, whichever branch ran above.
				EventProperties properties = new EventProperties ();
				properties.AddProperty ("time", DateTimeUtil.GetNowTimestamp ().ToString ());
				AnalyticsManager.TrackEvent (string.Format ("tap_mission_{0}_Pass", mission.id), properties);
		}
	
		private void OnMissionCrystalAPIComplete (APIBase api)
		{
				LogUtil.Info ("MissionCrystalAPIComplete");
				EventProperties properties = new EventProperties ();
				properties.AddProperty ("mission_id", mission.id.ToString ());
				properties.AddProperty ("cost", mission.direct_pass_crystal.ToString ());
				AnalyticsManager.TrackEvent (string.Format ("result_mission_{0}_Pass", mission.id), properties);
		
				// BattleEnding reads this shared result, so the names and city must be filled in
				// before the scene loads.
				GlobalObjects.missionCrystalData = ((MissionCrystalAPI)api).GetMissionCrystalData ();
				GlobalObjects.missionCrystalData.missionName = mission.name;
				// Looks up the stage's display name through the city that has the mission's city
				// id.
				GlobalObjects.missionCrystalData.stageName = GlobalObjects.allCityData.Find (c => c.id == mission.city).FindStage (mission.stage).name;
				GlobalObjects.missionCrystalData.city_id = mission.city;
				// Takes the price off the local balance without waiting for a fresh balance from
				// the response.
				GlobalObjects.GetPlayer ().crystal -= mission.direct_pass_crystal;
				
				audioController.PlayMySE (NewAudioController.SE.UseWater, 0.0f, false);
				
				StartCoroutine (GoToBattleEndScene ());
		}
		
		IEnumerator GoToBattleEndScene ()
		{
				// Waits as long as TransitionStart says the mask needs before switching scenes.
				yield return new WaitForSeconds (TransitionMaskController.TransitionStart (false));
				Application.LoadLevel ("BattleEnding");
		}
	
		private void OnMissionCrystalAPIError (APIBase api, int status, string message)
		{
				LogUtil.Info (message);
		}
	
		private void UpdateCardList ()
		{
				CardListAPI api = new CardListAPI (GlobalObjects.GetSessionKey ());
				api.SetCallBack (OnCardListComplete, OnCardListError);
				api.Start ();
		}
	
		private void OnCardListComplete (APIBase api)
		{
				GlobalObjects.GetPlayer ().spiritsArray = ((CardListAPI)api).GetCardList ();
				Singleton<DialogManager>.Instance.ShowAlertDialog ("聖水掃蕩", "聖水掃蕩完成！", "確定", null);
		}
	
		private void MPBuyAPIComplete (APIBase api)
		{
				// MP is set to its limit locally, while the crystal balance and the daily buy
				// count come from the response.
				GlobalObjects.GetPlayer ().mp_now = GlobalObjects.GetPlayer ().mp_limit;
				GlobalObjects.GetPlayer ().crystal = ((MPBuyAPI)api).GetCrystal ();					
				audioController.PlayMySE (NewAudioController.SE.UseWater, 0.0f, false);
				GlobalObjects.GetPlayer ().mpbuy_count = ((MPBuyAPI)api).GetMPBuyCount ();
				Singleton<DialogManager>.Instance.ShowAlertDialog ("購買成功", "體力已補滿！", "確認", null);
		}
	
		private void MPBuyAPIError (APIBase api, int status, string message)
		{
				LogUtil.Info (message);
				APIBase.ErrorCode errorCode = (APIBase.ErrorCode)status;
				// Only CrystalNotEnough shows a dialog; any other error is just logged.
				switch (errorCode) {
				case APIBase.ErrorCode.CrystalNotEnough:
						Singleton<DialogManager>.Instance.ShowAlertDialog ("購買失敗", "聖水不足", "確認", null);
						break;
				}
		}

		private void OnCardListError (APIBase api, int status, string message)
		{
				LogUtil.Info (message);
		}
	
		private void GoToFriendScene ()
		{
				// The stored login flag decides the route: friends scene if set, else an offer to
				// go back to the "Logo" scene.
				if (PlayerPrefsX.GetBool ("isFBBind")) {
						StartCoroutine (ChangeToFriendScene ());
				} else {
						Singleton<DialogManager>.Instance.ShowConfirmDialog (string.Empty, "要登入FB才能使用好友功能", "登入", "取消", () => {
								Application.LoadLevel ("Logo");
						}, null);
				}
		}
	
		private IEnumerator ChangeToFriendScene ()
		{		
				yield return new WaitForSeconds (TransitionMaskController.TransitionStart (false));
				CommonObjectsController.LoadScene ("Friends");
		}
		
		private IEnumerator ChangeToShopScene ()
		{		
				yield return new WaitForSeconds (TransitionMaskController.TransitionStart (false));
				CommonObjectsController.LoadScene ("Shop");
		}
}

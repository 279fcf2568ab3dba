/*
 * Walks the player through picking an event stage, a mission, a helper and a deck, then sends a
 * MissionStartAPI request and loads the battle scene. EventInit or Init fills the tables and sets
 * the starting step in `state`. The event, mission and helper click handlers each move `state` one
 * step forward, call ChangeBackButtonInfo, run the matching *Init animation method and lock input
 * briefly through EnableBackButton. OnBackButtonClick walks the same steps in reverse, and closes
 * the panel once no earlier step remains. nowStage, selectedMissionItem and selectedHelperItem
 * carry each choice forward until the start button reads them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class StagePanelController : Singleton<StagePanelController> {
	/// <summary>
	/// Steps in forward order; OnBackButtonClick moves one step toward StageSelect, and
	/// ChangeBackButtonInfo shows the indicator for the current step.
	/// </summary>
	public enum State { StageSelect = 0, MissionSelect, HelperSelect, DeckSelect }

	public GameObject eventPrefab;
	public GameObject missionPrefab;
	public GameObject helperPrefab;
	public GameObject backButton;
	public GameObject helpLabel;
	public GameObject deckLabel;
	public UILabel stageNameLabel;
	public UILabel stageDescrLabel;
	public GameObject eventTable;
	public GameObject missionTable;
	public GameObject helperTable;
	public AddScrollItem addScrollItem;
	public UIScrollBar scrollBar;
	/// <summary>
	/// Set by HelperAdd to (totalNum − 5) × 116 when more than five helpers exist, e.g. 8 helpers
	/// gives 348; OnMoving divides the scroll view's y offset by it.
	/// </summary>
	float denominator;
	/// <summary>
	/// True between the scroll view's drag-start and stop notifications; Update only syncs the
	/// scroll bar while it is set.
	/// </summary>
	bool isMoving = false;
	public DeckSelectPanelController deckSelectPanelController;
	public TweenScale contentPanelTween;
	public TweenScale stageDescrPanelTween;
	public TweenScale missionDescrPanelTween;
	public UILabel missionDescrMissionNameLabel;
	public UILabel missionDescrStageNameLabel;
	public UILabel missionDescrRankLabel;
	public UILabel missionDescrMpCostLabel;
	public GameObject missionStartButton;
	/// <summary>
	/// DeckInit reparents the chosen helper item here, so it leaves the helper table while the
	/// other helpers animate out.
	/// </summary>
	public Transform tempParent;
	public GameObject searchPanel;
	public UIInput searchInput;
	public GameObject searchButton;
	public GameObject searchEscButton;
	public GameObject friendSelectIcon;
	public GameObject deckSelectIcon;
	public GameObject stageSelectLabel;
	public SpiritInforPanelController spiritInforPanelController;
	public UIScrollView scrollView;

	/// <summary>
	/// Stage whose missions are listed; null while the event list is shown, and EventStageInit uses
	/// it to choose between the two entry animations.
	/// </summary>
	private Stage nowStage;
	private State state;
	/// <summary>
	/// Set by OnMissionButtonClick and read by EnableMissionDescrPanel and by the start request;
	/// MissionInit clears it after picking the animation.
	/// </summary>
	private MissionItem selectedMissionItem;
	/// <summary>
	/// True only when the panel was opened with EventInit; Back from mission selection then returns
	/// to the event list instead of closing.
	/// </summary>
	bool isEvent;
	private List<HelperItemController> helpItemList = new List<HelperItemController>();
	private HelperItemController selectedHelperItem;
	private NewAudioController audioController;

	/// <summary>
	/// Caps how many helper items HelperAdd builds, e.g. 45 helpers produce 30 items.
	/// </summary>
	int showMaxFriendNum = 30;

	// Use this for initialization
	void Start () {
		// The cached audio controller is used later by StartExplore and MPBuyAPIComplete.
		audioController = GetComponent<MAComponent>().GetNewAudioController();
		ButtonControl.AddEventListenerComponent(backButton, new UIEventListener.VoidDelegate(OnBackButtonClick));
		ButtonControl.AddEventListenerComponent(missionStartButton, new UIEventListener.VoidDelegate(OnMissionStartButtonClick));
		ButtonControl.AddEventListenerComponent(searchButton, new UIEventListener.VoidDelegate(OnHelperSearchButtonClick));
		ButtonControl.AddEventListenerComponent(searchEscButton, new UIEventListener.VoidDelegate(OnHelperSearchEscButtonClick));
	}

	/// <summary>
	/// Used by the rank-too-low dialog: records an analytics event stamped with the current time,
	/// then changes scene.
	/// </summary>
	private void GoToTournament()
	{
		EventProperties eventInfo = new EventProperties ();
		eventInfo.AddProperty ( "time", DateTimeUtil.GetNowTimestamp().ToString() );
		AnalyticsManager.TrackEvent("tap_Arena", eventInfo);
		StartCoroutine (ChangeSceneAnimation ());
	}
	
	private IEnumerator ChangeSceneAnimation()
	{
		// Waits as long as TransitionStart reports, so the transition plays before the scene
		// loads.
		yield return new WaitForSeconds(TransitionMaskController.TransitionStart (false));
		CommonObjectsController.LoadScene("Tournament");
	}

	/// <summary>
	/// Opens at StageSelect with nowStage null, clears the helper and mission tables, rebuilds the
	/// helpers and adds one EventItem per stage in GlobalObjects.eventList.
	/// </summary>
	public void EventInit () {
		isEvent = true;
		List<Stage> stageList = GlobalObjects.eventList;
		nowStage = null;
		state = State.StageSelect;
		int n = helperTable.transform.childCount;
		// Children are removed from the last index down to the first.
		for(int t=(n-1); t>=0; t--){
			Transform trans = helperTable.transform.GetChild(t);
			Destroy(trans.gameObject);
		}
		n = missionTable.transform.childCount;
		for(int t=(n-1); t>=0; t--){
			Transform trans = missionTable.transform.GetChild(t);
			Destroy(trans.gameObject);
		}
		
		HelperAdd();

		n = eventTable.transform.childCount;
		for(int t=(n-1); t>=0; t--){
			Transform trans = eventTable.transform.GetChild(t);
			Destroy(trans.gameObject);
		}

		for (int i = 0; i < stageList.Count; ++i) {
			Stage stage = stageList[i];
			// The stage matching GlobalObjects.nowStageId is flagged, and the id is then reset to
			// 0, so the flag applies to this build only.
			bool isNowEvent = GlobalObjects.nowStageId == stage.id;
			EventItem eventItem = NGUITools.AddChild(eventTable, eventPrefab).GetComponent<EventItem> ();
			eventItem.gameObject.name = "Event-" + i.ToString();
			eventItem.Init (stage, i, false, isNowEvent);

			ButtonControl.AddEventListenerComponent (eventItem.gameObject, new UIEventListener.VoidDelegate (OnEventButtonClick) );
			if(isNowEvent){
				GlobalObjects.nowStageId = 0;
			}
		}
		scrollView.ResetPosition();
		
		EventStageInit ();

		StartCoroutine (EnableBackButton ());
		stageDescrPanelTween.gameObject.SetActive(true);
		contentPanelTween.PlayForward();
		stageDescrPanelTween.PlayForward();
		float tempF = addScrollItem.ItemList.Count;
		int tempH = 5;
		if(tempF <= tempH){
			scrollBar.gameObject.SetActive(true);
		}
	}


	
	/// <summary>
	/// Opens directly at MissionSelect; because isEvent is false, Back from here closes the panel.
	/// </summary>
	public void Init (Stage stage) {
		isEvent = false;
		this.nowStage = stage;
		state = State.MissionSelect;
		ChangeBackButtonInfo();
		int n = helperTable.transform.childCount;
		for(int t=(n-1); t>=0; t--){
			Transform trans = helperTable.transform.GetChild(t);
			Destroy(trans.gameObject);
		}
		n = missionTable.transform.childCount;
		for(int t=(n-1); t>=0; t--){
			Transform trans = missionTable.transform.GetChild(t);
			Destroy(trans.gameObject);
		}

		HelperAdd();

		int missionCount = 0;
		for (int i = 0; i < stage.missions.Count; ++i) {
			Mission mission = stage.missions[i];
			
			// Only active missions get items, and missionCount is their index among the shown
			// ones, e.g. if the second mission is inactive, the third gets index 1.
			if( mission.IsActive() ){
				// Same one-shot highlight as for events: a match resets GlobalObjects.nowMissionId
				// to 0.
				bool isNowMission = GlobalObjects.nowMissionId == mission.id;
				MissionItem missionItem = NGUITools.AddChild (missionTable, missionPrefab).GetComponent<MissionItem> ();
				missionItem.gameObject.name = mission.order.ToString();
				missionItem.Init (mission, missionCount, false, isNowMission);
				if(isNowMission){
					GlobalObjects.nowMissionId = 0;
				}

				ButtonControl.AddEventListenerComponent (missionItem.missionButton, new UIEventListener.VoidDelegate (OnMissionButtonClick) );
				++missionCount;
			}
		}
		scrollView.ResetPosition();

		// MissionInit finds the items built above, so it only fills labels and plays the entry
		// animations.
		MissionInit ();

		StartCoroutine (EnableBackButton ());
		stageDescrPanelTween.gameObject.SetActive(true);
		contentPanelTween.PlayForward();
		stageDescrPanelTween.PlayForward();
		float tempF = addScrollItem.ItemList.Count;
		int tempH = 5;
		if(tempF <= tempH){
			scrollBar.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// A null argument means the full GlobalObjects helper list; a search passes a filtered list,
	/// and only then is ResetPos called on each item.
	/// </summary>
	void HelperAdd(List<OtherPlayer> helperList = null)
	{
		List<OtherPlayer> h = helperList;
		if(h == null)
		{
			h = GlobalObjects.GetHelperList();
		}
		// InitItem is given the capped count, and every item is then handed the whole list h.
		int n = Mathf.Min(h.Count, showMaxFriendNum);
		addScrollItem.InitItem(n);
		helpItemList.Clear();
		for (int i = 0; i < addScrollItem.ItemList.Count; ++i) {
			HelperItemController helpItem = addScrollItem.ItemList[i].GetComponent<HelperItemController>();
			helpItem.Init (h);
			helpItemList.Add(helpItem);
			if(spiritInforPanelController != null)
			{
				helpItem.SetSpiritInforPanelController(spiritInforPanelController);
			}
			ButtonControl.AddEventListenerComponent (helpItem.gameObject, new UIEventListener.VoidDelegate (OnHelperButtonClick) );
			if(helperList != null)
			{
				helpItem.ResetPos ();
			}
		}
		// The bar resets to the top and shows only when totalNum exceeds 5; barSize is the visible
		// fraction, e.g. 10 helpers give 0.5 and a denominator of 580.
		scrollBar.value = 0;
		float tempF = addScrollItem.totalNum;
		int tempH = 5;
		if(tempF > tempH){
			this.scrollBar.gameObject.SetActive(true);
			this.scrollBar.barSize = tempH/tempF;
			this.denominator = ((tempF-tempH)*116);
			// Drag-start and stop notifications toggle isMoving, which lets Update drive OnMoving.
			addScrollItem.targetScrollView.onDragStarted += new UIScrollView.OnDragNotification(this.OnMovingStart);
			addScrollItem.targetScrollView.onStoppedMoving += new UIScrollView.OnDragNotification(OnMovingEnd);
		}else{
			this.scrollBar.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Disabling reaches every HelperItemController in the scene; re-enabling skips
	/// selectedHelperItem, so the chosen helper stays unclickable.
	/// </summary>
	void EnableHelperButtons(bool isEnable)
	{
		HelperItemController[] helpers = UnityEngine.Object.FindObjectsOfType<HelperItemController>();
		foreach (HelperItemController help in helpers) {
			if(!isEnable || help != selectedHelperItem)
				help.EnableHelperButton(isEnable);
		}
	}

	/// <summary>
	/// Same rule as for helpers: re-enabling leaves selectedMissionItem disabled.
	/// </summary>
	void EnableMissionButtons(bool isEnable)
	{
		MissionItem[] missions = UnityEngine.Object.FindObjectsOfType<MissionItem>();
		foreach (MissionItem mission in missions) {
			if(!isEnable || mission != selectedMissionItem)
				mission.EnableMissionButton(isEnable);
		}
	}

	/// <summary>
	/// Shows the event prompt and plays Enter2 when coming back from a stage (nowStage still set),
	/// or Enter otherwise, then clears nowStage.
	/// </summary>
	void EventStageInit()
	{
		ChangeBackButtonInfo();
		
		stageDescrLabel.text = "請選擇活動";

		EventItem[] events = UnityEngine.Object.FindObjectsOfType<EventItem>();
		foreach (EventItem eventItem in events) {
			if(nowStage != null)
				eventItem.Enter2();
			else
				eventItem.Enter();
			
		}
		nowStage = null;
	}

	/// <summary>
	/// Needs nowStage set. Hides the event items, builds mission items only when none exist in the
	/// scene, then plays Enter2 when returning from helper selection (selectedMissionItem set) or
	/// Enter otherwise.
	/// </summary>
	void MissionInit()
	{
		Stage stage = nowStage;

		stageNameLabel.text = stage.name;
		stageDescrLabel.text = stage.descr;

		EventItem[] events = UnityEngine.Object.FindObjectsOfType<EventItem>();
		if (events != null)
		{
			for(int i = 0; i < events.Length; i ++)
			{
				EventItem item = events[i];
				item.Leave();
			}
		}
		
		MissionItem[] missions = UnityEngine.Object.FindObjectsOfType<MissionItem>();
		if(missions == null || missions.Length == 0)
		{
			int missionCount = 0;
			for (int i = 0; i < stage.missions.Count; ++i) {
				Mission mission = stage.missions[i];
				
				if( mission.IsActive() ){
					MissionItem missionItem = NGUITools.AddChild (missionTable, missionPrefab).GetComponent<MissionItem> ();
					missionItem.gameObject.name = mission.order.ToString();
					missionItem.Init (mission, missionCount, false, false);
					
					ButtonControl.AddEventListenerComponent (missionItem.missionButton, new UIEventListener.VoidDelegate (OnMissionButtonClick) );
					++missionCount;
				}
			}
			// Queried again so the newly built items also receive the entry animation.
			missions = UnityEngine.Object.FindObjectsOfType<MissionItem>();
		}
		scrollView.ResetPosition();

		for (int i = 0; i < missions.Length; ++i) {
			MissionItem mission = missions[i];
			if(selectedMissionItem != null)
				mission.Enter2();
			else
				mission.Enter();
		}
		selectedMissionItem = null;
	}

	/// <summary>
	/// Mission items leave while the helper label, search panel and scroll bar slide in. When
	/// coming back from the deck, the chosen helper plays GoDown and the others Enter2; otherwise
	/// all play Enter.
	/// </summary>
	void HelpersInit()
	{
		MissionItem[] missions = UnityEngine.Object.FindObjectsOfType<MissionItem>();
		foreach (MissionItem mission in missions) {
			mission.Leave();
		}
		StartCoroutine(AnimationControl.Move(helpLabel.transform.localPosition, new Vector3(0,140,0), helpLabel, 0.4f));
		StartCoroutine(AnimationControl.Move(searchPanel.transform.localPosition, new Vector3(0,200,0), searchPanel, 0.4f));
		StartCoroutine(AnimationControl.Move(scrollBar.gameObject.transform.localPosition, new Vector3(300,300,0), scrollBar.gameObject, 0.4f));

		HelperItemController[] helpers = UnityEngine.Object.FindObjectsOfType<HelperItemController>();
		foreach (HelperItemController help in helpers) {
			if(selectedHelperItem != null)
			{
				if(help == selectedHelperItem)
					help.GoDown();
				else 
					help.Enter2();
			}
			else
				help.Enter();
		}
		// Cleared after the animations are chosen, so the next helper click sets it fresh.
		selectedHelperItem = null;	

		// The stage description shrinks and is deactivated after its tween; the mission
		// description appears only after that delay.
		stageDescrPanelTween.PlayReverse();
		StartCoroutine (DisableAfterTween (stageDescrPanelTween));
		StartCoroutine (EnableMissionDescrPanel ());
	}

	/// <summary>
	/// Waits out the stage tween so the two panels do not show together. Reads selectedMissionItem
	/// and nowStage after the wait, so both must still be set then.
	/// </summary>
	IEnumerator EnableMissionDescrPanel()
	{
		yield return new WaitForSeconds(stageDescrPanelTween.duration);
		missionDescrPanelTween.gameObject.SetActive(true);
		missionDescrMissionNameLabel.text = selectedMissionItem.GetMission().name;
		missionDescrStageNameLabel.text = nowStage.name;
		missionDescrMpCostLabel.text = "體力消耗" + selectedMissionItem.GetMission().mp_cost.ToString();
		missionDescrRankLabel.text = "擂台等級" + selectedMissionItem.GetMission().rank_limit.ToString();
		missionDescrPanelTween.PlayForward();
	}

	/// <summary>
	/// Every helper except the chosen one leaves; the chosen one is moved under tempParent and
	/// plays GoUp, the helper widgets slide left and deckLabel slides in.
	/// </summary>
	void DeckInit()
	{
		HelperItemController[] helpers = UnityEngine.Object.FindObjectsOfType<HelperItemController>();
		foreach (HelperItemController help in helpers) {
			if(help != selectedHelperItem)
				help.Leave();
			else
			{
				help.transform.parent = tempParent;
				help.GoUp();
			}
		}

		StartCoroutine(AnimationControl.Move(helpLabel.transform.localPosition, new Vector3(-800,140,0), helpLabel, 0.4f));
		StartCoroutine(AnimationControl.Move(searchPanel.transform.localPosition, new Vector3(-800,200,0), searchPanel, 0.4f));
		StartCoroutine(AnimationControl.Move(scrollBar.gameObject.transform.localPosition, new Vector3(-500,300,0), scrollBar.gameObject, 0.4f));
		StartCoroutine(AnimationControl.Move(deckLabel.transform.localPosition, new Vector3(0,140,0), deckLabel, 0.4f));

		deckSelectPanelController.Enter();
	}

	//Event select
	void OnEventButtonClick(GameObject go){
		// An ended event shows an alert and leaves the state unchanged.
		if(!go.GetComponent<EventItem>().IsEventEnd()){
			nowStage = go.GetComponent<EventItem>().GetStage();
			state = State.MissionSelect;
			ChangeBackButtonInfo();
			int n = missionTable.transform.childCount;
			for(int t=(n-1); t>=0; t--){
				// Removed at once, not at end of frame, so MissionInit's FindObjectsOfType finds
				// no items and rebuilds the list for the new stage.
				DestroyImmediate(missionTable.transform.GetChild(t).gameObject);
			}
			MissionInit ();
			StartCoroutine (EnableBackButton ());
		}else{
			GetComponent<MAComponent>().ShowAlertDialog("糟糕，慢了！",  "活動任務已結束OAQ。", "確認", null);
		}
	}

	//MissionSelect
	void OnMissionButtonClick(GameObject go){
		state = State.HelperSelect;
		ChangeBackButtonInfo();
		// The listener sits on missionButton, so the MissionItem is looked up on its parents.
		selectedMissionItem = go.GetComponentInParent<MissionItem>();
		if(selectedMissionItem == null)
			LogUtil.Info("Selected Mission Item is null");
		else
			LogUtil.Info("Selected Mission Item is not null");
		HelpersInit ();
		StartCoroutine (EnableBackButton ());
	}

	//HelperSelect
	void OnHelperButtonClick(GameObject go){
		state = State.DeckSelect;
		ChangeBackButtonInfo();
		// The listener sits on the helper item's own object, so GetComponent is enough.
		selectedHelperItem = go.GetComponent<HelperItemController>();
		if(selectedHelperItem == null)
			LogUtil.Info("Selected Helper Item is null");
		else
			LogUtil.Info("Selected Helper Item is not null");
		DeckInit ();
		StartCoroutine (EnableBackButton ());
	}

	//Back Button
	void OnBackButtonClick(GameObject go){
		// Each branch undoes exactly one step; the last branch also covers MissionSelect on a
		// non-event panel, which closes the panel.
		StartCoroutine (EnableBackButton ());
		//DeckSelect -> HelperSelect
		if(state == State.DeckSelect){
			state = State.HelperSelect;
			ChangeBackButtonInfo();
			// Slides the helper widgets back from the left while deckLabel returns to the right.
			StartCoroutine(AnimationControl.Move(helpLabel.transform.localPosition, new Vector3(0,140,0), helpLabel, 0.4f));
			StartCoroutine(AnimationControl.Move(searchPanel.transform.localPosition, new Vector3(0,200,0), searchPanel, 0.4f));
			StartCoroutine(AnimationControl.Move(deckLabel.transform.localPosition, new Vector3(800,140,0), deckLabel, 0.4f));
			StartCoroutine(AnimationControl.Move(scrollBar.gameObject.transform.localPosition, new Vector3(300,300,0), scrollBar.gameObject, 0.4f));
			HelpersInit ();
			deckSelectPanelController.Leave();
		//HelperSelect -> MissionSelect
		}else if(state == State.HelperSelect){
			state = State.MissionSelect;
			ChangeBackButtonInfo();
			// Helpers play Leave2, their widgets slide right, and the mission description is
			// hidden while the stage description returns.
			HelperItemController[] helpers = UnityEngine.Object.FindObjectsOfType<HelperItemController>();
			foreach (HelperItemController help in helpers) {
				help.Leave2();
			}
			StartCoroutine(AnimationControl.Move(helpLabel.transform.localPosition, new Vector3(800,140,0), helpLabel, 0.4f));
			StartCoroutine(AnimationControl.Move(searchPanel.transform.localPosition, new Vector3(800,200,0), searchPanel, 0.4f));
			StartCoroutine(AnimationControl.Move(scrollBar.gameObject.transform.localPosition, new Vector3(1110,300,0), scrollBar.gameObject, 0.4f));
			StartCoroutine (DisableAfterTween (missionDescrPanelTween));
			stageDescrPanelTween.gameObject.SetActive(true);
			stageDescrPanelTween.PlayForward();
			MissionInit ();
		//MissionSelect & From EventStage -> StageSelect
		}else if(state == State.MissionSelect && isEvent){
			state = State.StageSelect;
			ChangeBackButtonInfo();
			MissionItem[] missions = UnityEngine.Object.FindObjectsOfType<MissionItem>();
			foreach (MissionItem mission in missions) {
				mission.Leave2();
			}
			EventStageInit();
		//StageSelect -> ExitPanel
		}else{
			StartCoroutine(CloseAnimation());
		}
	}

	/// <summary>
	/// Locks the helper, mission and back buttons for 0.6 seconds, which covers the 0.4-second
	/// slides. Each call unlocks after its own delay.
	/// </summary>
	IEnumerator EnableBackButton()
	{
		EnableHelperButtons(false);
		EnableMissionButtons(false);
		backButton.GetComponent<UIButton>().isEnabled = false;
		yield return new WaitForSeconds(0.6f);
		EnableHelperButtons(true);
		EnableMissionButtons(true);
		backButton.GetComponent<UIButton>().isEnabled = true;
	}

	/// <summary>
	/// Items play Leave2, then after 0.3 seconds both panels shrink, and the panel deactivates once
	/// the content tween's duration has passed.
	/// </summary>
	IEnumerator CloseAnimation()
	{

		foreach (MissionItem item in UnityEngine.Object.FindObjectsOfType<MissionItem>()) {
			item.Leave2();
		}
		foreach (EventItem item in UnityEngine.Object.FindObjectsOfType<EventItem>()) {
			item.Leave2();
		}
		yield return new WaitForSeconds(0.3f);

		contentPanelTween.PlayReverse();
		stageDescrPanelTween.PlayReverse();
		yield return new WaitForSeconds(contentPanelTween.duration);

		gameObject.SetActive(false);
	}

	/// <summary>
	/// Deactivates the tween's object once its duration has elapsed.
	/// </summary>
	IEnumerator DisableAfterTween(TweenScale tween)
	{
		yield return new WaitForSeconds(tween.duration);
		tween.gameObject.SetActive(false);
	}
	
	//Start Game
	void OnMissionStartButtonClick(GameObject go){
		// Needs both a selected mission and a selected helper; the player's deck_id is sent plus
		// one.
		MissionStartAPI api = new MissionStartAPI(GlobalObjects.GetSessionKey(), selectedMissionItem.GetMission().id, GlobalObjects.GetPlayer().deck_id+1, selectedHelperItem.GetHelper().user_id);
		api.SetCallBack(OnMissionStartComplete, OnMissionStartError);
		api.Start();
	}

	void OnMissionStartComplete(APIBase api)
	{
		GlobalObjects.SetMissionData(((MissionStartAPI)api).GetMissionData(), selectedMissionItem.GetMission(), selectedHelperItem.GetHelper(), true);
		StartCoroutine(StartExplore());
		// The start button's collider is turned off after success, so a second tap during the
		// transition sends nothing.
		missionStartButton.transform.GetComponent<BoxCollider>().enabled = false;
	}

	void OnMissionStartError(APIBase api, int status, string message)
	{
		// Codes not listed below are only logged.
		APIBase.ErrorCode error = (APIBase.ErrorCode) status;
		switch (error) {
		case APIBase.ErrorCode.UserCardPoolIsFull:
			GetComponent<MAComponent>().ShowConfirmDialog(string.Empty, "已達到背包格數上限，\n請去「精靈頁」用10聖水擴大5格背包、出售或合成精靈", "去精靈頁", "取消", ()=>{
				MenuButtonsController.SetMainOptionPanelActive (true);
				MenuButtonsController.instance.spiritSceneButton.SendMessage("OnClick");
			}, null);
			break;
		case APIBase.ErrorCode.UserRankNotEnough:
			GetComponent<MAComponent>().ShowConfirmDialog(string.Empty, "擂台等級不足，需要擂台等級，請前往首頁參加擂台，提昇擂台等級。", "參加擂台", "取消", ()=>{
				MenuButtonsController.SetMainOptionPanelActive(true);
				GoToTournament();
			}, null);
			break;
		case APIBase.ErrorCode.UserMPNotEnough:
			// If even a full refill cannot pay the cost, buying is pointless, so only an alert is
			// shown.
			if(GlobalObjects.GetPlayer().mp_limit < selectedMissionItem.GetMission().mp_cost){
				GetComponent<MAComponent>().ShowAlertDialog(string.Empty, "體力不足無法進行任務，請先努力提昇等級！", "確定", null);
			}else{
				int nowBuyNum = GlobalObjects.GetPlayer().mpbuy_count;
				// The crystal price is 10 for counts 0 to 2, then (count − 1) × 10, e.g. 4
				// purchases today gives 30.
				int needCrystal = 10;
				if(nowBuyNum > 2)
					needCrystal = (nowBuyNum-1)*10;
				Singleton<DialogManager>.Instance.ShowConfirmDialog("體力不足", "可請求fb朋友，獲得體力 +3幫助，也可使用 "+needCrystal+" 聖水補滿體力！您本日已 "+nowBuyNum+" 次用聖水補體力。", "前往好友頁面", "花聖水補體力", ()=>{
					OnGoToFriendSceneButtonClick(gameObject);
				},()=>{
					OnMpBuyButtonClick(gameObject);
				}, true);
			}
			break;
		}
		LogUtil.Info(message);
	}

	private IEnumerator StartExplore()
	{
		//聲音
		audioController.PlayMySE(NewAudioController.SE.ReadyToGo);
		audioController.StopCurrentBGM(true);

		yield return new WaitForSeconds(TransitionMaskController.TransitionStart (false));
		Application.LoadLevel("NewBattle");
	}
	
	
	void OnGoToFriendSceneButtonClick(GameObject go){
		// The friend scene needs the "isFBBind" PlayerPrefsX flag; without it, the dialog offers
		// to load the "Logo" scene.
		if( PlayerPrefsX.GetBool("isFBBind") ){
			StartCoroutine( ChangeToFriendScene() );
		}else{
			GetComponent<MAComponent>().ShowConfirmDialog(string.Empty, "要登入FB才能使用好友功能", "登入", "取消", ()=>{
				Application.LoadLevel("Logo");
			}, null);
		}
	}
	
	IEnumerator ChangeToFriendScene()
	{
		yield return new WaitForSeconds(TransitionMaskController.TransitionStart (false));
		CommonObjectsController.LoadScene("Friends");
	}	

	void OnMpBuyButtonClick(GameObject go){
		MPBuyAPI api = new MPBuyAPI(GlobalObjects.GetSessionKey());
		api.SetCallBack(MPBuyAPIComplete, MPBuyAPIError);
		api.Start();
	}
	
	void MPBuyAPIComplete(APIBase api)
	{
		// Updates the local player: mp becomes mp_limit, and crystal and mpbuy_count come from the
		// response.
		GlobalObjects.GetPlayer().mp_now = GlobalObjects.GetPlayer().mp_limit;
		GlobalObjects.GetPlayer().crystal = ((MPBuyAPI)api).GetCrystal();
		GlobalObjects.GetPlayer().mpbuy_count = ((MPBuyAPI)api).GetMPBuyCount();
		GetComponent<MAComponent>().ShowAlertDialog("購買成功", "體力已補滿！", "確認", null);
		//聲音
		audioController.PlayMySE(NewAudioController.SE.UseWater);
	}
	
	void MPBuyAPIError(APIBase api, int status, string message)
	{
		LogUtil.Info(message);
		APIBase.ErrorCode error = (APIBase.ErrorCode) status;
		switch (error) {
		// Only CrystalNotEnough gets a dialog, which opens the shop; every error is logged first.
		case APIBase.ErrorCode.CrystalNotEnough:
			GetComponent<MAComponent>().ShowConfirmDialog("聖水不足", "您沒有足夠的聖水進行任務，是否要購買聖水？", "確定", "取消",delegate {
				MenuButtonsController.instance.shopSceneButton.SendMessage("OnClick");
			}, null);
			break;
		}
	}
	
	public void Search(){
		SearchFriend(searchInput.value);
	}
	
	/// <summary>
	/// Case-sensitive substring match on helper names; an empty input matches every name, so the
	/// Esc button brings back the full list through the search path.
	/// </summary>
	private void SearchFriend(string inputString){
		List<OtherPlayer> searchHelperList = new List<OtherPlayer>();
		for(int i=0; i<GlobalObjects.GetHelperList().Count; i++){
			if(GlobalObjects.GetHelperList()[i].name.Contains(inputString))
				searchHelperList.Add(GlobalObjects.GetHelperList()[i]);
		}
		HelperAdd(searchHelperList);
	}
	
	void OnHelperSearchButtonClick(GameObject go){
		SearchFriend(searchInput.value);
	}
	
	void OnHelperSearchEscButtonClick(GameObject go){
		searchInput.value = string.Empty;
		SearchFriend(searchInput.value);
	}
	
	/// <summary>
	/// Exactly one of the four indicators is active for each state.
	/// </summary>
	void ChangeBackButtonInfo(){
		stageNameLabel.gameObject.SetActive(state == State.MissionSelect);
		deckSelectIcon.gameObject.SetActive(state == State.DeckSelect);
		friendSelectIcon.gameObject.SetActive(state == State.HelperSelect);
		stageSelectLabel.gameObject.SetActive(state == State.StageSelect);
	}

	/// <summary>
	/// At or beyond denominator the bar sits at 1; the guard avoids dividing by zero or a negative,
	/// e.g. y = 174 with denominator 348 gives 0.5.
	/// </summary>
	void OnMoving()
	{
		if(addScrollItem.targetScrollView.transform.localPosition.y >= denominator){
			scrollBar.value = 1;
		}else{
			if(denominator <= 0){
				scrollBar.value = 0;
			}else{
				scrollBar.value = addScrollItem.targetScrollView.transform.localPosition.y/denominator;
			}
		}
	}

	void Update()
	{
		if(isMoving)
			OnMoving();
	}

	void OnEable(){
		scrollView.ResetPosition();
	}

	private void OnMovingStart()
	{
		isMoving = true;
	}

	private void OnMovingEnd()
	{
		isMoving = false;
	}
}

/*
 * Shows the friend requests the server holds for the player and sends the player's answers back.
 * Each enable fetches the list, drops entries with no showUser and the all-MP requests, and lays
 * the rest out in a pool of up to 15 row panels. Panels report ticks to OnItemSelect. On confirm,
 * ticked and unticked requests are sorted into MP check/delete and unlock check/delete id lists
 * for a single send call. A successful send updates the player's MP and then chains the info-list
 * and card-list refreshes, after which it either closes the popup or reloads the list. On disable,
 * unticked MP requests are sent as deletes.
 */
using UnityEngine;
using System.Collections.Generic;

public class RequestListController : MonoBehaviour {

	public GameObject itemParent;//無窮滑動物件容器
	public GameObject itemPrefab;//無窮滑動物件
	public GameObject selectAllButton;
	public GameObject sendButton;
	/// <summary>
	/// Shown in place of the rows when, after filtering, no requests remain.
	/// </summary>
	public GameObject missingLabel;//若沒任何請求則顯示的缺失字串
	public FriendsMenuEscControl m_escControll;
	public UIScrollView scrollView;
	public UIScrollBar scrollBar;
	private float denominator;
	private bool isMoving;
	
	public delegate void VoidDelegate();
	
	private VoidDelegate onRequestListComplete = null;//請求列表得到server回應並建表與排版結束事件
	
	private List<RequestMessage> messageList;
	private List<RequestMessagePanelController> itemList;
	/// <summary>
	/// Set by CheckSealUnlockMessage when a sealed-sprite unlock is accepted. It is read and
	/// cleared after a successful send to offer a jump to the spirit page.
	/// </summary>
	private bool isAskJumpToSpritePage = false;//詢問是否有精靈需要前往頁面就位
	private int selectCount;
	private int allLine = 15;//請求列表假設一次收到的數量
	private int showLine = 7;//請求列表假設一頁顯示的數量
	
	// Use this for initialization
	void OnEnable () {
		if(selectAllButton)
			ButtonControl.AddEventListenerComponent(selectAllButton,SelectAll);
		if(sendButton)
			ButtonControl.AddEventListenerComponent(sendButton,OnClickConfirm);
		if(escButtonForPopup)
			ButtonControl.AddEventListenerComponent(escButtonForPopup,OnEscButtonForPopup);

		// The list is fetched again on every enable, so its content always comes from the latest
		// server response.
		GetRequestList ();
	}

	private CommonDelegate.CommonVoidDelegate closeCallBack;
	/// <summary>
	/// When set, this panel works as a popup: a successful send closes it instead of reloading the
	/// list.
	/// </summary>
	public GameObject escButtonForPopup;

	public void InitCloseCallBack(CommonDelegate.CommonVoidDelegate method)
	{
		closeCallBack = method;
	}

	void Start(){
		NewbieFlagManager.LoadFlag();
		if( !NewbieFlagManager.GetFlag( NewbieFlagManager.FlagType.FriendMsg ) ){
			var uiRoot = GameObject.Find( "UI Root" );
			OwlDialogControl owlDialog = Singleton<ResourceLoadManager>.Instance.GetInst<OwlDialogControl>( uiRoot , ResourcePreb.OwlDialog);
			owlDialog.AddString( "大人～您的朋友沒體力在該該叫囉！" +
					"\n快來回應朋友幫補體力請求，" +
					"\n或是接收他們好心發給您的體力補充！" + 
					"\n如果體力沒缺那麼多，" +
					"\n剩下的體力會幫大人留著下次用。",
					OwlDialogControl.Type.Shock );
			owlDialog.SetCallBack( OnDialog701End );
		}//朋友頁面精靈教學
	}

	void OnDialog701End(){
		Singleton<ResourceLoadManager>.Instance.DestroyUI( ResourcePreb.OwlDialog );
		NewbieFlagManager.SetFlagOn( NewbieFlagManager.FlagType.FriendMsg );
		NewbieFlagManager.SaveFlag();
	}

	void OnEscButtonForPopup(GameObject go)
	{
		this.gameObject.SetActive(false);
		
		if(closeCallBack != null)
		{
			closeCallBack();
		}		
	}

	void OnDisable(){
		RemoveOldRequest ();
	}
	
	void GetRequestList() {
		// The send button stays disabled and the count stays at zero until ticks arrive from the
		// rows rebuilt by the response.
		sendButton.GetComponent<UIButton>().isEnabled = false;
		selectCount = 0;
		
		RequestListAPI api = new RequestListAPI(GlobalObjects.GetSessionKey());
		api.SetCallBack(RequestListComplete, RequestListError);
		api.Start();
	}
	
	void RequestListComplete(APIBase api) {
		missingLabel.SetActive(false);
		List<RequestObject> requestObject = (api as RequestListAPI).GetRequestObjectList();

		// Walks backward so that RemoveAt does not shift entries that have not been checked yet.
		for(int i = requestObject.Count - 1; i >= 0; i--){
			if(requestObject[i].showUser == null)
				requestObject.RemoveAt(i);
		}
		
		if(requestObject.Count > 0) {
			messageList = new List<RequestMessage>();
			for(int i=0;i < requestObject.Count;i++) {
				RequestMessage msg = new RequestMessage();
				msg.request = requestObject[i];
				messageList.Add(msg);
			}
			//抽掉回應APL與禮物一鍵後的message
			List<RequestMessage> fixMessageList = new List<RequestMessage>();
			for(int i=0;i < messageList.Count;i++) {
				if(!RequestObject.IsMPAll_Request(messageList[i])) {
					fixMessageList.Add(messageList[i]);
				}
			}
			messageList = fixMessageList;

			// Builds the panel pool on the first response and reuses it on later ones.
			if(itemList == null){
				InstantiateItem(messageList);
			}else{
				ResetData(messageList);
			}

			itemParent.GetComponent<UIScrollView>().ResetPosition();
			scrollBar.value = 0;
		} else {
			missingLabel.SetActive(true);
			ClearData();
		}

		// Sizes the bar from the count left after the null-showUser removal.
		float scrollBarDivisor = requestObject.Count;
		if(scrollBarDivisor <= showLine){
			scrollBar.gameObject.SetActive(false);
		}else{
			scrollBar.gameObject.SetActive(true);
			scrollBar.barSize = showLine / scrollBarDivisor;
			//收到的總數大於一頁可顯示的數量時才要啟用滾動條功能
			//個數 * 列的高度 = 總寬度 - 一頁顯示寬度
			denominator = (scrollBarDivisor - showLine) * 116;
			scrollView.onDragStarted += OnMovingStart;
			scrollView.onStoppedMoving += OnMovingEnd;
		}
	}

	/// <summary>
	/// Hides every panel but keeps it for reuse.
	/// </summary>
	void ClearData(){//因為服務器無資料而沒有請求，清除舊資料
		if(itemList != null){
			for(int i = 0;i < itemList.Count;i++){
				itemList[i].gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Unlike InstantiateItem, this grows the pool when needed. A pool of 5 with 12 messages gains
	/// 7 panels, while 3 messages leave panels 3 and up hidden.
	/// </summary>
	void ResetData(List<RequestMessage> messageList){//因為進入頁面時有新資料，重新刷出資料
		int line = Mathf.Min(allLine,messageList.Count);		
		//設定真正的資料上去，分行資料都是額外分的，只不過每行都要重排, 注意:是排直的
		for(int i=0;i < line;i++){
			if(i >= itemList.Count)
				itemList.Add(NGUITools.AddChild(itemParent, itemPrefab).GetComponent<RequestMessagePanelController>());
			itemList[i].gameObject.SetActive(true);
			var currentList = new List<RequestMessage>();
			var indexList = new List<int>();
			
			for(int j = i;j < messageList.Count;j+=allLine){
				currentList.Add(messageList[j]);
				indexList.Add(j);
			}
				
			itemList[i].Init(currentList, indexList, OnItemSelect);
		}
		
		for(int i = messageList.Count;i < itemList.Count;i++){
			itemList[i].gameObject.SetActive(false);
		}
		
		itemParent.GetComponent<UIScrollView>().ResetPosition();
		scrollBar.value = 0;
		
		float scrollBarDivisor = messageList.Count;
		if(scrollBarDivisor <= showLine){
			scrollBar.gameObject.SetActive(false);
		}else{
			scrollBar.gameObject.SetActive(true);
			scrollBar.barSize = showLine / scrollBarDivisor;
			//收到的總數大於一頁可顯示的數量時才要啟用滾動條功能
			//個數 * 列的高度 = 總寬度 - 一頁顯示寬度
			denominator = (scrollBarDivisor - showLine) * 116;
			scrollView.onDragStarted += OnMovingStart;
			scrollView.onStoppedMoving += OnMovingEnd;
		}
	}
	
	void RequestListError(APIBase api, int status, string message) {
		LogUtil.Info(message);
	}
	
	/// <summary>
	/// Until this list exists, SelectAll does nothing, since no rows have been built yet.
	/// </summary>
	void InstantiateItem (List<RequestMessage> messageList){
		itemList = new List<RequestMessagePanelController>();
		
		int line = Mathf.Min(this.allLine, messageList.Count);
		//依量生產出等同一頁數量的物件出來重覆使用
		for(int i=0;i < line;i++){
			GameObject itemObj = NGUITools.AddChild(itemParent, itemPrefab);
			RequestMessagePanelController item = itemObj.GetComponent<RequestMessagePanelController>();
			var currentList = new List<RequestMessage>();
			var indexList = new List<int>();
			
			for(int j = i;j < messageList.Count;j+=allLine){
				currentList.Add(messageList[j]);
				indexList.Add(j);
			}
			item.Init(currentList, indexList, OnItemSelect);
			
			itemList.Add(item);
		}
		
		if(onRequestListComplete != null)
			onRequestListComplete();
	}
	
	void SelectAll(GameObject go) {
		if(itemList == null)
			return;
		for(int i=0;i < itemList.Count;i++){
			if(itemList[i].gameObject.activeSelf)
			itemList[i].SelectAll(true);
		}
	}
	
	public void UnSelectAll() {
		for(int i=0;i < itemList.Count;i++){
			if(itemList[i].gameObject.activeSelf)
				itemList[i].SelectAll(false);
		}
	}
	
	/// <summary>
	/// Sorts only UNLOCK requests. For a GRANTED one, the text before the first '_' in the request
	/// value is the sprite id. Its count is the sprite's unlock_friends plus the grants already
	/// accepted in this pass, so a sprite with 2 friends and two ticked grants accepts the first
	/// (2&lt;3) and deletes the second (3). An unknown sprite gets a count of −1 and is deleted.
	/// Ticked non-GRANTED unlock requests are always accepted.
	/// </summary>
	void CheckSealUnlockMessage(List<int> unlock_check,List<int> unlock_delete) {
		isAskJumpToSpritePage = false;

		var demandingUnlockSpritesCount = new Dictionary<string,int>();
		for( int i = 0; i < messageList.Count; i++ ){
			var message = messageList[i];
			if( message.request.request_type == RequestObject.RequestType.UNLOCK ){
				if( message.request.message_type == RequestObject.MessageType.GRANTED){
					var demanding_unlock_sprite_id = message.request.request_value.Split('_')[0];
					if( !demandingUnlockSpritesCount.ContainsKey( demanding_unlock_sprite_id ))
						demandingUnlockSpritesCount.Add( demanding_unlock_sprite_id, 0 );
					var sprite = Common.SearchSpirit( demanding_unlock_sprite_id );
					var unlockCount = -1;
					if( sprite != null )
						unlockCount = sprite.unlock_friends.Count + demandingUnlockSpritesCount[demanding_unlock_sprite_id];					
					if( message.isSelect ){						
						if( unlockCount == -1 )
							unlock_delete.Add( message.request.request_id );
						else if ( sprite.is_lock && unlockCount < 3 ){
							demandingUnlockSpritesCount[demanding_unlock_sprite_id]++;
							unlock_check.Add( message.request.request_id );
							isAskJumpToSpritePage = true;
						} else {
							unlock_delete.Add( message.request.request_id );
						}
					}else if( sprite == null
						|| sprite.is_lock == false
						|| unlockCount >= 3 ){//他已經解封但是你還未領取或者已可解三次
						unlock_delete.Add( message.request.request_id );
					}
				}else if( message.isSelect ){
					unlock_check.Add( message.request.request_id );
				}
			}
		}
	}
	
	void OnClickConfirm(GameObject go) {
		List<int> check = new List<int>();
		List<int> delete = new List<int>();
		List<int> unlock_delete = new List<int>();
		List<int> unlock_check = new List<int>();
		//所有請求
		int singleMPInvite = 0, 
			allMPInvite = 0;
		bool isMPOver = false;
		// Scans from the end, so the ticked all-MP grant with the highest index wins. Its presence
		// makes the next loop skip all single MP grants.
		for(int i = messageList.Count - 1;i >= 0; i--) {
			if(messageList[i].isSelect && RequestObject.IsMPAll_Grant(messageList[i])) {
				allMPInvite = messageList[i].request.request_id;
				break;
			}
		}
		for(int i = messageList.Count - 1;i >= 0; i--) {
			if(messageList[i].isSelect) {
				if(RequestObject.IsMP_Request(messageList[i])) {//向別人要體力
					check.Add(messageList[i].request.request_id);
				} else if(RequestObject.IsMP_Grant(messageList[i]) 
				          && allMPInvite == 0) {//別人要給你體力
					if(messageList[i].request.request_type == 
					   RequestObject.RequestType.ADD_3_MP){
						// Accepts ADD_3_MP grants while MP plus the amount already queued is below
						// the limit, adding 3 each time. With 8 of 10 MP, the first grant is
						// accepted and the second (8+3=11) sets isMPOver.
						if(
							(GlobalObjects.GetPlayer().mp_now + singleMPInvite)
						   < GlobalObjects.GetPlayer().mp_limit){
							check.Add(messageList[i].request.request_id);
							singleMPInvite += 3;
						}else{
							isMPOver = true;
						}
					}else{
						isMPOver = true;
					}
				}
			} else if(RequestObject.IsMP_Request(messageList[i]) || RequestObject.IsMPAll_Request(messageList[i])) {
				delete.Add(messageList[i].request.request_id);
			}
		}
		CheckSealUnlockMessage(unlock_check,unlock_delete);
		// An all-MP grant is dropped when MP is already full, and the player gets the alert.
		if(allMPInvite > 0 && GlobalObjects.GetPlayer().mp_now >= GlobalObjects.GetPlayer().mp_limit)
		{
			allMPInvite = 0;
			isMPOver = true;
		}
		//體力已達上限，提示玩家已達上限
		if(isMPOver){
			// The send waits until the alert is dismissed and goes out without the all-MP id.
			Singleton<DialogManager>.Instance.ShowAlertDialog("體力已滿", "你體力補太多，已自動幫你保留剩餘的幫助。", "確定", ()=>{
				SendRequestList(check, delete, unlock_check, unlock_delete);
			});
		}else if(allMPInvite > 0) {
			SendRequestList(check, delete, unlock_check, unlock_delete, allMPInvite);
	
		} else {
			SendRequestList(check, delete, unlock_check, unlock_delete);

			// Analytics events fire only in this branch, not after the alert or the all-MP send.
			if(check.Count > 0){
				var properties = new EventProperties();
				properties.AddProperty("time",DateTimeUtil.GetNowTimestamp().ToString());
				AnalyticsManager.TrackEvent("send_helpHP",properties);
			}

			if(unlock_check.Count > 0){
				var properties = new EventProperties();
				properties.AddProperty("time",DateTimeUtil.GetNowTimestamp().ToString());
				AnalyticsManager.TrackEvent("send_helpUnlock",properties);
			}
		}
	}

	void OnItemSelect(bool isSelected){
		if(isSelected)
			selectCount++;
		else
			selectCount--;

		sendButton.GetComponent<UIButton>().isEnabled = selectCount > 0;
	}

	/// <summary>
	/// Uses the last fetched list and sends only MP-request deletes, so unticked MP requests are
	/// removed when the panel closes.
	/// </summary>
	void RemoveOldRequest () {
		if(messageList == null)
			return;
		List<int> check = new List<int>();
		List<int> delete = new List<int>();
		for(int i = 0;i < messageList.Count;i ++) {
			if(!messageList[i].isSelect && RequestObject.IsMP_Request(messageList[i])) {
				delete.Add(messageList[i].request.request_id);
			}
		}
		SendRequestList(check, delete);
	}
	
	/// <summary>
	/// When no all-MP id is given, invite is −1, and null unlock lists are passed through as they
	/// are.
	/// </summary>
	void SendRequestList(List<int> mp_check, List<int> mp_delete, List<int> unlock_check = null, List<int> unlock_delete = null,int invite = -1) {
		RequestSendAPI api = new RequestSendAPI(
			GlobalObjects.GetSessionKey(), 
			mp_check, 
			mp_delete,
			unlock_check,
			unlock_delete,
			invite
			);
		api.SetCallBack(RequestSendComplete, RequestSendError);
		api.Start();
	}
	
	void RequestSendComplete(APIBase api) {
		// Takes the player's MP from the response before anything else uses it.
		GlobalObjects.GetPlayer().mp_now = (api as RequestSendAPI).GetMPNow();
		
		// Starts before the activity check so that the menu counters refresh even if this panel is
		// already hidden.
		InfoListAPI infoApi = new InfoListAPI(GlobalObjects.GetSessionKey());
		infoApi.SetCallBack(OnInfoListComplete, OnInfoListError);
		infoApi.Start();

		if(!gameObject.activeInHierarchy)
			return;

		if(escButtonForPopup)
		{
			OnEscButtonForPopup(this.gameObject);
		}
		else
		{
			GetRequestList ();

			if (isAskJumpToSpritePage) {
				isAskJumpToSpritePage = false;
				Singleton<DialogManager>.Instance.ShowConfirmDialog("", "您有朋友來幫你解精靈封印，是否前往精靈頁面查看？", "前往精靈頁面", "取消",
				()=>{
					if(m_escControll){
						m_escControll.OnESCButtonClick(null);
					}
					// Opens the spirit page by sending OnClick to the menu's spirit button, after
					// closing the friends menu if there is one.
					MenuButtonsController.instance.spiritSceneButton.SendMessage("OnClick");
				}
				);
			
			}
		}
	}
	
	void GetCardList() {
		CardListAPI api = new CardListAPI(GlobalObjects.GetSessionKey());
		api.SetCallBack(OnGetCardListComplete, OnGetCardListError);
		api.Start();
	}
	
	void OnGetCardListComplete(APIBase api) {
		LogUtil.Info("GetCardListComplete");
		CardListAPI cApi = (api as CardListAPI);
		
		GlobalObjects.GetPlayer().spiritsArray = cApi.GetCardList();
	}
	
	void OnGetCardListError(APIBase api, int status, string message) {
		LogUtil.Info(message);
	}

	void RequestSendError(APIBase api, int status, string message) {
		LogUtil.Info(message);
	}

	void OnInfoListComplete(APIBase api) {
		
		GlobalObjects.giftCount = (api as InfoListAPI).GetGiftCount();
		GlobalObjects.requestCount = (api as InfoListAPI).GetRequestCount();
		
		MenuButtonsController.SetGiftCounter(GlobalObjects.giftCount);
		MenuButtonsController.SetFriendRequestCounter(GlobalObjects.requestCount);
		
		// One invoke for every 200 friend points, plus one for a free draw. For example, 450
		// points and a free draw give 2+1=3.
		int invokeCounter = 0;
		invokeCounter += GlobalObjects.GetPlayer().friend_point / 200;
		if(GlobalObjects.GetPlayer().free_draw)
			invokeCounter ++;
		
		MenuButtonsController.SetInvokeCounter(invokeCounter);
		
		GetCardList();
	}
	
	void OnInfoListError(APIBase api, int status, string message) {
		LogUtil.Info(message);
	}
	
	/// <summary>
	/// Pairs a server request with the tick flag that confirm and disable read.
	/// </summary>
	public class RequestMessage {
		public RequestObject request;
		public bool isSelect;
	}
	
	void OnMovingStart(){
		isMoving = true;
	}
	
	void OnMovingEnd(){
		isMoving = false;
	}
	
	/// <summary>
	/// Maps the vertical offset onto 0..1 for the bar, clamping to 1 at or past the denominator.
	/// </summary>
	void OnMoving(){
		if(scrollView.transform.localPosition.y >= denominator){
			scrollBar.value = 1;
		}else if (denominator <= 0){
			scrollBar.value = 0;
		}else{
			scrollBar.value = scrollView.transform.localPosition.y / denominator;
		}
	}
	
	void Update(){
		if(isMoving)
			OnMoving();
	}
}

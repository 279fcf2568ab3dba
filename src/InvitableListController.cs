/*
 * Shows the player's invitable Facebook friends in a scrolling list, lets the player tick some and
 * sends them a game invite. Start copies the player's invitable-user list into InvitableFriend
 * records and builds a fixed pool of row panels. Each panel takes every fifteenth friend, and
 * Search or OnEnable later reuses the same pool for new data. Panels report ticks through
 * OnItemSelect, which keeps a running count that gates the send button. SendInvite collects the
 * ticked ids for the Facebook request, and RequestCB then reports the request text to the game
 * server. While a drag is in progress, Update keeps the scroll bar in step with the scroll view.
 */
using UnityEngine;
using System.Collections.Generic;

public class InvitableListController : MonoBehaviour {

	public GameObject itemParent;//無窮滑動物件容器
	public GameObject itemPrefab;//無窮滑動物件
	public GameObject selectAllButton;
	public GameObject sendButton;
	public UIInput search;
	public UIScrollView scrollView;
	public UIScrollBar scrollBar;
	/// <summary>
	/// Scroll distance, in local units, that maps to a scroll bar value of 1. It is set wherever
	/// the list is laid out and read by OnMoving.
	/// </summary>
	private float denominator;
	private bool isMoving;

	private List<InvitableFriend> invitableFriends;
	private List<InvitableFriendPanelController> itemList;
	private int selectCount;
	/// <summary>
	/// Both the size of the panel pool and the stride used to hand friends to panels.
	/// </summary>
	private int allLine = 15;//邀請好友列表假設一次收到的數量
	private int showLine = 7;//邀請好友列表假設一頁顯示的數量

	public class InvitableFriend{
		public string id;
		public string name;
		public bool isSelect;
		public Sprite picture;
		public string pictureUrl;
		public int timestamp;
	}

	void OnDialog901End(){
		Singleton<ResourceLoadManager>.Instance.DestroyUI( ResourcePreb.OwlDialog );
		NewbieFlagManager.SetFlagOn( NewbieFlagManager.FlagType.FriendInvite );
		NewbieFlagManager.SaveFlag();
	}

	// Use this for initialization
	void Start () {
		NewbieFlagManager.LoadFlag();
		if( !NewbieFlagManager.GetFlag( NewbieFlagManager.FlagType.FriendInvite ) ){
			var uiRoot = GameObject.Find( "UI Root" );
			// The tutorial dialog appears only while the FriendInvite flag is off, and
			// OnDialog901End turns that flag on.
			var owlDialog = Singleton<ResourceLoadManager>.Instance.GetInst<OwlDialogControl>( uiRoot, ResourcePreb.OwlDialog );
			owlDialog.AddString( "邀請Facebook朋友新加入，" +
						"\n都可以領取聖水+10補助，" +
						"\n邀請越多有拿越多聖水的好處，" +
						"\n請大人有的沒有的朋友都拉來幫助！",
						OwlDialogControl.Type.Idle2 );
			owlDialog.SetCallBack( OnDialog901End );
		}//朋友頁面精靈教學
		
		ButtonControl.AddEventListenerComponent(selectAllButton,SelectAll);
		ButtonControl.AddEventListenerComponent(sendButton,SendInvite);
		
		if(GlobalObjects.GetPlayer().fbInvitableUserList != null){
			var count = GlobalObjects.GetPlayer().fbInvitableUserList.Count;
			invitableFriends = new List<InvitableFriend>(count);
			
			// Copies only the id, name and picture URL, and starts the friend unticked. The
			// picture and timestamp fields stay unset here.
			System.Action<int> createFriend = (index)=>{
				InvitableFriend f = new InvitableFriend();
				f.id = GlobalObjects.GetPlayer().fbInvitableUserList[index].id;
				f.name = GlobalObjects.GetPlayer().fbInvitableUserList[index].name;
				f.pictureUrl = GlobalObjects.GetPlayer().fbInvitableUserList[index].picture;
				f.isSelect = false;
				invitableFriends.Add(f);
			};
			
			for(int i=0;i<count;i++){
				createFriend(i);
			}
			
			// Only the first 30 friends are shown. With 100 friends, 30 are loaded and spread over
			// 15 panels, two friends each.
			int loadCount = Mathf.Min(30, invitableFriends.Count);
			InstantiateItem(invitableFriends.GetRange(0,loadCount));
			itemParent.GetComponent<UIScrollView>().ResetPosition();
			
			scrollBar.value = 0;
			
			float scrollBarDivisor = loadCount;
			if(scrollBarDivisor <= showLine){
				scrollBar.gameObject.SetActive(false);
			}else{
				scrollBar.gameObject.SetActive(true);
				// With 30 loaded and 7 per page, the bar size is 7/30 ≈ 0.23 and the denominator
				// is (30−7)×116 = 2668.
				scrollBar.barSize = showLine / scrollBarDivisor;
				//收到的總數大於一頁可顯示的數量時才要啟用滾動條功能
				//個數 * 列的高度 = 總寬度 - 一頁顯示寬度
				denominator = (scrollBarDivisor - showLine) * 116;
				scrollView.onDragStarted += OnMovingStart;
				scrollView.onStoppedMoving += OnMovingEnd;
			}
		}
	}
	
	/// <summary>
	/// Unity calls OnEnable before Start, so on the first enable the list is still null and only
	/// the button is reset. On later enables, the ticks are cleared and the default 30 are shown
	/// again.
	/// </summary>
	void OnEnable(){
		FBController.sendRequestEvent += RequestCB;
		
		sendButton.GetComponent<UIButton>().isEnabled = false;
		if(invitableFriends != null){
			UnSelectAll();
			// UnSelectAll clears the flags directly without going through OnItemSelect, so the
			// count has to be zeroed here to match.
			selectCount = 0;
			search.value = string.Empty;
			Search();
		}
	}
	
	void OnDisable(){
		FBController.sendRequestEvent -= RequestCB;
	}
	
	/// <summary>
	/// Panel i gets friends i, i+15, i+30 and so on, together with their indices. With 30 friends,
	/// panel 0 holds friends 0 and 15. The pool size is fixed here at no more than 15.
	/// </summary>
	void InstantiateItem(List<InvitableFriend> allFriends) {
		itemList = new List<InvitableFriendPanelController>(this.allLine);
		
		int line = Mathf.Min(allFriends.Count, allLine);
		//依量生產出等同一頁數量的物件出來重覆使用
		for(int i=0;i < line;i++){
			GameObject itemObj = NGUITools.AddChild(itemParent, itemPrefab);
			InvitableFriendPanelController item = itemObj.GetComponent<InvitableFriendPanelController>();
			var currentList = new List<InvitableFriend>();
			var indexList = new List<int>();
			
			for(int j = i;j < allFriends.Count;j+=allLine){
				currentList.Add(allFriends[j]);
				indexList.Add(j);
			}
			item.Init(currentList, indexList, OnItemSelect);
			
			itemList.Add(item);
		}
	}
	
	public void Search() {
		SetData(SearchFriend(search.value));
	}
	
	public List<InvitableFriend> SearchFriend(string name) {
		// An empty query gives back the same first 30 as Start. Any other query is a
		// case-insensitive substring match over the whole list and is not capped at 30.
		if(name == string.Empty){
			return invitableFriends.GetRange(0,Mathf.Min(30, invitableFriends.Count));
		}
		return invitableFriends.FindAll(x => x.name.ToLower().Contains(name.ToLower()));
	}
	
	/// <summary>
	/// Refills only the existing panels, adding none. If there are fewer results than panels, the
	/// extra panels are hidden.
	/// </summary>
	void SetData(List<InvitableFriend> allFriends) {
		int line = Mathf.Min(allFriends.Count, allLine);		
		//設定真正的資料上去，分行資料都是額外分的，只不過每行都要重排, 注意:是排直的
		for(int i=0;i < line;i++){
			itemList[i].gameObject.SetActive(true);
			var currentList = new List<InvitableFriend>();
			var indexList = new List<int>();
			
			for(int j = i;j < allFriends.Count;j+=allLine){
				currentList.Add(allFriends[j]);
				indexList.Add(j);
			}
			itemList[i].Init(currentList, indexList, OnItemSelect);
		}
		for(int i = allFriends.Count;i < itemList.Count;i++){
			itemList[i].gameObject.SetActive(false);
		}
		
		itemParent.GetComponent<UIScrollView>().ResetPosition();
		scrollBar.value = 0;
		
		float scrollBarDivisor = allFriends.Count;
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
	
	void SendInvite(GameObject go) {
		List<string> invitableFriendIDList = new List<string>();
		//需邀請的朋友ID List
		for (int i = 0; i < invitableFriends.Count; i++) {
			if (invitableFriends[i].isSelect)
				invitableFriendIDList.Add(invitableFriends[i].id);
		}
		FBController.GetInstance().SendRequest(invitableFriendIDList.ToArray());
	}
	
	/// <summary>
	/// Runs on every Facebook send-request result while this object is enabled. It passes the raw
	/// result text on to the server and logs an analytics event.
	/// </summary>
	void RequestCB(FBResult result){
		LogUtil.Info("Request Result: " + result.Text);
		
		RequestAddAPI api = new RequestAddAPI(GlobalObjects.GetSessionKey(), 
		                                      RequestAddAPI.RequestType.New_User_Request,"0",result.Text  
		    );
		api.SetCallBack(RequestAddComplete, RequestAddError);
		api.Start();
		
		var properties = new EventProperties();
		properties.AddProperty("time",DateTimeUtil.GetNowTimestamp().ToString());
		AnalyticsManager.TrackEvent("send_inviteFriend",properties);
	}
	
	void RequestAddComplete(APIBase api) {
		LogUtil.Info("RequestAddComplete");
	}
	
	void RequestAddError(APIBase api, int status, string message) {
		LogUtil.Info(message);
	}

	/// <summary>
	/// Acts only on active panels, so friends hidden by the current filter keep their state.
	/// </summary>
	void SelectAll(GameObject go) {
		if(itemList == null)
			return;
		for(int i=0;i < itemList.Count;i++){
			if(itemList[i].gameObject.activeSelf)
				itemList[i].SelectAll(true);
		}
	}
	
	void UnSelectAll() {
		for(int i=0;i < invitableFriends.Count;i++){
			invitableFriends[i].isSelect = false;
		}
	}

	void OnItemSelect(bool isSelected){
		if(isSelected)
			selectCount++;
		else
			selectCount--;

		sendButton.GetComponent<UIButton>().isEnabled = selectCount > 0;
	}

	void OnMovingStart(){
		isMoving = true;
	}

	void OnMovingEnd(){
		isMoving = false;
	}

	/// <summary>
	/// Maps the vertical offset onto 0..1. With a denominator of 2668, an offset of 1334 gives 0.5,
	/// and any offset at or past 2668 gives 1.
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

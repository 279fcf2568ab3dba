/*
 * Runs the starter-creature selection screen. Three fixed cards (ids 1, 5 and 9, each at level 1)
 * go to the cylinder, and the info panel is rebuilt whenever the cylinder's current spirit
 * changes. Confirming a card starts a chain of server calls, each started from the previous one's
 * completion handler: account creation, login, an optional Facebook token bind, Facebook profile
 * and friend lookups, and finally the card list. The results go into GlobalObjects, so GetCardList
 * and the Facebook calls depend on the session key that login stores. After the card list arrives,
 * mission data loads and the DailyPoke scene opens.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class SelectCardControl : MonoBehaviour {
	public Sprite[] sprites;
	public GameObject selectBtn;
	public CylinderControl cylinder;

	/// <summary>
	/// Set in Awake, which runs before Start, so it is ready when Start plays the login BGM.
	/// </summary>
	private NewAudioController audioController;

	/// <summary>
	/// Read from PlayerPrefs before the new-user request and read again when it completes, because
	/// the login request uses the stored value.
	/// </summary>
	private string uuid;

	public SpiritInforPanelController spiritInforPanelController;

	/// <summary>
	/// The spirit the info panel last showed. Update compares it by reference with
	/// cylinder.nowSpirit to decide when to rebuild the panel.
	/// </summary>
	private MySpirit lastSpirit;

	// Use this for initialization
	void Awake(){
		audioController = GetComponent<MAComponent> ().GetNewAudioController ();

		ButtonControl.AddEventListenerComponent (selectBtn, OnCardConfirm);
	}

	void OnEnable(){
		// These handlers are added in OnEnable and removed in OnDisable, so Facebook results reach
		// this component only while it is enabled.
		FBController.getMyPicEvent += OnGetMyFBPic;
		FBController.getFriendsEvent += OnGetFBFriends;
		FBController.getInvitableFriendsEvent += OnGetFBInvitableFriends;
	}

	void OnDisable(){
		FBController.getMyPicEvent -= OnGetMyFBPic;
		FBController.getFriendsEvent -= OnGetFBFriends;
		FBController.getInvitableFriendsEvent -= OnGetFBInvitableFriends;
	}

	// Use this for initialization
	void Start () {
		StartCoroutine (StartAnimation ());

		TransitionMaskController.TransitionEnd ();

		audioController.PlayMyBGM (NewAudioController.BGM.Login);

		// The starter cards are looked up by fixed ids in the shared card data. Find yields null
		// if an id is absent, and that null is passed to MySpirit as is.
		MySpirit card1 = new MySpirit (GlobalObjects.allCardData.Find ((c) => {
			return c.id == 1;
		}));
		card1.SetLv (1, false);

		MySpirit card2 = new MySpirit (GlobalObjects.allCardData.Find ((c) => {
			return c.id == 5;
		}));
		card2.SetLv (1, false);

		MySpirit card3 = new MySpirit (GlobalObjects.allCardData.Find ((c) => {
			return c.id == 9;
		}));
		card3.SetLv (1, false);

		List<MySpirit> spiritList = new List<MySpirit> ();
		spiritList.Add (card1);
		spiritList.Add (card2);
		spiritList.Add (card3);

		// The cylinder must be initialised first, because the panel is built from
		// cylinder.nowSpirit.
		cylinder.Init (spiritList, sprites);
		spiritInforPanelController.Init (cylinder.nowSpirit, true, true, true, null);

		// Recording the shown spirit keeps Update from rebuilding the panel on the first frame.
		lastSpirit = cylinder.nowSpirit;
	}
	
	// Update is called once per frame
	void Update () {
		if (lastSpirit != cylinder.nowSpirit) {
			lastSpirit = cylinder.nowSpirit;
			spiritInforPanelController.Init (cylinder.nowSpirit, true, true, true, null);
		}
	}

	/// <summary>
	/// Waits for the seconds returned by TransitionEnd; nothing runs after the wait.
	/// </summary>
	IEnumerator StartAnimation(){
		yield return new WaitForSeconds (TransitionMaskController.TransitionEnd ());
	}

	IEnumerator EndAnimation(){
		// Mission data loads fully before the scene change. Then there is a one-second pause, and
		// then a wait for the duration TransitionStart returns.
		yield return StartCoroutine (GlobalObjects.LoadMissionData ());
		yield return new WaitForSeconds (1);

		yield return new WaitForSeconds (TransitionMaskController.TransitionStart (false));
		Application.LoadLevel ("DailyPoke");
	}

	void OnCardConfirm(GameObject go){
		// Stays true while the dialog is open and after confirming. Only the cancel callback
		// resets it to false.
		cylinder.isSelected = true;
		GetComponent<MAComponent> ().ShowConfirmDialog ("選擇精靈", "您確定要選擇 "+cylinder.nowSpirit.name+" 加入隊伍嗎？", "確認", "取消", ()=> {
			string nickname = NicknameControl.nickname;
			string inviteId = NicknameControl.inviteID;

			//Create Account
			PlayerPrefsX.SetBool("HasUserNew",true);
			uuid = PlayerPrefs.GetString("uuid",string.Empty);
			// Team number from integer division: id 1 gives (0)/4+1 = 1, id 5 gives 4/4+1 = 2, id
			// 9 gives 8/4+1 = 3.
			UserNewAPI api = new UserNewAPI(uuid,nickname,(cylinder.nowSpirit.id - 1)/4 + 1,inviteId);
			api.SetCallBack(OnUserNewComplete,OnUserNewError);
			api.Start();
    	}, () => {
			cylinder.isSelected = false;
		});
	}

	void OnUserNewComplete(APIBase api){
		LogUtil.Info("UserNewComplete");
		uuid = PlayerPrefs.GetString("uuid",string.Empty);
		
		//If login faild will execute OnUserNewError func not this func
		//Go Login.
		UserLoginAPI api2 = new UserLoginAPI(uuid,CurrentBundleVersion.version, string.Empty);
		// On success, login continues the chain. A failed login only logs a message, so the chain
		// stops there.
		api2.SetCallBack(OnLoginComplete,OnLoginError);
		api2.Start();

		// The analytics events are sent right after login starts, without waiting for the login
		// result.
		EventProperties properties = new EventProperties ();
		properties.AddProperty ("time", DateTimeUtil.GetNowTimestamp().ToString());
		AnalyticsManager.TrackEvent ("new_chooseLeader", properties);

		Amazon.MobileAnalytics.MobileAnalyticsManager.CustomEvent newEvent = new Amazon.MobileAnalytics.MobileAnalyticsManager.CustomEvent("UserNew");
		newEvent.AddAttribute("UUID", uuid);
		newEvent.AddAttribute("Platform", Application.platform.ToString());
		AWSAnalyticsController.RecordEvent (newEvent);
	}
	void OnUserNewError(APIBase api,int status, string message){
		LogUtil.Info(message);
	}

	void OnLoginComplete(APIBase api){
		LogUtil.Info("UserLoginComplete");
		
		UserLoginAPI loginApi = (UserLoginAPI)api;
		// Every later request in this chain reads this key through GlobalObjects.GetSessionKey.
		GlobalObjects.SetSessionKey(loginApi.GetSessionKey());
		
		GlobalObjects.PicURL = loginApi.GetPicURL();
		GlobalObjects.NewsURL = loginApi.GetNewsURL();
		GlobalObjects.DataURL = loginApi.GetDataURL();
		GlobalObjects.timeOffset = loginApi.GetTimeOffset ();
		
		MyPlayer myPlayer = loginApi.GetMyPlayer();	
		GlobalObjects.SetPlayer(myPlayer);
		PlayerPrefs.SetInt("userID",GlobalObjects.GetPlayer().user_id);

		// Two alias events link the stored uuid and the numeric user id in both directions.
		if(AnalyticsManager.isMixpanelEnable){
			// merge create alias
			string originalUserId = PlayerPrefs.GetString ("uuid", string.Empty);
			string userIdString = GlobalObjects.GetPlayer ().user_id.ToString ();
			
			//mapping old user id to user id
			EventProperties properties1 = new EventProperties ();
			properties1.AddProperty ("distinct_id", originalUserId);
			properties1.AddProperty ("alias", userIdString);
			MixpanelController.TrackEvent ("$create_alias", properties1);
			
			//mapping user id to old user id
			EventProperties properties2 = new EventProperties ();
			properties2.AddProperty ("distinct_id", userIdString);
			properties2.AddProperty ("alias", originalUserId);
			MixpanelController.TrackEvent ("$create_alias", properties2);
		}

		if(AnalyticsManager.isAppsFlyerEnable){
			AppsFlyer.setCustomerUserID(GlobalObjects.GetPlayer().user_id.ToString());
		}

		//Handle FB token
		string token = PlayerPrefs.GetString("FBToken",string.Empty);
		// A stored token that is not yet bound is sent to the server first. If the account is
		// already bound, the chain goes straight to the Facebook profile. Otherwise it skips
		// Facebook and loads the card list.
		if(token != string.Empty && !PlayerPrefsX.GetBool("isFBBind",false)){
			UserTokenAPI tokenApi =  new UserTokenAPI(GlobalObjects.GetSessionKey(),"fb",token);
			tokenApi.SetCallBack(OnUserTokenComplete,OnUserTokenError);
			tokenApi.Start();
		}else{
			if (PlayerPrefsX.GetBool ("isFBBind", false)) {
				GetMyFBPic();
			} else {
				//Get card list from server and goto DailyPoke Scene.
				GetCardList ();
			}
		}
	}

	void OnLoginError(APIBase api,int status, string message){
		LogUtil.Info(message);
	}

	void OnUserTokenComplete(APIBase api){
		LogUtil.Info("UserTokenComplete");
		
		//Change user bind Facebook state to true, so it wont run user token api more than once.
		PlayerPrefsX.SetBool("isFBBind",true);
		
		// The flag was just set to true above, so this check takes the GetMyFBPic branch.
		if (PlayerPrefsX.GetBool ("isFBBind", false)) {
			GetMyFBPic();
		} else {
			//Get card list from server and goto DailyPoke Scene.
			GetCardList ();
		}
	}
	
	void OnUserTokenError(APIBase api,int status, string message){
		LogUtil.Info (message);
		// If the token bind fails, the Facebook steps are skipped and the chain goes on to the
		// card list.
		GetCardList ();
	}

	void OnFBHelperComplete(APIBase api){
		// The server's list of linked friends is stored before the Facebook friend request,
		// because OnGetFBFriends matches against this list.
		GlobalObjects.GetPlayer().fbFriendList= ((FBHelperAPI)api).GetFBHelperList();
		FBController.GetInstance ().GetFriends ();
	}

	void OnFBHelperError(APIBase api,int status, string message){
		// If the helper call fails, the Facebook friend steps are skipped and the chain goes to
		// the card list.
		GetCardList();
	}

	//get card list from server.
	void GetCardList(){
		CardListAPI api = new CardListAPI(GlobalObjects.GetSessionKey());
		api.SetCallBack(OnGetCardListComplete,OnGetCardListError);
		api.Start();
	}
	
	void OnGetCardListComplete(APIBase api){
		LogUtil.Info("GetCardListComplete");
		
		//Store card list and deck data to usre object.
		GlobalObjects.GetPlayer().spiritsArray = ((CardListAPI) api).GetCardList();
		GlobalObjects.GetPlayer().deckData = new DeckObjects(((CardListAPI) api).GetDeckPoolIDList());

		AWSAnalyticsController.RegisterDevice ();
		// EndAnimation is started only after the card list and deck are stored on the player.
		StartCoroutine (EndAnimation ());
	}
	void OnGetCardListError(APIBase api,int status, string message){
		LogUtil.Info(message);
		// Each press of the alert button sends the request again, so this retries until the call
		// succeeds.
		Singleton<DialogManager>.Instance.ShowAlertDialog("", "讀取資料失敗，請重試。", "確定", () => { GetCardList(); });
	}

	#region FacebookAPI
	void GetMyFBPic(){
		FBController.GetInstance ().GetMyFBPic ();
	}

	/// <summary>
	/// Facebook chain: own profile, server friend list, Facebook friends, invitable friends, then
	/// the card list.
	/// </summary>
	void OnGetMyFBPic(FBResult result){
		JSONNode jsonNode = JSON.Parse (result.Text);
		GlobalObjects.GetPlayer ().myFB = new FBUser(jsonNode);
		GetFBFriends ();
	}

	void GetFBFriends(){
		FBHelperAPI api = new FBHelperAPI (GlobalObjects.GetSessionKey ());
		api.SetCallBack (OnFBHelperComplete, OnFBHelperError);
		api.Start ();
	}
	
	void OnGetFBFriends(FBResult result){
		LogUtil.Info ("result: " + result.Text);
		JSONNode jsonNode = JSON.Parse (result.Text);
		// Facebook friends with no matching fb_id in the server list are skipped. Matched entries
		// get the Facebook user attached.
		if (jsonNode ["data"] != null) {
			for(int i = 0; i < jsonNode ["data"].Count; i++){
				FBUser user = new FBUser(jsonNode["data"][i]);
				user.type = FBUser.UserType.Friend;
				OtherPlayer friend = GlobalObjects.GetPlayer().fbFriendList.Find((x)=>{
					return x.fb_id == user.id;
				});
				if(friend != null){
					friend.fbUser = user;
				}
			}	
		}
		FBController.GetInstance ().GetInvitableFriends ();
	}
	
	void OnGetFBInvitableFriends(FBResult result){
		LogUtil.Info ("result: " + result.Text);
		JSONNode jsonNode = JSON.Parse (result.Text);
		if (jsonNode ["data"] != null) {
			// The list is created on first use. New users are appended to any existing entries
			// without clearing them.
			if(GlobalObjects.GetPlayer().fbInvitableUserList == null)
				GlobalObjects.GetPlayer().fbInvitableUserList = new List<FBUser>();
			
			for(int i = 0; i < jsonNode ["data"].Count; i++){
				FBUser user = new FBUser(jsonNode["data"][i]);
				user.type = FBUser.UserType.InvitableFriend;
				GlobalObjects.GetPlayer().fbInvitableUserList.Add(user); 
			}	
		}

		// The Facebook chain ends here and control returns to the card list step.
		GetCardList();
	}
	#endregion
}

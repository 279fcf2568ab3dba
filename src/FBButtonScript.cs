/*
 * Drives a Facebook login and account-binding flow. A click starts the login if there is none;
 * LoginCallback reports an error or a cancellation, or on success saves the token and asks the
 * server whether this Facebook account is already bound. If it is, the player chooses between
 * taking the account's progress (reload TitleScene) and aborting (log out). On InvalidUserID the
 * token is bound to the current session, then FBHelperAPI fetches the friend list, and
 * FBController's friend and invitable-friend results are merged into the player.
 */
using UnityEngine;
using SimpleJSON;

public class FBButtonScript : MonoBehaviour {

	/// <summary>
	/// Last status message; LoginCallback logs it at the end.
	/// </summary>
	private string lastResponse = "";		//set on error values
	
	// Subscribe to events
	public void OnEnable ()
	{
		// Subscribed only while enabled, so a disabled button gets no callbacks; the handlers
		// still fire for any FBController login or friend request made meanwhile.
		FBController.loginEvent += LoginCallback;
		FBController.getFriendsEvent += OnGetFBFriends;
		FBController.getInvitableFriendsEvent += OnGetFBInvitableFriends;
	}
	
	// Unsubscribe from events
	public void OnDisable ()
	{
		FBController.loginEvent -= LoginCallback;
		FBController.getFriendsEvent -= OnGetFBFriends;
		FBController.getInvitableFriendsEvent -= OnGetFBInvitableFriends;
	}
	
	void OnClick(){
		// When already logged in, a click does nothing.
		if(!FB.IsLoggedIn){
			FBController.GetInstance().FBLogin();
		}
	}

	void LoginCallback(FBResult result){
		//Only when we get passed a FacebookResult object should we declare this
		//login complete, otherwise the login failed.
		if(result.Error != null){
			lastResponse = "Error Response:\n" + result.Error;
			
			base.GetComponent<MAComponent>().ShowAlertDialog("FB Login",
			                                                 "FB Login Message:\n"+lastResponse,
			                                                 "Confirm",
			                                                 () => {
																return;
			                                                 });
		}else if(!FB.IsLoggedIn){
			lastResponse = "Login cancelled by Player";
			base.GetComponent<MAComponent>().ShowAlertDialog("FB Login",
			                                                 "FB Login Message:\n"+lastResponse,
			                                                 "Confirm",
			                                                 () => {
																return;
			                                                 });
		}else{
			lastResponse = "Login was successful!";
			// Disables the UIButton component so the login cannot be started again.
			gameObject.GetComponent<UIButton>().enabled = false;
			
			//Save the token to playerprefs.
			PlayerPrefs.SetString("FBToken", FB.AccessToken);
			Debug.Log("SAVE FACEBOOK TOKEN");

			//Query status
			string sessionKey = PlayerPrefs.GetString("uuid", string.Empty);
			FBQueryAPI api = new FBQueryAPI(sessionKey,FB.AccessToken);
			api.SetCallBack(OnFBQueryComplete, OnFBQueryError);
			api.Start();
		}
		LogUtil.Info(lastResponse);
	}
	
	private void OnFBQueryComplete(APIBase api) {
		LogUtil.Info("FBQueryComplete");

		base.GetComponent<MAComponent>().ShowConfirmDialog( "FB已綁定過！！",
                                                            "您目前使用的FB帳號已綁定過此遊戲，繼續綁定將會以此FB帳號之進度，覆蓋您目前手機上的進度。",
			                                                "繼續",
			                                                "取消",
			                                                () => {
			                                                    LogUtil.Info("Overwrite local savedata from facebook");
																Debug.Log("FBPlay Scene SAVE FACEBOOK TOKEN");
																PlayerPrefs.SetString("FBToken", FB.AccessToken);
																PlayerPrefs.SetInt("lastFBTokenTimestamp", DateTimeUtil.GetTimestamp(System.DateTime.UtcNow));
																PlayerPrefsX.SetBool("isFBBind",true);
																//新登入FB先清掉本機token，再重開遊戲
																PlayerPrefs.DeleteKey("userID");
																// The token, its timestamp and the bind flag are
																// written before userID is removed and the title
																// scene loads, so they carry into the reload.
																Application.LoadLevel("TitleScene");
			                                                },
			                                                () => {
																//Abort binding to facebook.
																PlayerPrefs.DeleteKey("FBToken");
																FB.Logout();
			                                                }
		                                                );
	}
	
	private void OnFBQueryError(APIBase api, int status, string message) {
		LogUtil.Info(message);
		
		// Status codes other than these two are only logged.
		switch((APIBase.ErrorCode)status) {
            case APIBase.ErrorCode.InvalidUserID:
				UserTokenAPI _api = new UserTokenAPI(GlobalObjects.GetSessionKey(), "fb", FB.AccessToken);
				_api.SetCallBack(OnUserTokenComplete, OnUserTokenError);
				_api.Start();
				break;
            case APIBase.ErrorCode.InvalidFacebookToken:
				//Facebook IDToken無效, 取消登入
				PlayerPrefs.DeleteKey("FBToken");
				FB.Logout();
				break;
		}
	}
	
	private void OnUserTokenComplete(APIBase api) {
		LogUtil.Info("UserTokenComplete");

		// Reached only after the server accepted the token for this session.
		PlayerPrefsX.SetBool("isFBBind",true);
		PlayerPrefs.SetString("FBToken", FB.AccessToken);
		Debug.Log("SAVE FACEBOOK TOKEN");
		
		FBHelperAPI _api = new FBHelperAPI(GlobalObjects.GetSessionKey());
		_api.SetCallBack(OnFBHelperComplete, OnFBHelperError);
		_api.Start();
	}
	
	private void OnUserTokenError(APIBase api, int status, string message) {
		LogUtil.Info(message);
	}
	
	private void OnFBHelperComplete(APIBase api) {
		// Replaces the friend list with the server's. GetFriends then leads to OnGetFBFriends,
		// which fills in the Facebook details.
		GlobalObjects.GetPlayer().fbFriendList = ((FBHelperAPI)api).GetFBHelperList();
		if(FBController.GetInstance() != null) {
			FBController.GetInstance().GetFriends();
		}
		
		base.GetComponent<MAComponent>().ShowAlertDialog("登入成功",
			                                             "已成功登入您的FB帳號！",
			                                             "確定",
			                                             () => {
																// The title scene is reloaded only after the player
																// confirms the alert.
																Common.BackToTitleScene();
			                                             }
		                                             );
	}
	
	private void OnFBHelperError(APIBase api, int status, string message) {
		LogUtil.Info(message);
	}
	
	void OnGetFBFriends(FBResult result) {
		LogUtil.Info("result: "+result.Text);
		JSONNode N = JSON.Parse(result.Text);
		// Each Facebook friend is attached to the OtherPlayer with the same fb_id; friends missing
		// from the server list are dropped.
		if(N["data"] != null) {
			for(int i=0; i<N["data"].Count; i++) {
				FBUser user = new FBUser(N["data"][i]);
				user.type = FBUser.UserType.Friend;
				
				OtherPlayer op = GlobalObjects.GetPlayer().fbFriendList.Find( x => x.fb_id == user.id);  
				if(op != null) {
					op.fbUser = user;
				}
			}
		}
		
		//Get invitable friends info
		FBController.GetInstance().GetInvitableFriends();
	}
	
	void OnGetFBInvitableFriends(FBResult result) {
		LogUtil.Info("result: "+result.Text);
		JSONNode N = JSON.Parse(result.Text);
		if(N["data"] != null) {
			// The list is replaced only when data is present; otherwise the previous list is kept.
			GlobalObjects.GetPlayer().fbInvitableUserList = new System.Collections.Generic.List<FBUser>();
			for(int i=0; i<N["data"].Count; i++) {
				FBUser user = new FBUser(N["data"][i]);
				user.type = FBUser.UserType.InvitableFriend;
				GlobalObjects.GetPlayer().fbInvitableUserList.Add(user);
			}
		}
	}
}

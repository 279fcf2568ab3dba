/*
 * Runs the title scene: a timed hold behind a transition mask, then guest or FB login and the
 * chain of server and FB calls that loads the player before the game scene opens. An FB login goes
 * FBLoginCallback, then OnGetFBName, then FBQueryOrUserLogin, then either FBQueryAPI or
 * UserLoginAPI, then OnLoginComplete. From OnLoginComplete, FB-bound players pass through profile
 * pic, helper list, friends and invitable friends; every branch reaches GetCardList, then
 * UpdateStageList, then EndAnimationToGame. State is shared through PlayerPrefs keys such as
 * userID, uuid, FBToken and isFBBind, and through GlobalObjects. FB and push results arrive
 * through static events subscribed in OnEnable.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;
using System.Collections.Generic;

[RequireComponent(typeof(MAComponent))]
public class TitleSceneControl : MonoBehaviour
{
    /// <summary>
    /// Seconds the title hold lasts before the mask is lifted; passed to TimeSwitch.StartOnce in
    /// ShowMagicNote.
    /// </summary>
    const float titleDelayTIme = 3;
    public GameObject  cloudA;
    public GameObject  cloudB;
    public GameObject  cloudC;
    public GameObject clearButton;
    public UILabel versionLabel;

    public StartButtonScripts startButton;
    public StartButtonScripts fbStartButton;
    public StartButtonScripts fbStartBigButton;


    NewAudioController audioController;
    string pushNotificationToken = string.Empty;
    bool getPushNotificationToken = false;

    public GameObject newbieTips100;
    public GameObject newbieTips100Btn;

    bool isFirstTimeFBLogin;

    TimeSwitch titleDelaySwitch;
    /// <summary>
    /// False from ShowMagicNote until Update sees the switch arrive, so TitleDealyEnd runs only
    /// once.
    /// </summary>
    bool isDelayEnd;

    void Awake()
    {
        audioController = GetComponent<MAComponent>().GetNewAudioController();
        // Reuses a touch effect object found by name, otherwise instantiates one under the
        // ResourceLoadManager object; either way effect A is selected.
        GameObject touchEffect = GameObject.Find("TouchEffectObject");
        if (!touchEffect)
        {
            TouchEffectController inst = Singleton<ResourceLoadManager>.Instance.GetInst<TouchEffectController>(Singleton<ResourceLoadManager>.Instance.gameObject, ResourcePreb.TouchEffect);
            inst.SetEffectType(TouchEffectController.EffectType.EffectA);
        }
        else
        {
            TouchEffectController.GetInstance().SetEffectType(TouchEffectController.EffectType.EffectA);
        }

        // A saved FBToken marks an earlier FB login, so only the big FB button is left visible for
        // returning FB users.
        if (PlayerPrefs.GetString("FBToken", string.Empty) != string.Empty && startButton != null)	
        {
            startButton.gameObject.SetActive(false);
            fbStartButton.gameObject.SetActive(false);
            fbStartBigButton.gameObject.SetActive(true);
        }

        // The registration outcome is reported through OnRegisterSuccess and OnRegisterFailed,
        // subscribed in OnEnable.
        KKPushNotification.PushNotification.Register("YOUR_GCM_SENDER_ID");
    }

    void OnEnable()
    {
        // Every subscription here is removed in OnDisable, so the static events stop calling this
        // object once it is disabled or destroyed.
        FBController.loginEvent += FBLoginCallback;
        FBController.getMyPicEvent += OnGetMyFBPic;
        FBController.getFBNameEvent += OnGetFBName;
        FBController.getFriendsEvent += OnGetFBFriends;
        FBController.getInvitableFriendsEvent += OnGetFBInvitableFriends;

        KKPushNotificationEventManager.registerSuccessEvent += OnRegisterSuccess;
        KKPushNotificationEventManager.registerFailedEvent += OnRegisterFailed;
    }

    void OnDisable()
    {
        FBController.loginEvent -= FBLoginCallback;
        FBController.getMyPicEvent -= OnGetMyFBPic;
        FBController.getFBNameEvent -= OnGetFBName;
        FBController.getFriendsEvent -= OnGetFBFriends;
        FBController.getInvitableFriendsEvent -= OnGetFBInvitableFriends;

        KKPushNotificationEventManager.registerSuccessEvent -= OnRegisterSuccess;
        KKPushNotificationEventManager.registerFailedEvent -= OnRegisterFailed;
    }

    void ShowMagicNote()
    {
        isDelayEnd = false;
        titleDelaySwitch = new TimeSwitch();
        titleDelaySwitch.StartOnce(titleDelayTIme);
        // Keeps the mask up during the delay; TitleDealyEnd ends it when the switch arrives.
        TransitionMaskController.TransitionHold(true);
    }

    void Start()
    {
        ShowMagicNote();
        // Wired after Awake may have hidden the guest and small FB buttons; both FB buttons share
        // one handler.
        ButtonControl.AddEventListenerComponent(newbieTips100Btn, OnNewbieTips100BtnClick);
        startButton.onClick = OnStartClick;
        fbStartButton.onClick = OnFBStartClick;
        fbStartBigButton.onClick = OnFBStartClick;
        versionLabel.text = "版本：" + CurrentBundleVersion.version;
    }

    void OnNewbieTips100BtnClick(GameObject go)
    {
        newbieTips100.SetActive(false);
        NewbieFlagManager.SetFlagOn(NewbieFlagManager.FlagType.Login);
        NewbieFlagManager.SaveFlag();
    }

    void Update()
    {
		// Cloud C drifts left by 0.03 units per second; once its local x reaches -900 it wraps to
		// 900, keeping y and z.
		cloudC.transform.Translate(Vector3.left * Time.deltaTime * 0.03f);
		
		if (cloudC.transform.localPosition.x <= -900)
		{
			cloudC.transform.localPosition = new Vector3(900, cloudC.transform.localPosition.y, cloudC.transform.localPosition.z);
		}
        if (!isDelayEnd)
        {
            if (titleDelaySwitch.IsArrived())
            {
                TitleDealyEnd();
            }
        }
    }

    void TitleDealyEnd() {
        isDelayEnd = true;
        TransitionMaskController.TransitionEnd();

        // Flags must be loaded before the Login flag is read; the tip panel shows only while that
        // flag is unset, and closing it sets and saves the flag.
        NewbieFlagManager.LoadFlag();

        if (!NewbieFlagManager.GetFlag(NewbieFlagManager.FlagType.Login))
        {
            newbieTips100.SetActive(true);
        }
        audioController.PlayMyBGM(NewAudioController.BGM.Login);
    }

    void OnFBStartClick()
	{
        //fb login
        EventProperties option = new EventProperties();
        option.AddProperty("time", DateTimeUtil.GetNowTimestamp().ToString());
        AnalyticsManager.TrackEvent("fb_login", option);
        // The outcome comes back through loginEvent to FBLoginCallback.
        FBController.GetInstance().FBLogin();
	}

	void OnStartClick()
	{
        // On confirm, a known user (userID above 0) or one with HasUserNew set logs in by uuid
        // with an empty FB token; anyone else goes straight to the Newbie or Story scene. Cancel
        // re-enables the start button.
        GetComponent<MAComponent>().ShowConfirmDialog("不登入提示", "未登入帳號無法使用好友相關功能，建議您立即登入帳號以防止遊戲歷程消失，無法找回。", "不登入直接玩", "取消", () =>
            {
                int uid = PlayerPrefs.GetInt("userID", -1);
                string uuid = PlayerPrefs.GetString("uuid", string.Empty);
                if(uid > 0 || PlayerPrefsX.GetBool("HasUserNew",false))
                {
                    UserLoginAPI api = new UserLoginAPI(uuid, CurrentBundleVersion.version, string.Empty);
                    api.SetCallBack(OnLoginComplete, OnLoginError);
                    api.Start();
                }
                else
                {
                    StartCoroutine(EndAnimationToNewbieScene());
                }                
            }, () =>
            {
                startButton.SetButtonEnable(true);
            });

        //key login
        EventProperties option = new EventProperties();
        option.AddProperty("time", DateTimeUtil.GetNowTimestamp().ToString());
        AnalyticsManager.TrackEvent("guest_login", option);
	}

    /// <summary>
    /// Reached when FBQueryAPI succeeds for a device user not yet bound. Continue marks the device
    /// bound, completes all newbie flags and logs in with the FB token, so the FB account's
    /// progress replaces local progress. Cancel clears the saved FB token, timestamp and name, logs
    /// out of FB and re-enables both FB buttons.
    /// </summary>
    void OnFBQueryComplete(APIBase api)
    {
        LogUtil.Info("FBQueryComplete");

        GetComponent<MAComponent>().ShowConfirmDialog("FB已綁定過！！", "您目前使用的FB帳號已綁定過此遊戲，繼續綁定將會以此FB帳號之進度，覆蓋您目前手機上的進度。", "繼續", "取消", () =>
        {
            LogUtil.Info("Overwrite local savedata from facebook");
            //進入遊戲

            string uuid = PlayerPrefs.GetString("uuid", string.Empty);
            string fbToken = PlayerPrefs.GetString("FBToken", string.Empty);
            PlayerPrefsX.SetBool("isFBBind", true);
            NewbieFlagManager.CompleteAllFlag();
            //fb login success
            EventProperties option = new EventProperties();
            option.AddProperty("facebook_id", FB.UserId);
            AnalyticsManager.TrackEvent("fb_loginSuccess", option);
            UserLoginAPI api = new UserLoginAPI(uuid, CurrentBundleVersion.version, fbToken);
            api.SetCallBack(OnLoginComplete, OnLoginError);
            api.Start();
        }, () =>
        {
            PlayerPrefs.DeleteKey("FBToken");
            PlayerPrefs.DeleteKey("lastFBTokenTimestamp");
            PlayerPrefs.SetString("FBName", string.Empty);
            fbStartButton.SetButtonEnable(true);
            fbStartBigButton.SetButtonEnable(true);
            FB.Logout();
        });
    }

    /// <summary>
    /// A query error lets an existing user (userID above 0) log in as a guest with an empty token;
    /// anyone else is sent to the newbie path.
    /// </summary>
    void OnFBQueryError(APIBase api, int status, string message)
    {
        if (PlayerPrefs.GetInt("userID", -1) > 0)
        {
            string uuid = PlayerPrefs.GetString("uuid", string.Empty);
            UserLoginAPI userLoginAPI = new UserLoginAPI(uuid, CurrentBundleVersion.version, string.Empty);
            userLoginAPI.SetCallBack(OnLoginComplete, OnLoginError);
            userLoginAPI.Start();
        }
        else
        {
            LogUtil.Info(message);
            LogUtil.Info("Newbie!!!");
            StartCoroutine(EndAnimationToNewbieScene());
        }
    }

    /// <summary>
    /// Example: userID 42 with isFBBind false asks FBQueryAPI whether the FB account is already
    /// bound. A new device (userID -1), or one already bound, logs in directly with the saved FB
    /// token.
    /// </summary>
    void FBQueryOrUserLogin()
    {
        int uid = PlayerPrefs.GetInt("userID" , -1);
        string uuid = PlayerPrefs.GetString("uuid", string.Empty);
        string fbToken = PlayerPrefs.GetString("FBToken", string.Empty);
        bool isFBBind = PlayerPrefsX.GetBool("isFBBind", false);
        if(uid > 0 && !isFBBind)
        {
            FBQueryAPI api = new FBQueryAPI(uuid, FB.AccessToken);
            api.SetCallBack(OnFBQueryComplete, OnFBQueryError);
            api.Start();
        }
        else
        {
            UserLoginAPI api = new UserLoginAPI(uuid, CurrentBundleVersion.version, fbToken);
            api.SetCallBack(OnLoginComplete, OnLoginError);
            api.Start();
        }
    }

    
    IEnumerator StartAnimation()
    {
        yield return new WaitForSeconds(TransitionMaskController.TransitionEnd());
    }

    IEnumerator EndAnimationToNewbieScene()
    {
        audioController.PlayMySE(NewAudioController.SE.ToHall, 0);
        // TransitionStart returns the wait length before the scene load; Newbie opens while the
        // Battle flag is unset, otherwise Story.
        yield return new WaitForSeconds(TransitionMaskController.TransitionStart(false));
        if (!NewbieFlagManager.GetFlag(NewbieFlagManager.FlagType.Battle))
        {
            Application.LoadLevel("Newbie");
        }	
	    else
	    {
		    Application.LoadLevel("Story");
	    }
    }

    IEnumerator EndAnimationToGame()
    {
        // Mission data is loaded before any scene change. The mask transition is started only for
        // players not FB-bound. A daily_count of 0 or more opens DailyPoke; a negative count opens
        // Main.
        yield return StartCoroutine(GlobalObjects.LoadMissionData());
        yield return new WaitForSeconds(1);
        if (!PlayerPrefsX.GetBool("isFBBind", false))
        {
	        yield return new WaitForSeconds(TransitionMaskController.TransitionStart(false));
        }
        if(GlobalObjects.GetPlayer().daily_count >=0)
        {
             Application.LoadLevel("DailyPoke");
        }
        else
        {
             CommonObjectsController.LoadScene("Main");
        }
    }

	/// <summary>
	/// Three outcomes: an error, a cancel (no error but not logged in), or success. Both failure
	/// alerts re-enable the FB buttons. Success stores the token with a UTC timestamp and requests
	/// the FB name; the flow continues in OnGetFBName.
	/// </summary>
	void FBLoginCallback(FBResult result)
    {
        audioController.PlayMySE(NewAudioController.SE.ToHall, 0);
        string message = string.Empty;
        if (result.Error != null)
        {
            message = "facebook Error Response:\n" + result.Error;
            Singleton<DialogManager>.Instance.ShowAlertDialog("FB登入", "FB登入失敗！錯誤訊息：" + result.Error, "確認", () => 
            {
                fbStartButton.SetButtonEnable(true);
                fbStartBigButton.SetButtonEnable(true);
            }); 
        }
        else if (!FB.IsLoggedIn)
        {
            message = "facebook Login cancelled by Player";
            Singleton<DialogManager>.Instance.ShowAlertDialog("FB登入", "FB登入失敗！您已取消登入！", "確認",()=> 
            {
                fbStartButton.SetButtonEnable(true);
                fbStartBigButton.SetButtonEnable(true);
            });
        }
        else
        {
            message = "facebook Login was successful!";

            string fbToken = FB.AccessToken;
            PlayerPrefs.SetString("FBToken", fbToken);
            PlayerPrefs.SetInt("lastFBTokenTimestamp", DateTimeUtil.GetTimestamp(System.DateTime.UtcNow));

            // get my FBName and profile pic
            FBController.GetInstance().GetMyFBName();
        }

        LogUtil.Info(message);
    }

    void OnLoginComplete(APIBase api)
    {        
        string fbToken = PlayerPrefs.GetString("FBToken", string.Empty);
        bool isFBBind = PlayerPrefsX.GetBool("isFBBind", false);
       
        LogUtil.Info("!!!!!FBTOKEN=" + (fbToken != string.Empty ? "set" : "empty"));
        LogUtil.Info("!!!!!USERID=" + PlayerPrefs.GetInt("userID" , -1).ToString());
        // Read before userID is overwritten below: a device with no user ID but an FB token is
        // treated as an existing account, so all newbie flags are marked complete.
        if(PlayerPrefs.GetInt("userID" , -1) <= 0 && fbToken != string.Empty)
        {
            NewbieFlagManager.CompleteAllFlag();
        }

        LogUtil.Info("UserLoginComplete");

        UserLoginAPI userLoginApi = (UserLoginAPI)api;
        // Every later API in this chain is built from this session key, so it must be set before
        // any of them starts.
        GlobalObjects.SetSessionKey(userLoginApi.GetSessionKey());
        GlobalObjects.PicURL = userLoginApi.GetPicURL();
        GlobalObjects.NewsURL = userLoginApi.GetNewsURL();
        GlobalObjects.DataURL = userLoginApi.GetDataURL();
        
        GlobalObjects.timeOffset = userLoginApi.GetTimeOffset();
        
        MyPlayer myPlayer = userLoginApi.GetMyPlayer();
        GlobalObjects.SetPlayer(myPlayer);

        // Persisting the server user_id sends later launches down the known-user branches that
        // test userID above 0.
        PlayerPrefs.SetInt("userID", GlobalObjects.GetPlayer().user_id);
      
        // Two alias events link uuid and user ID in both directions.
        if (AnalyticsManager.isMixpanelEnable)
        {
            //create alias
            string uuid = PlayerPrefs.GetString("uuid", string.Empty);
            string userid = GlobalObjects.GetPlayer().user_id.ToString();

            EventProperties option = new EventProperties();
            option.AddProperty("distinct_id", uuid);
            option.AddProperty("alias", userid);
            MixpanelController.TrackEvent("$create_alias", option);

            option = new EventProperties();
            option.AddProperty("distinct_id", userid);
            option.AddProperty("alias", uuid);
            MixpanelController.TrackEvent("$create_alias", option);
        }

        if (AnalyticsManager.isAppsFlyerEnable)
        {
            AppsFlyer.setCustomerUserID(GlobalObjects.GetPlayer().user_id.ToString());
        }

        // An FB token that is not yet bound is bound through UserTokenAPI. Otherwise, bound
        // players continue with the FB profile pic and helper steps, and others skip straight to
        // the card list. Example: token set and isFBBind true leads to GetMyFBPic; no token and
        // not bound leads to GetCardList.
        if (fbToken != string.Empty && !isFBBind)
		{
            UserTokenAPI userTokenAPI = new UserTokenAPI(GlobalObjects.GetSessionKey(), "fb", fbToken);
            userTokenAPI.SetCallBack(OnUserTokenComplete, OnUserTokenError);
            userTokenAPI.Start();
		}
        else
        {
            if (fbToken != string.Empty && !PlayerPrefsX.GetBool("isFBBind", false))
            {
                PlayerPrefsX.SetBool("isFBBind", true);
            }
            if (PlayerPrefsX.GetBool("isFBBind", false))
            {
                GetMyFBPic();
            }
            else
            {
                GetCardList();
            }
        }
    }

    void OnUserTokenComplete(APIBase api)
	{
        LogUtil.Info("UserTokenComplete");

        PlayerPrefsX.SetBool("isFBBind", true);
        //fb login success
        EventProperties option = new EventProperties();
        option.AddProperty("facebook_id", FB.UserId);
        AnalyticsManager.TrackEvent("fb_loginSuccess", option);
        // The FB pic chain resumes only after the player dismisses the success dialog.
        Singleton<DialogManager>.Instance.ShowAlertDialog("登入成功", "已成功登入您的FB帳號！", "確定", () => { GetMyFBPic(); });
    }

    void OnUserTokenError(APIBase api, int status, string message)
    {
        LogUtil.Info(message);
        // A binding failure is not fatal: loading continues with the card list, skipping the FB
        // friend steps.
        GetCardList();
    }

    void OnLoginError(APIBase api, int status, string message)
    {
        LogUtil.Info(message);

        // -2 sends a device with no user ID to the newbie path and retries FB login otherwise; -1
        // clears HasUserNew and starts the newbie path; -9 shows a suspension notice whose button
        // opens a mail link.
        if (status == -2)
        {
            if (PlayerPrefs.GetInt("userID", -1) < 0)
            {
                StartCoroutine(EndAnimationToNewbieScene());
            }
            else
            {
                FBController.GetInstance().FBLogin();
            }
        }
        else if (status == -1)
        {
            Debug.Log("Invalid UUID!!!");
            Debug.Log("Newbie!!!");
            PlayerPrefsX.SetBool("HasUserNew", false);
            StartCoroutine(EndAnimationToNewbieScene());
        }
        else if(status == -9)
        {
            Singleton<DialogManager>.Instance.ShowAlertDialog("", "您的遊戲帳號可能因違反使用者條款已被停權，請使用遊戲客服信箱查詢相關問題。", "確定", () =>
            {
                Application.OpenURL("mailto:support@game-service.example");
            });
        }
    }

    

    void OnFBHelperComplete(APIBase api)
    {
        // Stores the server's helper list, then fetches FB friends so OnGetFBFriends can attach FB
        // profiles to these entries.
        GlobalObjects.GetPlayer().fbFriendList = ((FBHelperAPI)api).GetFBHelperList();
        FBController.GetInstance().GetFriends();
    }

    void OnFBHelperError(APIBase api, int status, string message)
    {
        // A helper failure skips the FB friend steps and goes straight on to the card list.
        GetCardList();
    }

    void GetCardList()
    {
        CardListAPI api = new CardListAPI(GlobalObjects.GetSessionKey());
        api.SetCallBack(OnGetCardListComplete, OnGetCardListError);
        api.Start();
    }

    void OnGetCardListComplete(APIBase api)
    {
        LogUtil.Info("GetCardListComplete");
        CardListAPI cardListAPI = (CardListAPI)api;
        GlobalObjects.GetPlayer().spiritsArray = cardListAPI.GetCardList();
        // The deck is rebuilt from the deck pool IDs, then the stage list request follows.
        GlobalObjects.GetPlayer().deckData = new DeckObjects(cardListAPI.GetDeckPoolIDList());
        UpdateStageList();
    }

    void OnGetCardListError(APIBase api, int status, string message)
    {
        LogUtil.Info(message);
        // Each OK re-issues the request, so the player stays on this screen until it succeeds.
        Singleton<DialogManager>.Instance.ShowAlertDialog("", "讀取資料失敗，請重試。", "確定", () => { GetCardList(); });
    }

    void UpdateStageList()
    {
        StageListAPI api = new StageListAPI(GlobalObjects.GetSessionKey());
        api.SetCallBack(OnStageListAPIComplete, OnStageListAPIError);
        api.Start();
	}

    void OnStageListAPIComplete(APIBase api)
    {
        LogUtil.Info("StageListComplete");

        // missionIDs and isClearList are read as parallel lists, using the same index below.
        List<int> missionIDs = ((StageListAPI)api).GetEnableMissionIDs();
        List<bool> isClearList = ((StageListAPI)api).GetIsClearList();
        GlobalObjects.eventList = ((StageListAPI)api).GetEventList();

        // create Helpers list
        List<OtherPlayer> helpList = new List<OtherPlayer>();
        if (GlobalObjects.GetPlayer().fbFriendList != null)
        {
            helpList.AddRange(GlobalObjects.GetPlayer().fbFriendList);
        }
        if (GlobalObjects.GetPlayer().followingList != null)
        {
            helpList.AddRange(GlobalObjects.GetPlayer().followingList);
        }
        if (((StageListAPI)api).GetRecommendHelperList() != null)
        {
            helpList.AddRange(((StageListAPI)api).GetRecommendHelperList());
        }
        // Drops helpers whose help_count is 3 or more.
        helpList.RemoveAll(f => f.help_count > 2);
        // Orders FB players first, then Following, then any other type; within one type, a higher
        // leader lv comes first. Example: Following lv30, FB lv10, FB lv50 sorts to FB lv50, FB
        // lv10, Following lv30.
        helpList.Sort((x, y) =>
        {
            if (x.playerType == y.playerType) // player type 相等時，比較隊長等級
            {
                if(x.leader.lv > y.leader.lv)
                {
                    return -1;
                }
                else if(x.leader.lv < y.leader.lv)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                if (x.playerType == OtherPlayer.PlayerType.FB)
                {
                    return -1;
                }
                else if (y.playerType == OtherPlayer.PlayerType.FB)
                {
                    return 1;
                }
                else if (x.playerType == OtherPlayer.PlayerType.Following)
                {
                    return -1;
                }
                else
                {
                    return 1;
                }
            }

        });
        GlobalObjects.SetHelpers(helpList);

        // Each event's first mission is set with false first; the server's list applied next can
        // then override those entries for any shared ID.
        for (int i = 0; i < GlobalObjects.eventList.Count; i++)
        {
            GlobalObjects.SetMissionEnable(GlobalObjects.eventList[i].FindMissionByOrder(1).id, false);
        }
        for (int i = 0; i < missionIDs.Count; i++)
        {
            GlobalObjects.SetMissionEnable(missionIDs[i], isClearList[i]);
        }
        GlobalObjects.UpdateMissionClear();

        AWSAnalyticsController.RegisterDevice();

        // Last step of the loading chain: it hands over to EndAnimationToGame.
        StartCoroutine(EndAnimationToGame());
    }
    
    void OnStageListAPIError(APIBase api, int status, string message)
    {
        LogUtil.Info(message);
        Singleton<DialogManager>.Instance.ShowAlertDialog("", "讀取資料失敗，請重試。", "確定", () => { UpdateStageList(); });
    }

    void GetMyFBPic()
    {
        FBController.GetInstance().GetMyFBPic();
    }

    void OnGetFBName(FBResult result)
    {
        // The FB name is saved before the login branch, since the bind flow clears it again on
        // cancel.
        JSONNode pData = JSONNode.Parse(result.Text);
        PlayerPrefs.SetString("FBName", (string)pData["name"]);
        FBQueryOrUserLogin();
    }

    void OnGetMyFBPic(FBResult result)
    {
        JSONNode pData = JSONNode.Parse(result.Text);
        // The FB profile is stored on the player before the server helper list is fetched.
        GlobalObjects.GetPlayer().myFB = new FBUser(pData);
        GetFBFriends();
    }

    void GetFBFriends()
    {
        FBHelperAPI api = new FBHelperAPI(GlobalObjects.GetSessionKey());
        api.SetCallBack(OnFBHelperComplete, OnFBHelperError);
        api.Start();
    }

    void OnGetFBFriends(FBResult result)
    {
        LogUtil.Info("result: " + result.Text);
        JSONNode pData = JSONNode.Parse(result.Text);
        // Each FB friend is matched to a helper entry by fb_id; friends with no matching entry are
        // ignored. Invitable friends are requested next.
        if (pData["data"] != null)
        {
            for (int i = 0; i < pData["data"].Count; i++)
            {
                FBUser fbUser = new FBUser(pData["data"][i]);
                fbUser.type = FBUser.UserType.Friend;
                OtherPlayer targetPlayer = GlobalObjects.GetPlayer().fbFriendList.Find(x => x.fb_id == fbUser.id);
                if (targetPlayer != null) targetPlayer.fbUser = fbUser;
            }
        }

        FBController.GetInstance().GetInvitableFriends();
    }

    void OnGetFBInvitableFriends(FBResult result)
    {
        LogUtil.Info("result: " + result.Text);
        JSONNode pData = JSONNode.Parse(result.Text);
        if (pData["data"] != null)
        {
            // The invitable list is replaced only when the response has data; the card list loads
            // either way.
            GlobalObjects.GetPlayer().fbInvitableUserList = new List<FBUser>();
            for (int i = 0; i < pData["data"].Count; i++)
            {
                FBUser fbUser = new FBUser(pData["data"][i]);
                fbUser.type = FBUser.UserType.InvitableFriend;
                GlobalObjects.GetPlayer().fbInvitableUserList.Add(fbUser);
            }
        }
        GetCardList();
    }

    void OnRegisterSuccess(string token)
    {
        LogUtil.Info("GCM token: " + token);
		// Kept globally for later use; a failed registration is only logged.
		GlobalObjects.psnToken = token;
    }

    void OnRegisterFailed(string error)
    {
        LogUtil.Info("GCM error: " + error);
    }
}

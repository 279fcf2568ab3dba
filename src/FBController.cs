/*
 * Wraps the Facebook SDK calls the game uses (init, login, Graph API reads for name, pictures and
 * friends, app requests and a photo upload) behind one MonoBehaviour that persists across scenes.
 * Each public request method first calls LoadingAPIMaskController.GetInstance() and then hands the
 * SDK a private callback. Each of those request callbacks calls LoadingAPIMaskController.Hide()
 * and forwards the raw FBResult to a matching static event. Callers therefore subscribe to the
 * static events instead of getting a return value, and SendRequest and SendUnLockRequest share one
 * event. Only FBLogin checks FB.IsInitialized and initializes on demand; the other request methods
 * call the SDK directly.
 */
using UnityEngine;
using System;


public class FBController : MonoBehaviour {

    /// <summary>
    /// Set by the first Awake and null until then, so GetInstance returns null if it is called
    /// before any FBController has woken.
    /// </summary>
    private static FBController instance = null;
    public static FBController GetInstance()
    {
        return instance;
    }

    void Awake()
    {
        // A second copy, for example one placed again when its scene reloads, destroys its own
        // GameObject at once and returns, so instance keeps pointing at the first copy.
        if (instance)
        {
            DestroyImmediate(this.gameObject);
            return;
        }
        // Keeps the first copy alive across scene loads, which is what makes the duplicate check
        // above necessary.
        DontDestroyOnLoad(this.gameObject);
        instance = this;
    }

    //初始化
    public void FBInit()
    {
        // Uses the logging handlers in the callback region as the init and hide callbacks.
        FBInit(OnInitComplete, OnHideUnity);
    }

    public void FBInit(InitDelegate init, HideUnityDelegate hide)
    {
        FB.Init(init, hide);
    }

    //登入
    public void FBLogin()
    {
        // When the SDK isn't ready, initialize it and retry FBLogin from the init callback; the
        // return stops the login call from running before init completes.
        if (!FB.IsInitialized)
        {
            FB.Init(delegate ()
            {
                FBLogin();
            }, OnHideUnity, null);
            return;
        }
        LoadingAPIMaskController.GetInstance();
        // The permissions are concatenated into one comma-separated scope string:
        // public_profile,email,publish_actions,user_friends.
        FB.Login("public_profile" + ",email" + ",publish_actions" + ",user_friends", FBLoginCB);
    }

    //取得我的FB名稱
    public void GetMyFBName()
    {
        LoadingAPIMaskController.GetInstance();
        // Graph API v2.3 request for id and name in the zh_TW locale; the reply reaches
        // getFBNameEvent through GetFBNameCB.
        FB.API("/v2.3/me?fields=id,name&locale=zh_TW", Facebook.HttpMethod.GET, GetFBNameCB);
    }

    //取得我的FB圖片
    public void GetMyFBPic()
    {
        LoadingAPIMaskController.GetInstance();
        // Same query plus a 100x100 picture field, reported through getMyPicEvent.
        FB.API("/v2.3/me?fields=id,name,picture.width(100).height(100)&locale=zh_TW", Facebook.HttpMethod.GET, GetFBPicCB);
    }

    //查詢使用遊戲的好友
    public void GetFriends()
    {
        LoadingAPIMaskController.GetInstance();
        // limit=5000 asks for up to 5000 friends in a single page; the result goes to
        // getFriendsEvent.
        FB.API("/v2.3/me/friends?fields=id,name,picture.width(100).height(100)&locale=zh_TW&limit=5000", Facebook.HttpMethod.GET, FriendsCB);
    }

    //查詢所有好友
    public void GetInvitableFriends()
    {
        LoadingAPIMaskController.GetInstance();
        // Same fields and limit as GetFriends but on invitable_friends, reported through
        // getInvitableFriendsEvent.
        FB.API("/v2.3/me/invitable_friends?fields=id,name,picture.width(100).height(100)&locale=zh_TW&limit=5000", Facebook.HttpMethod.GET, InvitableFriendsCB);
    }

	//取得特定的FB圖片
    public void GetUserPic(string fbID)
    {
        LoadingAPIMaskController.GetInstance();
        // fbID is concatenated straight into the path between the version and /picture.
        FB.API("/v2.3/" + fbID + "/picture?width=100&height=100", Facebook.HttpMethod.GET, GetUserPicCB);
    }

    //發送邀請
    public void SendRequest(string[] ids)
    {
        LoadingAPIMaskController.GetInstance();
        string message = "請來幫我補充體力";
        string title = string.Empty;
        string data = string.Empty;
        // The message text is the only difference from SendUnLockRequest; both report through
        // RequestCB to sendRequestEvent, so a subscriber cannot tell the two apart by event alone.
        FB.AppRequest(message, ids, null, null, null, data, title, RequestCB);
    }

    //發送解除封印
    public void SendUnLockRequest(string[] ids)
    {
        LoadingAPIMaskController.GetInstance();
        string message = "請來幫我解除封印";
        string title = string.Empty;
        string data = string.Empty;
        FB.AppRequest(message, ids, null, null, null, data, title, RequestCB);
    }

    //發送圖片
    public void SendPhoto(byte[] photo, string message)
    {
        LoadingAPIMaskController.GetInstance();
        WWWForm form = new WWWForm();
        // Sends the bytes as a multipart file field named image with file name MAPhoto.png, next
        // to a plain message text field.
        form.AddBinaryData("image", photo, "MAPhoto.png");
        form.AddField("message", message);
        FB.API("me/photos", Facebook.HttpMethod.POST, SendPhotoCB, form);
    }

    #region callback
    /// <summary>
    /// Static events, so subscribers need no reference to the instance; each request callback below
    /// raises exactly one of them with the unmodified FBResult.
    /// </summary>
    public static event Action<FBResult> loginEvent;
    public static event Action<FBResult> getMyPicEvent;
    public static event Action<FBResult> getUserPicEvent;
    public static event Action<FBResult> getFriendsEvent;
    public static event Action<FBResult> getInvitableFriendsEvent;
    public static event Action<FBResult> sendRequestEvent;
    public static event Action<FBResult> sendPhotoEvent;
    public static event Action<FBResult> getFBNameEvent;
    private void OnInitComplete()
    {
        LogUtil.Info("FB.Init completed: Is user logged in? " + FB.IsLoggedIn);
    }

    private void OnHideUnity(bool isGameShown)
    {
        LogUtil.Info("Is game showing? " + isGameShown);
    }

    private void FBLoginCB(FBResult result)
    {
        LoadingAPIMaskController.Hide();
        // The null check avoids a NullReferenceException when nobody has subscribed; every
        // callback below follows the same pattern.
        if (FBController.loginEvent != null)
        {
            FBController.loginEvent(result);
        }
    }

    private void GetFBNameCB(FBResult result)
    {
        LoadingAPIMaskController.Hide();
        if (FBController.getFBNameEvent != null)
        {
            FBController.getFBNameEvent(result);
        }
    }

    private void GetFBPicCB(FBResult result)
    {
        LoadingAPIMaskController.Hide();
        if (FBController.getMyPicEvent != null)
        {
            FBController.getMyPicEvent(result);
        }
    }

    private void FriendsCB(FBResult result)
    {
        LoadingAPIMaskController.Hide();
        LogUtil.Info("result: " + result.Text);
        if (FBController.getFriendsEvent != null)
        {
            FBController.getFriendsEvent(result);
        }
    }

    private void InvitableFriendsCB(FBResult result)
    {
        LoadingAPIMaskController.Hide();
        LogUtil.Info("result: " + result.Text);
        if (FBController.getInvitableFriendsEvent != null)
        {
            FBController.getInvitableFriendsEvent(result);
        }
    }

    private void GetUserPicCB(FBResult result)
    {
        LoadingAPIMaskController.Hide();
        LogUtil.Info("result" + result.Text);
        if (FBController.getUserPicEvent != null)
        {
            FBController.getUserPicEvent(result);
        }
    }

    private void RequestCB(FBResult result)
    {
        LoadingAPIMaskController.Hide();
        LogUtil.Info("result: " + result.Text);
        if (FBController.sendRequestEvent != null)
        {
            FBController.sendRequestEvent(result);
        }
    }

    private void SendPhotoCB(FBResult result)
    {
        LogUtil.Info("result: " + result.Text);
        LoadingAPIMaskController.Hide();
        if (FBController.sendPhotoEvent != null)
        {
            FBController.sendPhotoEvent(result);
        }
    }
    #endregion
}

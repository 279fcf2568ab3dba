/*
 * Sends a player feedback report as a form POST to a fixed feedback endpoint, outside the APIBase
 * request path, and reports the outcome through two optional callbacks. The constructor stores the
 * report fields and picks the URL. SetCallback should run before Start, which builds the form and
 * hands SendFeedBack to CoroutineController. SendFeedBack arms a timeout unit and waits for the
 * request. It then either parses the reply through Parse, or raises the error callback and an
 * alert dialog. APITImeOut and SendFeedBack share the www and isDispose fields, so a timed-out
 * request skips the normal result handling.
 */
using UnityEngine;
using System;
using System.Collections;
using SimpleJSON;
using System.Collections.Generic;

public class FeedbackAPI 
{

    /// <summary>
    /// Each member goes out as its integer under issue_id, so the server receives the numbers and
    /// not the member names; changing a value changes the request.
    /// </summary>
    public enum Issue
    {
        InstallOrUpdate = 61,
        LoginOrCrash = 64,
        BugReport = 67,
        Account = 70,
        Purchasing = 73,
        ItemOrCard = 76,
        Event = 79,
        Feedback = 82,
        Other = 85,
    }

    /// <summary>
    /// Only ever false in this class, so the constructor always assigns the second URL.
    /// </summary>
    private bool isTestingURL = false;
    /// <summary>
    /// Static, so every constructor call rewrites it and all instances share it.
    /// </summary>
    private static string apiURL = string.Empty;
    private static string GAME_CODE = "quizandsprites";
    private int status;
    private string message;
    /// <summary>
    /// Timeout length handed to TimeOutManager.ProduceUnit when the request starts.
    /// </summary>
    private float timeOutTime = 30;
    private APIDelegate.FeedbackAPICompleteDelegate onAPIComplete;
    private APIDelegate.FeedbackAPIErrorDelegate onAPIError;
    /// <summary>
    /// Set by SendFeedBack and disposed by APITImeOut; isDispose below records that the timeout
    /// fired, so SendFeedBack ignores the result afterwards.
    /// </summary>
    private WWW www = null;
    private bool isDispose = false;

    private string user_id;
    private string email;
    private string user_name;
    private string user_device;
    private string user_agent;
    private string user_ip;
    private Issue issue_id;
    private string issue_detail;
    private string game_ver;
    private string billing_no;

    /// <summary>
    /// billing_no defaults to null, which keeps it out of the form sent by Start.
    /// </summary>
    public FeedbackAPI(string user_id, string email, string user_name, string user_device, string user_agent,
                     string user_ip, Issue issue_id, string issue_detail, string game_ver, string billing_no = null)
    {
        if (isTestingURL)            
        {
            apiURL = "http://api-member.test.example/game/feedback";
        }
        else
        {
            apiURL = "https://api-member.feedback-service.example/game/feedback";
        }

        this.user_id = user_id;
        this.email = email;
        this.user_name = user_name;
        this.user_device = user_device;
        this.user_agent = user_agent;
        this.user_ip = user_ip;
        this.issue_id = issue_id;
        this.issue_detail = issue_detail;
        this.game_ver = game_ver;
        this.billing_no = billing_no;
    }

    public void Start()
    {
        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("user_id", this.user_id);
        wwwForm.AddField("email", this.email);
        wwwForm.AddField("user_name", this.user_name);
        wwwForm.AddField("user_device", this.user_device);
        wwwForm.AddField("user_agent", this.user_agent);
        wwwForm.AddField("user_ip", this.user_ip);
        wwwForm.AddField("issue_id", (int)this.issue_id);
        wwwForm.AddField("issue_detail", this.issue_detail);
        wwwForm.AddField("game_code", FeedbackAPI.GAME_CODE);
        wwwForm.AddField("game_ver", this.game_ver);
        wwwForm.AddField("time", DateTimeUtil.GetNowTimestamp().ToString());

        // billing_no is optional: a null value leaves the field out of the form instead of sending
        // an empty one.
        if (null != billing_no)
        {
            wwwForm.AddField("billing_no", this.billing_no);
        }

        // The request runs on CoroutineController's coroutine host because this class is not a
        // MonoBehaviour and cannot start coroutines itself.
        CoroutineController.GetInstance().MAStartCoroutine(SendFeedBack(wwwForm));
    }

    IEnumerator SendFeedBack(WWWForm wwwForm)
    {
        LoadingAPIMaskController.GetInstance();
        // The timeout is armed before the request is created, so APITImeOut can fire while the
        // yield below is still waiting.
        TimeOutManager.TimeSwitchUnit timeOutTimeManager = TimeOutManager.Instance.ProduceUnit(timeOutTime, new TimeOutManager.TimeOutCallBack(APITImeOut));
        WWW www = new WWW(apiURL, wwwForm);
        // Stored in the field so that APITImeOut disposes this same request.
        this.www = www;
        yield return www;

        // Hide runs before the dispose check, so it is also called on the timeout path.
        LoadingAPIMaskController.Hide();

        // After a timeout isDispose is true, and neither callback nor a second alert runs here,
        // because APITImeOut has already shown the alert.
        if (false == isDispose)
        {
            // Hands the timeout unit back to TimeOutManager once a reply has arrived in time.
            TimeOutManager.Instance.RestTimeUnit(timeOutTimeManager);

            if (null == www.error)
            {
                LogUtil.Info(www.text);

                // A malformed body or a failure inside Parse, including one thrown by a callback,
                // becomes an onAPIError call with the exception message.
                try
                {
                    JSONNode json = JSON.Parse(www.text);
                    Parse(json);
                }
                catch (Exception e)
                {
                    if (null != onAPIError)
                        onAPIError(e.Message);
                }
            }
            else
            {
                // On a transport error the error callback runs first, then the alert whose button
                // returns to the title scene.
                LogUtil.Info(www.error);

                if (null != onAPIError)
                    onAPIError(www.error);
                ShowInternetEror();
            }
        }
    }

    public void SetCallback(APIDelegate.FeedbackAPICompleteDelegate apiCompleteCallback = null, APIDelegate.FeedbackAPIErrorDelegate apiErrorCallBack = null)
    {
        this.onAPIComplete = apiCompleteCallback;
        this.onAPIError = apiErrorCallBack;
    }

    /// <summary>
    /// Holds the type, subtype and message strings of the reply's status object; Parse decides
    /// success from type alone.
    /// </summary>
    public class Status
    {
        public string type;
        public string subtype;
        public string message;

        public Status(JSONNode json)
        {
            this.type = json["type"];
            this.subtype = json["subtype"];
            this.message = json["message"];
        }
    }

    /// <summary>
    /// Holds the integer result and the msg string read from the reply's data object.
    /// </summary>
    public class Data
    {
        public int result;
        public string msg;

        public Data(JSONNode json)
        {
            this.result = json["result"].AsInt;
            this.msg = json["msg"];
        }
    }

    /// <summary>
    /// 頭端迴傳 Json
    /// </summary>
    /// <param name="json"></param>
    /// <returns></returns>
    private bool Parse(JSONNode json)
    {
        Status statusItem = null;
        Data dataItem = null;

        // Status and Data are built only when the reply holds those keys.
        if (null != json["status"])
        {
            statusItem = new Status(json["status"]);
        }

        if (null != json["data"])
        {
            dataItem = new Data(json["data"]);
        }

        // Success means a status type of exactly "OK"; any other value, e.g. "ERROR", passes
        // statusItem.message to onAPIError and returns false.
        if (statusItem.type == "OK")
        {
            if (null != this.onAPIComplete)
            {
                this.onAPIComplete();
            }

            return true;
        }
        else
        {
            if (null != this.onAPIError)
            {
                this.onAPIError(statusItem.message);
            }

            return false;
        }
    }

    /// <summary>
    /// Registered as the timeout callback in SendFeedBack: it disposes the pending request, marks
    /// the instance so SendFeedBack skips its result handling, and shows the connection alert.
    /// </summary>
    private void APITImeOut()
    {
        this.www.Dispose();
        this.isDispose = true;
        ShowInternetEror();
    }

    /// <summary>
    /// Shows an alert with an empty title and a single confirm button; pressing that button calls
    /// ChangeScene.
    /// </summary>
    private void ShowInternetEror()
    {
        Singleton<DialogManager>.Instance.ShowAlertDialog(string.Empty, "連線已中斷，請檢查網路連線狀態。 ", "確定",
            delegate()
            {
                this.ChangeScene();
            });
    }

    /// <summary>
    /// 切換到主選單場景
    /// </summary>
    private void ChangeScene()
    {
        Common.BackToTitleScene();
    }
}

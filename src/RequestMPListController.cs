/*
 * Drives a friend-picker panel that asks friends for MP or, in Seal mode, for an unlock, and keeps
 * a cached record of who was asked and when. On enable it builds one list from fbInvitableUserList
 * and one from fbFriendList, loads the cached per-friend timestamps, and picks an initial set that
 * favours friends not asked in the last 24 hours. That set is spread over a pool of at most 15
 * panels. Selections come back through OnItemSelect to enable the send button, and SendInvite
 * passes the chosen ids to FBController, whose sendRequestEvent calls RequestCB. RequestCB stamps
 * the recipients, runs RequestAddAPI calls one after another, then reloads the list.
 */
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class RequestMPListController : MonoBehaviour
{
    public enum RequestType
    {
        MP,
        Seal
    }

    /// <summary>
    /// Row model shared by both lists and the panels: GetRequestMPFriends sets friend for entries
    /// built from fbFriendList and user for entries from fbInvitableUserList, and SendInvite reads
    /// isSelect to collect ids.
    /// </summary>
    public class RequestMPFriend
    {
        public OtherPlayer friend;
        public FBUser user;
        public bool isSelect;
        public Sprite picture;
        public string pictureUrl;
        /// <summary>
        /// Left at the default DateTime when the cache holds no stamp for this friend, which
        /// GetInitFriends sees as far more than 24 hours ago.
        /// </summary>
        public DateTime timestamp;
    }

    /// <summary>
    /// One cache record: a user id and the UTC time text of the last request sent to that id,
    /// written and read as an object with "id" and "timestamp" keys.
    /// </summary>
    private class RequestTimestamp
    {
        public string id;
        public string timestamp;

        public RequestTimestamp(string id, string timestamp)
        {
            this.id = id;
            this.timestamp = timestamp;
        }

        public RequestTimestamp(JSONNode json)
        {
            SetJsonData(json);
        }

        public JSONClass GetJsonClass()
        {
            JSONClass jSONClass = new JSONClass();
            jSONClass["id"] = id;
            jSONClass["timestamp"] = timestamp;
            return jSONClass;
        }

        /// <summary>
        /// Keys missing from the node leave the matching field as it was.
        /// </summary>
        public void SetJsonData(JSONNode json)
        {
            if (json["id"] != null)
            {
                id = (string)json["id"];
            }

            if (json["timestamp"] != null)
            {
                timestamp = (string)json["timestamp"];
            }
        }
    }

    /// <summary>
    /// Ids from requestMPFriends picked in the last SendInvite; RequestCB uses it to split
    /// recipients between the MP batch and the invite batch.
    /// </summary>
    private List<string> sendedRequestMPFriendIds = new List<string>();

    /// <summary>
    /// Set through InitRequestType; it chooses the Seal flag passed to panels, the FBController
    /// call, the API request type and whether timestamps are saved.
    /// </summary>
    private RequestType requestType;

    /// <summary>
    /// Sent as addValue only when an Unlock_Card_Request is posted.
    /// </summary>
    private string valueInfo;

    public GameObject itemParent;

    public GameObject itemPrefab;

    public GameObject selectAllButton;

    public GameObject sendButton;

    public UILabel messageInfoLabel;

    public UIInput search;

    public GameObject missingLabel;

    /// <summary>
    /// The "request" field of the latest send result, echoed in both RequestAddAPI payloads.
    /// </summary>
    private string requestId;

    private List<string> requestFriendInGameIds = new List<string>();

    private List<string> requestFriendNotInGameIds = new List<string>();

    public UIScrollView scrollView;

    public UIScrollBar scrollBar;

    /// <summary>
    /// Scrollable span used by OnMoving, equal to (visible count − showLine) × 116; for example 20
    /// entries give (20 − 7) × 116 = 1508.
    /// </summary>
    private float denominator;

    /// <summary>
    /// True from drag start until the scroll view stops, so Update only polls OnMoving while it
    /// moves.
    /// </summary>
    private bool isMoving;

    private List<RequestMPFriend> requestMPInvitableFriends = new List<RequestMPFriend>();

    /// <summary>
    /// Stays null until fbFriendList is found non-null.
    /// </summary>
    private List<RequestMPFriend> requestMPFriends;

    /// <summary>
    /// Pool of panels; panel i shows entries i, i + allLine, i + 2·allLine and so on.
    /// </summary>
    private List<RequestMPFriendPanelController> itemList;

    private List<RequestTimestamp> timestampList;

    /// <summary>
    /// Parsed cache array, or null when the cache file could not be read.
    /// </summary>
    private JSONNode requestData;

    /// <summary>
    /// Running count of selected entries kept by OnItemSelect; it drives the send button.
    /// </summary>
    private int selectCount;

    /// <summary>
    /// Both the largest number of panels and the stride used to share entries among them.
    /// </summary>
    private int allLine = 15;

    /// <summary>
    /// Entry count up to which the scroll bar stays hidden.
    /// </summary>
    private int showLine = 7;

    private void Start()
    {
        NewbieFlagManager.LoadFlag();
        // The owl dialog appears only while the FriendRequest flag is off, and OnDialog801End
        // turns the flag on once the dialog ends.
        if (!NewbieFlagManager.GetFlag(NewbieFlagManager.FlagType.FriendRequest))
        {
            GameObject aObj = GameObject.Find("UI Root");
            OwlDialogControl inst = Singleton<ResourceLoadManager>.Instance.GetInst<OwlDialogControl>(aObj, ResourcePreb.OwlDialog);
            inst.AddString("大人您沒事可以常向朋友，\n發出幫補體力的請求，\n等你沒體力時候，\n說不定剛好就有恢復體力的幫助來囉......\n最好是有那麼順喔^^\n我們馬上就來試試看拜託朋友！", OwlDialogControl.Type.Idle2);
            inst.SetCallBack(OnDialog801End);
        }
    }

    private void OnDialog801End()
    {
        // Removes the dialog, then saves the flag so later openings skip it.
        Singleton<ResourceLoadManager>.Instance.DestroyUI(ResourcePreb.OwlDialog);
        NewbieFlagManager.SetFlagOn(NewbieFlagManager.FlagType.FriendRequest);
        NewbieFlagManager.SaveFlag();
    }

    /// <summary>
    /// Rebuilds both lists from scratch on each enable and after each finished request, so every
    /// entry starts unselected and picks up the newest cached stamps.
    /// </summary>
    private IEnumerator GetRequestMPFriends()
    {
        if (GlobalObjects.GetPlayer().fbInvitableUserList != null)
        {
            int count = GlobalObjects.GetPlayer().fbInvitableUserList.Count;
            requestMPInvitableFriends = new List<RequestMPFriend>(count);
            for (int i = 0; i < count; i++)
            {
                RequestMPFriend requestMPFriend = new RequestMPFriend();
                requestMPFriend.user = GlobalObjects.GetPlayer().fbInvitableUserList[i];
                requestMPFriend.isSelect = false;
                requestMPInvitableFriends.Add(requestMPFriend);
            }
        }

        if (GlobalObjects.GetPlayer().fbFriendList != null)
        {
            int count2 = GlobalObjects.GetPlayer().fbFriendList.Count;
            requestMPFriends = new List<RequestMPFriend>();
            // Waits for the cache read so requestData is current before the stamps are rebuilt.
            yield return StartCoroutine(LoadRequestTimestamp());
            timestampList = new List<RequestTimestamp>();
            if (requestData != null && requestData.Count > 0)
            {
                for (int i = 0; i < requestData.Count; i++)
                {
                    RequestTimestamp requestTimestamp = new RequestTimestamp(requestData[i]);
                    timestampList.Add(requestTimestamp);
                }
            }

            for (int i = 0; i < count2; i++)
            {
                RequestMPFriend requestMPFriend2 = new RequestMPFriend();
                requestMPFriend2.friend = GlobalObjects.GetPlayer().fbFriendList[i];
                requestMPFriend2.isSelect = false;
                if (timestampList != null && timestampList.Count > 0)
                {
                    // Matches cache records by id; friends with no record keep the default
                    // timestamp.
                    RequestTimestamp timestamp2 = timestampList.Find((RequestTimestamp x) => x.id == requestMPFriend2.friend.fbUser.id);
                    if (timestamp2 != null)
                    {
                        requestMPFriend2.timestamp = DateTime.Parse(timestamp2.timestamp);
                    }
                }

                requestMPFriends.Add(requestMPFriend2);
            }
        }

        List<RequestMPFriend> initFriends = GetInitFriends();

        // The first build creates panels and later builds reuse them; an empty result shows
        // missingLabel and hides every panel.
        if (initFriends.Count > 0)
        {
            if (itemList == null)
            {
                InstantiateItem(initFriends);
            }
            else
            {
                ResetData(initFriends);
            }
        }
        else
        {
            missingLabel.SetActive(true);
            ClearData();
        }

        itemParent.GetComponent<UIScrollView>().ResetPosition();
        scrollBar.value = 0f;
        float num = initFriends.Count;
        // Example: 20 entries give barSize 7 / 20 = 0.35 and denominator 1508; with 7 or fewer the
        // bar is hidden.
        if (num <= (float)showLine)
        {
            scrollBar.gameObject.SetActive(false);
        }
        else
        {
            scrollBar.gameObject.SetActive(true);
            scrollBar.barSize = (float)showLine / num;
            denominator = (num - (float)showLine) * 116f;
            scrollView.onDragStarted += OnMovingStart;
            scrollView.onStoppedMoving += OnMovingEnd;
        }

        yield return null;
    }

    private void ClearData()
    {
        if (itemList != null)
        {
            for (int i = 0; i < itemList.Count; i++)
            {
                itemList[i].gameObject.SetActive(false);
            }
        }
    }

    private void OnEnable()
    {
        missingLabel.SetActive(false);
        ButtonControl.AddEventListenerComponent(selectAllButton, SelectAll);
        ButtonControl.AddEventListenerComponent(sendButton, SendInvite);
        // Each enable reloads lists and cache, and the send button starts off until a selection is
        // counted.
        StartCoroutine(GetRequestMPFriends());
        FBController.sendRequestEvent += RequestCB;
        sendButton.GetComponent<UIButton>().isEnabled = false;
    }

    private void OnDisable()
    {
        // Unsubscribes so RequestCB is not called while the panel is hidden.
        FBController.sendRequestEvent -= RequestCB;
    }

    /// <summary>
    /// Makes min(count, 15) panels; with 20 entries, panel 0 gets indices 0 and 15, panel 4 gets 4
    /// and 19, and panel 5 gets only 5, each told the full count.
    /// </summary>
    private void InstantiateItem(List<RequestMPFriend> allFriends)
    {
        LogUtil.Info("InstantiateItem");
        itemList = new List<RequestMPFriendPanelController>(allLine);
        for (int i = 0; i < Mathf.Min(allFriends.Count, allLine); i++)
        {
            RequestMPFriendPanelController component = NGUITools.AddChild(itemParent, itemPrefab).GetComponent<RequestMPFriendPanelController>();
            List<RequestMPFriend> list = new List<RequestMPFriend>();
            List<int> list2 = new List<int>();
            for (int j = i; j < allFriends.Count; j += allLine)
            {
                list.Add(allFriends[j]);
                list2.Add(j);
            }

            // The final Init argument is true only in Seal mode.
            if (requestType == RequestType.Seal)
            {
                component.Init(list, list2, allFriends.Count, OnItemSelect, true);
            }
            else
            {
                component.Init(list, list2, allFriends.Count, OnItemSelect, false);
            }

            itemList.Add(component);
        }
    }

    public void Search()
    {
        List<RequestMPFriend> friends = SearchFriend(search.value);
        SetData(friends);
    }

    /// <summary>
    /// An empty query returns the capped initial set; otherwise it does a case-insensitive
    /// substring match over both full lists, invitable users first, with no cap.
    /// </summary>
    public List<RequestMPFriend> SearchFriend(string name)
    {
        if (string.Empty == name)
        {
            List<RequestMPFriend> initFriends = GetInitFriends();
            return initFriends;
        }

        List<RequestMPFriend> list = new List<RequestMPFriend>();
        list.AddRange(requestMPInvitableFriends.FindAll((RequestMPFriend x) => x.user.name.ToLower().Contains(name.ToLower())));
        list.AddRange(requestMPFriends.FindAll((RequestMPFriend x) => x.friend.fbUser.name.ToLower().Contains(name.ToLower())));
        return list;
    }

    /// <summary>
    /// Builds up to 30 entries: at most 15 invitable users, then up to 15 friends, taking friends
    /// not asked in the last 24 hours before recent ones.
    /// </summary>
    private List<RequestMPFriend> GetInitFriends()
    {
        List<RequestMPFriend> list = new List<RequestMPFriend>(30);
        int num = 0;
        if (requestMPInvitableFriends != null && requestMPInvitableFriends.Count > 0)
        {
            num = Mathf.Min(15, requestMPInvitableFriends.Count);
            list.AddRange(requestMPInvitableFriends.GetRange(0, num));
        }

        if (requestMPFriends != null && requestMPFriends.Count > 0)
        {
            // Example: 10 invitable users and 40 friends give num = min(30 − 10, min(15, 40)) = 15
            // friend slots.
            num = Mathf.Min(30 - num, Mathf.Min(15, requestMPFriends.Count));
            List<RequestMPFriend> list2 = new List<RequestMPFriend>();
            int num2 = 0;
            for (int i = 0; i < requestMPFriends.Count; i++)
            {
                // Stale friends fill the slots in list order, and recent ones met before the slots
                // are full are held back in list2.
                if ((DateTime.UtcNow - requestMPFriends[i].timestamp).TotalHours > 24.0)
                {
                    list.Add(requestMPFriends[i]);
                    num2++;
                    if (num2 >= num)
                    {
                        break;
                    }
                }
                else
                {
                    list2.Add(requestMPFriends[i]);
                }
            }

            // Example: 20 friends with 8 asked recently give 12 stale entries, so 3 of the recent
            // ones fill the 15 slots.
            if (num2 < num && list2.Count > 0)
            {
                for (int j = 0; j < list2.Count; j++)
                {
                    list.Add(list2[j]);
                    num2++;
                    if (num2 >= num)
                    {
                        break;
                    }
                }
            }
        }

        return list;
    }

    /// <summary>
    /// Reuses the pool for a fresh set: adds panels as needed, redistributes entries with the same
    /// stride, hides the rest and resets scroll state.
    /// </summary>
    private void ResetData(List<RequestMPFriend> allFriends)
    {
        for (int i = 0; i < Mathf.Min(allLine, allFriends.Count); i++)
        {
            if (i >= itemList.Count)
            {
                itemList.Add(NGUITools.AddChild(itemParent, itemPrefab).GetComponent<RequestMPFriendPanelController>());
            }
            itemList[i].gameObject.SetActive(true);
            List<RequestMPFriend> list = new List<RequestMPFriend>();
            List<int> list2 = new List<int>();
            for (int j = i; j < allFriends.Count; j += allLine)
            {
                list.Add(allFriends[j]);
                list2.Add(j);
            }

            if (requestType == RequestType.Seal)
            {
                itemList[i].Init(list, list2, allFriends.Count, OnItemSelect, true);
            }
            else
            {
                itemList[i].Init(list, list2, allFriends.Count, OnItemSelect, false);
            }
        }

        // Example: 5 entries with 15 pooled panels hide panels 5 to 14; 15 or more entries hide
        // none.
        for (int i = allFriends.Count; i < itemList.Count; i++)
        {
            itemList[i].gameObject.SetActive(false);
        }

        itemParent.GetComponent<UIScrollView>().ResetPosition();
        scrollBar.value = 0f;
        float num = allFriends.Count;
        if (num <= (float)showLine)
        {
            scrollBar.gameObject.SetActive(false);
        }
        else
        {
            scrollBar.gameObject.SetActive(true);
            scrollBar.barSize = (float)showLine / num;
            denominator = (num - (float)showLine) * 116f;
            scrollView.onDragStarted += OnMovingStart;
            scrollView.onStoppedMoving += OnMovingEnd;
        }
    }

    /// <summary>
    /// Used by Search. If itemList does not exist yet, InstantiateItem makes an empty pool; panels
    /// are added as needed.
    /// </summary>
    private void SetData(List<RequestMPFriend> allFriends)
    {
        if (itemList == null)
        {
            InstantiateItem(new List<RequestMPFriend>());
        }
        for (int i = 0; i < Mathf.Min(allFriends.Count, allLine); i++)
        {
            if (i >= itemList.Count)
            {
                itemList.Add(NGUITools.AddChild(itemParent, itemPrefab).GetComponent<RequestMPFriendPanelController>());
            }
            itemList[i].gameObject.SetActive(true);
            List<RequestMPFriend> list = new List<RequestMPFriend>();
            List<int> list2 = new List<int>();
            for (int j = i; j < allFriends.Count; j += allLine)
            {
                list.Add(allFriends[j]);
                list2.Add(j);
            }

            if (requestType == RequestType.Seal)
            {
                itemList[i].Init(list, list2, allFriends.Count, OnItemSelect, true);
            }
            else
            {
                itemList[i].Init(list, list2, allFriends.Count, OnItemSelect, false);
            }
        }

        for (int i = allFriends.Count; i < itemList.Count; i++)
        {
            itemList[i].gameObject.SetActive(false);
        }

        float num = allFriends.Count;
        if (num <= (float)showLine)
        {
            scrollBar.gameObject.SetActive(false);
        }
        else
        {
            scrollBar.gameObject.SetActive(true);
            scrollBar.barSize = (float)showLine / num;
            denominator = (num - (float)showLine) * 116f;
            scrollView.onDragStarted += OnMovingStart;
            scrollView.onStoppedMoving += OnMovingEnd;
        }

        itemParent.GetComponent<UIScrollView>().ResetPosition();
        scrollBar.value = 0f;
    }

    /// <summary>
    /// Collects every selected id from both lists into one array and records the fbFriendList ids
    /// apart for RequestCB.
    /// </summary>
    private void SendInvite(GameObject go)
    {
        List<string> list = new List<string>();
        // Reset on each send, so the split in RequestCB only reflects this send.
        sendedRequestMPFriendIds = new List<string>();
        for (int i = 0; i < requestMPInvitableFriends.Count; i++)
        {
            if (requestMPInvitableFriends[i].isSelect)
            {
                list.Add(requestMPInvitableFriends[i].user.id);
            }
        }

        for (int i = 0; i < requestMPFriends.Count; i++)
        {
            if (requestMPFriends[i].isSelect)
            {
                list.Add(requestMPFriends[i].friend.fbUser.id);
                sendedRequestMPFriendIds.Add(requestMPFriends[i].friend.fbUser.id);
            }
        }

        // MP mode calls SendRequest and logs send_askHp; any other mode calls SendUnLockRequest
        // and logs send_askUnlock, each with the current time.
        if (requestType == RequestType.MP)
        {
            FBController.GetInstance().SendRequest(list.ToArray());
            EventProperties eventProperties = new EventProperties();
            eventProperties.AddProperty("time", DateTimeUtil.GetNowTimestamp().ToString());
            AnalyticsManager.TrackEvent("send_askHp", eventProperties);
        }
        else
        {
            FBController.GetInstance().SendUnLockRequest(list.ToArray());
            EventProperties eventProperties2 = new EventProperties();
            eventProperties2.AddProperty("time", DateTimeUtil.GetNowTimestamp().ToString());
            AnalyticsManager.TrackEvent("send_askUnlock", eventProperties2);
        }
    }

    /// <summary>
    /// Reads the send result as JSON with a "request" id and a "to" array of recipient ids.
    /// </summary>
    private void RequestCB(FBResult result)
    {
        LogUtil.Info("Request Result: " + result.Text);
        JSONNode jSONNode = JSONNode.Parse(result.Text);
        JSONClass jSONClass = new JSONClass();
        DateTime uTCNow = DateTime.UtcNow;
        // Stored as text and parsed back by DateTime.Parse in GetRequestMPFriends.
        string time = uTCNow.ToString();
        if (jSONNode != null && jSONNode["to"] != null)
        {
            for (int i = 0; i < jSONNode["to"].Count; i++)
            {
                RequestTimestamp request = new RequestTimestamp((string)jSONNode["to"][i], time);
                // Keeps one record per id by updating an existing stamp or appending a new one.
                RequestTimestamp requestTimestamp = timestampList.Find((RequestTimestamp x) => x.id == request.id);
                if (requestTimestamp != null)
                {
                    requestTimestamp.timestamp = request.timestamp;
                }
                else
                {
                    timestampList.Add(request);
                }
            }

            jSONClass = new JSONClass();
            for (int i = 0; i < timestampList.Count; i++)
            {
                // Index -1 appends in SimpleJSON, so the whole record list becomes a new
                // "requestTimestamp" array.
                jSONClass["requestTimestamp"][-1] = timestampList[i].GetJsonClass();
            }

            // Only non-Seal requests are written to the cache, so unlock requests do not move
            // friends behind the 24-hour rule.
            if (requestType != RequestType.Seal)
            {
                SaveRequestTimestamp(jSONClass["requestTimestamp"]);
            }

            JSONNode jSONNode2 = JSONNode.Parse(result.Text);
            requestFriendInGameIds = new List<string>();
            requestFriendNotInGameIds = new List<string>();
            requestId = (string)jSONNode2["request"];
            // Example: a send to friend A and invitable user B puts A in the in-game list and B in
            // the other list.
            for (int i = 0; i < jSONNode2["to"].Count; i++)
            {
                if (sendedRequestMPFriendIds.Contains((string)jSONNode2["to"][i]))
                {
                    requestFriendInGameIds.Add((string)jSONNode2["to"][i]);
                }
                else
                {
                    requestFriendNotInGameIds.Add((string)jSONNode2["to"][i]);
                }
            }

            // Posts the in-game batch first; MPRequestComplete then posts the other batch, so the
            // two calls never overlap.
            if (requestFriendInGameIds.Count > 0)
            {
                SendMPRequest();
            }
            else if (requestFriendNotInGameIds.Count > 0)
            {
                SendInviteRequest();
            }
        }
    }

    /// <summary>
    /// Continues the chain: posts the invite batch if there is one, otherwise finishes.
    /// </summary>
    private void MPRequestComplete(APIBase api)
    {
        LogUtil.Info("MPRequestComplete");
        if (requestFriendNotInGameIds.Count > 0)
        {
            SendInviteRequest();
        }
        else
        {
            RequestAddComplete();
        }
    }

    private void InviteRequestComplete(APIBase api)
    {
        LogUtil.Info("InviteRequestComplete");
        RequestAddComplete();
    }

    /// <summary>
    /// Payload has the shape request = requestId, to = [ids], built by appending each in-game id.
    /// </summary>
    private void SendMPRequest()
    {
        JSONNode jSONNode = new JSONClass();
        jSONNode["request"] = requestId;
        for (int i = 0; i < requestFriendInGameIds.Count; i++)
        {
            jSONNode["to"][-1] = requestFriendInGameIds[i];
        }

        // Seal mode posts Unlock_Card_Request with valueInfo; other modes post MP_Request with
        // "0".
        RequestAddAPI.RequestType type = RequestAddAPI.RequestType.MP_Request;
        string addValue = "0";
        if (requestType == RequestType.Seal)
        {
            type = RequestAddAPI.RequestType.Unlock_Card_Request;
            addValue = valueInfo;
        }

        RequestAddAPI requestAddAPI = new RequestAddAPI(GlobalObjects.GetSessionKey(), type, addValue, jSONNode.ToString());
        requestAddAPI.SetCallBack(MPRequestComplete, RequestAddError);
        requestAddAPI.Start();
    }

    private void SendInviteRequest()
    {
        JSONNode jSONNode = new JSONClass();
        jSONNode["request"] = requestId;
        for (int i = 0; i < requestFriendNotInGameIds.Count; i++)
        {
            jSONNode["to"][-1] = requestFriendNotInGameIds[i];
        }

        // The invite batch is always New_User_Request with "0", whatever the mode.
        RequestAddAPI.RequestType type = RequestAddAPI.RequestType.New_User_Request;
        string addValue = "0";
        RequestAddAPI requestAddAPI = new RequestAddAPI(GlobalObjects.GetSessionKey(), type, addValue, jSONNode.ToString());
        requestAddAPI.SetCallBack(InviteRequestComplete, RequestAddError);
        requestAddAPI.Start();
    }

    /// <summary>
    /// Overwrites the whole cache file with the given array each time.
    /// </summary>
    private void SaveRequestTimestamp(JSONNode requestData)
    {
        Directory.CreateDirectory(Application.persistentDataPath + "/request");
        File.WriteAllText(Application.persistentDataPath + "/request/cacheData.txt", requestData.ToString());
    }

    /// <summary>
    /// Reads the cache through a file URL so it can be awaited as a coroutine; any read error, such
    /// as a missing file, leaves requestData null.
    /// </summary>
    private IEnumerator LoadRequestTimestamp()
    {
        WWW getwww = new WWW("file:///" + Application.persistentDataPath + "/request/cacheData.txt");
        yield return getwww;
        if (getwww.error == null)
        {
            LogUtil.Info(getwww.text);
            requestData = JSONNode.Parse(getwww.text);
        }
        else
        {
            requestData = null;
            LogUtil.Info(getwww.error);
        }
    }

    /// <summary>
    /// Shows the alert, then reloads the lists so the new stamps reorder the initial set.
    /// </summary>
    private void RequestAddComplete()
    {
        LogUtil.Info("RequestAddComplete");
        GetComponent<MAComponent>().ShowAlertDialog("請求好友幫助", "已成功送出請求。", "確定", null);
        StartCoroutine(GetRequestMPFriends());
    }

    /// <summary>
    /// Errors are only logged, so the chain stops there and the list is not reloaded.
    /// </summary>
    private void RequestAddError(APIBase api, int status, string message)
    {
        LogUtil.Info(message);
    }

    /// <summary>
    /// Only active panels are told to select, so hidden pool panels are skipped.
    /// </summary>
    private void SelectAll(GameObject go)
    {
        if (itemList == null)
        {
            return;
        }
        for (int i = 0; i < itemList.Count; i++)
        {
            if (itemList[i].gameObject.activeSelf)
            {
                itemList[i].SelectAll(true);
            }
        }
    }

    private void UnSelectAll()
    {
        if (requestMPInvitableFriends != null)
        {
            for (int i = 0; i < requestMPInvitableFriends.Count; i++)
            {
                requestMPInvitableFriends[i].isSelect = false;
            }
        }

        if (requestMPFriends != null)
        {
            for (int i = 0; i < requestMPFriends.Count; i++)
            {
                requestMPFriends[i].isSelect = false;
            }
        }
    }

    /// <summary>
    /// Each select or deselect moves the count by one, and the send button is enabled only while it
    /// is above zero.
    /// </summary>
    private void OnItemSelect(bool isSelected)
    {
        if (isSelected)
        {
            selectCount++;
        }
        else
        {
            selectCount--;
        }

        sendButton.GetComponent<UIButton>().isEnabled = selectCount > 0;
    }

    /// <summary>
    /// An empty message leaves messageInfoLabel's text unchanged.
    /// </summary>
    public void InitRequestType(RequestType type, string message = "", string valueInfo = "")
    {
        requestType = type;
        this.valueInfo = valueInfo;
        if (message != string.Empty)
        {
            messageInfoLabel.text = message;
        }
    }

    private void OnMovingStart()
    {
        isMoving = true;
    }

    private void OnMovingEnd()
    {
        isMoving = false;
    }

    /// <summary>
    /// Maps the scroll view's local y onto 0..1; for example y = 754 with denominator 1508 gives
    /// 0.5, and y at or past 1508 gives 1. The first branch wins when both conditions hold.
    /// </summary>
    private void OnMoving()
    {
        if (scrollView.transform.localPosition.y >= denominator)
        {
            scrollBar.value = 1f;
        }
        else if (denominator <= 0f)
        {
            scrollBar.value = 0f;
        }
        else
        {
            scrollBar.value = scrollView.transform.localPosition.y / denominator;
        }
    }

    private void Update()
    {
        if (isMoving)
        {
            OnMoving();
        }
    }
}

/*
 * Shows a scrollable popup of incoming point requests and lets the player answer one. Enabling the
 * object fetches the request list, and the completion handler filters it and fills a pool of at
 * most allLine panels. Each panel holds every allLine-th request starting at its own index,
 * together with those requests' positions in the filtered list. The scroll bar is sized from the
 * item count, and while the scroll view is dragged or still coasting, Update maps the view's
 * height to the bar value. Clicking a panel sends the request, then refreshes the menu counters,
 * hides the popup and calls the callback set through InitCloseCallBack.
 */
using UnityEngine;
using System.Collections.Generic;

public class InviteRequestListController : MonoBehaviour {

    public GameObject itemParent;
    public GameObject itemPrefab;
    public UIScrollView scrollView;
    public UIScrollBar scrollBar;

    /// <summary>
    /// Vertical distance the scroll view travels from top to bottom, used to turn its position into
    /// a 0..1 bar value; it is only set when more than showLine items are listed.
    /// </summary>
    float denominator;
    /// <summary>
    /// True from a drag start until the scroll view reports it stopped moving; Update polls the
    /// position only while this is set.
    /// </summary>
    bool isMoving;

    /// <summary>
    /// Filtered requests; SendRequestList builds its id list from this, and panels can only be
    /// clicked after it has been filled.
    /// </summary>
    List<RequestObject> requestList;
    /// <summary>
    /// Panel pool; it stays null until the first non-empty result, and that decides between
    /// InstantiateItem and ResetData.
    /// </summary>
    List<InviteRequestListPanelController> itemList;

    /// <summary>
    /// Pool size: request j is shown by panel j % allLine.
    /// </summary>
    const int allLine = 15;
    /// <summary>
    /// Rows visible at once; more items than this turns the scroll bar on.
    /// </summary>
    const int showLine = 7;

    /// <summary>
    /// Invoked by ClosePopupWindow after the popup hides itself; it may be null.
    /// </summary>
    CommonDelegate.CommonVoidDelegate closeCallBack;

    public void InitCloseCallBack(CommonDelegate.CommonVoidDelegate method)
    {
        this.closeCallBack = method;
    }

	/// <summary>
	/// Runs on every activation, so reopening the popup fetches the list again.
	/// </summary>
	void OnEnable () {
		GetRequestList();
	}

    void GetRequestList() {
        RequestListAPI api = new RequestListAPI(GlobalObjects.GetSessionKey());
        api.SetCallBack(new APIDelegate.APICompleteDelegate(this.RequestListComplete), new APIDelegate.APIErrorDelegate(this.RequestListError));
        api.Start();
    }

    void RequestListComplete(APIBase api) {
        RequestListAPI tempApi = (RequestListAPI)api;
        List<RequestObject> objList = tempApi.GetRequestObjectList();
        // Walks backwards so RemoveAt does not shift entries still to be checked; entries without
        // a showUser are dropped because the panels read its fields.
        for (int i = objList.Count - 1; i >= 0; i--) {
            if (objList[i].showUser == null) {
                objList.RemoveAt(i);
            }
        }
        LogUtil.Info("objList.Count = " + objList.Count);

        requestList = new List<RequestObject>();
        for (int j = 0; j < objList.Count; j++) {
            if (objList[j].request_type == RequestObject.RequestType.ADD_ALL_MP && objList[j].message_type == RequestObject.MessageType.GET_POINT) {
                requestList.Add(objList[j]);
            }
        }
        LogUtil.Info("requestList.Count = " + requestList.Count);
        if (requestList.Count > 0) {
            // The first non-empty result creates the pool, and later results reuse it.
            if (itemList == null) {
                InstantiateItem(requestList);
            } else {
                ResetData(requestList);
            }
            itemParent.GetComponent<UIScrollView>().ResetPosition();
            scrollBar.value = 0f;

        } else {
            LogUtil.Info("ERROR:requestList.Count = 0");
            // With an empty result, ResetData's fill loop runs zero times and its second loop
            // hides every pooled panel.
            if (itemList != null) {
                ResetData(requestList);
            }
        }

        // Example: 20 requests give barSize 7 / 20 = 0.35 and denominator (20 - 7) * 116 = 1508,
        // where 116 is the row spacing panels use in ResetPosition.
        float totalItemNum = requestList.Count;

        if (totalItemNum <= showLine) {
            scrollBar.gameObject.SetActive(false);
        } else {
            scrollBar.gameObject.SetActive(true);
            scrollBar.barSize = showLine / totalItemNum;
            denominator = (totalItemNum - showLine) * 116f;
            // These handlers only toggle isMoving, which gates the position polling in Update.
            scrollView.onDragStarted += OnMovingStart;
            scrollView.onStoppedMoving += OnMovingEnd;
        }
    }

    void RequestListError(APIBase api, int status, string message) {
        LogUtil.Info(message);
    }

    void InstantiateItem(List<RequestObject> requestList)
    {
        itemList = new List<InviteRequestListPanelController>();
        // Example with 20 requests: panel 0 gets requests 0 and 15 with order [0, 15], and panel 4
        // gets only request 4 with order [4].
        for (int i = 0; i < Mathf.Min(allLine, requestList.Count); i++)
        {
            InviteRequestListPanelController listPanel = NGUITools.AddChild(itemParent, itemPrefab).GetComponent<InviteRequestListPanelController>();
            List<RequestObject> objList = new List<RequestObject>();
            List<int> tempOrder = new List<int>();
            for (int j = i; j < requestList.Count; j+=allLine)
            {
                objList.Add(requestList[j]);
                tempOrder.Add(j);
            }
            listPanel.Init(objList, tempOrder, new InviteRequestListPanelController.VoidDelegate(OnInviteRequestClick));
            itemList.Add(listPanel);
        }
    }
    
    /// <summary>
    /// Reuses the pooled panels for a new list, adding panels when it needs more than the pool
    /// holds (at most allLine) and hiding the ones it does not use.
    /// </summary>
    void ResetData(List<RequestObject> requestList)
    {
        //enable and reset existing item gameobjects
        for (int i = 0; i < Mathf.Min(allLine, requestList.Count); i++)
        {
            // Grows the pool when this list needs more panels than earlier lists created.
            if (i >= itemList.Count) {
                itemList.Add(NGUITools.AddChild(itemParent, itemPrefab).GetComponent<InviteRequestListPanelController>());
            }
            itemList[i].gameObject.SetActive(true);
            List<RequestObject> objList = new List<RequestObject>();
            List<int> tempOrder = new List<int>();
            for (int j = i; j < requestList.Count; j += allLine)
            {
                objList.Add(requestList[j]);
                tempOrder.Add(j);
            }
            itemList[i].Init(objList, tempOrder, new InviteRequestListPanelController.VoidDelegate(OnInviteRequestClick));
        }

        //make extra gameObject deactive
        for (int i = requestList.Count; i < itemList.Count; i++) {
            // The loop starts at requestList.Count, so only a list shorter than the pool leaves
            // panels to hide.
            itemList[i].gameObject.SetActive(false);
        }

        //reset scroll view
        itemParent.GetComponent<UIScrollView>().ResetPosition();
        scrollBar.value = 0f;

        // Same scroll bar sizing as in RequestListComplete, recomputed for the new count.
        float totalItemNum = requestList.Count;

        if (totalItemNum <= showLine) {
            scrollBar.gameObject.SetActive(false);
        } else {
            scrollBar.gameObject.SetActive(true);
            scrollBar.barSize = showLine / totalItemNum;
            denominator = (totalItemNum - showLine) * 116f;
            scrollView.onDragStarted += OnMovingStart;
            scrollView.onStoppedMoving += OnMovingEnd;
        }

    }

    void OnMovingStart() {
        isMoving = true;
    }

    void OnMovingEnd()
    {
        isMoving = false;
    }

    void OnMoving()
    {
        // A view at or past the full distance pins the bar at 1, a non-positive denominator
        // otherwise gives 0, and other positions scale linearly: y = 754 with denominator 1508
        // gives 0.5.
        if (scrollView.transform.localPosition.y >= denominator)
        {
            scrollBar.value = 1;
        }
        else if(denominator <= 0) {
            scrollBar.value = 0f;
        }
        else {
            scrollBar.value = scrollView.transform.localPosition.y / denominator;
        }
    }

    /// <summary>
    /// Polls every frame only while a drag or its coasting is in progress.
    /// </summary>
    void Update () {
        if (isMoving) {
            OnMoving();
        }
    }

    void OnInviteRequestClick(int requestID)
    {
        SendRequestList(requestID);
    }

    void SendRequestList(int requestID)
    {
        // The clicked id goes as its own argument, and every other listed request id goes in this
        // list.
        List<int> tempList = new List<int>();
        for (int i = 0; i < requestList.Count; i++)
        {
            if (requestList[i].request_id != requestID)
            {
                tempList.Add(requestList[i].request_id);
            }
        }

        RequestSendAPI api = new RequestSendAPI(GlobalObjects.GetSessionKey(), null, tempList, null, null, requestID);
        api.SetCallBack(new APIDelegate.APICompleteDelegate(this.RequestSendComplete), new APIDelegate.APIErrorDelegate(this.RequestSendError));
        api.Start();
    }

    void RequestSendComplete(APIBase api)
    {
        // Setting and saving this flag makes MainControl open the general request popup instead of
        // this one from then on.
        NewbieFlagManager.SetFlagOn(NewbieFlagManager.FlagType.InviteRequest);
        NewbieFlagManager.SaveFlag();

        InfoListAPI infoListApi = new InfoListAPI(GlobalObjects.GetSessionKey());
        infoListApi.SetCallBack(new APIDelegate.APICompleteDelegate(this.OnInfoListComplete), new APIDelegate.APIErrorDelegate(this.OnInfoListError));
        infoListApi.Start();
    }

    void RequestSendError(APIBase api, int status, string message)
    {
        LogUtil.Info(message);
    }

    void OnInfoListComplete(APIBase api) {
        GlobalObjects.giftCount = ((InfoListAPI)api).GetGiftCount();
        GlobalObjects.requestCount = ((InfoListAPI)api).GetRequestCount();

        MenuButtonsController.SetGiftCounter(GlobalObjects.giftCount);
        MenuButtonsController.SetFriendRequestCounter(GlobalObjects.requestCount);

        // One invoke per 200 friend points plus one for a free draw: 450 points with free_draw
        // gives 2 + 1 = 3.
        int count = 0;
        count += GlobalObjects.GetPlayer().friend_point / 200;
        if (GlobalObjects.GetPlayer().free_draw) {
            count++;
        }
        MenuButtonsController.SetInvokeCounter(count);

        // The popup only closes after the info list returns; a send or info error just logs and
        // leaves it open.
        ClosePopupWindow();
    }

    void OnInfoListError(APIBase api, int status, string message) {
        LogUtil.Info(message);
    }

    /// <summary>
    /// Hides the popup first, then runs the callback, which MainControl sets to FirstShowNewsPanel.
    /// </summary>
    void ClosePopupWindow() {
        this.gameObject.SetActive(false);

        if (closeCallBack != null)
        {
            closeCallBack();
        }
    }
}

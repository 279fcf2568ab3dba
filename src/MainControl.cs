/*
 * Drives the main menu screen, showing the selected spirit of the current deck and chaining the
 * startup network calls. Awake registers the first instance as the static one, loads tutorial
 * flags and may open an owl dialog for an unfinished tutorial step. Start loads the deck into the
 * cylinder and starts a chain that fetches the friend list, then the info counters, then, when its
 * conditions hold, the request list. The request list opens one of two request popups whose close
 * callback tries to show the news panel. Update refreshes the spirit panel whenever the cylinder's
 * selected spirit changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MainControl : MonoBehaviour {

    public UILabel nameLabel;
    public UILabel hpLabel;
    public UILabel atkLabel;
    public UILabel costLabel;
    public UILabel lvLabel;

    public GameObject mainScene;
    public CylinderControl cylinder;

    NewAudioController audioController;

    public List<UISprite> evoSprite;
    public List<UISprite> evoColoredSprite;


    public FxRankControl rankControl;
    public UISprite typeSprite;

    /// <summary>
    /// Spirit last shown in the panel; it stays null without deck data, and Update then never
    /// refreshes.
    /// </summary>
    MySpirit lastSpirit;

    /// <summary>
    /// First MainControl to wake; SetCardsActive dereferences it, so it must be set before that
    /// call.
    /// </summary>
    public static MainControl instance;

    public GameObject cards;
    public GameObject cardInfo;
    public GameObject requestListPopup;
    public GameObject inviteRequestListPopup;

	// Use this for initialization
	void Awake () {
        // Later instances leave the static reference on the first one.
        if (instance == null)
        {
            instance = this;
        }

        mainScene.SetActive(true);
        audioController = this.GetComponent<MAComponent>().GetNewAudioController();
        NewbieFlagManager.LoadFlag();
        // Only the earliest unfinished step gets a dialog, the evolution menu before the quest
        // menu; with both done none opens.
        if (!NewbieFlagManager.GetFlag(NewbieFlagManager.FlagType.EvolutionMenu)) {
            OwlDialogControl dialogControl = Singleton<ResourceLoadManager>.Instance.GetInst<OwlDialogControl>(gameObject, ResourcePreb.OwlDialog);
			dialogControl.AddString("「好的精靈替你去扁死怪物，\n不好的精靈帶你去餵飽怪物。」\n精靈是陪大人您一起冒險的作戰隊伍，\n大人不想被怪物順利撕吃入腹，\n就要好好跟您的精靈「博感情」互相照顧！", OwlDialogControl.Type.Idle2);
            dialogControl.SetCallBack(new OwlDialogControl.OnDialogEnd(OnEvolutionDialogEnd));
        } else if (!NewbieFlagManager.GetFlag(NewbieFlagManager.FlagType.QuestMenu)) {
            OwlDialogControl dialogControl = Singleton<ResourceLoadManager>.Instance.GetInst<OwlDialogControl>(gameObject, ResourcePreb.OwlDialog);
            dialogControl.AddString("我和你，上好就到這....\n現在下官的導遊工作先告一段落，\n要來去領「扁東」了，\n大人趕快去點「任務」把第一關全破，\n才能開放更多的功能喔！", OwlDialogControl.Type.Hello2);
            dialogControl.SetCallBack(new OwlDialogControl.OnDialogEnd(OnQuestDialogEnd));
        }
    }

    void GetCollectionList() {
        CollectionListAPI api = new CollectionListAPI(GlobalObjects.GetSessionKey());
        api.SetCallBack(new APIDelegate.APICompleteDelegate(this.CollectionListComplete), new APIDelegate.APIErrorDelegate(this.CollectionListError));
        api.Start();
    }

    void CollectionListComplete(APIBase api) {
        CollectionListAPI tempApi = (CollectionListAPI)api;
        List<int> collectionList = tempApi.GetCollectionList();
        GlobalObjects.UpdateCollectionList(collectionList);
        LogUtil.Info("GlobalObjects.collectionList.Count" + GlobalObjects.collectionList.Count);
    }

    void CollectionListError(APIBase api, int status, string message) {
        LogUtil.Info(message);
    }

    void Start () {
        MenuButtonsController.SetSubOptionPanelActive(true);
        MenuButtonsController.SetEventPanelActive(false);

        StartCoroutine(StartAnimation());
        // Starts the friend list, info list and request list chain; each step starts the next from
        // its completion handler, and any error only logs and ends the chain.
        UpdateFriendList();
        audioController.PlayMyBGM(NewAudioController.BGM.Login, true, true, 0f, 0f, true);

        DeckObjects dObj = GlobalObjects.GetPlayer().deckData;
        if (dObj != null)
        {
            List<MySpirit> myDeckList = new List<MySpirit>();
            // Copies the entries of the deck selected by the player's deck_id.
            int j = dObj.deckList[GlobalObjects.GetPlayer().deck_id].Count;
            for (int i = 0; i < j; i++)
            {
                MySpirit tempSpirit = GlobalObjects.GetPlayer().deckData.deckList[GlobalObjects.GetPlayer().deck_id][i];
                myDeckList.Add(tempSpirit);
            }
            cylinder.Init(myDeckList, null);
            // Setting lastSpirit here arms the change check in Update.
            lastSpirit = cylinder.nowSpirit;
            UpdateSpiritData();
        }

        MenuButtonsController.instance.SetMaskActive(false);

        // Fetches the collection only when the cached list is empty.
        if (GlobalObjects.collectionList.Count <= 0) {
            GetCollectionList();
        }
    }

    public static void SetCardsActive(bool isActive) {
        instance.cards.SetActive(isActive);
        instance.cardInfo.SetActive(isActive);
    }

    IEnumerator StartAnimation ()
	{
		// Waits for the number of seconds returned by TransitionMaskController.TransitionEnd.
		yield return new WaitForSeconds(TransitionMaskController.TransitionEnd());
	}

    void OnEvolutionDialogEnd() {
		// Removes the dialog, then shows the tip for the evolution menu step.
		Singleton<ResourceLoadManager>.Instance.DestroyUI(ResourcePreb.OwlDialog);
        MenuButtonsController.instance.newbieTips401.SetActive(true);
    }

    void OnQuestDialogEnd() {
		// Removes the dialog, then shows the tip for the quest menu step.
		Singleton<ResourceLoadManager>.Instance.DestroyUI(ResourcePreb.OwlDialog);
        MenuButtonsController.instance.newbieTips402.SetActive(true);
    }

	void UpdateInfoList() {
		InfoListAPI api = new InfoListAPI(GlobalObjects.GetSessionKey());
		api.SetCallBack(new APIDelegate.APICompleteDelegate(this.OnInfoListComplete), new APIDelegate.APIErrorDelegate(this.OnInfoListError));
		api.Start();
	}

	void OnInfoListComplete(APIBase api) {
		GlobalObjects.giftCount = ((InfoListAPI)api).GetGiftCount();
		GlobalObjects.requestCount = ((InfoListAPI)api).GetRequestCount();
        GlobalObjects.GetPlayer().mpbuy_count = ((InfoListAPI)api).GetMPBuyCount();

		MenuButtonsController.SetGiftCounter(GlobalObjects.giftCount);
		MenuButtonsController.SetFriendRequestCounter(GlobalObjects.requestCount);

		int count = 0;
		// One invoke per 200 friend points plus one for a free draw, the same count
		// InviteRequestListController sets.
		count += GlobalObjects.GetPlayer().friend_point / 200;
		if (GlobalObjects.GetPlayer().free_draw) {
			count++;
		}
		MenuButtonsController.SetInvokeCounter(count);

        // Reloads flags so steps finished since Awake, such as the evolution menu, count here.
        NewbieFlagManager.LoadFlag();
        LogUtil.Info("requestCount(InfoListAPI) = " + GlobalObjects.requestCount.ToString());
        // The request list is fetched at most once while GlobalObjects.isShowedRequestListPopoup
        // stays set, and only with a stored FB token, the evolution menu step done and pending
        // requests; otherwise the news panel is tried directly.
        if (PlayerPrefs.GetString("FBToken", string.Empty) != string.Empty && NewbieFlagManager.GetFlag(NewbieFlagManager.FlagType.EvolutionMenu) && !GlobalObjects.isShowedRequestListPopoup && GlobalObjects.requestCount > 0) {
            GlobalObjects.isShowedRequestListPopoup = true;
            GetRequestList();
        } else {
            FirstShowNewsPanel();
        }
	}

    void GetRequestList() {
        RequestListAPI api = new RequestListAPI(GlobalObjects.GetSessionKey());
        api.SetCallBack(new APIDelegate.APICompleteDelegate(this.RequestListComplete), new APIDelegate.APIErrorDelegate(this.RequestListError));
        api.Start();
    }

    void RequestListComplete(APIBase api) {
        RequestListAPI tempApi = (RequestListAPI)api;
        List<RequestObject> objList = tempApi.GetRequestObjectList();
        // Walks backwards so RemoveAt does not skip entries; requests without a showUser are
        // dropped before counting.
        for (int i = objList.Count - 1; i >= 0; i--) {
            if (objList[i].showUser == null) {
                objList.RemoveAt(i);
            }
        }
        LogUtil.Info("objList.Count = " + objList.Count);

        List<RequestObject> requestList = new List<RequestObject>();
        for (int j = 0; j < objList.Count; j++) {
            if (objList[j].request_type == RequestObject.RequestType.ADD_ALL_MP && objList[j].message_type == RequestObject.MessageType.GET_POINT) {
                requestList.Add(objList[j]);
            }
        }
        LogUtil.Info("requestList.Count = " + requestList.Count);
        // The invite popup is used until its flag is set, which happens after a send there
        // succeeds; with no point requests the general popup opens instead.
        if (!NewbieFlagManager.GetFlag(NewbieFlagManager.FlagType.InviteRequest) && requestList.Count > 0)
        {
            inviteRequestListPopup.gameObject.SetActive(true);
            // Both popups call FirstShowNewsPanel on close, so the news panel follows whichever
            // request popup was shown.
            inviteRequestListPopup.GetComponent<InviteRequestListController>().InitCloseCallBack(this.FirstShowNewsPanel);
        }
        else
        {
            requestListPopup.gameObject.SetActive(true);
            requestListPopup.GetComponent<RequestListController>().InitCloseCallBack(this.FirstShowNewsPanel);
        }
    }

    void RequestListError(APIBase api, int status, string message) {
        LogUtil.Info(message);
    }

	void OnInfoListError(APIBase api, int status, string message) {
		LogUtil.Info(message);
	}

	void UpdateFriendList() {
		FriendListAPI friendListApi = new FriendListAPI(GlobalObjects.GetSessionKey());
		friendListApi.SetCallBack(new APIDelegate.APICompleteDelegate(this.OnFriendListComplete), new APIDelegate.APIErrorDelegate(this.OnFriendListError));
		friendListApi.Start();
	}

	void OnFriendListComplete(APIBase api) {
		GlobalObjects.GetPlayer().followingList = ((FriendListAPI)api).GetFriendList();
		UpdateInfoList();
	}

	void OnFriendListError(APIBase api, int status, string message) {
		LogUtil.Info(message);
	}

    void UpdateSpiritData() {
        MySpirit tempSpirit = cylinder.nowSpirit;
        nameLabel.text = cylinder.nowSpirit.name;
        hpLabel.text = cylinder.nowSpirit.hp_now.ToString();
        atkLabel.text = cylinder.nowSpirit.atk_now.ToString();
        costLabel.text = cylinder.nowSpirit.deck_cost.ToString();
        // Level is shown against a cap of rank times 10: lv 12 at rank 3 reads 12/30.
        lvLabel.text = cylinder.nowSpirit.lv.ToString() + "/" + ((int)cylinder.nowSpirit.rank * 10).ToString();

        rankControl.ShowRank(tempSpirit.rank);
        // A type other than Water, Thunder or Fire keeps the previous icon.
        switch (tempSpirit.type) {
            case Spirit.Type.Water:
                typeSprite.spriteName = "main_icon_06";
                break;
            case Spirit.Type.Thunder:
                typeSprite.spriteName = "main_icon_07";
                break;
            case Spirit.Type.Fire:
                typeSprite.spriteName = "main_icon_05";
                break;
        }
        // Slots below evo_max show an outline icon and slots below evo_now also a colored one:
        // with 4 slots, evo_max 3 and evo_now 1, slots 0 to 2 show outlines, only slot 0 is
        // colored and slot 3's outline is hidden.
        for (int i = 0; i < evoSprite.Count; i++) {
            if (i < tempSpirit.evo_max) {
                evoSprite[i].gameObject.SetActive(true);
                switch (tempSpirit.type) {
                    case Spirit.Type.Water:
                        evoSprite[i].spriteName = "main_icon_12";
                        break;
                    case Spirit.Type.Thunder:
                        evoSprite[i].spriteName = "main_icon_13";
                        break;
                    case Spirit.Type.Fire:
                        evoSprite[i].spriteName = "main_icon_11";
                        break;
                }
                if (i < tempSpirit.evo_now) {
                    evoColoredSprite[i].gameObject.SetActive(true);
                    switch (tempSpirit.type) {
                        case Spirit.Type.Water:
                            evoColoredSprite[i].spriteName = "main_icon_09";
                            break;
                        case Spirit.Type.Thunder:
                            evoColoredSprite[i].spriteName = "main_icon_10";
                            break;
                        case Spirit.Type.Fire:
                            evoColoredSprite[i].spriteName = "main_icon_08";
                            break;
                    }
                } else {
                    evoColoredSprite[i].gameObject.SetActive(false);
                }
            } else {
                evoSprite[i].gameObject.SetActive(false);
            }
        }
    }

    void FirstShowNewsPanel() {
        NewbieFlagManager.LoadFlag();
        // Opens the news panel once, and only after the evolution menu step is done.
        if (NewbieFlagManager.GetFlag(NewbieFlagManager.FlagType.EvolutionMenu) && !GlobalObjects.isNewsShowed) {
            GlobalObjects.isNewsShowed = true;
            MenuButtonsController.SetNewsPanelActive(true);
        }
    }

    void Update () {
        // Compares by reference with the cylinder's current spirit, so the labels refresh only
        // when the selection changes.
        if (lastSpirit != null && lastSpirit != cylinder.nowSpirit) {
            lastSpirit = cylinder.nowSpirit;
            UpdateSpiritData();
        }
    }
}

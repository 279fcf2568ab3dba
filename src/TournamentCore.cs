/*
 * Runs the tournament lobby. Start hooks up the buttons, plays the lobby music, requests the tour
 * list and may show a one-time owl dialog. The tour list reply fills the reward, cost and
 * special-event labels and picks the special or the normal entrance panel. Later handlers read
 * tourInfo from that reply. Joining goes through a confirm dialog and TourStartAPI, stores the
 * tournament data and loads "TournamentRanking". When MP runs short, the player can ask friends
 * for MP or buy a refill with crystals.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(MAComponent))]
public class TournamentCore : MonoBehaviour
{
    public GameObject tournamentScene;
    public GameObject button_enter;
    public GameObject button_enter_special;
    public GameObject button_back;
    public GameObject button_tournament;
    public GameObject entrancePanel;
    public GameObject specialEntrancePanel;

    public GameObject enterPanel;
    public UILabel rewardLabel;

    public UILabel tourTitleLabel;
    public UILabel mpCostLabel;
    public UILabel dueDateLabel;

    public UILabel speTourNameLabel;
    public UILabel speTourRankLabel;
    public UILabel speTourPtLabel;

    // MP not enough panel
    public TweenScale mpNotEnoughPanelTween;
    public GameObject mpNotEnoughEscButton;
    public GameObject goToFriendSceneButton;
    public GameObject mpBuyButton;

    public UI2DSprite spacialBannerSprite;

    // time label
    public UILabel timeLabel;

    public UIEventListener ruleButtonListener;
    public WebviewPanelController tourRuleNewsWebView;

    private NewAudioController audioController;
    /// <summary>
    /// Set only by OnTourListComplete and read by the rule button, the back transition, the join
    /// request and the MP error handling.
    /// </summary>
    private TourInfo tourInfo;

    void Awake()
    {
        tournamentScene.SetActive(true);
        // Cached in Awake so Start can play the music right away.
        audioController = GetComponent<MAComponent>().GetNewAudioController();
    }

    void Start()
    {
		MenuButtonsController.SetSubOptionPanelActive (false);
		MenuButtonsController.SetEventPanelActive(false);
		MenuButtonsController.instance.SetUpLowActive(false);
        audioController.PlayMyBGM(NewAudioController.BGM.Tournament, true, true, 0f, 0f, true);
        TransitionMaskController.TransitionHold(false);
        ButtonControl.AddEventListenerComponent(button_enter, OnEnterButtonClick);
        // Both the normal and the special enter buttons open the same enter panel.
        ButtonControl.AddEventListenerComponent(button_enter_special, OnEnterButtonClick);
        ButtonControl.AddEventListenerComponent(button_back, OnBackButtonClick);
        ButtonControl.AddEventListenerComponent(button_tournament, OnTournamentButtonClick);
        ButtonControl.AddEventListenerComponent(mpNotEnoughEscButton, OnMpNotEnoughEscButtonClick);
        ButtonControl.AddEventListenerComponent(goToFriendSceneButton, OnGoToFriendSceneButtonClick);
        ButtonControl.AddEventListenerComponent(mpBuyButton, OnMpBuyButtonClick);

        GetTourList();

        ButtonControl.AddEventListenerComponent(ruleButtonListener.gameObject, RuleNewsBtnClick);

        NewbieFlagManager.LoadFlag();
        // The flag is set and saved only in OnDialog1701End, so the dialog shows again on every
        // visit until the player closes it.
        if (!NewbieFlagManager.GetFlag(NewbieFlagManager.FlagType.Tournament))
        {
            GameObject uiRoot = GameObject.Find("UI Root");
            OwlDialogControl component;
            component = Singleton<ResourceLoadManager>.Instance.GetInst<OwlDialogControl>(uiRoot,
                ResourcePreb.OwlDialog);
            component.AddString("挖列！大人擂台等級不夠？\n擂台等級只有經由擂台才會有！\n快來參加擂台，跟其他接引使大人決鬥，\n累積夠多擂台點數擂台等級就會升級囉！", OwlDialogControl.Type.Shock);
            component.SetCallBack(OnDialog1701End);
        }

		MenuButtonsController.instance.SetMaskActive (false);
    }

    private void OnDialog1701End()
    {
        Singleton<ResourceLoadManager>.Instance.DestroyUI(ResourcePreb.OwlDialog);
        NewbieFlagManager.SetFlagOn(NewbieFlagManager.FlagType.Tournament);
        NewbieFlagManager.SaveFlag();
    }

    private void GetTourList()
    {
        TourListAPI tourListAPI = new TourListAPI(GlobalObjects.GetSessionKey());
        tourListAPI.SetCallBack(OnTourListComplete, OnTourListError);
        tourListAPI.Start();
    }

    void OnTourListComplete(APIBase api)
    {
        tourInfo = ((TourListAPI)api).GetTourInfo();
        rewardLabel.text = string.Empty;
        // Expects at least three rewards and joins the first three with line breaks, with none
        // after the last.
        for (int i = 0; i < 3; i++)
        {
            rewardLabel.text += tourInfo.rewardList[i];
            rewardLabel.text += i < 2 ? "\n" : string.Empty;
        }
        tourTitleLabel.text = "比賽擂台第" + GlobalObjects.GetPlayer().tour_now + "級";

        mpCostLabel.text = "體力消耗 " + tourInfo.mp_cost;

        // special_end_time is compared as a Unix timestamp in seconds; the special panel shows
        // only while the end time is still ahead.
        if (tourInfo.special_end_time > DateTimeUtil.GetNowTimestamp())
        {
            // Formats the end date from the epoch without a local-time conversion, while timeLabel
            // below converts to local time first.
            dueDateLabel.text = new System.DateTime(1970, 1, 1).AddSeconds(tourInfo.special_end_time).ToString("yyyy/MM/dd");
            dueDateLabel.text = "比賽到 " + dueDateLabel.text;
            speTourNameLabel.text = tourInfo.special_name;

            // -1 means no points yet, and the label keeps its existing text.
            if (tourInfo.special_pt_now != -1)
            {
                speTourPtLabel.text = "你累積的擂台積分 " + tourInfo.special_pt_now;
            }

            // A rank of 0 or less is shown as a dash.
            if (tourInfo.special_rank_now > 0)
            {
                speTourRankLabel.text = "你目前全國排名是 " + tourInfo.special_rank_now + " 名";
            }
            else
            {
                speTourRankLabel.text = "你目前全國排名是 - 名";
            }

            // Time Label
            System.DateTime dt1 = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            dt1 = dt1.AddSeconds(tourInfo.special_end_time).ToLocalTime();
            timeLabel.text = "比賽期間：即日起至" + dt1.ToString("yyyy/MM/dd");

            DownloadFileComponent downloadFileComponent = new DownloadFileComponent();
            downloadFileComponent.DownloadTourBannerSprite(gameObject, tourInfo.banner,
                (r) =>
                {
                    spacialBannerSprite.sprite2D = r;
                }, null);
            specialEntrancePanel.SetActive(true);
            entrancePanel.SetActive(false);
        }
        else
        {
            specialEntrancePanel.SetActive(false);
            entrancePanel.SetActive(true);
        }

        // The transition mask ends here on success; the error path also ends it and offers a retry.
        TransitionMaskController.TransitionEnd();
    }

    private void RuleNewsBtnClick(GameObject go)
    {
        if (tourInfo.rule_url != null &&
            tourInfo.rule_url != string.Empty)
        {
            tourRuleNewsWebView.OpenWebview(tourInfo.rule_url);
        }
    }

    void OnTourListError(APIBase api, int status, string message)
    {
        LogUtil.Info(message);
        TransitionMaskController.TransitionEnd();
        GetComponent<MAComponent>().ShowAlertDialog("發生錯誤了！", "無法取得擂台資料，請重試", "重試", () => { GetTourList(); });
    }

    private void OnEnterButtonClick(GameObject button)
    {
        StartCoroutine(EnterAnimation());
    }

    private void OnBackButtonClick(GameObject button)
    {
        StartCoroutine(LeaveAniamtion());
    }

    private void OnTournamentButtonClick(GameObject button)
    {
        GetComponent<MAComponent>().ShowConfirmDialog("注意！", "建議在網路穩定的環境下參加比賽", "確定", "取消",
        () =>
        {
          // Sends the deck index plus one, e.g. deck_id 0 goes out as 1, along with the tour id
          // from the list reply.
          TourStartAPI tourStartAPI = new TourStartAPI(GlobalObjects.GetSessionKey(), GlobalObjects.GetPlayer().deck_id + 1, tourInfo.tour_id);
          tourStartAPI.SetCallBack(OnTourStartComplete, OnTourStartError);
          tourStartAPI.Start();
        }, null);
    }

    IEnumerator EnterAnimation()
    {
        // TransitionStart returns how long the mask takes; the panels swap only after that wait,
        // then the mask is lifted.
        yield return new WaitForSeconds(TransitionMaskController.TransitionStart(false));
        enterPanel.SetActive(true);
        entrancePanel.SetActive(false);
        specialEntrancePanel.SetActive(false);
        TransitionMaskController.TransitionEnd();
    }

    IEnumerator LeaveAniamtion()
    {
        yield return new WaitForSeconds(TransitionMaskController.TransitionStart(false));
        enterPanel.SetActive(false);

        // Checks the current time again, so if the event ended while the enter panel was open, the
        // normal entrance shows.
        if (tourInfo.special_end_time > DateTimeUtil.GetNowTimestamp())
        {
            specialEntrancePanel.SetActive(true);
            entrancePanel.SetActive(false);
        }
        else
        {
            specialEntrancePanel.SetActive(false);
            entrancePanel.SetActive(true);
        }

        TransitionMaskController.TransitionEnd();
    }

    IEnumerator StartTournament()
    {
        // Stops the lobby music before the transition, then loads the ranking scene once the mask
        // has covered the screen.
        audioController.StopCurrentBGM(true);
        yield return new WaitForSeconds(TransitionMaskController.TransitionStart(false));
        Application.LoadLevel("TournamentRanking");
    }

    void OnTourStartComplete(APIBase api)
    {
        GlobalObjects.SetTournamentData(((TourStartAPI)api).GetTournamentData());
        StartCoroutine(StartTournament());
        // Menu buttons are turned off so they can't be clicked while the ranking scene loads.
        MenuButtonsController.instance.IsDisableMenuButtonClick(true);
    }

    void OnTourStartError(APIBase api, int status, string message)
    {
        // Only a full card pool and a lack of MP get a dialog; other error codes show nothing.
        switch ((APIBase.ErrorCode)status)
        {
            case APIBase.ErrorCode.UserCardPoolIsFull:
                GetComponent<MAComponent>().ShowConfirmDialog(string.Empty, "已達到背包格數上限，\n請去「精靈頁」用10聖水擴大5格背包、出售或合成精靈", "去精靈頁", "取消",
                () =>
                {
                    MenuButtonsController.SetMainOptionPanelActive(true);
                    MenuButtonsController.instance.spiritSceneButton.SendMessage("OnClick");
                }, null);
                break;
            case APIBase.ErrorCode.UserMPNotEnough:
                // If the MP cap is below the cost, even a full refill can't pay for the
                // tournament, so only an alert is shown.
                if (GlobalObjects.GetPlayer().mp_limit < tourInfo.mp_cost)
                {
                    GetComponent<MAComponent>().ShowAlertDialog(string.Empty, "體力不足無法進行任務，請先努力提昇等級！", "確定", null);
                }
                else
                {
                    int mpBuyTime = GlobalObjects.GetPlayer().mpbuy_count;
                    int needCrystalNum = 10;
                    // A refill costs 10 crystals for buy counts 0 to 2 and (count - 1) * 10 after
                    // that; a count of 3 costs 20 and a count of 5 costs 40.
                    if (mpBuyTime > 2)
                    {
                        needCrystalNum = (mpBuyTime - 1) * 10;
                    }
                    Singleton<DialogManager>.Instance.ShowConfirmDialog("體力不足", "可請求fb朋友，獲得體力 +3幫助，也可使用 " + needCrystalNum.ToString() + " 聖水補滿體力！您本日已 " + mpBuyTime.ToString() + " 次用聖水補體力。", "前往好友頁面", "花聖水補體力", () => OnGoToFriendSceneButtonClick(this.gameObject), () => OnMpBuyButtonClick(this.gameObject), true);
                }
                break;
        }
    }

    void OnMpNotEnoughEscButtonClick(GameObject go)
    {
        mpNotEnoughPanelTween.PlayReverse();
        StartCoroutine(DisableMPNotEnoughPanel());
    }

    IEnumerator DisableMPNotEnoughPanel()
    {
        yield return new WaitForSeconds(mpNotEnoughPanelTween.duration);
        mpNotEnoughPanelTween.gameObject.SetActive(false);
    }

    void OnGoToFriendSceneButtonClick(GameObject go)
    {
        // The friends scene needs the "isFBBind" flag stored in PlayerPrefs; without it, the
        // player is offered a login through the Logo scene.
        if (PlayerPrefsX.GetBool("isFBBind", false))
        {
            StartCoroutine(ChangeToFriendScene());
        }
        else
        {
            GetComponent<MAComponent>().ShowConfirmDialog(string.Empty, "要登入FB才能使用好友功能", "登入", "取消",
            () =>
            {
                StartCoroutine(ChangeToLogoScene());
            }, null);
        }
    }

    IEnumerator ChangeToLogoScene()
    {
        yield return new WaitForSeconds(TransitionMaskController.TransitionStart(false));
        Application.LoadLevel("Logo");
    }

    IEnumerator ChangeToFriendScene()
    {
        yield return new WaitForSeconds(TransitionMaskController.TransitionStart(false));
        CommonObjectsController.LoadScene("Friends");
    }

    void OnMpBuyButtonClick(GameObject go)
    {
        MPBuyAPI MPBuyAPI = new MPBuyAPI(GlobalObjects.GetSessionKey());
        MPBuyAPI.SetCallBack(MPBuyAPIComplete, MPBuyAPIError);
        MPBuyAPI.Start();
    }

    void MPBuyAPIComplete(APIBase api)
    {
        // MP is set to the cap on the client, while crystals and the buy count come from the
        // response.
        GlobalObjects.GetPlayer().mp_now = GlobalObjects.GetPlayer().mp_limit;
        GlobalObjects.GetPlayer().crystal = ((MPBuyAPI)api).GetCrystal();
        GlobalObjects.GetPlayer().mpbuy_count = ((MPBuyAPI)api).GetMPBuyCount();
        // Closing the success alert reverses the MP panel tween and then deactivates that panel.
        GetComponent<MAComponent>().ShowAlertDialog("購買成功", "體力已補滿！", "確認",()=> { OnMpNotEnoughEscButtonClick(null); });
        
    }

    void MPBuyAPIError(APIBase api, int status, string message)
    {
        LogUtil.Info(message);
        switch ((APIBase.ErrorCode)status)
        {
            // Only a lack of crystals is reported to the player; other errors are only logged.
            case APIBase.ErrorCode.CrystalNotEnough:
                GetComponent<MAComponent>().ShowAlertDialog("發生錯誤了！", "聖水不足", "確認", null);
                break;
        }
    }
}

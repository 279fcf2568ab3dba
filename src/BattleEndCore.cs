/*
 * Shows the results screen after a battle. It reports the result to the server, animates the
 * coins, experience and cards won, and lets the player step through BP and points panels before
 * leaving for another scene. Start picks the path from the global battle data. A mission sends its
 * end request at once; a tournament sends its end request from the unread-info callbacks; crystal
 * data already holds the rewards and skips the server. Each path ends in MissionCompleteAnimation.
 * Its coroutines animate public float fields, which Update reads every frame to draw the labels
 * and the experience bar.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Linq;
using System.Collections.Generic;
using SimpleJSON;

[RequireComponent(typeof(MAComponent))]
public class BattleEndCore : MonoBehaviour
{
    /// <summary>
    /// Hour of the local day at which daily ranking is settled. OpenPTPanel counts down to it and
    /// rolls over to the next day once it has passed.
    /// </summary>
    const int ptCountTime = 15;

    public GameObject prefab_getCardItem;
    public UILabel label_earnExp;
    public UILabel label_gold;
    public UILabel label_nowExp;
    public UILabel label_levelup_require_text;
    public UISlider slider_exp;
    public SliderBarAniControl expSliderAniControl;
    public GameObject table_getCard;
    public GameObject button_ok;
    public GameObject panel_gold;
    public GameObject panel_exp;
    public GameObject obj_spirit;
    public GameObject panel_bp;
    public GameObject button_shareVideo;
    public GameObject button_shareRank;
    public UILabel tourRankUpBpLabel;

    ///////////////////////////////////////////////
    private NewAudioController audioController;
    /// <summary>
    /// These fields are public floats because NumberCount binds an AnimationClip curve to them by
    /// name. Update reads rewardCoin_show and rewardExp_show each frame while experience is
    /// counting.
    /// </summary>
    public float rewardCoin_show;
    public float rewardExp_show;
    public float rewardBp_show;
    /// <summary>
    /// Number of reward card items still initialising. It starts at the drop count and
    /// OnRewardSpiritInit lowers it by one; the animation waits until it reaches zero.
    /// </summary>
    int spiritInitFlag = 0;
    MissionReward reward;
    /// <summary>
    /// Experience within the current level before the reward. Update sets it to 0 after each
    /// level-up, so the bar then measures from the start of the new level.
    /// </summary>
    int exp_origin;
    /// <summary>
    /// BP within the current tournament level before the reward. UpdateBP moves it by the reward
    /// and sets it to 0 whenever a level boundary is crossed.
    /// </summary>
    int bp_origin;
    /// <summary>
    /// ans_num and correct_num are filled in Start and only passed as metadata when sharing the
    /// video.
    /// </summary>
    int ans_num = 0;
    int correct_num = 0;
    bool isLvUp = false;
    bool isMission = false;
    /// <summary>
    /// isCountBp turns true once the BP panel has opened. isCountPt turns true once the PT panel
    /// has opened, or at once when no points were earned. OnOKButtonClick uses the pair to pick its
    /// next step.
    /// </summary>
    bool isCountBp = false;
    bool isCountPt = false;
    /// <summary>
    /// Experience already used up by level-ups during the count. It is subtracted from the shown
    /// reward so the bar restarts at each new level.
    /// </summary>
    int tmp_exp = 0;
    int tmp_bp = 0;
    /// <summary>
    /// Limits before the server values overwrite them, kept so the level-up dialog can show how
    /// much each grew. They stay -1 until an end callback or the crystal path sets them.
    /// </summary>
    int old_mp_limit = -1;
    int old_deck_limit = -1;

    public UILabel stageNameLabel;
    public UILabel missionNameLabel;
    public UILabel tourLabel;
    public UILabel rankLabel;
    public UILabel bpLabel;
    public UILabel bpRequireLabel;
    public UIGrid grid;
    public UISlider slider_bp;
    public SliderBarAniControl slider_bpAniControl;
    public GameObject resultPanel;
    public UIInput photoShareInput;
    public TweenScale photoSharePanelTween;

    public UILabel rankValueLabel;
    public UILabel ptGetLabel;
    public UILabel ptTotalLabel;
    public UILabel endTimeLabel;
    public GameObject ptPanel;
    private int rank;
    /// <summary>
    /// True only while the experience count runs; it gates the per-frame label and bar drawing in
    /// Update.
    /// </summary>
    private bool isUseExpSliderBar;
    public GameObject rankUpAniGO;

    void OnEnable()
    {
        // Paired with the removal in OnDisable, so the handler is attached only while this screen
        // is active.
        FBController.sendPhotoEvent += OnPhotoShared;
    }

    void OnDisable()
    {
        FBController.sendPhotoEvent -= OnPhotoShared;
    }

    void Awake()
    {
        // Fetched in Awake so that Start and the button handlers already have the audio
        // controller.
        audioController = GetComponent<MAComponent>().GetNewAudioController();
    }

    void Start()
    {
        // A recording still running from the battle is stopped here so it can be shared. With
        // nothing recorded, the share-video button is disabled.
        if (Everyplay.IsRecording())
        {
            Everyplay.StopRecording();
        }
        else
        {
            button_shareVideo.GetComponent<UIButton>().isEnabled = false;
        }

        ButtonControl.AddEventListenerComponent(button_ok, OnOKButtonClick);
        ButtonControl.AddEventListenerComponent(button_shareVideo, OnShareVideoButtonClick);
        ButtonControl.AddEventListenerComponent(button_shareRank, OnShareRankClick);
        
        TransitionMaskController.TransitionHold(false);
        // Without recording support, the share-video button is hidden on every branch below.
        bool isSuppportRecord = PlayerPrefsX.GetBool("IsSuppportRecord", false);

        if (GlobalObjects.battleRelatedData != null)
        {
            // Missions and crystal missions hide the rank share button and show the stage and
            // mission names. Tournaments keep the rank share button.
            isMission = GlobalObjects.battleRelatedData.battleType == BattleRelatedData.BattleType.Mission;

            if (GlobalObjects.battleRelatedData.battleType == BattleRelatedData.BattleType.Mission)
            {
                button_shareRank.SetActive(false);
                if (!isSuppportRecord)
                    button_shareVideo.SetActive(false);
                if (GlobalObjects.battleRelatedData.stageName != null)
                    stageNameLabel.text = GlobalObjects.battleRelatedData.stageName;

                if (GlobalObjects.battleRelatedData.missionName != null)
                    missionNameLabel.text = GlobalObjects.battleRelatedData.missionName;
            }
            else
            {
                if (!isSuppportRecord)
                    button_shareVideo.SetActive(false);
            }
        }
        else if (GlobalObjects.missionCrystalData != null)
        {
            button_shareRank.SetActive(false);
            if (!isSuppportRecord)
                button_shareVideo.SetActive(false);
            stageNameLabel.text = GlobalObjects.missionCrystalData.stageName;
            missionNameLabel.text = GlobalObjects.missionCrystalData.missionName;
        }

        grid.Reposition();

        audioController.PlayMyBGM(NewAudioController.BGM.Scoring, true, true, 0f, 0f, true);
        exp_origin = GlobalObjects.GetPlayer().exp_now;

        // Without crystal data, the result comes from the battle log and must be reported to the
        // server. With crystal data, the rewards are already known and the animation starts at
        // once.
        if (GlobalObjects.missionCrystalData == null)
        {
            // Every single question and every sequence question counts toward the total.
            ans_num = GlobalObjects.battleRelatedData.missionLog.question.Count + GlobalObjects.battleRelatedData.missionLog.question_seq.Count;
            // A single question counts as correct when its answer value is 1.
            for (int i = 0; i < GlobalObjects.battleRelatedData.missionLog.question.Count; i++)
                if (GlobalObjects.battleRelatedData.missionLog.question[i].a == 1)
                    correct_num++;
            // A sequence question is correct only when its answers read 1, 2, 3 … in order. For
            // example, [1,3,2] fails at the second entry, while an empty answer list passes.
            for (int i = 0; i < GlobalObjects.battleRelatedData.missionLog.question_seq.Count; i++)
            {
                bool is_correct = true;
                for (int j = 0; j < GlobalObjects.battleRelatedData.missionLog.question_seq[i].a.Count; j++)
                    if (GlobalObjects.battleRelatedData.missionLog.question_seq[i].a[j] != j + 1)
                        is_correct = false;
                if (is_correct)
                    correct_num++;
            }

            GlobalObjects.DeleteMissionCacheData();
            if (GlobalObjects.battleRelatedData.battleType == BattleRelatedData.BattleType.Mission)
            {
                // Missions report at once, and OnMissionEndComplete starts the animation.
                // Tournaments instead send TourEndAPI from the unread-info callbacks.
                MissionEndAPI api = new MissionEndAPI(GlobalObjects.GetSessionKey(), GlobalObjects.battleRelatedData.missionLog);
                api.SetCallBack(OnMissionEndComplete, OnMissionEndError);
                api.Start();
            }
            else
            {
                bp_origin = GlobalObjects.GetPlayer().bp_now;
                // Below the top tournament level and under the requirement, the bar starts at the
                // current fraction. For example, 30 of 120 BP gives 0.25 and a label of 90.
                // Otherwise the bar shows full and the requirement label is hidden.
                if (GlobalObjects.GetPlayer().tour_now < GlobalObjects.GetTourLvMax() && GlobalObjects.GetPlayer().bp_now < GlobalObjects.GetPlayer().tourup_require_bp)
                {
                    slider_bp.value = (float)GlobalObjects.GetPlayer().bp_now / (float)GlobalObjects.GetPlayer().tourup_require_bp;
                    bpRequireLabel.text = (GlobalObjects.GetPlayer().tourup_require_bp - bp_origin).ToString();
                }
                else
                {
                    slider_bp.value = 1;
                    tourRankUpBpLabel.text = "已達最高等級";
                    bpRequireLabel.gameObject.SetActive(false);
                }
                // The rank shown is the player's previous rank from the competitor list. The
                // player must appear in that list, since the result of Find is dereferenced.
                rank = GlobalObjects.battleRelatedData.tournamentData.competitor.Find(x => x.id == GlobalObjects.GetPlayer().user_id).prev_rank;
                rankLabel.text = rank.ToString();
                tourLabel.text = GlobalObjects.GetPlayer().tour_now.ToString();
            }
        }
        else
        {
            // Crystal data supplies the same player values the end callbacks copy from the server.
            // The old limits are read before the new ones overwrite them.
            reward = GlobalObjects.missionCrystalData.reward;
            GlobalObjects.GetPlayer().mp_now = GlobalObjects.missionCrystalData.mp_now;
            GlobalObjects.GetPlayer().mp_time = GlobalObjects.missionCrystalData.mp_time;
            GlobalObjects.GetPlayer().exp_now = GlobalObjects.missionCrystalData.exp_now;
            old_deck_limit = GlobalObjects.GetPlayer().deck_limit;
            old_mp_limit = GlobalObjects.GetPlayer().mp_limit;
            GlobalObjects.GetPlayer().mp_limit = GlobalObjects.missionCrystalData.mp_limit;
            GlobalObjects.GetPlayer().deck_limit = GlobalObjects.missionCrystalData.deck_limit;
            StartCoroutine(MissionCompleteAnimation());
        }

        // 取得未讀訊息
        InfoListAPI api2 = new InfoListAPI(GlobalObjects.GetSessionKey());
        // The unread-info request is sent on every path. Its callbacks store the gift and request
        // counts and, for non-mission battles, start the tournament end request.
        api2.SetCallBack(OnInfoListComplete, OnInfoListError);
        api2.Start();
    }
    private void OnInfoListComplete(APIBase api)
    {
        GlobalObjects.giftCount = ((InfoListAPI)api).GetGiftCount();
        GlobalObjects.requestCount = ((InfoListAPI)api).GetRequestCount();

        // The tournament end request is sent once the unread-info request finishes, whether it
        // succeeds or fails.
        if (!isMission)
        {
            TourEndAPI api2 = new TourEndAPI(GlobalObjects.GetSessionKey(), GlobalObjects.battleRelatedData.missionLog);
            api2.SetCallBack(OnTourEndComplete, OnMissionEndError);
            api2.Start();
        }
    }
    private void OnInfoListError(APIBase api, int status, string message)
    {
        LogUtil.Info(message);
        // On failure the tournament end request is still sent, but here only when no crystal data
        // is present.
        if (!isMission && GlobalObjects.missionCrystalData == null)
        {
            TourEndAPI api2 = new TourEndAPI(GlobalObjects.GetSessionKey(), GlobalObjects.battleRelatedData.missionLog);
            api2.SetCallBack(OnTourEndComplete, OnMissionEndError);
            api2.Start();
        }
    }

    /// <summary>
    /// Tracks an analytics event for the finished mission or arena. It then copies the server's
    /// reward and player values into the global player and starts the animation.
    /// </summary>
    private void OnMissionEndComplete(APIBase api)
    {
        if (GlobalObjects.battleRelatedData != null)
        {
            if (GlobalObjects.battleRelatedData.battleType == BattleRelatedData.BattleType.Mission)
            {
                int missionID = GlobalObjects.battleRelatedData.missionID;
                EventProperties properties = new EventProperties();
                properties.AddProperty("mission_id", missionID.ToString());
                AnalyticsManager.TrackEvent("mission_" + missionID + "_Finished", properties);
            }
            else
            {
                EventProperties properties = new EventProperties();
                properties.AddProperty("time", DateTimeUtil.GetNowTimestamp().ToString());
                AnalyticsManager.TrackEvent("result_Arena", properties);
            }
        }

        reward = ((MissionEndAPI)api).GetReward();
        GlobalObjects.GetPlayer().mp_now = ((MissionEndAPI)api).GetPlayerMp();
        GlobalObjects.GetPlayer().mp_time = ((MissionEndAPI)api).GetPlayerMpTime();
        GlobalObjects.GetPlayer().exp_now = ((MissionEndAPI)api).GetPlayerExp();
        // The old limits must be read before the next two lines overwrite them; otherwise the
        // level-up dialog would show no increase.
        old_deck_limit = GlobalObjects.GetPlayer().deck_limit;
        old_mp_limit = GlobalObjects.GetPlayer().mp_limit;
        GlobalObjects.GetPlayer().mp_limit = ((MissionEndAPI)api).GetPlayerMpLimit();
        GlobalObjects.GetPlayer().deck_limit = ((MissionEndAPI)api).GetPlayerDeckLimit();
        StartCoroutine(MissionCompleteAnimation());
    }

    /// <summary>
    /// First step of leaving the screen: the stage list is fetched, then the card list, and the
    /// next scene loads only after both succeed.
    /// </summary>
    private void UpdateStageList()
    {
        StageListAPI api = new StageListAPI(GlobalObjects.GetSessionKey());
        api.SetCallBack(OnStageListComplete, OnStageListError);
        api.Start();
    }
    private void OnStageListComplete(APIBase api)
    {
        LogUtil.Info("StageListComplete");
        // The two lists are parallel: isClearList[i] belongs to enableMissionIDs[i].
        List<int> enableMissionIDs = ((StageListAPI)api).GetEnableMissionIDs();
        List<bool> isClearList = ((StageListAPI)api).GetIsClearList();

        GlobalObjects.eventList = ((StageListAPI)api).GetEventList();
        // Helper candidates come from friends, followed players and server recommendations. A
        // player present in several of those lists is added once per list.
        List<OtherPlayer> helpers = new List<OtherPlayer>();
        if (GlobalObjects.GetPlayer().fbFriendList != null)
            helpers.AddRange(GlobalObjects.GetPlayer().fbFriendList);
        if (GlobalObjects.GetPlayer().followingList != null)
            helpers.AddRange(GlobalObjects.GetPlayer().followingList);
        if (((StageListAPI)api).GetRecommendHelperList() != null)
            helpers.AddRange(((StageListAPI)api).GetRecommendHelperList());
        // Candidates that have helped more than twice are dropped.
        helpers.RemoveAll(f => f.help_count > 2);
        // FB players come first, then Following, then the rest; within one type, a higher leader
        // level comes first. For example, an FB helper at leader level 10 precedes a Following
        // helper at level 50. List.Sort is not stable, so equal levels may swap.
        helpers.Sort((x, y) =>
        {
            if (x.playerType == y.playerType)
            {
                if (x.leader.lv > y.leader.lv)
                    return -1;
                else if (x.leader.lv < y.leader.lv)
                    return 1;
                else
                    return 0;
            }
            else
            {
                if (x.playerType == OtherPlayer.PlayerType.FB)
                    return -1;
                else if (y.playerType == OtherPlayer.PlayerType.FB)
                    return 1;
                else if (x.playerType == OtherPlayer.PlayerType.Following)
                    return -1;
                else
                    return 1;
            }
        });
        if (GlobalObjects.battleRelatedData != null)
        {
            if (GlobalObjects.battleRelatedData.helper != null)
            {
                OtherPlayer helper = helpers.Find(h => h.user_id == GlobalObjects.battleRelatedData.helper.user_id);
                if (helper != null && helper.playerType != OtherPlayer.PlayerType.Recommend && helper.help_count > 2)
                    helpers.Remove(helper);
            }
        }
        GlobalObjects.SetHelpers(helpers);

        // The first mission of each event is first enabled as not cleared. The server's list is
        // applied afterwards, so its clear flags win for any mission in both.
        for (int i = 0; i < GlobalObjects.eventList.Count; i++)
            GlobalObjects.SetMissionEnable(GlobalObjects.eventList[i].FindMissionByOrder(1).id, false);
        for (int i = 0; i < enableMissionIDs.Count; i++)
            GlobalObjects.SetMissionEnable(enableMissionIDs[i], isClearList[i]);
        GlobalObjects.UpdateMissionClear();

        CardListAPI api2 = new CardListAPI(GlobalObjects.GetSessionKey());
        api2.SetCallBack(OnCardListComplete, OnCardListError);
        api2.Start();
    }
    private void OnStageListError(APIBase api, int status, string message)
    {
        LogUtil.Info(message);
        // An invalid session key already shows the back-to-title dialog.
        if (status == (int)APIBase.ErrorCode.InvalidSessionKey)
        {
            return;
        }
        // Any other failure offers a retry that restarts from the stage list.
        GetComponent<MAComponent>().ShowAlertDialog(string.Empty, "網路連線失敗，請重試", "確定", delegate
        {
            UpdateStageList();
        });
    }

    private void OnTourEndComplete(APIBase api)
    {
        // bp and bpGet both take the server's BP value. bp drives UpdateBP, the OK button and the
        // choice of next scene.
        reward = ((TourEndAPI)api).GetReward();
        reward.bp = ((TourEndAPI)api).GetBP();
        reward.bpGet = ((TourEndAPI)api).GetBP();
        reward.pt = ((TourEndAPI)api).GetPT();
        reward.totalPT = ((TourEndAPI)api).GetTotalPT();

        LogUtil.Info("Rank from server: " + reward.rank);
        LogUtil.Info("Reward BP: " + reward.bp);
        LogUtil.Info("Reward BP from Server: " + reward.bpGet);

        // With the stable API type, the result is written to a local file by SaveLogInLocal. With
        // any other type, an existing file at that path is deleted.
        if (APIBase.apiType == APIBase.APIType.StableAPI)
        {
            SaveLogInLocal();
        }
        else
        {
            if (System.IO.File.Exists(TOUR_LOG_PATH))
            {
                System.IO.File.Delete(TOUR_LOG_PATH);
            }
        }
			
        // With no points earned, the PT panel counts as already shown, so the OK button skips it.
        isCountPt = reward.pt <= 0;
        

        GlobalObjects.GetPlayer().mp_now = ((TourEndAPI)api).GetPlayerMp();
        GlobalObjects.GetPlayer().exp_now = ((TourEndAPI)api).GetPlayerExp();
        GlobalObjects.GetPlayer().mp_time = ((TourEndAPI)api).GetPlayerMpTime();
        GlobalObjects.GetPlayer().bp_now = ((TourEndAPI)api).GetPlayerBp();
        // The old limits are read before the server values replace them a few lines below.
        old_deck_limit = GlobalObjects.GetPlayer().deck_limit;
        old_mp_limit = GlobalObjects.GetPlayer().mp_limit;
        bpLabel.text = reward.bp.ToString();
        GlobalObjects.GetPlayer().mp_limit = ((TourEndAPI)api).GetPlayerMpLimit();
        GlobalObjects.GetPlayer().deck_limit = ((TourEndAPI)api).GetPlayerDeckLimit();

        // With no experience reward, the rank text is replaced and rank sharing is hidden. The
        // grid is then laid out again because one of its children went inactive.
        if (reward.exp == 0)
        {
            rankLabel.text = "比賽排名第 15 名";
            button_shareRank.SetActive(false);
            grid.Reposition();
        }

        EventProperties properties = new EventProperties();
        properties.AddProperty("time", DateTimeUtil.GetNowTimestamp().ToString());
        AnalyticsManager.TrackEvent("result_Arena", properties);
        StartCoroutine(MissionCompleteAnimation());
    }

    private void OnMissionEndError(APIBase api, int status, string message)
    {
        // Shared by the mission and tournament end requests. Only the common error is shown.
        LogUtil.Info(message);
        // The end request is not repeated: the server answers a second one with
        // YouAreNotInAnyMission. Logging in again from the title reloads the player's state.
        Common.ShowCommonError();
    }

    /// <summary>
    /// 結算動畫
    /// </summary>
    /// <returns></returns>
    IEnumerator MissionCompleteAnimation()
    {
        // 預先生成神獸物件、執行完動畫相關的函式
        spiritInitFlag = reward.drop.Count;
        // One reward item is created per dropped card id, and each item calls OnRewardSpiritInit
        // when ready. With no drops the counter is 0 and the wait below ends at once.
        for (int i = 0; i < reward.drop.Count; i++)
        {
            MySpirit spirit = new MySpirit(GlobalObjects.allCardData.Find(r => r.id == reward.drop[i]));
            GameObject item = NGUITools.AddChild(table_getCard, prefab_getCardItem) as GameObject;
            item.name = "card" + (i + 1).ToString();
            item.GetComponent<RewardItemScript>().onInit = OnRewardSpiritInit;
            item.GetComponent<RewardItemScript>().Init(spirit);
        }
        // 等待神獸物件初始化完畢
        while (spiritInitFlag > 0)
            yield return null;
        // The table is laid out only after every item has finished initialising.
        table_getCard.GetComponent<UITable>().repositionNow = true;

        TransitionMaskController.TransitionEnd();

        // 金幣跳動
        yield return StartCoroutine(NumberCount(0f, 1f * reward.coin, "rewardCoin_show", 0.5f));
        // Coins are added to the player only after the count, which takes 0.5 seconds whatever the
        // amount.
        GlobalObjects.GetPlayer().coin += reward.coin;

        // 經驗值跳動
        isUseExpSliderBar = true;
        // Experience counts at 0.02 seconds per point; for example, 150 exp takes 3 seconds.
        // Meanwhile Update applies level-ups and moves the bar. The half second afterwards lets
        // the last values be drawn before the flag turns off.
        yield return StartCoroutine(NumberCount(0f, 1f * reward.exp, "rewardExp_show", reward.exp * 0.02f));
        yield return new WaitForSeconds(0.5f);
        isUseExpSliderBar = false;

        expSliderAniControl.PlayEnd();

        yield return new WaitForSeconds(0.5f);

        // 報獸動畫
        foreach (Transform trs in table_getCard.transform.Cast<Transform>().OrderBy(t => t.name))
        {
            audioController.PlayMySE(NewAudioController.SE.LevelUp, 0);
            trs.GetComponent<RewardItemScript>().ShowCard();
            yield return new WaitForSeconds(0.3f);

            //check new card
            int spiritID = trs.GetComponent<RewardItemScript>().spriteData.id;
            // A card the player did not own before opens the new-card scene. The main UI root is
            // hidden while that scene's animation plays and shown again afterwards.
            List<int> newCardIDList = GlobalObjects.NewCardFilter(new List<int>() { spiritID });
            LogUtil.Info("newCards" + newCardIDList.Count);
            if (newCardIDList.Count > 0){
                nguiObject.SetActive(false);
                NewCardSceneController newCardSceneController = ResourceLoadManager.Instance.GetInst<NewCardSceneController>(ResourceLoadManager.Instance.gameObject, ResourcePreb.NewCardScene);
                newCardSceneController.Init(newCardIDList,NewCardAnimCompelete, rankInfoObjectController);
                yield return StartCoroutine(newCardSceneController.PlayAnimation());
                nguiObject.SetActive(true);
            }
        }

       
        // 等級提升動畫 + 提示訊息
        if (isLvUp)
        {
            string comment = "恭喜你再次升級了！\n體力全部恢復";
            if (GlobalObjects.GetPlayer().mp_limit != old_mp_limit)
                comment += "\n體力上限+" + (GlobalObjects.GetPlayer().mp_limit - old_mp_limit) + "。";
            if (GlobalObjects.GetPlayer().deck_limit != old_deck_limit)
                comment += "\n隊伍空間+" + (GlobalObjects.GetPlayer().deck_limit - old_deck_limit) + "。";

            EventProperties properties = new EventProperties();
            properties.AddProperty("level", GlobalObjects.GetPlayer().lv.ToString());
            AnalyticsManager.TrackEvent("levelUp_" + GlobalObjects.GetPlayer().lv, properties);

            audioController.PlayMySE(NewAudioController.SE.Clear, 0);
            GetComponent<MAComponent>().ShowAlertDialog("升級獎勵", comment, "確定", delegate
            {
                if (GlobalObjects.GetPlayer().lv >= GlobalObjects.GetLvMax())
                {
                    GetComponent<MAComponent>().ShowAlertDialog(string.Empty, "您已達到目前最高等級，\n接下來您的經驗值仍將會繼續累計，\n我們將盡快開放更高等級。", "確定", delegate
                    {
                        CheckIsAddFriend();
                    });
                }
                else
                {
                    CheckIsAddFriend();
                }
            });
        }
        else
        {
            CheckIsAddFriend();
        }
    }

    /// <summary>
    /// Passed to the new-card scene as its completion callback; it destroys that scene's UI.
    /// </summary>
    void NewCardAnimCompelete()
    {
        // remove the objects newCardPrefabe
        ResourceLoadManager.Instance.DestroyUI(ResourcePreb.NewCardScene);
    }

    void CheckIsAddFriend()
    {
        // The offer appears only when the battle used a recommended helper and the player follows
        // fewer than 5 players. Confirming sends the add request and tracks the tap.
        if (GlobalObjects.battleRelatedData != null)
            if (GlobalObjects.battleRelatedData.helper != null)
                if (GlobalObjects.battleRelatedData.helper.playerType == OtherPlayer.PlayerType.Recommend)
                    if (GlobalObjects.GetPlayer().followingList != null)
                        if (GlobalObjects.GetPlayer().followingList.Count < 5)
                        {
                            GetComponent<MAComponent>().ShowConfirmDialog("加為好友", "是否要將 " + GlobalObjects.battleRelatedData.helper.name + "Lv." + GlobalObjects.battleRelatedData.helper.lv + "\n加為你的好友?", "確定", "取消", delegate
                            {
                                FriendAddAPI api = new FriendAddAPI(GlobalObjects.GetSessionKey(), GlobalObjects.battleRelatedData.helper.user_id);
                                api.SetCallBack(OnFriendAddComplete, OnFriendAddError);
                                api.Start();

                                EventProperties properties = new EventProperties();
                                properties.AddProperty("time", DateTimeUtil.GetNowTimestamp().ToString());
                                AnalyticsManager.TrackEvent("tap_addFriend", properties);
                            });
                        }
    }
    private void OnFriendAddComplete(APIBase api)
    {
        // A successful add reloads the friend list; its callback stores the list and confirms to
        // the player.
        UpdateFriendList();
    }
    private void OnFriendAddError(APIBase api, int status, string message)
    {
        LogUtil.Info(message);
    }
    private void UpdateFriendList()
    {
        FriendListAPI api = new FriendListAPI(GlobalObjects.GetSessionKey());
        api.SetCallBack(OnFriendListComplete, OnFriendListError);
        api.Start();
    }
    private void OnFriendListComplete(APIBase api)
    {
        GlobalObjects.GetPlayer().followingList = ((FriendListAPI)api).GetFriendList();
        GetComponent<MAComponent>().ShowAlertDialog("加為好友", "已成功將 " + GlobalObjects.battleRelatedData.helper.name + " 加為好友！", "確定", null);
    }
    private void OnFriendListError(APIBase api, int status, string message)
    {
        LogUtil.Info(message);
    }

    private void OnRewardSpiritInit()
    {
        // Called by each reward item once it is initialised.
        spiritInitFlag--;
    }

    void Update()
    {
        // Runs only during the experience count, and never once the BP panel has opened.
        if (!isCountBp && isUseExpSliderBar)
        {
            label_gold.text = rewardCoin_show.ToString("F0");

            // Progress within the level is exp_origin + rewardExp_show - tmp_exp. Example:
            // exp_origin 80, requirement 100. When the shown value reaches 20, 80+20-0 ≥ 100, so
            // tmp_exp becomes 20, LvUp raises the level, and exp_origin becomes 0. The bar then
            // reads (shown - 20) / new requirement. At most one level is gained per frame.
            if (GlobalObjects.GetPlayer().lv < GlobalObjects.GetLvMax() && exp_origin + rewardExp_show - tmp_exp >= GlobalObjects.GetPlayer().lvup_require_exp)
            {
                tmp_exp += GlobalObjects.GetPlayer().lvup_require_exp - exp_origin;
                isLvUp = true;
                GlobalObjects.GetPlayer().LvUp();
                StartCoroutine(LevelUPAniPlay());
                exp_origin = 0;
            }

            // At max level the full reward is shown, the progress labels are hidden and the bar is
            // fixed at full.
            if (reward != null && GlobalObjects.GetPlayer().lv >= GlobalObjects.GetLvMax())
            {
                label_earnExp.text = reward.exp.ToString("F0");
                label_levelup_require_text.gameObject.SetActive(false);
                label_nowExp.gameObject.SetActive(false);
                slider_exp.value = 1f;
                expSliderAniControl.Sample(1f);
            }
            else
            {
                label_earnExp.text = rewardExp_show.ToString("F0");
                // Remaining = requirement - origin - shown + tmp. With requirement 100, origin 80,
                // shown 10 and tmp 0, the label shows 10 and the bar 0.9.
                label_nowExp.text = (1f * GlobalObjects.GetPlayer().lvup_require_exp - 1f * exp_origin - rewardExp_show + tmp_exp).ToString("F0");
                slider_exp.value = (1f * exp_origin + rewardExp_show - tmp_exp) / (1f * GlobalObjects.GetPlayer().lvup_require_exp);
                expSliderAniControl.Sample(slider_exp.value);
            }
        }
    }


    /// <summary>
    /// 數字跳動
    /// </summary>
    /// <param name="start">起始數字</param>
    /// <param name="end">目標數字</param>
    /// <param name="numberName">此參數就是代表UILabel要更改的參數名稱</param>
    IEnumerator NumberCount(float start, float end, string numberName, float time)
    {
        // Builds a legacy clip whose linear curve runs from start at time 0 to end at `time`. It
        // is bound to the float field of this component named by numberName, so playing it writes
        // that field every frame.
        if (numberName != string.Empty)
        {
            AnimationCurve curve = new AnimationCurve(new Keyframe(0, start), new Keyframe(time, end));
            AnimationClip clip = new AnimationClip();
            clip.legacy = true;
            clip.SetCurve(string.Empty, typeof(BattleEndCore), numberName, curve);
            // The Animation component is added on first use and then reused.
            if (GetComponent<Animation>() == null)
                gameObject.AddComponent<Animation>();
            Common.AniPlay(gameObject, clip, "clip" + numberName);
        }

        // The scoring sound plays every 0.03 seconds while the clip runs. Afterwards the clip is
        // removed so a later count can add its own.
        while (GetComponent<Animation>().IsPlaying("clip" + numberName))
        {
            audioController.PlayMySE(NewAudioController.SE.Scoring, 0);
            yield return new WaitForSeconds(0.03f);
        }
        GetComponent<Animation>().RemoveClip("clip" + numberName);
    }

    /// <summary>
    /// 當玩家升級時, 播放升級動畫
    /// </summary>
    /// <returns></returns>
    IEnumerator LevelUPAniPlay()
    {
        // Shows the level-up effect for 2 seconds. Callers start it without waiting, so counting
        // continues behind it.
        rankUpAniGO.SetActive(true);
        yield return new WaitForSeconds(2.0f);

        rankUpAniGO.SetActive(false);
    }


    void OnOKButtonClick(GameObject button)
    {
        audioController.PlayMySE(NewAudioController.SE.OK, 0);
        // For a tournament, the first press opens the BP panel. If points were earned, the next
        // press opens the PT panel, and the press after that returns. With no BP reward, the first
        // press returns at once.
        if (isCountBp && !isCountPt)
        {
            StartCoroutine(OpenPTPanel());
        }
        else if (reward.bp == 0 || isCountBp)
            StartCoroutine(BackToMainScene());
        else if (!isCountBp)
            StartCoroutine(OpenBPPanel());
    }

    IEnumerator OpenBPPanel()
    {
        // The result panel is swapped for the BP panel behind the transition mask. The BP count
        // then starts without waiting, and isCountBp turns true so the next press moves on.
        yield return new WaitForSeconds(TransitionMaskController.TransitionStart(false));
        panel_bp.SetActive(true);
        resultPanel.SetActive(false);
        yield return new WaitForSeconds(TransitionMaskController.TransitionEnd());
        StartCoroutine(UpdateBP());
        isCountBp = true;

        Everyplay.StopRecording();
    }

    IEnumerator UpdateBP()
    {
        // Works on the size of the reward and applies its sign to the bar, so gains and losses
        // share one loop.
        int absRewardBP = Mathf.Abs(reward.bp);
        int sign = Math.Sign(reward.bp);
        int requireBP = 0;
        float step = 0.01f;

        while (absRewardBP > 0)
        {
            if (GlobalObjects.GetPlayer().tour_now < GlobalObjects.GetTourLvMax())
            {
                // For a gain, requireBP is the BP still needed to reach the next level. For a
                // loss, it is the BP held in this level; with none held, the loss stops here.
                if (reward.bp > 0)
                    requireBP = GlobalObjects.GetPlayer().tourup_require_bp - bp_origin;
                else
                {
                    if(bp_origin == 0)
                        break;
                    requireBP = bp_origin;
                }

                tourLabel.text = "擂台 " + GlobalObjects.GetPlayer().tour_now + " 級";
                // One BP as a fraction of the bar, from the current level's requirement; for
                // example, 1/120. After a level-up it uses the new level's requirement.
                step = 1f / GlobalObjects.GetPlayer().tourup_require_bp;

                // Example gain: requirement 100, bp_origin 70, reward 50. requireBP is 30 ≤ 50, so
                // 30 steps fill the bar and TourUp runs. The next pass, with bp_origin 0 and 20 BP
                // left, takes the else branch.
                if (requireBP <= absRewardBP)
                {
                    absRewardBP -= requireBP;
                    while (requireBP > 0)
                    {
                        slider_bp.value += (step * sign);
                        slider_bpAniControl.Sample(slider_bp.value);
                        requireBP--;
                        if (reward.bp > 0)
                            bpRequireLabel.text = requireBP.ToString();
                        else
                            bpRequireLabel.text = (GlobalObjects.GetPlayer().tourup_require_bp - requireBP).ToString();

                        // The count pauses half a second whenever the bar is full; otherwise each
                        // BP takes one frame.
                        if (slider_bp.value == 1f)
                            yield return new WaitForSeconds(0.5f);
                        else
                            yield return new WaitForEndOfFrame();
                    }

                    if (reward.bp > 0)
                    {
                        GlobalObjects.GetPlayer().TourUp();
                        StartCoroutine(LevelUPAniPlay());

                        EventProperties properties = new EventProperties();
                        properties.AddProperty("tour_now", GlobalObjects.GetPlayer().tour_now.ToString());
                        AnalyticsManager.TrackEvent("magicLevelUp_" + GlobalObjects.GetPlayer().tour_now, properties);
                    }

                    // After a boundary is crossed, the level starts again from 0 BP.
                    bp_origin = 0;
                    if (GlobalObjects.GetPlayer().tour_now < GlobalObjects.GetTourLvMax())
                    {
                        bpRequireLabel.text = GlobalObjects.GetPlayer().tourup_require_bp.ToString();
                        slider_bp.value = 0;
                        slider_bpAniControl.Sample(slider_bp.value);
                    }
                    else
                    {
                        tourRankUpBpLabel.text = "已達最高等級";
                        bpRequireLabel.gameObject.SetActive(false);
                        slider_bp.value = 1;
                        slider_bpAniControl.Sample(slider_bp.value);
                    }

                    tourLabel.text = "擂台 " + GlobalObjects.GetPlayer().tour_now + " 級";
                }
                else
                {
                    // The remaining reward fits within this level: bp_origin moves by it, and the
                    // bar moves one step per frame until it is used up.
                    bp_origin += absRewardBP * sign;
                    while (absRewardBP > 0)
                    {
                        slider_bp.value += (step * sign);
                        slider_bpAniControl.Sample(slider_bp.value);
                        requireBP--;
                        absRewardBP--;
                        if (reward.bp > 0)
                            bpRequireLabel.text = requireBP.ToString();
                        else
                            bpRequireLabel.text = (GlobalObjects.GetPlayer().tourup_require_bp - requireBP).ToString();
                        yield return new WaitForEndOfFrame();
                    }
                }
            }
            else
            {
                // At the top tournament level no BP is counted; the loop ends with the max-level
                // text.
                tourRankUpBpLabel.text = "已達最高等級";
                bpRequireLabel.gameObject.SetActive(false);
                break;
            }
        }
        slider_bpAniControl.PlayEnd();
    }

    IEnumerator OpenPTPanel()
    {
        // The settlement countdown is computed from the local clock. For example, at 10:30:00 the
        // difference is 4:30:00.
        yield return new WaitForSeconds(TransitionMaskController.TransitionStart(false));
        panel_bp.SetActive(false);
        ptPanel.SetActive(true);
        rankValueLabel.text = rank.ToString();
        ptGetLabel.text = reward.pt.ToString();
        ptTotalLabel.text = reward.totalPT.ToString();

        TimeSpan baseTime = new TimeSpan(ptCountTime, 0, 0);
        TimeSpan nowTime = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
        TimeSpan diff = baseTime.Subtract(nowTime);

		// CompareTo returns 1 only while the settlement time is still ahead. At or after it, the
		// target becomes 15:00 the next day; for example, 16:00:00 gives 23 hours.
		if (baseTime.CompareTo(nowTime) != 1) {
			baseTime = new TimeSpan(1, ptCountTime, 0, 0);
			diff = baseTime.Subtract(nowTime);
		}
			
        endTimeLabel.text = "距離本日比賽排名結算\n還有 ";
        // Whole hours are shown when at least one remains, otherwise minutes. For example, 4h30m
        // shows 4 hours, and 40 minutes left shows 40 minutes.
        if (diff.Hours > 0)
        {
            endTimeLabel.text += diff.Hours.ToString() + "小時";
        }
        else
        {
            endTimeLabel.text += diff.Minutes.ToString() + "分";
        }
        yield return new WaitForSeconds(TransitionMaskController.TransitionEnd());
        // Set only after the transition ends, so the next press leads back out.
        isCountPt = true;
    }

    IEnumerator BackToMainScene()
    {
        // Stops the music and waits for the transition, then starts the stage-list, card-list and
        // scene-load chain.
        audioController.StopCurrentBGM(true);
        yield return new WaitForSeconds(TransitionMaskController.TransitionStart(false));

        UpdateStageList();
    }
    private void OnCardListComplete(APIBase api)
    {
        // Stores the card list and clears the battle data. With no BP reward or with crystal data,
        // it clears the crystal data and loads QuestsCity; otherwise it loads Tournament.
        GlobalObjects.GetPlayer().spiritsArray = ((CardListAPI)api).GetCardList();
        GlobalObjects.ClearBattleData();
        if (reward.bp == 0 || GlobalObjects.missionCrystalData != null)
        {
            GlobalObjects.missionCrystalData = null;
            CommonObjectsController.LoadScene("QuestsCity");
        }
        else
        {
            CommonObjectsController.LoadScene("Tournament");
        }
    }
    private void OnCardListError(APIBase api, int status, string message)
    {
        LogUtil.Info(message);
        // An invalid session key already shows the back-to-title dialog.
        if (status == (int)APIBase.ErrorCode.InvalidSessionKey)
        {
            return;
        }
        // The retry repeats only the card-list request, since the stage list has already been
        // applied.
        GetComponent<MAComponent>().ShowAlertDialog(string.Empty, "網路連線失敗，請重試", "確定", delegate
        {
            CardListAPI api2 = new CardListAPI(GlobalObjects.GetSessionKey());
            api2.SetCallBack(OnCardListComplete, OnCardListError);
            api2.Start();
        });
    }

    void OnShareVideoButtonClick(GameObject go)
    {
        audioController.PlayMySE(NewAudioController.SE.OK, 0);
        if (Everyplay.IsRecording())
        {
            Everyplay.StopRecording();
        }

        // Metadata for the share includes the player name, the mission name or "tournament", and
        // the correct and total answer counts from Start.
        Everyplay.SetMetadata("name", GlobalObjects.GetPlayer().name);
        Everyplay.SetMetadata("mission", isMission ? missionNameLabel.text : "tournament");
        Everyplay.SetMetadata("correct", correct_num);
        Everyplay.SetMetadata("ans", ans_num);
        Everyplay.ShowSharingModal();
    }

    void OnShareRankClick(GameObject go)
    {
        audioController.PlayMySE(NewAudioController.SE.OK, 0);
        // Sharing needs the stored FB-bind flag; otherwise the share panel is tweened in.
        if (!PlayerPrefsX.GetBool("isFBBind", false))
        {
            GetComponent<MAComponent>().ShowAlertDialog("未登入Facebook", "需登入FB才能使用分享功能", "確認", null);
        }
        else
        {
            photoSharePanelTween.gameObject.SetActive(true);
            photoSharePanelTween.PlayForward();
        }
    }

    public void OnShareConfirmButtonClick()
    {
        audioController.PlayMySE(NewAudioController.SE.OK, 0);
        // Sends the screenshot held by TournamentRankingCore with the typed caption. The outcome
        // arrives through the event handled by OnPhotoShared.
        FBController.GetInstance().SendPhoto(TournamentRankingCore.screenshot, photoShareInput.value);
    }

    void OnPhotoShared(FBResult result)
    {
        GetComponent<MAComponent>().ShowAlertDialog(string.Empty, "發佈成功！", "確認", null);
    }

    /// <summary>
    /// rankInfoObjectController is handed to the new-card scene. nguiObject is the UI root hidden
    /// while that scene plays.
    /// </summary>
    public RankInfoObjectController rankInfoObjectController;
    public GameObject nguiObject;

    private readonly string TOUR_LOG_PATH = "/sdcard/ma_debug.txt";
    void SaveLogInLocal()
    {
        // Records the server's rank beside the client's previous rank, with the battle log and the
        // ranking data as JSON strings. Each call overwrites the file.
        JSONClass json = new JSONClass();
        json["server_rank"].AsInt = reward.rank;
        json["client_rank"].AsInt = GlobalObjects.battleRelatedData.tournamentData.competitor.Find(c => c.id == GlobalObjects.GetPlayer().user_id).prev_rank;
        json["client_battle_log"] = GlobalObjects.battleRelatedData.missionLog.GetJsonClass().ToString();
        json["ranking_log"] = GlobalObjects.battleRelatedData.tournamentData.GetRankJSON().ToString();

        System.IO.File.WriteAllText(TOUR_LOG_PATH, json.ToString());
    }
}

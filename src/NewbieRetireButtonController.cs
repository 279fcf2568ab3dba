/*
 * Retire button for a newbie battle. A click shows a confirm dialog listing the spoils and gold,
 * and freezes game time after 0.3 s. Confirming logs the current battle, reports the end to the
 * server as a mission or tournament end, clears the battle state and cache, waits out a
 * transition, and rebuilds stage and helper data before loading the city or tournament scene.
 * Cancelling stops the pending freeze and restores timeScale 1.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using HutongGames.PlayMaker;

public class NewbieRetireButtonController : MonoBehaviour
{
	private NewAudioController audioController;

	private PlayMakerFSM fsm;

    /// <summary>
    /// Static, so SetClickable affects every instance and keeps its value across scenes until set
    /// again.
    /// </summary>
    private static bool isClickable = true;

    void Start()
    {
        audioController = GetComponent<MAComponent>().GetNewAudioController();
        fsm = GetComponent<PlayMakerFSM>();
    }

    void ShowConfirmDialog(string title, string message, string positiveMessage, string negativeMessage, DialogControl.DialogDelegate positiveCallback = null, DialogControl.DialogDelegate negativeCallback = null)
    {
        Singleton<DialogManager>.Instance.ShowMissionConfirmDialog(title, message, positiveMessage, negativeMessage, positiveCallback, negativeCallback);
    }

    
    #region EventFunc

    public static void SetClickable(bool isActive)
    {
        NewbieRetireButtonController.isClickable = isActive;
    }

    void OnClick()
    {
        if (NewbieRetireButtonController.isClickable)
        {
            // Started by name because the cancel callback stops it with StopCoroutine(string),
            // which only reaches coroutines started by name. The 0.3 s wait uses scaled time.
            StartCoroutine("Pause");

            string rewardSpace = string.Empty;

            // Blank lines make room in the dialog: more than 5 reward cards get eight newlines, 1
            // to 5 get four, and none gets a text line instead.
            if (GlobalObjects.battleRelatedData.rewardCardIDs.Count > 5)
            {
                rewardSpace = "\n\n\n\n\n\n\n\n";
            }
            else if (GlobalObjects.battleRelatedData.rewardCardIDs.Count > 0)
            {
                rewardSpace = "\n\n\n\n";
            }
            else
            {
                rewardSpace = "\n\n還沒有戰利品\n";
            }

            rewardSpace += "\n獲得金錢：" + GlobalObjects.battleRelatedData.showGetGold;

            ShowConfirmDialog("放棄任務", "放棄的話辛苦打來的所有戰利品都會消失！確定要放棄嗎？\n\n你的戰利品：" + rewardSpace, "放棄任務", "取消", () => { MissionEnd(); }, () => { StopCoroutine("Pause"); Time.timeScale = 1; });
        }
    }
    #endregion

    IEnumerator Pause()
    {
        yield return new WaitForSeconds(0.3f);
        // A tiny scale rather than 0; RealTime-based timers such as the question panels keep
        // running.
        Time.timeScale = 0.00001f;
    }

    #region Hajimari
    void MissionEnd()
	{
		FsmEventTarget target = new FsmEventTarget();
		target.target = FsmEventTarget.EventTarget.BroadcastAll;
        // The retire event is broadcast to all FSMs before the battle is logged or the server is
        // called.
        fsm.Fsm.Event(target, "MissionRetire");

        audioController.PlayMySE(NewAudioController.SE.QuitGame);
        
		BattleLog bLog = new BattleLog();
        // Only pos and rounds are logged, and drop stays 0. GetNowBattleData needs
        // battleRelatedData to still be set at this point.
        bLog.pos = GlobalObjects.GetNowBattleData().pos;
		bLog.rounds = PlayMakerGlobals.Instance.Variables.GetFsmInt("battleRound").Value;
		GlobalObjects.battleRelatedData.missionLog.battle.Add(bLog);

        // The battle type picks the endpoint. Both calls send the whole mission log with the
        // session key and share the same error handler.
        if (GlobalObjects.battleRelatedData.battleType == BattleRelatedData.BattleType.Mission)
		{
			MissionEndAPI api = new MissionEndAPI(GlobalObjects.GetSessionKey(), GlobalObjects.battleRelatedData.missionLog);
			api.SetCallBack(OnMissionEndComplete, OnMissionEndError);
			api.Start();
		}
		else
		{
			TourEndAPI api = new TourEndAPI(GlobalObjects.GetSessionKey(), GlobalObjects.battleRelatedData.missionLog);
			api.SetCallBack(OnTourEndComplete, OnMissionEndError);
			api.Start();
		}



    }

    void OnMissionEndComplete(APIBase api)
    {
        // The server's MP values replace the local player's before the ending animation starts.
        GlobalObjects.GetPlayer().mp_now = ((MissionEndAPI)api).GetPlayerMp();
        GlobalObjects.GetPlayer().mp_time = ((MissionEndAPI)api).GetPlayerMpTime();
        StartCoroutine(MissionEndAnimation());
    }

	void OnTourEndComplete(APIBase api)
	{
		GlobalObjects.GetPlayer().mp_now = ((TourEndAPI)api).GetPlayerMp();
		GlobalObjects.GetPlayer().mp_time = ((TourEndAPI)api).GetPlayerMpTime();
		StartCoroutine(MissionEndAnimation());
	}

    /// <summary>
    /// On failure the back-to-title alert shows; it restores normal time.
    /// </summary>
    void OnMissionEndError(APIBase api, int status, string message)
    {
        LogUtil.Info(message);
        Common.ShowCommonError();
    }

	bool isMission;

	OtherPlayer helper;
	
	IEnumerator MissionEndAnimation()
    {
		// Battle type and helper are copied into fields first, because ClearBattleData nulls
		// battleRelatedData and OnStageListComplete needs both later.
		isMission = GlobalObjects.battleRelatedData.battleType == BattleRelatedData.BattleType.Mission;
		helper = GlobalObjects.battleRelatedData.helper;

        GlobalObjects.DeleteMissionCacheData();
        GlobalObjects.ClearBattleData();

        if (Everyplay.IsRecording())
        {
            Everyplay.StopRecording();
        }

		float startTime = RealTime.time;
		float duringTime = TransitionMaskController.TransitionStart(false);

		// Waits in unscaled time because timeScale may still be near zero, and restores timeScale
		// only after the transition.
		while (RealTime.time - startTime < duringTime)
		{
			yield return null;
		}

        Time.timeScale = 1.0F;
        UpdateStageList();
    }

	void UpdateStageList()
    {
        StageListAPI api = new StageListAPI(GlobalObjects.GetSessionKey());
        api.SetCallBack(OnStageListComplete, OnStageListError);
        api.Start();
    }

    void OnStageListComplete(APIBase api)
    {
        LogUtil.Info("StageListComplete");
        List<int> enableMissionIDs = ((StageListAPI)api).GetEnableMissionIDs();
        List<bool> isClearList = ((StageListAPI)api).GetIsClearList();

		GlobalObjects.eventList = ((StageListAPI)api).GetEventList();

		List<OtherPlayer> friendList = new List<OtherPlayer>();

		if (GlobalObjects.GetPlayer().fbFriendList != null)
		{
			friendList.AddRange(GlobalObjects.GetPlayer().fbFriendList);
		}

		if (GlobalObjects.GetPlayer().followingList != null)
		{
			friendList.AddRange(GlobalObjects.GetPlayer().followingList);
		}

		if (((StageListAPI)api).GetRecommendHelperList() != null)
		{
			friendList.AddRange(((StageListAPI)api).GetRecommendHelperList());
		}

		// Helpers used more than twice are dropped first. The rest are sorted with FB before
		// Following before all other types, and within one type by leader level, highest first.
		friendList.RemoveAll((OtherPlayer f) => {return f.help_count > 2;});

		friendList.Sort((OtherPlayer x, OtherPlayer y) =>
		                {
			if (x.playerType == y.playerType)
			{
				if (x.leader.lv > y.leader.lv)
				{
					return -1;
				}
				else if (x.leader.lv < y.leader.lv)
				{
					return 1;
				}

				return 0;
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
		
		if (helper != null)
		{
			OtherPlayer oh = friendList.Find((OtherPlayer h) => {return h.user_id == helper.user_id;});

			// The helper from this battle gets one more use unless it is a Recommend player. A
			// count going from 2 to 3 removes it from the list.
			if (oh != null && oh.playerType != OtherPlayer.PlayerType.Recommend)
			{
				oh.help_count ++;

				if (oh.help_count > 2)
				{
					friendList.Remove(oh);
				}
			}
		}

		GlobalObjects.SetHelpers(friendList);

		for (int i = 0; i < GlobalObjects.eventList.Count; i++)
		{
			// Each event's first mission is enabled as not cleared. The server's enabled missions
			// are applied afterwards, so their clear flags win where ids overlap; isClearList must
			// be at least as long as enableMissionIDs.
			GlobalObjects.SetMissionEnable(GlobalObjects.eventList[i].FindMissionByOrder(1).id, false);
		}

		for (int i = 0; i < enableMissionIDs.Count; i++)
		{
			GlobalObjects.SetMissionEnable(enableMissionIDs[i], isClearList[i]);
		}

		GlobalObjects.UpdateMissionClear();

		if (isMission)
		{
			CommonObjectsController.LoadScene("QuestsCity");
		}
		else
		{
			CommonObjectsController.LoadScene("Tournament");
		}
	}

    void OnStageListError(APIBase api, int status, string message)
    {
        // Only logged, and no scene is loaded on this path.
        LogUtil.Info(message);
    }

    #endregion
}

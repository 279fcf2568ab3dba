/*
 * Handles retiring from a mission or tournament. A click pauses the game and opens a confirm
 * dialog listing the loot that would be lost. Confirming broadcasts "MissionRetire", logs the
 * current round and ends the mission on the server, or goes straight to the battle-ending scene.
 * After a successful server call, the player's MP is updated, battle data is cleared and the stage
 * list is fetched again. That list is used to rebuild helpers and mission availability before the
 * map scene loads.
 */
using HutongGames.PlayMaker;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RetireButtonController : MonoBehaviour
{
	/// <summary>
	/// Static, so SetClickable from any code affects every retire button. Each Start sets it back
	/// to true.
	/// </summary>
	private static bool isClickable = true;

	private NewAudioController audioController;

	private PlayMakerFSM fsm;

  private bool isMission;

  private OtherPlayer helper;

	private void Start()
	{
		audioController = GetComponent<MAComponent>().GetNewAudioController();
		fsm = GetComponent<PlayMakerFSM>();
		isClickable = true;
	}

	private void ShowConfirmDialog(string title, string message, string positiveMessage, string negativeMessage,
		DialogControl.DialogDelegate positiveCallback = null, DialogControl.DialogDelegate negativeCallback = null)
	{
		Singleton<DialogManager>.Instance.ShowMissionConfirmDialog(title, message, positiveMessage, negativeMessage, positiveCallback, negativeCallback, false);
	}

	public static void SetClickable(bool isActive)
	{
		isClickable = isActive;
	}

	private void OnClick()
	{
		if (!isClickable)
		{
			return;
		}

    // Started by name so the cancel callback can stop it with StopCoroutine("Pause") before the
    // pause takes effect.
    StartCoroutine("Pause");

		string cardGetNum = string.Empty;
		// More than five reward cards gets eight line breaks and one to five gets four. With no
		// cards, a "no loot" line is shown instead. The gold line is added in all three cases.
		if (GlobalObjects.battleRelatedData.rewardCardIDs.Count > 5)
		{
			cardGetNum = "\n\n\n\n\n\n\n\n";
		}
		else if (GlobalObjects.battleRelatedData.rewardCardIDs.Count > 0)
		{
			cardGetNum = "\n\n\n\n";
		}
		else
		{
			cardGetNum = "\n\n還沒有戰利品\n";
		}
		cardGetNum = cardGetNum + "\n獲得金錢：" + GlobalObjects.battleRelatedData.showGetGold;

    ShowConfirmDialog("放棄任務", "放棄的話辛苦打來的所有戰利品都會消失！確定要放棄嗎？\n\n你的戰利品：" + cardGetNum,
        "放棄任務", "取消",
        delegate
        {
          MissionEnd();
        },
        delegate
        {
          // Cancel stops a pending pause and restores normal time in case the pause already
          // applied.
          StopCoroutine("Pause");
          Time.timeScale = 1f;
        }
      );
  }

  private IEnumerator Pause()
  {
    // WaitForSeconds uses scaled time, so this waits 0.3 s at normal speed before nearly freezing
    // the game.
    yield return new WaitForSeconds(0.3f);
    Time.timeScale = 0.00001f;
  }

  private void MissionEnd()
	{
		FsmEventTarget target = new FsmEventTarget();
		target.target = FsmEventTarget.EventTarget.BroadcastAll;
		fsm.Fsm.Event(target, "MissionRetire");

		audioController.PlayMySE(NewAudioController.SE.QuitGame, 0f, false);

		//記錄目前是第幾回合
		BattleLog log = new BattleLog();
		log.pos = GlobalObjects.GetNowBattleData().pos;
		// The round number is read from the global PlayMaker variable "battleRound".
		log.rounds = PlayMakerGlobals.Instance.Variables.GetFsmInt("battleRound").Value;
		GlobalObjects.battleRelatedData.missionLog.battle.Add(log);

		//missionLog中偶會有一個多出來沒用到的record，要刪掉
		if (GlobalObjects.battleRelatedData.missionLog.record != null)
		{
			int recordNum = GlobalObjects.battleRelatedData.missionLog.record.Count;
			if (recordNum > 0)
			{
				// Only the last record is checked, and it is removed only if it is empty.
				if (GlobalObjects.battleRelatedData.missionLog.record[recordNum - 1].Count == 0)
				{
					GlobalObjects.battleRelatedData.missionLog.record.RemoveAt(recordNum - 1);
				}
			}
		}
		
		// Only the Mission battle type calls MissionEndAPI. All other types go to the BattleEnding
		// scene without a server call.
		if (GlobalObjects.battleRelatedData.battleType == BattleRelatedData.BattleType.Mission)
		{
			var api = new MissionEndAPI(GlobalObjects.GetSessionKey(), GlobalObjects.battleRelatedData.missionLog);
			api.SetCallBack(OnMissionEndComplete, OnMissionEndError);
			api.Start();
		}
		else
		{
			StartCoroutine(GoToBattleEndAnimation());
		}
	}

	private void OnMissionEndComplete(APIBase api)
	{
		GlobalObjects.GetPlayer().mp_now = (api as MissionEndAPI).GetPlayerMp();
		GlobalObjects.GetPlayer().mp_time = (api as MissionEndAPI).GetPlayerMpTime();
		StartCoroutine(MissionEndAnimation());
	}

	private void OnTourEndComplete(APIBase api)
	{
		GlobalObjects.GetPlayer().mp_now = (api as TourEndAPI).GetPlayerMp();
		GlobalObjects.GetPlayer().mp_time = (api as TourEndAPI).GetPlayerMpTime();
		StartCoroutine(MissionEndAnimation());
	}

	/// <summary>
	/// On error the back-to-title alert shows; it restores normal time.
	/// </summary>
	private void OnMissionEndError(APIBase api, int status, string message)
	{
		LogUtil.Info(message);
		Common.ShowCommonError();
	}

	private IEnumerator GoToBattleEndAnimation()
	{
		float openTransitionMaskTime = TransitionMaskController.TransitionStart(false);
		TimeSwitch waitATime = new TimeSwitch(openTransitionMaskTime);
		waitATime.StartOnce();
		while (!waitATime.IsArrived())
		{
			yield return null;
		}
		// Normal time is restored before loading, since the game may still be nearly frozen from
		// Pause.
		Time.timeScale = 1f;
		Application.LoadLevel("BattleEnding");
	}

	private IEnumerator MissionEndAnimation()
	{
    // The battle type and helper are saved before ClearBattleData, because UpdateStageList and the
    // scene choice still need them after the data is cleared.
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

		// Waits with RealTime rather than scaled time, since Time.timeScale may still be almost
		// zero here.
		while (RealTime.time - startTime < duringTime)
		{
			yield return null;
		}
		Time.timeScale = 1f;

		UpdateStageList();
	}

  private void UpdateStageList()
  {
    var api = new StageListAPI(GlobalObjects.GetSessionKey());
    api.SetCallBack(OnStageListComplete, OnStageListError);
    api.Start();
  }

  private void OnStageListComplete(APIBase api)
  {
    LogUtil.Info("StageListComplete");
    List<int> enableIDs = (api as StageListAPI).GetEnableMissionIDs();
    List<bool> isClears = (api as StageListAPI).GetIsClearList();
    GlobalObjects.eventList = (api as StageListAPI).GetEventList();

    var helpers = new List<OtherPlayer>();

    if (GlobalObjects.GetPlayer().fbFriendList != null)
    {
      helpers.AddRange(GlobalObjects.GetPlayer().fbFriendList);
    }
    if (GlobalObjects.GetPlayer().followingList != null)
    {
      helpers.AddRange(GlobalObjects.GetPlayer().followingList);
    }
    if ((api as StageListAPI).GetRecommendHelperList() != null)
    {
      helpers.AddRange((api as StageListAPI).GetRecommendHelperList());
    }
    // Drops every helper used more than twice, then sorts: FB players first, then Following, then
    // all others, with higher leader level first within the same type.
    helpers.RemoveAll(f => f.help_count > 2);
    helpers.Sort((x, y) =>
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

    if (helper != null)
    {
      // If the helper used in this run is still listed, it is removed when it is not an FB player
      // and its help count is above 2.
      var haveTmpHelper = helpers.Find(h => h.user_id == helper.user_id);
      if (haveTmpHelper != null)
      {
        if (haveTmpHelper.playerType != OtherPlayer.PlayerType.FB && haveTmpHelper.help_count > 2)
        {
          helpers.Remove(haveTmpHelper);
        }
      }
    }
    
    
    GlobalObjects.SetHelpers(helpers);
    
    // Disables the first mission of each event. The loop below then enables the IDs the server
    // returned, pairing enableIDs and isClears by index.
    for (int i = 0; i < GlobalObjects.eventList.Count; i++)
    {
      GlobalObjects.SetMissionEnable(GlobalObjects.eventList[i].FindMissionByOrder(1).id, false);
    }
    for (int i = 0; i < enableIDs.Count; i++)
    {
      GlobalObjects.SetMissionEnable(enableIDs[i], isClears[i]);
    }
    GlobalObjects.UpdateMissionClear();

    // The scene to load depends on the battle type saved before the data was cleared.
    if (isMission)
    {
      CommonObjectsController.LoadScene("QuestsCity");
    }
    else
    {
      CommonObjectsController.LoadScene("Tournament");
    }
  }

  private void OnStageListError(APIBase api, int status, string message)
  {
    LogUtil.Info(message);
  }
}

/*
 * Runs one battle scene around a PlayMaker state machine. Most private methods here have no caller
 * in this class, and each reports its result back by raising an FSM event such as True, False or
 * AnimationFinished. Battle progress lives in the shared GlobalObjects.battleRelatedData:
 * nowBattleIndex picks the current wave, missionLog gathers per-wave records, and battleType
 * chooses between mission and tournament paths. A wave begins in EnemyInstatiate and ends in
 * BattleWin or BattleLose. After a loss, CheckIfContinue either buys a continue, which raises
 * True, or gives up, which raises False.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BattleController : MonoBehaviour {

	public GameObject enemyPrefabs;
	public GameObject enemyParent;
	public GameObject winPrefab;
	public GameObject losePrefab;

	public GameObject dialogPrefab;

	public GameObject shopPanel;
	public GameObject shopPanelESCButton;

	private GameObject loseObject;

	/// <summary>
	/// Static so GetNowState can read it without an instance. Each Start overwrites it, so it
	/// points at the most recently started controller.
	/// </summary>
	private static PlayMakerFSM fsm;
	private NewAudioController audioController;

	// Use this for initialization
	void Start () {
		Common.UnloadUnusedAssets ();

		fsm = GetComponent<PlayMakerFSM> ();

		// Later methods use audioController, so Start must run before any of them.
		audioController = gameObject.GetComponent<MAComponent> ().GetNewAudioController();
		ButtonControl.AddEventListenerComponent (shopPanelESCButton, OnShopPanelESCClick);


		OtherPlayer helper = GlobalObjects.battleRelatedData.helper;
		// Each battle scene start adds one use to a helper unless the helper is a Ghost.
		if (helper != null) {
			if (helper.playerType != OtherPlayer.PlayerType.Ghost) {
				helper.help_count += 1;
			}
		}

		if(GlobalObjects.battleRelatedData.battleType == BattleRelatedData.BattleType.Mission){
			audioController.BattleSoundInit ();
		}

	}

	private void SaveMissionData(){
		// Invoke looks the method up by its name string, so renaming DelaySaveMission would
		// silently stop the save from running.
		Invoke ("DelaySaveMission", 2f);
	}

	private void DelaySaveMission(){
		GlobalObjects.SaveMissionData ();
	}

	private void EnemyInstatiate(){
		// The header counts from one, so index 0 is logged as battle 1.
		MissionLogController.AddLog ("=========第"+(GlobalObjects.battleRelatedData.nowBattleIndex+1)+"場戰鬥==========\n", true);

		// The last wave of a mission is the boss wave. With 3 waves, that is index 2 (Count - 1).
		if (GlobalObjects.battleRelatedData.battleType == BattleRelatedData.BattleType.Mission &&
			GlobalObjects.battleRelatedData.nowBattleIndex == GlobalObjects.battleRelatedData.missionData.battle.Count - 1) {
			EffectControl.Instance.ShowBlowEffect ();
			audioController.PlayMySE (NewAudioController.SE.Boss, 0.8f);
		}

		GlobalObjects.battleRelatedData.isExploring = false;

		LogUtil.Info (GlobalObjects.battleRelatedData.nowBattleIndex + "");

		// Adds an empty per-wave list only when record has no entry at this index yet, so entering
		// the same wave again adds nothing. BattleWin later reads record[nowBattleIndex] and needs
		// that entry to exist.
		if (GlobalObjects.battleRelatedData.missionLog.record != null &&
		    GlobalObjects.battleRelatedData.missionLog.record.Count <= GlobalObjects.battleRelatedData.nowBattleIndex) {
			List<List<float>> logData = new List<List<float>> ();
			GlobalObjects.battleRelatedData.missionLog.record.Add (logData);
		}

		// The count is reset before spawning. The coroutine runs over later frames, so this method
		// returns before any enemy has appeared.
		fsm.FsmVariables.GetFsmInt("enemyCount").Value = 0;
		StartCoroutine (EnemySpawn ());
	}
	
	/// <summary>
	/// Shows only the enemies whose battle ID matches the current wave, waiting a random 0.2–0.5 s
	/// before each one. Enemies from other waves are skipped with no delay, and in a tournament
	/// isBoss is always false.
	/// </summary>
	private IEnumerator EnemySpawn(){
		for (int i = 0; i < MissionCore.enemyItemList.Count; i++) {
			NewBattleEnemyItem enemy = MissionCore.enemyItemList[i];
			if (enemy.GetBattleID () == GlobalObjects.battleRelatedData.nowBattleIndex) {
				yield return new WaitForSeconds (Random.Range(0.2f, 0.5f));
				
				bool isBoss = false;
				if (GlobalObjects.battleRelatedData.battleType == BattleRelatedData.BattleType.Mission) {
					isBoss = GlobalObjects.battleRelatedData.nowBattleIndex == GlobalObjects.battleRelatedData.missionData.battle.Count - 1;
				}
				enemy.ShowUp (isBoss);
			}
		}
	}

	private void ShowBossStage(){
		if (GlobalObjects.battleRelatedData.battleType == BattleRelatedData.BattleType.Mission) {
			EffectControl.Instance.ShowCrackStone(new Vector3(0f, 0f, 94f));
		}
	}

	private void BattleWin(){
		MissionLogController.AddLog ("==========戰鬥結束==========\n", true);

		BattleLog battleLog = new BattleLog ();
		LogUtil.Info("check nowBattleIndex: "+GlobalObjects.battleRelatedData.nowBattleIndex);
		LogUtil.Info("check battleRound: "+fsm.FsmVariables.GetFsmInt("battleRound").Value);
		// If no round was logged for this wave, writes a default round [1, 0] and a placeholder
		// question entry so the wave still has a record.
		if(GlobalObjects.battleRelatedData.missionLog.record != null 
		   && GlobalObjects.battleRelatedData.missionLog.record[GlobalObjects.battleRelatedData.nowBattleIndex].Count == 0) {
			List<float> logData = new List<float> ();
			logData.Add (1);//first round
			logData.Add (0);//no damage
			GlobalObjects.battleRelatedData.missionLog.record [GlobalObjects.battleRelatedData.nowBattleIndex].Add (logData);

			QuestionLog log = new QuestionLog();
			log.a = 1;
			log.id = 0;
			log.cat = Catogary.Wave_1;
			log.time = 0;
			GlobalObjects.battleRelatedData.missionLog.question.Add (log);
		}
		// MissionEnd builds the same BattleLog, so each wave that is won or abandoned adds exactly
		// one entry here.
		battleLog.pos = GlobalObjects.GetNowBattleData ().pos;
		battleLog.rounds = fsm.FsmVariables.GetFsmInt ("battleRound").Value;
		GlobalObjects.battleRelatedData.missionLog.battle.Add (battleLog);

		fsm.FsmVariables.GetFsmInt ("encountConut").Value += 1;

		GlobalObjects.BattleComplete ();

		// The victory animation runs over the next 2 s while the music stops and the victory sound
		// starts right away.
		StartCoroutine (WinAnimation ());

		audioController.StopCurrentBGM (true);
		audioController.PlayMySE (NewAudioController.SE.Victory);
	}

	private IEnumerator WinAnimation(){
		GlobalObjects.battleRelatedData.nowQuestionIndex = 0;

		GameObject.Instantiate (winPrefab);

		yield return new WaitForSeconds (2f);

		// Only enemies tagged with an earlier wave than nowBattleIndex are destroyed. Children
		// without NewBattleEnemyItem are kept.
		int count = enemyParent.transform.childCount;
		for (int i = count - 1; i >= 0; i--) {
			Transform trs = enemyParent.transform.GetChild (i);

			if(trs.GetComponent<NewBattleEnemyItem> () != null &&
			   trs.GetComponent<NewBattleEnemyItem> ().GetBattleID () < GlobalObjects.battleRelatedData.nowBattleIndex){
				GameObject.Destroy (trs.gameObject);
			}
		}

		fsm.Fsm.Event ("AnimationFinished");
	}

	private void BattleLose(){
		// The retire button stays disabled until OnContBuyComplete enables it again.
		RetireButtonController.SetClickable (false);

		MissionLogController.AddLog ("=========任務失敗=========\n", true);
		// A loss saves at once, unlike SaveMissionData, which waits 2 s.
		GlobalObjects.SaveMissionData ();
		StartCoroutine (LoseAnimation ());
	}

	private IEnumerator LoseAnimation(){
		audioController.PlayMySE(NewAudioController.SE.GameOver);
		// ReviveSpirit destroys this object later, so the reference is kept.
		loseObject = GameObject.Instantiate (losePrefab) as GameObject;

		yield return new WaitForSeconds (3f);

		fsm.Fsm.Event ("AnimationFinished");
	}

	/// <summary>
	/// Used by DoubleCheckIfRetire. CheckIfContinue opens its dialogs through MAComponent instead.
	/// </summary>
	private void ShowConfirmDialog(string title, string message, string positiveMessage, 
	                               string negativeMessage, 
	                               DialogControl.DialogDelegate positiveCallback = null, 
	                               DialogControl.DialogDelegate negativeCallback = null){
		GameObject dialogPrefabinstance = GameObject.Instantiate (dialogPrefab) as GameObject;
		// Requires an object named UI Root in the scene. The dialog keeps the prefab's local
		// position under that parent.
		dialogPrefabinstance.transform.parent = GameObject.Find ("UI Root").transform;
		dialogPrefabinstance.transform.localPosition = dialogPrefab.transform.localPosition;
		dialogPrefabinstance.transform.localScale = new Vector3 (1f, 0.01f, 0.01f);
		dialogPrefabinstance.SetActive (true);

		DialogControl dc = dialogPrefabinstance.GetComponent<DialogControl> ();
		dc.InitConfirmDialog (title, message, positiveMessage, negativeMessage, positiveCallback, negativeCallback);
	}

	private void CheckIfContinue(){
		// A continue costs 10 crystals. Confirming the first dialog calls the purchase API.
		// Confirming the second one opens the shop, whose ESC button runs this check again with
		// the updated count. Cancelling either dialog goes to the retire dialog.
		if (GlobalObjects.GetPlayer ().crystal >= 10) {
			GetComponent<MAComponent>().ShowConfirmDialog(
				"繼續接關", "消耗10瓶聖水，可繼續作戰\n(現有"+GlobalObjects.GetPlayer().crystal+"瓶聖水)。", "確定", "取消", 
				()=>{
					ContBuyAPI api = new ContBuyAPI(GlobalObjects.GetSessionKey(), GlobalObjects.battleRelatedData.missionID);
					api.SetCallBack(OnContBuyComplete, OnContBuyError);
					api.Start();
				}, ()=>{
					DoubleCheckIfRetire();
				}
			);
		} else {
			GetComponent<MAComponent>().ShowConfirmDialog(
				"繼續接關", "聖水不足：需要聖水10瓶，現有聖水"+GlobalObjects.GetPlayer().crystal+"瓶，前往商店購買聖水？", "購買聖水", "取消", 
				()=>{
					shopPanel.SetActive(true);
				}, ()=>{
					DoubleCheckIfRetire();
				}
				);
		}
	}
	
	private void OnShopPanelESCClick(GameObject go){
		shopPanel.SetActive (false);
		OnShopBuyComplete ();
	}
	
	public void OnShopBuyComplete(){
		CheckIfContinue ();
	}

	private void DoubleCheckIfRetire(){

		string cardString = string.Empty;
		// The blank space depends on how many reward cards there are: more than 5 gives eight line
		// breaks, 1 to 5 gives four, and none gives a text line.
		if (GlobalObjects.battleRelatedData.rewardCardIDs.Count > 5) {
			cardString = "\n\n\n\n\n\n\n\n";
		} else if (GlobalObjects.battleRelatedData.rewardCardIDs.Count > 0) {
			cardString = "\n\n\n\n";
		} else {
			cardString = "\n\n還沒有戰利品\n";
		}

		cardString = cardString + "\n獲得金錢："+GlobalObjects.battleRelatedData.showGetGold;

		// Confirming raises False (give up). Cancelling returns to CheckIfContinue, so the two
		// dialogs keep handing off to each other until one is confirmed.
		ShowConfirmDialog ("放棄任務","放棄的話辛苦打來的所有戰利品都會消失！確定要放棄嗎？\n\n你的戰利品："+cardString, "放棄任務", "取消",
		                   ()=>{
								fsm.Fsm.Event ("False");
							}, ()=>{
								CheckIfContinue();
		                   });
	}

	private void OnContBuyComplete(APIBase api){
		RetireButtonController.SetClickable (true);

		MissionLogController.AddLog ("=========花聖水復活=========\n", true);
		// Takes the crystal count from the server response instead of subtracting 10 locally.
		GlobalObjects.GetPlayer ().crystal = ((ContBuyAPI)api).GetCrystal ();
		fsm.Fsm.Event ("True");
	}

	/// <summary>
	/// On purchase error the message is logged and the continue dialog opens again (not for a lost
	/// session, whose alert already leads back to the title).
	/// </summary>
	private void OnContBuyError(APIBase api, int status, string message){
		LogUtil.Info(message);
		if (status != (int)APIBase.ErrorCode.InvalidSessionKey) {
			CheckIfContinue();
		}
	}

	private void MissionEnd(){
		MissionLogController.AddLog ("=========放棄任務=========\n", true);
		MissionLogController.SaveLog ();

		BattleLog battleLog = new BattleLog ();
		battleLog.pos = GlobalObjects.GetNowBattleData ().pos;
		battleLog.rounds = fsm.FsmVariables.GetFsmInt ("battleRound").Value;
		GlobalObjects.battleRelatedData.missionLog.battle.Add (battleLog);

		// Only missions report to the server. Success and error both end in MissionEndAnimation,
		// so a failed request still leaves the mission.
		if (GlobalObjects.battleRelatedData.battleType == BattleRelatedData.BattleType.Mission) {
			MissionEndAPI api = new MissionEndAPI(GlobalObjects.GetSessionKey(),
			                                      GlobalObjects.battleRelatedData.missionLog);
			api.SetCallBack(OnMissionEndComplete, OnMissionEndError);
			api.Start ();
		} else {
			StartCoroutine (GoToBattleEndAnimation ());
		}
	}

	private IEnumerator GoToBattleEndAnimation(){
		// TransitionStart returns the time to wait before the scene loads.
		yield return new WaitForSeconds (TransitionMaskController.TransitionStart (false));
		Application.LoadLevel ("BattleEnding");
	}

	private void OnMissionEndComplete(APIBase api){
		GlobalObjects.GetPlayer ().mp_now = ((MissionEndAPI)api).GetPlayerMp ();
		GlobalObjects.GetPlayer ().mp_time = ((MissionEndAPI)api).GetPlayerMpTime ();

		StartCoroutine (MissionEndAnimation ());
	}

	private void OnTourEndComplete(APIBase api){
		GlobalObjects.GetPlayer ().mp_now = ((TourEndAPI)api).GetPlayerMp ();
		GlobalObjects.GetPlayer ().mp_time = ((TourEndAPI)api).GetPlayerMpTime ();
		
		StartCoroutine (MissionEndAnimation ());
	}

	private void OnMissionEndError(APIBase api, int status, string message){
		LogUtil.Info (message);

		StartCoroutine (MissionEndAnimation ());
	}
	
	private IEnumerator MissionEndAnimation(){
		audioController.PlayMySE (NewAudioController.SE.QuitGame);

		GlobalObjects.DeleteMissionCacheData ();

		// Read before ClearBattleData, so the scene choice does not depend on what clearing leaves
		// in the battle data.
		bool isMission = GlobalObjects.battleRelatedData.battleType == BattleRelatedData.BattleType.Mission;

		GlobalObjects.ClearBattleData ();

		if (Everyplay.SharedInstance.IsRecording ()) {
			Everyplay.SharedInstance.StopRecording ();;
		}

		yield return new WaitForSeconds (TransitionMaskController.TransitionStart (false));
		if (isMission) {
			CommonObjectsController.LoadScene("QuestsCity");
		} else {
			CommonObjectsController.LoadScene("Tournament");
		}
	}

	private void ReviveSpirit(){
		Destroy (loseObject);
	}

	private void IsHelperExist(){
		if(GlobalObjects.battleRelatedData.helper != null){
			fsm.Fsm.Event ("True");
		} else {
			fsm.Fsm.Event ("False");
		}
	}

	private void IsMission(){
		if (GlobalObjects.battleRelatedData.battleType == BattleRelatedData.BattleType.Mission) {
			fsm.Fsm.Event ("True");
		} else {
			fsm.Fsm.Event ("False");
		}
	}

	private void IsCompetitorAnimationEnd(){
		// Only tournaments raise AnimationFinished from here. For other battle types no event is
		// raised.
		if (GlobalObjects.battleRelatedData.battleType == BattleRelatedData.BattleType.Tournament) {
			CompetitorController compController = GameObject.FindObjectOfType<CompetitorController> ();
			StartCoroutine (WaitCompetitorAnimation (compController));
		}
	}

	private IEnumerator WaitCompetitorAnimation(CompetitorController controller){
		// Polls every 0.5 s until the competitor's leave animation reports it is done.
		while (!controller.isLeaveAnimationComplete()) {
			yield return new WaitForSeconds (0.5f);
		}
		fsm.Fsm.Event ("AnimationFinished");
		yield return null;
	}

	private void HelperReplace(){
		TransitionMaskController.TransitionHoldTransparent ();

		LogUtil.Info ("HelperReplace");

		NewBattleSpiritItem[] items = GameObject.FindObjectsOfType<NewBattleSpiritItem> ();
		foreach (NewBattleSpiritItem nbi in items) {
			// Setting helper to null inside the loop means only the first dead spirit in the array
			// gets the helper.
			if(GlobalObjects.battleRelatedData.helper != null && nbi.GetNowHP() <= 0){ //one shoot the helper
				audioController.PlayMySE(NewAudioController.SE.FriendCardJoin);
				BattleSpirit tmpSpirit = new BattleSpirit(GlobalObjects.battleRelatedData.helper.leader);
				// The helper's leader spirit is created with ID -1.
				nbi.Init(tmpSpirit, -1);

				LogUtil.Info("HelperSpiritID : "+tmpSpirit.id);

				GlobalObjects.battleRelatedData.helper = null;

				MissionLogController.AddLog("=========助戰好友加入=========\n",true);
				// The card number is logged as GetSpiritID() + 1.
				MissionLogController.AddLog("卡牌"+(nbi.GetSpiritID()+1)+"："+tmpSpirit.name+"\n", false);
				MissionLogController.AddLog("ID："+tmpSpirit.id+"\n", false);
				MissionLogController.AddLog("血量："+tmpSpirit.current_hp+"\n", false);
				MissionLogController.AddLog("攻擊力："+tmpSpirit.atk_now+"\n", false);
				if(tmpSpirit.ans_skill != null){
					MissionLogController.AddLog("快答技能："+tmpSpirit.ans_skill.descr+"\n", false);
				} else {
					MissionLogController.AddLog("快答技能：無\n", false);
				}
				if(tmpSpirit.spe_skill != null){
					MissionLogController.AddLog("特殊技能："+tmpSpirit.spe_skill.descr+"\n", false);
				} else {
					MissionLogController.AddLog("特殊技能：無\n", false);
				}
				MissionLogController.AddLog("---\n", false);
			}
		}
	}
	
	private void HelperReplaceFinished(){
		// Removes the transition mask that HelperReplace holds, so it must run after
		// HelperReplace.
		TransitionMaskController.DestroyMe ();
	}

	public static string GetNowState(){
		// Before any controller has run Start, fsm is null.
		return fsm.Fsm.ActiveStateName;
	}
}

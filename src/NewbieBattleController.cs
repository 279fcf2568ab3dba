/*
 * Runs the tutorial battle flow alongside a PlayMaker state machine on the same GameObject.
 * Nothing here calls its parameterless methods (spawn, win, lose, continue, quit); they answer the
 * machine by sending the events "AnimationFinished", "True" or "False". State is shared through
 * GlobalObjects.battleRelatedData, which holds the battle index, mission log and helper, and
 * through the static fsm field set in Start. After a loss, CheckIfContinue and DoubleCheckIfRetire
 * send the player back and forth until they pay to continue or confirm quitting. Quitting posts
 * the mission log and then leaves the scene whatever the reply.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NewbieBattleController : MonoBehaviour {
	//npc prefab
	public GameObject enemyPrefabs;
	/// <summary>
	/// WinAnimation scans this object's children for enemy items from earlier battles and destroys
	/// them.
	/// </summary>
	public GameObject enemyParent; // Should be the SceneController to destory BGM from NPC

	public GameObject winPrefab;
	public GameObject losePrefab;

	public GameObject dialogPrefab;
	public GameObject shopPanel;
	public GameObject shopPanelESCButton;

	/// <summary>
	/// Holds the lose banner created in LoseAnimation so that ReviveSpirit can remove it after a
	/// paid continue.
	/// </summary>
	private GameObject loseObject;

	/// <summary>
	/// Static so that GetNowState can read the active state without an instance; it is null until
	/// Start runs.
	/// </summary>
	static PlayMakerFSM fsm;

	private NewAudioController audioController;
	/// <summary>
	/// Captured in LoseAnimation before the game-over sound plays, so OnContBuyComplete can resume
	/// the same track from the same time.
	/// </summary>
	private NewAudioController.BGM tmpBGM;
	private float tmpBGMTime;

	void Start(){
		fsm = this.GetComponent<PlayMakerFSM> ();
		audioController = this.GetComponent<MAComponent>().GetNewAudioController();

		// Closing the shop leads back to CheckIfContinue, so the continue dialog reopens with the
		// updated crystal count.
		ButtonControl.AddEventListenerComponent(shopPanelESCButton, OnShopPanelESCClick);
	}

	void SaveMissionData(){
		GlobalObjects.SaveMissionData();
	}

	void EnemyInstatiate(){
		NewbieMissionLogController.AddLog("=========第" + (GlobalObjects.battleRelatedData.nowBattleIndex+1) + "場戰鬥==========\n", true);

		// The boss is the last entry of missionData.battle; with three battles, index 2 is the
		// boss. This check only applies to the Mission type.
		if(GlobalObjects.battleRelatedData.battleType == BattleRelatedData.BattleType.Mission && GlobalObjects.battleRelatedData.nowBattleIndex == GlobalObjects.battleRelatedData.missionData.battle.Count-1){
			//BossBattle
			audioController.PlayMySE(NewAudioController.SE.Boss, 0.8f);
			EffectControl.Instance.ShowBlowEffect ();

		}
		GlobalObjects.battleRelatedData.isExploring = false;
		GlobalObjects.SaveMissionData ();
		LogUtil.Info (GlobalObjects.battleRelatedData.nowBattleIndex);
		// Appends one empty round list when the record is no longer than the index, so with two
		// entries and index 2 a third entry is added. A null record is left alone.
		if (GlobalObjects.battleRelatedData.missionLog.record != null && GlobalObjects.battleRelatedData.missionLog.record.Count <= GlobalObjects.battleRelatedData.nowBattleIndex) {
			List<List<float>> temp = new List<List<float>>();
			GlobalObjects.battleRelatedData.missionLog.record.Add(temp);
		}
		// Resets the FSM's enemyCount before the spawn coroutine starts.
		fsm.FsmVariables.GetFsmInt ("enemyCount").Value = 0;
		StartCoroutine( EnemySpawn() );

	}

	/// <summary>
	/// Shows only the enemies whose battle ID matches the current index, each after a random
	/// 0.2–0.5 s pause, so they appear one at a time. It then opens a tutorial tip for battles 0, 1
	/// and 2 only. Each tip's callback closes the owl dialog and opens the follow-up panel.
	/// </summary>
	IEnumerator EnemySpawn(){
		for(int i = 0; i < NewbieMissionCore.enemyItemList.Count; i++){
			NewbieBattleEnemyItem enemy = NewbieMissionCore.enemyItemList [i];
			if(enemy.GetBattleID () == GlobalObjects.battleRelatedData.nowBattleIndex){ // The battle that I want to show
				yield return new WaitForSeconds(  Random.Range(0.2f, 0.5f) );

				// Unlike EnemyInstatiate, this boss test does not check the battle type.
				bool isBoss = GlobalObjects.battleRelatedData.nowBattleIndex == GlobalObjects.battleRelatedData.missionData.battle.Count - 1;
				enemy.ShowUp(isBoss);
			}
		}

		//====AddNewbieFlow====
		if (GlobalObjects.battleRelatedData.nowBattleIndex == 0) {
			NewbieBattleTipsController.ShowQuestionCategoryTip (delegate {

				NewbieBattleTipsController.CloseOwlDialog ();
				NewbieBattleTipsController.OpenQuestionTypeAndCategoryTip ();
			});

		} else if (GlobalObjects.battleRelatedData.nowBattleIndex == 1) {
			NewbieBattleTipsController.ShowTypeSuppressedByTip (delegate {
				NewbieBattleTipsController.CloseOwlDialog ();
				NewbieBattleTipsController.OpenSuppressedByTip ();
			});

		} else if (GlobalObjects.battleRelatedData.nowBattleIndex == 2) {
			NewbieBattleTipsController.ShowAssignTip (delegate {
				NewbieBattleTipsController.CloseOwlDialog ();
				NewbieBattleTipsController.OpenAssignEnemyTip ();
			});
		}
	}

	void ShowBossStage(){
		if(GlobalObjects.battleRelatedData.battleType == BattleRelatedData.BattleType.Mission){
			int index = GlobalObjects.battleRelatedData.nowBattleIndex + 1;
			// The depth grows with the one-based index: index 0 gives z = 75 and index 2 gives z =
			// 95.
			EffectControl.Instance.ShowCrackStone (new Vector3(0.0f, 0.0f, 65 + (10 * index)));
		}
	}

	void BattleWin () {
		NewbieMissionLogController.AddLog("==========戰鬥結束==========\n", true);

		// Records this battle's position and round count in missionLog.battle. MissionEnd writes
		// the same kind of entry.
		BattleLog battleLog = new BattleLog ();
		battleLog.pos = GlobalObjects.GetNowBattleData ().pos;
		battleLog.rounds = fsm.FsmVariables.GetFsmInt ("battleRound").Value;
		GlobalObjects.battleRelatedData.missionLog.battle.Add(battleLog);

		fsm.FsmVariables.GetFsmInt ("encountConut").Value++;
		GlobalObjects.BattleComplete ();
		StartCoroutine( WinAnimation() );

		if(GlobalObjects.battleRelatedData.battleType == BattleRelatedData.BattleType.Mission){
			audioController.StopCurrentBGM(true);
			audioController.PlayMySE(NewAudioController.SE.Victory);
		}
	}

	IEnumerator WinAnimation () {
		// Resets the question index so the next battle starts from its first question.
		GlobalObjects. battleRelatedData.nowQuestionIndex = 0;

		//Show Win Icon
		Instantiate (winPrefab);
		yield return new WaitForSeconds (2.0f);

		//===刪除前幾隻怪===
		int count = enemyParent.transform.childCount;
		// Destroys only enemies whose battle ID is below the current index and keeps those of the
		// current and later battles.
		for (int i = count - 1; i >= 0; i--) {
			Transform trs = enemyParent.transform.GetChild (i);
			if (trs.GetComponent<NewbieBattleEnemyItem> () != null && 
				trs.GetComponent<NewbieBattleEnemyItem> ().GetBattleID () < GlobalObjects.battleRelatedData.nowBattleIndex) {
				
				GameObject.Destroy (trs.gameObject);
			}
		}
		//==============
		if (GlobalObjects.battleRelatedData.nowBattleIndex == 1) {
			NewbieBattleTipsController.ShowBattleWinTip (delegate {
				NewbieBattleTipsController.CloseOwlDialog ();
				fsm.Fsm.Event ("AnimationFinished");
			});
		} else {			
			fsm.Fsm.Event ("AnimationFinished");
		} 
	}

	void BattleLose () {
		// The retire button stays disabled until OnContBuyComplete enables it again.
		NewbieRetireButtonController.SetClickable (false);
		NewbieMissionLogController.AddLog("=========任務失敗=========\n", true);

		GlobalObjects.SaveMissionData ();//newbie flow no need to continue task
		StartCoroutine( LoseAnimation() );
	}

	IEnumerator LoseAnimation () {
		tmpBGM = audioController.GetNowPlayingBGM();
		tmpBGMTime = audioController.GetBGMTime();
		audioController.PlayMySE(NewAudioController.SE.GameOver);
		loseObject = GameObject.Instantiate (losePrefab) as GameObject;
		// The banner stays up for 3 s before the FSM is told the animation is done.
		yield return new WaitForSeconds (3.0f);
		fsm.Fsm.Event ("AnimationFinished");
	}

	/// <summary>
	/// Only DoubleCheckIfRetire uses this local dialog; CheckIfContinue uses the one on
	/// MAComponent. The copy is parented under "UI Root" and starts squashed to 0.01 on y and z.
	/// </summary>
	void ShowConfirmDialog(string title, string message, string positiveMessage, string negativeMessage, DialogControl.DialogDelegate positiveCallback = null, DialogControl.DialogDelegate negativeCallback = null){
		GameObject obj = Instantiate (dialogPrefab);
		obj.transform.parent = GameObject.Find ("UI Root").transform;
		obj.transform.localPosition = dialogPrefab.transform.localPosition;
		obj.transform.localScale = new Vector3 (1, 0.01f, 0.01f);
		obj.SetActive(true);
		DialogControl dc = obj.GetComponent<DialogControl> ();
		dc.InitConfirmDialog (title, message, positiveMessage, negativeMessage, positiveCallback, negativeCallback);
	}

	void CheckIfContinue () {
		// Any positive crystal count takes the paid-continue branch.
		if(GlobalObjects.GetPlayer().crystal > 0){			//True
			this.GetComponent<MAComponent>().ShowConfirmDialog("繼續接關", "消耗10瓶聖水，可繼續作戰\n(現有" + GlobalObjects. GetPlayer().crystal + "瓶聖水)。", "確定", "取消", 
			delegate{
			// A success reply goes to OnContBuyComplete and a failure to OnContBuyError.
			ContBuyAPI api = new ContBuyAPI(GlobalObjects.GetSessionKey(), -1);
			api.SetCallBack(OnContBuyComplete, OnContBuyError);
			api.Start();
			},
			delegate{
			DoubleCheckIfRetire();
			});
		} else {															//False
			this.GetComponent<MAComponent>().ShowConfirmDialog("繼續接關", "聖水不足：需要聖水10瓶，現有聖水0瓶，前往商店購買聖水？", "購買聖水", "取消",
			delegate{
			// This only opens the shop. The dialog returns when the panel is closed or when
			// OnShopBuyComplete is called.
			shopPanel.SetActive(true);
			},
			delegate{
			DoubleCheckIfRetire();
			});
		}
	}

	void OnShopPanelESCClick(GameObject go){
		shopPanel.SetActive(false);
		this.OnShopBuyComplete ();
	}
	public void OnShopBuyComplete(){
		CheckIfContinue ();
	}

	void DoubleCheckIfRetire () {
		string strItemBonus = string.Empty;
		// More than five reward cards add eight newlines and one to five add four, so three cards
		// get four. With none, a no-loot line is shown. The gold line is appended in every case.
		if(GlobalObjects. battleRelatedData.rewardCardIDs.Count > 5){
			strItemBonus = "\n\n\n\n\n\n\n\n";
		}else if(GlobalObjects. battleRelatedData.rewardCardIDs.Count > 0){
			strItemBonus = "\n\n\n\n";
		}else{
			strItemBonus = "\n\n還沒有戰利品\n";
		}

		strItemBonus += "\n獲得金錢：" + GlobalObjects. battleRelatedData.showGetGold;

		// Confirming sends "False" to the FSM. Cancelling reopens CheckIfContinue, so the two
		// dialogs alternate until one path is chosen.
		ShowConfirmDialog("放棄任務", "放棄的話辛苦打來的所有戰利品都會消失！確定要放棄嗎？\n\n" + "你的戰利品：" + strItemBonus, "放棄任務", "取消", 
		delegate{
		fsm.Fsm.Event ("False");
		},

		delegate{
		CheckIfContinue ();
		});
	}

	void OnContBuyComplete (APIBase api){
		NewbieRetireButtonController.SetClickable (true);
		NewbieMissionLogController.AddLog("=========花聖水復活=========\n", true);

		// Crystals come from the server reply. After "True" is sent, the BGM saved in
		// LoseAnimation resumes from its saved time.
		GlobalObjects.GetPlayer ().crystal = ((ContBuyAPI) api).GetCrystal();
		fsm.Fsm.Event ("True");
		//		MissionBGM/BossBGM
		audioController.PlayMyBGM(tmpBGM, true, false, tmpBGMTime, 0.0f, true);
	}

	/// <summary>
	/// On error the message is logged and the continue dialog opens again (not for a lost session,
	/// whose alert already leads back to the title); no FSM event is sent, so the state machine
	/// stays where it is.
	/// </summary>
	void OnContBuyError(APIBase api, int status, string message){
		LogUtil.Info(message);
		if (status != (int)APIBase.ErrorCode.InvalidSessionKey) {
			CheckIfContinue ();
		}
	}

	void MissionEnd () {
		NewbieMissionLogController.AddLog("=========放棄任務=========\n", true);
		// The log is saved before the end request is sent.
		NewbieMissionLogController.SaveLog ();
		BattleLog battleLog = new BattleLog ();
		battleLog.pos = GlobalObjects.GetNowBattleData ().pos;
		battleLog.rounds = fsm.FsmVariables.GetFsmInt ("battleRound").Value;
		GlobalObjects.battleRelatedData.missionLog.battle.Add(battleLog);

		// Missions post through MissionEndAPI and other types through TourEndAPI. Both share an
		// error handler that still runs the end animation.
		if(GlobalObjects.battleRelatedData.battleType == BattleRelatedData.BattleType.Mission){
			MissionEndAPI api = new MissionEndAPI(GlobalObjects.GetSessionKey(), GlobalObjects.battleRelatedData.missionLog);
			api.SetCallBack(OnMissionEndComplete,	OnMissionEndError);
			api.Start();
		}else{
			TourEndAPI api = new TourEndAPI(GlobalObjects.GetSessionKey(), GlobalObjects.battleRelatedData.missionLog);
			api.SetCallBack(OnTourEndComplete, OnMissionEndError);
			api.Start();
		}
	}

	void OnMissionEndComplete(APIBase api){
		// Mana and its timer are taken from the server's reply.
		GlobalObjects.GetPlayer().mp_now = ((MissionEndAPI)api).GetPlayerMp();	
		GlobalObjects.GetPlayer().mp_time = ((MissionEndAPI)api).GetPlayerMpTime();
		StartCoroutine( MissionEndAnimation() );
	}

	void OnTourEndComplete(APIBase api){
		GlobalObjects.GetPlayer().mp_now = ((TourEndAPI)api).GetPlayerMp();	
		GlobalObjects.GetPlayer().mp_time = ((TourEndAPI)api).GetPlayerMpTime();
		StartCoroutine( MissionEndAnimation() );
	}

	void OnMissionEndError(APIBase api, int status, string message){
		LogUtil.Info(message);
		// The scene is left even when the request fails.
		StartCoroutine( MissionEndAnimation() );
	}

	IEnumerator MissionEndAnimation () {
		audioController.PlayMySE( NewAudioController.SE.QuitGame);
		GlobalObjects.DeleteMissionCacheData ();

		// The battle type is read before ClearBattleData runs, and the scene choice uses this
		// saved value.
		bool isMission = GlobalObjects.battleRelatedData.battleType == BattleRelatedData.BattleType.Mission;

		GlobalObjects.ClearBattleData ();
		
		// Waits for the duration TransitionStart returns before changing scenes.
		yield return new WaitForSeconds( TransitionMaskController.TransitionStart() );
		if(isMission){
			// The tutorial's mission comes before any account exists; the title starts it again.
			Common.BackToTitleScene();
		}else{
			//tournament
			CommonObjectsController.LoadScene("Tournament");
		}
	}

	void ReviveSpirit () {
		// Removes the lose banner created in LoseAnimation.
		Destroy (loseObject);
	}

	void IsHelperExist () {
		// "True" is sent when a helper is still available.
		if(GlobalObjects. battleRelatedData. helper != null){
			fsm.Fsm.Event ("True");
		}else{
			fsm.Fsm.Event ("False");
		}
	}

	void IsMission () {
		if(GlobalObjects.battleRelatedData.battleType == BattleRelatedData.BattleType.Mission){
			fsm.Fsm.Event ("True");
		}else{
			fsm.Fsm.Event ("False");
		}
	}

	void IsCompetitorAnimationEnd(){
		// Only tournaments wait here; for other types no event is sent.
		if (GlobalObjects.battleRelatedData.battleType == BattleRelatedData.BattleType.Tournament) {
			CompetitorController control = FindObjectOfType<CompetitorController> ();
			StartCoroutine (WaitCompetitorAnimation (control));
		}
		//else do nothing
	}

	IEnumerator WaitCompetitorAnimation(CompetitorController controller){
		// Polls every 0.5 s and sends "AnimationFinished" once the leave animation is complete.
		while (!controller.isLeaveAnimationComplete()) {
			yield return new WaitForSeconds (0.5f);
		}

		fsm.Fsm.Event ("AnimationFinished");
		yield return null;
	}

	void HelperReplace () {
		TransitionMaskController.TransitionHoldTransparent();
		LogUtil.Info ("HelperReplace");
		NewBattleSpiritItem[] battleSpiritItems = FindObjectsOfType<NewBattleSpiritItem> ();
		foreach(NewBattleSpiritItem  item in battleSpiritItems){
			// The helper is cleared after the first replacement, so at most one fallen spirit is
			// replaced and any others stay down.
			if(GlobalObjects.battleRelatedData.helper != null && item.GetNowHP () <= 0){
				BattleSpirit helperSpirit = new BattleSpirit(GlobalObjects.battleRelatedData.helper.leader);
				item.Init(helperSpirit, -1);
				LogUtil.Info ("HelperSpiritID : " + helperSpirit.id);
				GlobalObjects.battleRelatedData.helper = null;

				//==================
				NewbieMissionLogController.AddLog("=========助戰好友加入=========\n", true);
				// The card number shown is one more than the spirit ID.
				NewbieMissionLogController.AddLog("卡牌" + (item.GetSpiritID()+1) + "：" + helperSpirit.name + "\n", false);
				NewbieMissionLogController.AddLog("ID：" + helperSpirit.id+"\n", false);
				NewbieMissionLogController.AddLog("血量：" + helperSpirit.current_hp+"\n", false);
				NewbieMissionLogController.AddLog("攻擊力：" + helperSpirit.atk_now+"\n", false);
				if(helperSpirit.ans_skill != null){
					NewbieMissionLogController.AddLog("快答技能：" + helperSpirit.ans_skill.descr+"\n", false);
				}else{
					NewbieMissionLogController.AddLog("快答技能：無"+"\n", false);
				}
				if(helperSpirit.spe_skill != null){
					NewbieMissionLogController.AddLog("特殊技能：" + helperSpirit.spe_skill.descr+"\n", false);
				}else{
					NewbieMissionLogController.AddLog("特殊技能：無"+"\n", false);
				}
				NewbieMissionLogController.AddLog("---\n", false);
				//==================
			}
		}
	}

	void HelperReplaceFinished () {
		// Removes the transition mask that HelperReplace started.
		TransitionMaskController.DestroyMe();
	}

	public static string GetNowState () {
		// Reads through the static fsm, so it works without an instance once Start has run.
		return fsm.Fsm.ActiveStateName;
	}
}

/*
 * Runs the mission or tournament battle scene from the global battle data, stepping through setup,
 * scene loading, question top-up, sprite download, card creation and completion. Its private steps
 * hand results to the attached PlayMaker FSM by setting FSM variables and by sending events such
 * as SceneInitFinish, QuestionCheckFinished, DownloadFinished and True or False that move it on.
 * Mission and tournament modes share most steps but read battles, questions and scene settings
 * from missionData or tournamentData respectively. The current question, its type and the enemy
 * items are static, so they are shared by all instances and reachable as MissionCore members.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class MissionCore : MonoBehaviour
{
    public GameObject spiritPrefab;
    public GameObject cardsParent;
    public GameObject enemyPrefabs;
    public GameObject enemyParent;
    public UILabel getCardLabel;
    public UILabel getGoldLabel;
    public GameObject missionCompletePrefab;
    public UILabel missionNameLabel;
    public UILabel stageNameLabel;
    public GameObject topPanel;
    static Question nowQuestion = null;
    static Spirit.Type nowQuestionType;
    /// <summary>
    /// Rebuilt by DownloadNeededSprite, with one item for every enemy in the current and later
    /// battles.
    /// </summary>
    public static List<NewBattleEnemyItem> enemyItemList;


    private PlayMakerFSM fsm;
    /// <summary>
    /// Count of sprite downloads still awaited; OnSpriteDownload sends DownloadFinished when it
    /// reaches zero.
    /// </summary>
    private int downloadSpriteFlag;
    private NewAudioController audioController;
    private Camera mainCamera;
    private TimeSwitch timeSwitch;
    private int sceneID;

    public static void SetNowQuestionType(Spirit.Type type)
    {
        nowQuestionType = type;
    }


    public static void SetNowQuestion(Question question)
    {
        nowQuestion = question;
    }


    public static Question GetNowQuestion()
    {
        return nowQuestion;
    }


    public static Spirit.Type GetNowQuestionType()
    {
        return nowQuestionType;
    }


    private void FSMInit()
    {
        this.fsm = this.GetComponent<PlayMakerFSM>();
        // isLogin is true whenever global battle data exists; the later steps read that data
        // without null checks.
        this.fsm.FsmVariables.GetFsmBool("isLogin").Value = (GlobalObjects.battleRelatedData != null);
    }


    private void MissionInit()
    {
        BattleRelatedData data = GlobalObjects.battleRelatedData;
        if (data.stageName != null)
        {
            this.stageNameLabel.text = data.stageName;
        }
        if (data.missionName != null)
        {
            this.missionNameLabel.text = data.missionName;
        }
        LogUtil.Info("isExploring : " + data.isExploring);
        // spiritCount and isBattle are set for both modes; isBattle is true only when the current
        // battle is a regular one.
        this.fsm.FsmVariables.GetFsmInt("spiritCount").Value = data.battleSpirits.Count;
        this.fsm.FsmVariables.GetFsmBool("isBattle").Value = (GlobalObjects.GetNowBattleData().type == BattleData.Type.RegularBattle);
        int battleCount = 0;
        int nowBattleCount = 0;
        Vector3 cameraStartPos;
        if (data.battleType == BattleRelatedData.BattleType.Mission)
        {
            this.fsm.FsmVariables.GetFsmBool("isWalking").Value = data.isExploring;
            // Counts regular battles and how many of them come before nowBattleIndex; with battles
            // Regular, Ordering, Regular, Regular and nowBattleIndex 2, this gives battleCount 3
            // and nowBattleCount 1.
            for (int i = 0; i < data.missionData.battle.Count; i++)
            {
                if (data.missionData.battle[i].type == BattleData.Type.RegularBattle)
                {
                    battleCount++;
                    if (i < data.nowBattleIndex)
                    {
                        nowBattleCount++;
                    }
                }
            }
            this.fsm.FsmVariables.GetFsmInt("encountAll").Value = data.missionData.battle.Count;
            // The camera's start z drops 10 per remaining encounter and is 10 lower while
            // exploring: 4 encounters with nowBattleIndex 1 leave 3, giving z 50 when exploring
            // and 60 otherwise.
            int remainingBattles = data.missionData.battle.Count - data.nowBattleIndex;
            if (data.isExploring)
            {
                cameraStartPos = new Vector3(0f, 0f, (float)(80 - remainingBattles * 10));
            }
            else
            {
                cameraStartPos = new Vector3(0f, 0f, (float)(90 - remainingBattles * 10));
            }
        }
        else
        {
            // On the tournament path, the record list is created if missing, the top panel hidden
            // and walking turned off; a single encounter is reported whatever the battle count,
            // and the camera starts at the origin.
            if (data.missionLog.record == null)
            {
                data.missionLog.record = new List<List<List<float>>>();
            }
            this.topPanel.SetActive(false);
            this.fsm.FsmVariables.GetFsmBool("isWalking").Value = false;
            for (int i = 0; i < data.tournamentData.battle.Count; i++)
            {
                if (data.tournamentData.battle[i].type == BattleData.Type.RegularBattle)
                {
                    battleCount++;
                    if (i < data.nowBattleIndex)
                    {
                        nowBattleCount++;
                    }
                }
            }
            this.fsm.FsmVariables.GetFsmInt("encountAll").Value = 1;
            cameraStartPos = Vector3.zero;
        }
        // encountConut receives the raw battle index, ordering battles included, while
        // nowBattleCount counts only regular ones.
        this.fsm.FsmVariables.GetFsmInt("encountConut").Value = data.nowBattleIndex;
        LogUtil.Info("encountConut : " + this.fsm.FsmVariables.GetFsmInt("encountConut").Value);
        this.fsm.FsmVariables.GetFsmInt("battleCount").Value = battleCount;
        this.fsm.FsmVariables.GetFsmInt("nowBattleCount").Value = nowBattleCount;
        this.fsm.FsmVariables.GetFsmVector3("cameraStartPos").Value = cameraStartPos;
        GlobalObjects.SaveMissionData();
    }


    private void SceneInit()
    {
        GameObject cameraObject = GameObject.Find("Main Camera");
        if (cameraObject != null)
        {
            this.mainCamera = cameraObject.GetComponent<Camera>();
        }
        DownloadFileComponent downloadFileComponent = new DownloadFileComponent();
        // The default of 1 is overwritten in both branches; the ID selects the bundle here and the
        // skybox name in InstantiateScene.
        this.sceneID = 1;
        if (GlobalObjects.battleRelatedData.battleType == BattleRelatedData.BattleType.Mission)
        {
            LogUtil.Info("Scene: " + GlobalObjects.battleRelatedData.missionData.setting.scene);
            this.sceneID = GlobalObjects.battleRelatedData.missionData.setting.scene;
        }
        else
        {
            this.sceneID = GlobalObjects.battleRelatedData.tournamentData.setting.scene;
        }
        // The download hands the bundle to InstantiateScene, which sends SceneInitFinish to the
        // FSM when done.
        downloadFileComponent.DownloadBattleSceneBundle(null, this.sceneID, this.InstantiateScene, null);
    }


    private void InstantiateScene(AssetBundle bundle)
    {
        UnityEngine.Object[] assets = bundle.LoadAllAssets();
        // Scene ID 3 gives battle_03_skybox; the 00 format pads the ID to two digits.
        string skyboxName = string.Format("battle_{0:00}_skybox", this.sceneID);
        foreach (UnityEngine.Object asset in assets)
        {
            // Every asset whose name contains sceneBattle is instantiated; outside missions each
            // one is moved to (0, -7, 17) and tilted -13 degrees about x.
            if (asset.name.Contains("sceneBattle"))
            {
                GameObject sceneObject = UnityEngine.Object.Instantiate(asset) as GameObject;
                if (GlobalObjects.battleRelatedData.battleType != BattleRelatedData.BattleType.Mission)
                {
                    sceneObject.transform.position = new Vector3(0f, -7f, 17f);
                    sceneObject.transform.rotation = Quaternion.Euler(new Vector3(-13f, 0f, 0f));
                }
            }
            else if (asset.name == skyboxName && this.mainCamera != null)
            {
                // The skybox material is applied only when the main camera was found and carries a
                // Skybox component.
                Skybox skybox = this.mainCamera.GetComponent<Skybox>();
                if (skybox != null)
                {
                    skybox.material = asset as Material;
                }
            }
        }
        // Unload(false) frees the bundle but keeps the instantiated scene and the assigned
        // material.
        bundle.Unload(false);
        this.fsm.SendEvent("SceneInitFinish");
    }


    private void Start()
    {
        // The timer starts here and ShowScene waits on it before ending the transition held on the
        // next line.
        this.timeSwitch = new TimeSwitch();
        this.timeSwitch.StartOnce(3f);
        TransitionMaskController.TransitionHold(true);
        this.audioController = this.GetComponent<MAComponent>().GetNewAudioController();
    }


    private void ShowScene()
    {
        BattleRelatedData data = GlobalObjects.battleRelatedData;
        // Writes the mission name and battle count, then each card's name, ID, HP, attack and the
        // descriptions of its two skills, with a fixed placeholder when a skill is missing.
        if (data.battleType == BattleRelatedData.BattleType.Mission)
        {
            MissionLogController.AddLog("任務名稱：" + data.missionName + "\n", false);
            MissionLogController.AddLog("戰鬥次數(含順序題)：" + data.missionData.battle.Count + "\n", false);
        }
        else
        {
            MissionLogController.AddLog("戰鬥次數(含順序題)：" + data.tournamentData.battle.Count + "\n", false);
        }
        MissionLogController.AddLog("我方卡牌：\n", false);
        for (int i = 0; i < data.battleSpirits.Count; i++)
        {
            BattleSpirit spirit = data.battleSpirits[i];
            MissionLogController.AddLog("卡牌" + (i + 1) + "：" + spirit.name + "\n", false);
            MissionLogController.AddLog("ID：" + spirit.id + "\n", false);
            MissionLogController.AddLog("血量：" + spirit.current_hp + "\n", false);
            MissionLogController.AddLog("攻擊力：" + spirit.atk_now + "\n", false);
            if (spirit.ans_skill != null)
            {
                MissionLogController.AddLog("快答技能：" + spirit.ans_skill.descr + "\n", false);
            }
            else
            {
                MissionLogController.AddLog("快答技能：無\n", false);
            }
            if (spirit.spe_skill != null)
            {
                MissionLogController.AddLog("特殊技能：" + spirit.spe_skill.descr + "\n", false);
            }
            else
            {
                MissionLogController.AddLog("特殊技能：無\n", false);
            }
            MissionLogController.AddLog("---\n", false);
        }
        // Only this closing line asks for a timestamp.
        MissionLogController.AddLog("=========任務開始=========\n", true);
        // Recording starts only when none is already running and the isREOn preference is true;
        // that preference defaults to false.
        if (!Everyplay.IsRecording() && PlayerPrefsX.GetBool("isREOn", false))
        {
            LogUtil.Info("Start Everyplay recording");
            Everyplay.StartRecording();
        }
        if (this.timeSwitch != null)
        {
            // Blocks in place until the timer started in Start reports arrival; if it already has,
            // nothing is waited.
            while (!this.timeSwitch.IsArrived())
            {
            }
        }
        TransitionMaskController.TransitionEnd();
        // The walk BGM plays only in missions.
        this.PlayWalkBGM();
    }


    private void PlayWalkBGM()
    {
        if (GlobalObjects.battleRelatedData.battleType == BattleRelatedData.BattleType.Mission)
        {
            this.audioController.PlayMyBGM(NewAudioController.BGM.Walk, true, true, 0f, 0f, true);
        }
    }


    private void QuestionCheck()
    {
        // Fewer than 10 questions in the active mode's pool triggers a fetch: 9 fetches more,
        // while 10 goes straight on. A battle type that is neither Mission nor Tournament also
        // goes straight on.
        if (GlobalObjects.battleRelatedData.battleType == BattleRelatedData.BattleType.Mission && GlobalObjects.battleRelatedData.missionData.question.Count < 10)
        {
            this.GetMoreQuestion();
        }
        else if (GlobalObjects.battleRelatedData.battleType == BattleRelatedData.BattleType.Tournament && GlobalObjects.battleRelatedData.tournamentData.question.Count < 10)
        {
            this.GetMoreQuestion();
        }
        else
        {
            this.fsm.Fsm.Event("QuestionCheckFinished");
        }
    }


    private void GetMoreQuestion()
    {
        // Uses the session key; the callbacks below append the results to the active mode's
        // question pool.
        QuestionMoreAPI questionMoreAPI = new QuestionMoreAPI(GlobalObjects.GetSessionKey());
        questionMoreAPI.SetCallBack(this.QuestionMoreComplete, this.QuestionMoreError);
        questionMoreAPI.Start();
    }


    private void QuestionMoreComplete(APIBase api)
    {
        if (GlobalObjects.battleRelatedData != null)
        {
            QuestionMoreAPI questionMoreAPI = (QuestionMoreAPI)api;
            if (GlobalObjects.battleRelatedData.battleType == BattleRelatedData.BattleType.Mission)
            {
                GlobalObjects.battleRelatedData.missionData.question.AddRange(questionMoreAPI.GetQuestionList());
            }
            else
            {
                GlobalObjects.battleRelatedData.tournamentData.question.AddRange(questionMoreAPI.GetQuestionList());
            }
        }
        // The FSM continues even if battle data was cleared while the request was pending. On
        // error it also continues, with the questions already held.
        this.fsm.Fsm.Event("QuestionCheckFinished");
    }


    private void QuestionMoreError(APIBase api, int status, string message)
    {
        LogUtil.Info(message);
        this.fsm.Fsm.Event("QuestionCheckFinished");
    }


    private void DownloadNeededSprite()
    {
        BattleRelatedData data = GlobalObjects.battleRelatedData;
        List<BattleData> battles = (data.battleType == BattleRelatedData.BattleType.Mission) ? data.missionData.battle : data.tournamentData.battle;

        // Expected callbacks are two per card, for the small and big sprites, plus one per enemy
        // from nowBattleIndex onward: 3 cards and remaining battles of 2 and 3 enemies give 6 + 5
        // = 11. The total is set before any download starts, so an early callback cannot bring it
        // to zero too soon.
        this.downloadSpriteFlag = data.battleSpirits.Count * 2;
        for (int battleIndex = data.nowBattleIndex; battleIndex < battles.Count; battleIndex++)
        {
            this.downloadSpriteFlag += battles[battleIndex].enemy.Count;
        }

        DownloadFileComponent downloadFileComponent = new DownloadFileComponent();
        foreach (BattleSpirit spirit in data.battleSpirits)
        {
            downloadFileComponent.DownloadMASprite(null, spirit.id, Spirit.SpriteType.Small, null, this.OnSpriteDownload);
            downloadFileComponent.DownloadMASprite(null, spirit.id, Spirit.SpriteType.Big, null, this.OnSpriteDownload);
        }

        // The static list is replaced, so items from an earlier run are no longer listed.
        MissionCore.enemyItemList = new List<NewBattleEnemyItem>();
        for (int battleIndex = data.nowBattleIndex; battleIndex < battles.Count; battleIndex++)
        {
            int enemyCount = battles[battleIndex].enemy.Count;
            for (int enemyIndex = 0; enemyIndex < enemyCount; enemyIndex++)
            {
                EnemySpirit enemy = battles[battleIndex].enemy[enemyIndex];
                NewBattleEnemyItem item = UnityEngine.Object.Instantiate<GameObject>(this.enemyPrefabs).GetComponent<NewBattleEnemyItem>();
                item.transform.parent = this.enemyParent.transform;
                // Spaces a battle's enemies 2 units apart, centred on x 0: 3 enemies sit at -2, 0
                // and 2, and 2 enemies at -1 and 1. Enemies of every remaining battle share these
                // row positions.
                item.transform.localPosition = new Vector3((float)(enemyIndex * 2 + 1 - enemyCount), -1.5f, 5f);
                item.Init(enemyIndex, battleIndex);
                // item is declared inside the loop, so each callback sets the sprite of its own
                // enemy item.
                downloadFileComponent.DownloadMASprite(null, enemy.id, Spirit.SpriteType.Middle, sprite => item.SetSprite(sprite), this.OnSpriteDownload);
                MissionCore.enemyItemList.Add(item);
            }
        }
    }


    private void OnSpriteDownload(GameObject go, float progress)
    {
        // Only callbacks whose progress truncates to 100 count; 99.9 does not.
        if ((int)progress == 100)
        {
            this.downloadSpriteFlag--;
            if (this.downloadSpriteFlag == 0)
            {
                this.fsm.Fsm.Event("DownloadFinished");
            }
        }
    }


    private void InstantiateCards()
    {
        // Each card gets its list index, following battleSpirits order.
        for (int i = 0; i < GlobalObjects.battleRelatedData.battleSpirits.Count; i++)
        {
            NewBattleSpiritItem newBattleSpiritItem = NGUITools.AddChild(this.cardsParent, this.spiritPrefab).GetComponent<NewBattleSpiritItem>();
            newBattleSpiritItem.Init(GlobalObjects.battleRelatedData.battleSpirits[i], i);
        }
    }


    private void CheckIsBattle()
    {
        // Ordering battles answer False, and every other type answers True.
        if (GlobalObjects.GetNowBattleData().type == BattleData.Type.Ordering)
        {
            this.fsm.Fsm.Event("False");
        }
        else
        {
            this.fsm.Fsm.Event("True");
        }
    }


    private void MissionComplete()
    {
        MissionLogController.AddLog("=========任務結束=========\n", true);
        MissionLogController.SaveLog();
        if (GlobalObjects.battleRelatedData.battleType == BattleRelatedData.BattleType.Mission)
        {
            // In missions, a BattleLog with pos 100 is appended to the mission log's battles
            // before the music stops and the clear sound plays.
            BattleLog log = new BattleLog
                {
                    pos = 100
                };
            GlobalObjects.battleRelatedData.missionLog.battle.Add(log);
            this.audioController.StopCurrentBGM(true);
            this.audioController.PlayMySE(NewAudioController.SE.Clear, 0f, false);
            this.StartCoroutine(this.MissionCompleteAnimation());
        }
        else
        {
            this.StartCoroutine(this.TournamentCompleteAnimation());
        }
    }


    private IEnumerator MissionCompleteAnimation()
    {
        // Shows the completion prefab for 4 seconds, then waits as long as TransitionStart returns
        // before loading BattleEnding.
        UnityEngine.Object.Instantiate<GameObject>(this.missionCompletePrefab);
        yield return new WaitForSeconds(4f);
        yield return new WaitForSeconds(TransitionMaskController.TransitionStart(false));
        Application.LoadLevel("BattleEnding");
    }


    private IEnumerator TournamentCompleteAnimation()
    {
        // Tournaments show no completion prefab; only the transition wait comes before
        // TournamentRanking loads.
        yield return new WaitForSeconds(TransitionMaskController.TransitionStart(false));
        Application.LoadLevel("TournamentRanking");
    }


    private void Update()
    {
        if (GlobalObjects.battleRelatedData != null)
        {
            // Refreshed every frame while battle data exists, shown as x followed by the count.
            this.getCardLabel.text = "x " + GlobalObjects.battleRelatedData.showGetCard.ToString();
            this.getGoldLabel.text = "x " + GlobalObjects.battleRelatedData.showGetGold.ToString();
        }
    }
}

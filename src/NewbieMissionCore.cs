/*
 * Runs the tutorial battle mission. It loads a fixed mission from built-in JSON into GlobalObjects
 * and feeds counts and a camera start position into the PlayMaker FSM on the same object. It then
 * loads the battle scene bundle, tops up the question pool, downloads card and enemy sprites, and
 * plays the completion sequence that ends in the Story scene. The private step methods report back
 * by raising FSM events such as SceneInitFinish, QuestionCheckFinished, DownloadFinished, True or
 * False, so the FSM sets their order. FSMInit must run before any step that uses fsm, and Start
 * must run before ShowScene and MissionComplete. Question state and the enemy item list are
 * static, so they are shared across instances and outlive a scene load.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NewbieMissionCore : MonoBehaviour
{
	/// <summary>
	/// Static, so the current question type is shared by every instance and survives scene loads;
	/// it is reached through SetNowQuestionType and GetNowQuestionType.
	/// </summary>
	private static Spirit.Type nowQuestionType;
	/// <summary>
	/// Rebuilt by DownloadNeededSprite with one item per enemy from the current battle onward, in
	/// battle order and then enemy order; public and static, so it can be read without a reference
	/// to this component.
	/// </summary>
	public static List<NewbieBattleEnemyItem> enemyItemList;

    /// <summary>
    /// Added under cardsParent once per battle spirit by InstantiateCards, which reads a
    /// NewbieBattleSpiritItem component from each copy.
    /// </summary>
    public GameObject spiritPrefab;
    public GameObject cardsParent;

    /// <summary>
    /// Cloned once per remaining enemy by DownloadNeededSprite, which reads a NewbieBattleEnemyItem
    /// component from each clone and parents it to enemyParent.
    /// </summary>
    public GameObject enemyPrefabs;
    public GameObject enemyParent;

    public UILabel getCardLabel;
    public UILabel getGoldLabel;

    public GameObject missionCompletePrefab;

    public UILabel missionNameLabel;
    public UILabel stageNameLabel;

    public GameObject topPanel;

    private Dictionary<string, LogoControl.UpdateObject> updateDict;

	/// <summary>
	/// Current question, shared statically like nowQuestionType; null until SetNowQuestion stores
	/// one.
	/// </summary>
	private static Question nowQuestion = null;
	/// <summary>
	/// Plain static setter and getter pairs; a stored value stays until it is overwritten, even
	/// across scene loads.
	/// </summary>
	public static void SetNowQuestionType (Spirit.Type type) {
		nowQuestionType = type;
	}

    public static void SetNowQuestion (Question question) {
        nowQuestion = question;
    }

    public static Question GetNowQuestion () {
        return nowQuestion;
    }

	public static Spirit.Type GetNowQuestionType () {
		return nowQuestionType;
	}

    /// <summary>
    /// Set by FSMInit from the PlayMakerFSM on this object; every step method below reads it or
    /// signals through it, so FSMInit has to run first.
    /// </summary>
    private PlayMakerFSM fsm;

    /// <summary>
    /// Number of sprite downloads still outstanding; DownloadNeededSprite sets it and
    /// OnSpriteDownload counts it down to zero.
    /// </summary>
    private int downloadSpriteFlag;

    private void FSMInit()
    {
        fsm = this.GetComponent<PlayMakerFSM>();
        // isLogin is true exactly when GlobalObjects.battleRelatedData already exists at the
        // moment FSMInit runs.
        fsm.FsmVariables.GetFsmBool("isLogin").Value = (GlobalObjects.battleRelatedData == null ? false : true);
    }

    /// <summary>
    /// Found by name in SceneInit; if no object named Main Camera exists it stays null and
    /// InstantiateScene skips the skybox.
    /// </summary>
    private Camera mainCamera;

	/// <summary>
	/// Taken from the MAComponent in Start; PlayWalkBGM and MissionComplete use it, so they depend
	/// on Start having run.
	/// </summary>
	NewAudioController audioController;

	/// <summary>
	/// Builds the tutorial mission without a server call: the embedded JSON holds a deck, three
	/// battle entries with their enemies, and a question list. Only its result node is handed to
	/// MissionData.
	/// </summary>
	private void InitBattleData()
	{
		string jsonStr = 
"{\"status\":0,\"result\":{\"setting\":{\"scene\":1},\"deck\":[{\"card_id\":319,\"lv\":1},{\"card_id\":347,\"lv\":1},{\"card_id\":469,\"lv\":1},{\"card_id\":154,\"lv\":1},{\"card_id\":323,\"lv\":1}],\"battle\":[{\"pos\":1,\"type\":1,\"enemy\":[{\"card_id\":\"43\",\"lv\":\"1\"}]},{\"pos\":2,\"type\":1,\"enemy\":[{\"card_id\":\"43\",\"lv\":\"1\"}, {\"card_id\":\"45\", \"lv\":\"1\"}]},{\"pos\":99,\"type\":1,\"enemy\":[{\"card_id\":\"43\",\"lv\":\"1\"},{\"card_id\":\"45\",\"lv\":\"1\"}]}],\"question\":[{\"id\":3630,\"cat\":1,\"q\":\"\\u4e0b\\u5217\\u4f55\\u8005\\u4e0d\\u662f\\u53f0\\u7063\\u65c5\\u65e5\\u68d2\\u7403\\u9078\\u624b\\uff1f\",\"a\":[\"\\u674e\\u632f\\u660c\",\"\\u738b\\u8c9e\\u6cbb\",\"\\u90ed\\u6e90\\u6cbb\",\"\\u90ed\\u6cf0\\u6e90\"],\"percent\":80},{\"id\":2132,\"cat\":4,\"q\":\"\\u8acb\\u554f\\u6b47\\u5f8c\\u8a9e\\u914d\\u5c0d\\u300c\\u95bb\\u738b\\u5ac1\\u5973\\u5152\\u300d\\u5f8c\\u63a5\\uff1f\",\"a\":[\"\\u9b3c\\u624d\\u8981\",\"\\u9580\\u7576\\u7236\\u4e0d\\u5c0d\",\"\\u9b3c\\u8fa6\\u684c\",\"\\u6c92\\u5b89\\u597d\\u5fc3\\u773c\"],\"percent\":80},{\"id\":3016,\"cat\":2,\"q\":\"\\u8acb\\u554f\\u7537\\u661f\\u300c\\u7f85\\u8c9d\\u6258\\u8c9d\\u5c3c\\u5c3c\\u300d\\u4ee5\\u4e0b\\u5217\\u54ea\\u4e00\\u90e8\\u7247\\u7372\\u5f97\\u7b2c71\\u5c46\\u5967\\u65af\\u5361\\u6700\\u4f73\\u7537\\u4e3b\\u89d2\\u734e\\uff1f\",\"a\":[\"\\u7f8e\\u9e97\\u4eba\\u751f\",\"\\u591c\\u5e02\\u4eba\\u751f\",\"\\u751f\\u4eba\\u52ff\\u9032\",\"\\u6d69\\u52ab\\u91cd\\u751f \"],\"percent\":80},{\"id\":3029,\"cat\":2,\"q\":\"\\u96fb\\u5f71\\u300c\\u9b54\\u6212\\u300d\\u4e09\\u90e8\\u66f2\\u4e2d\\u7684\\u7b2c\\u4e8c\\u96c6\\u7247\\u540d\\u70ba\\u4f55\\uff1f\",\"a\":[\"\\u96d9\\u57ce\\u5947\\u8b00\",\"\\u96d9\\u57ce\\u5947\\u6469\",\"\\u971c\\u57ce\\u5947\\u8b00\",\"\\u96d9\\u57ce\\u8d77\\u6bdb\"],\"percent\":80},{\"id\":1181,\"cat\":6,\"q\":\"\\u674e\\u5148\\u751f\\u25a1\\u25a1\\u25a1\\u25a1\\u7684\\u63a5\\u53d7\\u5c0d\\u65b9\\u7684\\u9053\\u6b49\\u3002\",\"a\":[\"\\u5fc3\\u5e73\\u6c23\\u548c\",\"\\u5fc3\\u5e73\\u5951\\u5408\",\"\\u5fc3\\u6191\\u6c23\\u548c\",\"\\u5fc3\\u8a55\\u6c23\\u548c\"],\"percent\":100},{\"id\":1741,\"cat\":5,\"q\":\"\\u4e0b\\u5217\\u54ea\\u4e00\\u9805\\u4e0d\\u662f\\u690d\\u7269\\u5728\\u65e5\\u5e38\\u751f\\u6d3b\\u4e2d\\u7684\\u61c9\\u7528\\u5462\\uff1f\",\"a\":[\"\\u505a\\u6210\\u73bb\\u7483\",\"\\u4f5c\\u70ba\\u98df\\u7269\",\"\\u88fd\\u4f5c\\u5bb6\\u5177\",\"\\u544a\\u767d\\u7528\\u54c1\"],\"percent\":80},{\"id\":3001,\"cat\":2,\"q\":\"\\u8acb\\u554f\\u7537\\u661f\\u300c\\u827e\\u8fea\\u745e\\u5fb7\\u66fc\\u300d\\u4ee5\\u4e0b\\u5217\\u54ea\\u4e00\\u90e8\\u7247\\u7372\\u5f97\\u7b2c87\\u5c46\\u5967\\u65af\\u5361\\u6700\\u4f73\\u7537\\u4e3b\\u89d2\\u734e\\uff1f\",\"a\":[\"\\u611b\\u7684\\u842c\\u7269\\u8ad6\",\"\\u611b\\u60c5\\u9650\\u6642\\u7c3d\",\"\\u8d85\\u8d8a\\u5dd4\\u5cf0\",\"\\u4e09\\u767e\\u58ef\\u58eb\"],\"percent\":80},{\"id\":1569,\"cat\":3,\"q\":\"\\u8fea\\u58eb\\u5c3c\\u52d5\\u756b\\u300c\\u82b1\\u6728\\u862d\\u300d\\u4e2d\\u7684\\u5bb6\\u65cf\\u795e\\u7378\\u300c\\u6728\\u9808\\u9f8d\\u300d\\u70ba\\u4f55\\u96a8\\u5979\\u5165\\u8ecd\\uff1f\",\"a\":[\"\\u7956\\u5148\\u9748\\u9b42\\u6307\\u6d3e\",\"\\u82b1\\u6728\\u862d\\u8981\\u6c42\",\"\\u6728\\u9808\\u9f8d\\u4e3b\\u52d5\\u8acb\\u7e93\",\"\\u8ecd\\u65b9\\u4e0b\\u4ee4\\u9700\\u5e36\\u5bf5\\u7269\"],\"percent\":80},{\"id\":620,\"cat\":3,\"q\":\"\\u52d5\\u756b\\u300c\\u6599\\u7406\\u9f20\\u738b\\u300d\\u4e2d\\u6587\\u7248\\u4e3b\\u89d2\\u96f7\\u7c73\\u662f\\u7531\\u54ea\\u4e00\\u4f4d\\u85dd\\u4eba\\u5e55\\u5f8c\\u914d\\u97f3\\uff1f\",\"a\":[\"\\u66fe\\u570b\\u57ce\",\"\\u5f35\\u68df\\u6a11\",\"\\u912d\\u4e2d\\u57fa\",\"\\u8a31\\u5091\\u8f1d\"],\"percent\":50},{\"id\":58,\"cat\":1,\"q\":\"\\u54ea\\u4f4d\\u6b66\\u8853\\u5bb6\\u628a\\u8ff7\\u8e64\\u62f3\\u767c\\u63da\\u5149\\u5927\\uff1f\",\"a\":[\"\\u970d\\u5143\\u7532\",\"\\u5f35\\u9577\\u8208\",\"\\u674e\\u5b58\\u7fa9\",\"\\u8463\\u6d77\\u5ddd\"],\"percent\":100},{\"id\":817,\"cat\":4,\"q\":\"\\u570b\\u5bb6\\u5143\\u9996\\u63a1\\u4e09\\u4ee3\\u4e16\\u8972\\u5236\\u7684\\u5171\\u7522\\u570b\\u5bb6\\u662f\\uff1f\",\"a\":[\"\\u671d\\u9bae\\u6c11\\u4e3b\\u4e3b\\u7fa9\\u4eba\\u6c11\\u5171\\u548c\\u570b\",\"\\u53e4\\u5df4\\u5171\\u548c\\u570b\",\"\\u5bee\\u4eba\\u6c11\\u6c11\\u4e3b\\u5171\\u548c\\u570b\",\"\\u8d8a\\u5357\\u793e\\u6703\\u4e3b\\u7fa9\\u5171\\u548c\\u570b\"],\"percent\":80},{\"id\":3271,\"cat\":2,\"q\":\"\\u4e0b\\u5217\\u4f55\\u8005\\u4e0d\\u662f\\u53f0\\u7063\\u7684\\u4e3b\\u984c\\u6a02\\u5712\\uff1f\",\"a\":[\"\\u8fea\\u58eb\\u5c3c\\u6a02\\u5712\",\"\\u5c0f\\u4eba\\u570b\",\"\\u516d\\u798f\\u6751\",\"\\u9e97\\u5bf6\\u6a02\\u5712\"],\"percent\":80},{\"id\":3389,\"cat\":1,\"q\":\"\\u8acb\\u554f\\u53f0\\u7063\\u9996\\u4f4d\\u5f9e\\u5c0f\\u806f\\u76df2A\\u8df3\\u904e3A\\u76f4\\u5347\\u7f8e\\u570b\\u8077\\u68d2\\u5927\\u806f\\u76df\\u7684\\u7403\\u54e1\\u662f\\uff1f\",\"a\":[\"\\u66f9\\u9326\\u8f1d\",\"\\u66f9\\u897f\\u5e73\",\"\\u66f9\\u683c\",\"\\u66f9\\u862d\"],\"percent\":80},{\"id\":1030,\"cat\":5,\"q\":\"\\u5f37\\u70c8\\u5927\\u9678\\u51b7\\u6c23\\u5718\\u903c\\u8fd1\\uff0c\\u4f7f\\u5f97\\u67d0\\u5730\\u5340\\u6c23\\u6eab\\u7a81\\u7136\\u964d\\u5230\\u591a\\u5c11\\u2103\\u6216\\u4ee5\\u4e0b\\u6642\\uff0c\\u6c23\\u8c61\\u5c40\\u6703\\u767c\\u5e03\\u300c\\u4f4e\\u6eab\\u7279\\u5831\\u300d\\uff1f\",\"a\":[\"10\\u2103\",\"20\\u2103\",\"15\\u2103\",\"5\\u2103\"],\"percent\":80},{\"id\":2448,\"cat\":4,\"q\":\"one\\u624b\\u6a5f\\u662f\\u54ea\\u4e00\\u5bb6\\u516c\\u53f8\\u7684\\u7522\\u54c1\\uff1f\",\"a\":[\"HTC\",\"apple\",\"\\u5c0f\\u7c73\",\"\\u4e09\\u661f\"],\"percent\":80},{\"id\":2210,\"cat\":4,\"q\":\"\\u8acb\\u554f\\u53f0\\u7063\\u7684\\u9996\\u90fd\\u662f\\u54ea\\u88e1\\uff1f\",\"a\":[\"\\u53f0\\u5317\",\"\\u9ad8\\u96c4\",\"\\u53f0\\u4e2d\",\"\\u7389\\u5c71\"],\"percent\":80},{\"id\":1161,\"cat\":6,\"q\":\"\\u300c\\u6c5f\\u6771\\u5c0f\\u9738\\u738b\\u300d\\u662f\\u8ab0\\u7684\\u7a31\\u865f\\uff1f\",\"a\":[\"\\u5b6b\\u7b56\",\"\\u5b6b\\u5805\",\"\\u5b6b\\u79d1\",\"\\u5b6b\\u8d8a\"],\"percent\":50},{\"id\":2706,\"cat\":6,\"q\":\"\\u8acb\\u554f\\u91d1\\u5eb8\\u5c0f\\u8aaa\\u300c\\u78a7\\u8840\\u528d\\u300d\\u7576\\u4e2d\\u7684\\u78a7\\u8840\\u528d\\u5176\\u5be6\\u5c31\\u662f\\u54ea\\u4e00\\u628a\\u528d\\uff1f\",\"a\":[\"\\u91d1\\u86c7\\u528d\",\"\\u8ed2\\u8f45\\u528d\",\"\\u501a\\u5929\\u528d\",\"\\u7384\\u9435\\u528d\"],\"percent\":80},{\"id\":1496,\"cat\":3,\"q\":\"\\u65e5\\u672c\\u8f15\\u5c0f\\u8aaa\\u300c\\u5200\\u528d\\u795e\\u57df\\u300d\\u7576\\u4e2d\\u7684\\u4e3b\\u89d2\\u6850\\u4eba\\u525b\\u958b\\u59cb\\u88ab\\u56f0\\u5728\\u54ea\\u4e00\\u6b3e\\u904a\\u6232\\u88e1\\uff1f\",\"a\":[\"SAO\",\"WOW\",\"LOL\",\"CS\"],\"percent\":80},{\"id\":1178,\"cat\":6,\"q\":\"他說話□□□□，很快能抓到重點。\",\"a\":[\"言之有物\",\"言之有悟\",\"原汁有物\",\"言之有誤\"],\"percent\":80},{\"id\":20,\"cat\":1,\"q\":\"那一種球類需要用球拍？\",\"a\":[\"羽毛球\",\"起毛球\",\"躲避球\",\"花式撞球\"],\"percent\":80},{\"id\":2813,\"cat\":6,\"q\":\"\\u8461\\u8404\\u7259\\u6587\\u300c\\u798f\\u723e\\u6469\\u6c99\\u300d\\u662f\\u6307\\u4ec0\\u9ebc\\uff1f\",\"a\":[\"\\u7f8e\\u9e97\",\"\\u897f\\u6d0b\\u540d\\u5075\\u63a2\",\"\\u9b0d\\u9b1a\\u5f35\\u6ef7\\u8089\\u98ef\",\"\\u4e00\\u7a2e\\u6d77\\u6c99\"],\"percent\":80}]},\"message\":null}";
		SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(jsonStr);

        MissionData missionData = new MissionData(json["result"]);

		// The mission record is fixed to id, stage and city 1, and isNewbieMission is set before
		// SetMissionData stores the data together with that record.
		Mission mission = new Mission();
        mission.id = 1;
        mission.stage = 1;
        mission.city = 1;
        missionData.isNewbieMission = true;
        GlobalObjects.SetMissionData(missionData, mission, null, false);

        // Back is disabled for the whole tutorial. The completion callback turns it back on before
        // leaving.
        Singleton<AndroidBackManager>.Instance.IsBackClickable = false;
	}

    /// <summary>
    /// Loads the tutorial data and copies values derived from battleRelatedData into FSM variables,
    /// then saves the mission data; it needs fsm from FSMInit, and InitBattleData must fill
    /// battleRelatedData before the reads below.
    /// </summary>
    private void MissionInit()
    {
        InitBattleData();

        stageNameLabel.text = "新手教學";
        missionNameLabel.text = "第一次戰鬥就上手";

        LogUtil.Info("isExploring : " + GlobalObjects.battleRelatedData.isExploring);
        fsm.FsmVariables.GetFsmInt("spiritCount").Value = GlobalObjects.battleRelatedData.battleSpirits.Count;
        // isBattle is true only when the current battle entry is a RegularBattle.
        fsm.FsmVariables.GetFsmBool("isBattle").Value = (GlobalObjects.GetNowBattleData().type == BattleData.Type.RegularBattle ? true : false);;

		// battleCount counts RegularBattle entries across the whole mission; nowBattleCount counts
		// only those before nowBattleIndex. For example, three regular entries with nowBattleIndex
		// 1 leave them at 3 and 1.
		int battleCount = 0;
		int nowBattleCount = 0;
        fsm.FsmVariables.GetFsmBool("isWalking").Value = GlobalObjects.battleRelatedData.isExploring;
        for (int i = 0; i < GlobalObjects.battleRelatedData.missionData.battle.Count; i++)
        {
            if (GlobalObjects.battleRelatedData.missionData.battle[i].type == BattleData.Type.RegularBattle)
            {
                battleCount += 1;

                if (i < GlobalObjects.battleRelatedData.nowBattleIndex)
                {
                    nowBattleCount += 1;
                }
            }
        }

        // encountAll counts every battle entry regardless of type, unlike battleCount.
        fsm.FsmVariables.GetFsmInt("encountAll").Value = GlobalObjects.battleRelatedData.missionData.battle.Count;

        Vector3 cameraStartPos;

        // The camera z starts from a base of 80 while exploring, or 90 otherwise, and moves back
        // 10 units per entry not yet reached. Three entries with nowBattleIndex 0 give z 50 while
        // exploring and 60 otherwise; each step of nowBattleIndex moves it 10 forward.
        if (GlobalObjects.battleRelatedData.isExploring)
        {
            cameraStartPos = new Vector3(0, 0, 80 - (((GlobalObjects.battleRelatedData.missionData.battle.Count - GlobalObjects.battleRelatedData.nowBattleIndex) * 10)));
        }
        else
        {
            cameraStartPos = new Vector3(0, 0, 90 - (((GlobalObjects.battleRelatedData.missionData.battle.Count - GlobalObjects.battleRelatedData.nowBattleIndex) * 10)));
        }

        // encountConut gets the raw index of the current entry, which counts entries of every
        // type.
        fsm.FsmVariables.GetFsmInt("encountConut").Value = GlobalObjects.battleRelatedData.nowBattleIndex;
        LogUtil.Info("encountConut : " + fsm.FsmVariables.GetFsmInt("encountConut").Value);

        fsm.FsmVariables.GetFsmInt("battleCount").Value = battleCount;
        fsm.FsmVariables.GetFsmInt("nowBattleCount").Value = nowBattleCount;

        fsm.FsmVariables.GetFsmVector3("cameraStartPos").Value = cameraStartPos;
        
        // Saves the mission data that InitBattleData stored through SetMissionData, after the FSM
        // variables above have been set.
        GlobalObjects.SaveMissionData();
    }

    /// <summary>
    /// Caches the camera before the bundle request, so it is ready when InstantiateScene runs as
    /// the download callback for scene 1.
    /// </summary>
    private void SceneInit()
    {
        GameObject mainCameraGO = GameObject.Find("Main Camera");
        if (mainCameraGO != null)
        {
            mainCamera = mainCameraGO.GetComponent<Camera>();
        }

        DownloadFileComponent component = new DownloadFileComponent();
        int sceneID = 1;
        component.DownloadBattleSceneBundle(null, sceneID, InstantiateScene);
    }

    /// <summary>
    /// Walks the bundle's assets in array order. The first asset whose name contains sceneBattle is
    /// instantiated and ends the scan, so the skybox material is applied only if that asset appears
    /// earlier in the array.
    /// </summary>
    private void InstantiateScene(AssetBundle bundle)
    {
        Object[] objs = bundle.LoadAllAssets();

        for (int i = 0; i < objs.Length; i++)
        {
            if (objs[i].name.Contains("sceneBattle"))
            {
                GameObject sceneGO = GameObject.Instantiate(objs[i]) as GameObject;
                break;
            }
            else if (objs[i].name == "battle_01_skybox" && mainCamera != null)
            {
                Skybox skybox = mainCamera.GetComponent<Skybox>();
                if (skybox != null)
                {
                    skybox.material = (Material)objs[i];
                }
            }
        }

        // Unload(false) releases the bundle's own data but keeps the loaded assets, so the
        // instantiated scene and the skybox material stay usable.
        bundle.Unload(false);

        // Raised only after instantiation and unload have both finished.
        fsm.SendEvent("SceneInitFinish");
    }

    private TimeSwitch timeSwitch;
    void Start () {
        // Starts the timer that ShowScene waits on before it lifts the transition mask.
        timeSwitch = new TimeSwitch();
        timeSwitch.StartOnce(3);

        // Holds the transition mask up; ShowScene ends it after the timer arrives.
        TransitionMaskController.TransitionHold(true);

		audioController = GetComponent<MAComponent>().GetNewAudioController();
    }

    /// <summary>
    /// Writes the mission name, the battle count and each card's stats and skills to the mission
    /// log, waits for the timer from Start, then ends the transition mask and starts the walking
    /// music.
    /// </summary>
    void ShowScene()
    {
        NewbieMissionLogController.AddLog("任務名稱：" + GlobalObjects.battleRelatedData.missionName + "\n", false);
		NewbieMissionLogController.AddLog("戰鬥次數(含順序題)：" + GlobalObjects.battleRelatedData.missionData.battle.Count + "\n", false);
        NewbieMissionLogController.AddLog("我方卡牌：\n", false);
        for (int i = 0; i < GlobalObjects.battleRelatedData.battleSpirits.Count; i++)
        {
            NewbieMissionLogController.AddLog("卡牌" + (i + 1) + "：" + GlobalObjects.battleRelatedData.battleSpirits[i].name + "\n", false);
            NewbieMissionLogController.AddLog("ID：" + GlobalObjects.battleRelatedData.battleSpirits[i].id + "\n", false);
            NewbieMissionLogController.AddLog("血量：" + GlobalObjects.battleRelatedData.battleSpirits[i].current_hp + "\n", false);
            NewbieMissionLogController.AddLog("攻擊力：" + GlobalObjects.battleRelatedData.battleSpirits[i].atk_now + "\n", false);
            // A card with no ans_skill or no spe_skill gets a fixed line for that skill instead of
            // a description.
            if (GlobalObjects.battleRelatedData.battleSpirits[i].ans_skill != null)
            {
                NewbieMissionLogController.AddLog("快答技能：" + GlobalObjects.battleRelatedData.battleSpirits[i].ans_skill.descr + "\n", false);
            }
            else
            {
                NewbieMissionLogController.AddLog("快答技能：無\n", false);
            }
            if (GlobalObjects.battleRelatedData.battleSpirits[i].spe_skill != null)
            {
                NewbieMissionLogController.AddLog("特殊技能：" + GlobalObjects.battleRelatedData.battleSpirits[i].spe_skill.descr + "\n", false);
            }
            else
            {
                NewbieMissionLogController.AddLog("特殊技能：無\n", false);
            }
            NewbieMissionLogController.AddLog("---" + "\n", false);
		}

        NewbieMissionLogController.AddLog("=========任務開始=========\n", true);

        // This loop spins on the calling thread until the timer from Start reports arrival; when
        // timeSwitch is null the wait is skipped entirely.
        if (timeSwitch != null)
        {
            while (!timeSwitch.IsArrived())
            {

            }
        }

        TransitionMaskController.TransitionEnd();

        PlayWalkBGM();
    }

    private void PlayWalkBGM()
    {
        audioController.PlayMyBGM(NewAudioController.BGM.Walk);
    }

    /// <summary>
    /// Fetches more questions when the pool for the current battle type holds fewer than 10;
    /// Mission checks missionData, and Tournament checks tournamentData. Any other type, or a pool
    /// of 10 or more, goes straight to QuestionCheckFinished: 9 mission questions trigger a fetch,
    /// but 10 do not.
    /// </summary>
    private void QuestionCheck()
    {
        if (GlobalObjects.battleRelatedData.battleType == BattleRelatedData.BattleType.Mission && GlobalObjects.battleRelatedData.missionData.question.Count < 10)
        {
            GetMoreQuestion();
        }
        else if (GlobalObjects.battleRelatedData.battleType == BattleRelatedData.BattleType.Tournament && GlobalObjects.battleRelatedData.tournamentData.question.Count < 10)
        {
            GetMoreQuestion();
        }
        else
        {
            fsm.Fsm.Event("QuestionCheckFinished");
        }
    }

    /// <summary>
    /// Both callbacks end by raising QuestionCheckFinished, so the FSM moves on whether the request
    /// succeeds or fails.
    /// </summary>
    private void GetMoreQuestion()
    {
        QuestionMoreAPI api = new QuestionMoreAPI(GlobalObjects.GetSessionKey());
        api.SetCallBack(QuestionMoreComplete, QuestionMoreError);
        api.Start();
    }

    /// <summary>
    /// Appends the fetched questions to the mission pool for Mission and to the tournament pool for
    /// any other type; with no battleRelatedData the questions are dropped, but the event is still
    /// raised.
    /// </summary>
    private void QuestionMoreComplete(APIBase api)
    {
        if (GlobalObjects.battleRelatedData != null)
        {
            if (GlobalObjects.battleRelatedData.battleType == BattleRelatedData.BattleType.Mission)
            {
                GlobalObjects.battleRelatedData.missionData.question.AddRange(((QuestionMoreAPI)api).GetQuestionList());
            }
            else
            {
                GlobalObjects.battleRelatedData.tournamentData.question.AddRange(((QuestionMoreAPI)api).GetQuestionList());
            }
        }
        
        fsm.Fsm.Event("QuestionCheckFinished");
    }

    private void QuestionMoreError(APIBase api, int status, string message)
    {
        // The message is logged, and the FSM continues with the questions already held.
        LogUtil.Info(message);
        fsm.Fsm.Event("QuestionCheckFinished");
    }

    /// <summary>
    /// Counts the expected downloads first: two per player card (Small and Big) plus one Middle
    /// sprite per enemy in battles from nowBattleIndex on. With 5 cards and remaining battles of 1,
    /// 2 and 2 enemies, the counter starts at 10 + 5 = 15. The total is set before any download
    /// starts.
    /// </summary>
    private void DownloadNeededSprite()
    {
        downloadSpriteFlag = GlobalObjects.battleRelatedData.battleSpirits.Count * 2;
        for (int i = GlobalObjects.battleRelatedData.nowBattleIndex; i < GlobalObjects.battleRelatedData.missionData.battle.Count; i++)
        {
            for (int j = 0; j < GlobalObjects.battleRelatedData.missionData.battle[i].enemy.Count; j++)
            {
                downloadSpriteFlag += 1;
            }
        }
        
		DownloadFileComponent component = new DownloadFileComponent();
        for (int i = 0; i < GlobalObjects.battleRelatedData.battleSpirits.Count; i++)
        {
			BattleSpirit nowSpirit = GlobalObjects.battleRelatedData.battleSpirits[i];
			component.DownloadMASprite(null, nowSpirit.id, Spirit.SpriteType.Small, null, OnSpriteDownload);
			component.DownloadMASprite(null, nowSpirit.id, Spirit.SpriteType.Big, null, OnSpriteDownload);
        }

        // The list is replaced rather than appended to each time this runs.
        enemyItemList = new List<NewbieBattleEnemyItem>();

        for (int i = GlobalObjects.battleRelatedData.nowBattleIndex; i < GlobalObjects.battleRelatedData.missionData.battle.Count; i++)
        {
            for (int j = 0; j < GlobalObjects.battleRelatedData.missionData.battle[i].enemy.Count; j++)
            {
                EnemySpirit nowSpirit = GlobalObjects.battleRelatedData.missionData.battle[i].enemy[j];

                NewbieBattleEnemyItem missionBattleEnemyItem = GameObject.Instantiate(enemyPrefabs).GetComponent<NewbieBattleEnemyItem>();
                missionBattleEnemyItem.transform.parent = enemyParent.transform;
                // Enemies of one battle are spaced 2 units apart around x = 0 using x = 2j + 1 -
                // count: two enemies sit at -1 and 1, and a single enemy sits at 0.
                missionBattleEnemyItem.transform.localPosition = new Vector3(j * 2 + 1 - GlobalObjects.battleRelatedData.missionData.battle[i].enemy.Count , -1.5f, 5);
                // Init receives the enemy's index within its battle and the battle's index.
                missionBattleEnemyItem.Init(j, i);

                // missionBattleEnemyItem is declared inside the loop, so each delegate captures
                // its own item and sets the sprite on that item.
                component.DownloadMASprite(null, nowSpirit.id, Spirit.SpriteType.Middle, delegate(Sprite r){ missionBattleEnemyItem.SetSprite(r); }, OnSpriteDownload);
                enemyItemList.Add(missionBattleEnemyItem);
            }
        }
    }

    /// <summary>
    /// A download counts as done only when the integer part of progress is 100, and other progress
    /// reports leave the counter unchanged. DownloadFinished is raised when the counter reaches
    /// zero, which happens on the last expected completion.
    /// </summary>
    private void OnSpriteDownload(GameObject go, float progress)
    {
        if ((int)progress == 100)
        {
            downloadSpriteFlag -= 1;
            if (downloadSpriteFlag == 0)
            {
                fsm.Fsm.Event("DownloadFinished");
            }
        }
    }

    /// <summary>
    /// Adds one card item under cardsParent per battle spirit, passing the spirit and its index.
    /// </summary>
    private void InstantiateCards()
    {
        for (int i = 0; i < GlobalObjects.battleRelatedData.battleSpirits.Count; i++)
        {
            NewbieBattleSpiritItem missionBattleSpiritItem = NGUITools.AddChild(cardsParent, spiritPrefab).GetComponent<NewbieBattleSpiritItem>();
            missionBattleSpiritItem.Init(GlobalObjects.battleRelatedData.battleSpirits[i], i);
        }
    }

    /// <summary>
    /// Raises False for an Ordering entry and True for any other type, so the FSM branches on the
    /// current entry's type.
    /// </summary>
    void CheckIsBattle()
    {
        if (GlobalObjects.GetNowBattleData().type == BattleData.Type.Ordering)
        {
            fsm.Fsm.Event("False");
        }
        else
        {
            fsm.Fsm.Event("True");
        }
    }

    /// <summary>
    /// Closes and saves the log, records a battle log entry with pos 100 in missionLog, replaces
    /// the music with the clear sound effect, and starts the completion animation.
    /// </summary>
    private void MissionComplete()
    {
        NewbieMissionLogController.AddLog("=========任務結束=========\n", true);

        NewbieMissionLogController.SaveLog();

        BattleLog log = new BattleLog();
        log.pos = 100;
        GlobalObjects.battleRelatedData.missionLog.battle.Add(log);

        audioController.StopCurrentBGM(false);
        audioController.PlayMySE(NewAudioController.SE.Clear);
        StartCoroutine(MissionCompleteAnimation());
    }

    /// <summary>
    /// Shows the completion prefab, waits 4 seconds and then the duration TransitionStart returns,
    /// and shows the end tip. Its callback loads the saved flags before setting the Battle flag and
    /// saving them, re-enables Back, and loads the Story scene.
    /// </summary>
    IEnumerator MissionCompleteAnimation()
    {
        Instantiate(missionCompletePrefab);
        yield return new WaitForSeconds(4f);
        yield return new WaitForSeconds(TransitionMaskController.TransitionStart(false));
        NewbieBattleTipsController.ShowNewbieBattleEndTip(delegate(){
            NewbieBattleTipsController.CloseOwlDialog(null);
            NewbieFlagManager.LoadFlag();
            NewbieFlagManager.SetFlagOn(NewbieFlagManager.FlagType.Battle);
            NewbieFlagManager.SaveFlag();
            Singleton<AndroidBackManager>.Instance.IsBackClickable = true;
            Application.LoadLevel("Story");
        });
    }

    /// <summary>
    /// Waits for the duration TransitionStart returns, then loads the TournamentRanking scene.
    /// </summary>
    IEnumerator TournamentCompleteAnimation()
    {
        yield return new WaitForSeconds(TransitionMaskController.TransitionStart(false));
        Application.LoadLevel("TournamentRanking");
    }

    /// <summary>
    /// Refreshes the card and gold counters every frame from battleRelatedData; the labels keep
    /// their text while it is null.
    /// </summary>
    void Update ()
    {
        if (GlobalObjects.battleRelatedData != null)
        {
            getCardLabel.text = "x " + GlobalObjects.battleRelatedData.showGetCard;
            getGoldLabel.text = "x " + GlobalObjects.battleRelatedData.showGetGold;
        }
	}
}

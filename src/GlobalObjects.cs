/*
 * Static client state shared across scenes: the card table, the city, stage and mission tree,
 * level charts, the helper list, the session key, the player record and the active battle. A
 * battle starts when SetMissionData or SetTournamentData builds battleRelatedData. The battle
 * getters then index the mission or tournament data by nowBattleIndex, GetQuestion draws and
 * removes questions, CheckNeedMoreQuestion refills the pool through QuestionMoreAPI, and
 * BattleComplete advances the index and rewrites the cache. The cache is JSON text under
 * persistentDataPath/mission, and the player record is a DES-encrypted BinaryFormatter stream
 * under persistentDataPath/userdata.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Linq;
using SimpleJSON;

public class GlobalObjects
{
	//all card data
	public static List<MySpirit> allCardData;

	//current task temp data
	public static MissionCrystalData missionCrystalData = null;
	/// <summary>
	/// Set by SetMissionData, SetTournamentData or LoadMissionData and nulled by ClearBattleData.
	/// The battle getters dereference it with no null check, so it must be set before any of them
	/// run.
	/// </summary>
	public static BattleRelatedData battleRelatedData;
	public static TrainData trainData = null;
	/// <summary>
	/// Card ids this client has already seen. NewCardFilter and UpdateCollectionList mirror the
	/// list to PlayerPrefs under "Collection".
	/// </summary>
	public static List<int> collectionList = new List<int>();

	public static List<Stage> eventList;
	public static List<City> allCityData;
	private static List<int> expChart;
	private static List<int> spiritExpChart;
	private static List<int> bpChart;
	private static List<OtherPlayer> helpers;

	public static string nowScene = string.Empty;
	public static int nowCityId = 0;
	public static int nowStageId = 0;
	public static int nowMissionId = 0;
	public static TimeSpan timeOffset = TimeSpan.Zero;
	public static int giftCount = 0;
	public static int requestCount = 0;
	public static bool isShowedRequestListPopoup = false;
	public static bool isNewsShowed = false;

	//define
	public enum PlatformType
	{
		Android = 1,
		IOS = 2,
		Web = 4
	};
    public static bool isBillingSupport = false;

	//platform
	public static PlatformType platform = PlatformType.Android;
	public static string psnToken = string.Empty;

	//set helper
	public static void SetHelpers(List<OtherPlayer> helperList)
	{
		// Stores the caller's list reference itself, and GetHelperList hands back that same
		// instance, so later edits through either side are shared.
		helpers = helperList;
	}

	public static List<OtherPlayer> GetHelperList()
	{
		return helpers;
	}
	
	//for save pic url
	private static string picURL = "";
	public static string PicURL
	{
		set{
			// Each assignment also writes to PlayerPrefs, but the getter returns only the static
			// field, which nothing here reloads from PlayerPrefs. ClearGlobalData blanks the field
			// directly, so the saved copy survives a logout; the same holds for NewsURL and
			// DataURL.
			picURL = value;
			PlayerPrefs.SetString("picURL", picURL);
		}
		get{
			return picURL;
		}
	}

	//for save news URL
	private static string newsURL = "";
	public static string NewsURL
	{
		set{
			newsURL = value;
			PlayerPrefs.SetString("newsURL", newsURL);
		}
		get{
			return newsURL;
		}
	}

	//for save data URL
	private static string dataURL = "";
	public static string DataURL
	{
		set{
			dataURL = value;
			PlayerPrefs.SetString("dataURL", dataURL);
		}
		get{
			return dataURL;
		}
	}

	//for exp data
	public static void SetExpChart(JSONNode json)
	{
		// Each call replaces the chart with a new list holding one entry per JSON array element in
		// order. Index i is the value for level i, and GetLvMax is the last index.
		expChart = new List<int>();
		for (int i = 0; i < json.Count; i++) {
			expChart.Add(json[i].AsInt);
		}
	}

	//for spirit exp data
	public static void SetSpiritExpChart(JSONNode json)
	{
		// Rebuilt from scratch on each call, indexed by spirit level.
		spiritExpChart = new List<int>();
		for (int i = 0; i < json.Count; i++) {
			spiritExpChart.Add(json[i].AsInt);
		}
	}

	//for bp data
	public static void SetBpChart(JSONNode json)
	{
		// Rebuilt from scratch on each call, indexed by tour level, and also read by
		// GetTourUpNeedBp as consecutive differences.
		bpChart = new List<int>();
		for (int i = 0; i < json.Count; i++) {
			bpChart.Add(json[i].AsInt);
		}
	}

	public static int GetLvMax()
	{
		if (expChart != null){
			// The top level is the last chart index: a chart of 100 entries gives 99. A result of
			// -1 means SetExpChart has not run yet.
			return expChart.Count - 1;
		}
		return -1;
	}

	public static int GetTourLvMax()
	{
		if (bpChart != null){
			return bpChart.Count - 1;
		}
		return -1;
	}

	public static int GetLvUpExp(int lv)
	{
		// Levels at or past the max read the entry just below it. With 100 entries (max 99), lv 99
		// and lv 150 both read expChart[98], and lower levels index directly. Before the chart is
		// loaded, the max is -1 and the lookup throws.
		if (lv >= GetLvMax()){
			return expChart[GetLvMax() - 1];
		}
		return expChart[lv];
	}

	public static int GetSpiritLvUpExp(int lv)
	{
		// No clamping, so lv must lie in 0..Count-1 of the loaded chart.
		return spiritExpChart[lv];
	}

	public static int GetTourUpBp(int tour_now)
	{
		// Clamped the same way as GetLvUpExp: with a max of 9, tour 9 or higher reads bpChart[8].
		if (tour_now >= GetTourLvMax()){
			return bpChart[GetTourLvMax() - 1];
		}
		return bpChart[tour_now];
	}

	public static int GetTourUpNeedBp(int tour_now)
	{
		// The result is a difference of consecutive entries. With bpChart [10, 30, 60] the max is
		// 2: tour 0 returns 10, tour 1 returns 30-10=20, and tour 2 takes the first branch and
		// returns bpChart[2]-bpChart[1]=30.
		if (tour_now >= GetTourLvMax()){
			return bpChart[GetTourLvMax()] - bpChart[tour_now - 1];
		}
		if (tour_now == 0){
			return bpChart[tour_now];
		}
		return bpChart[tour_now] - bpChart[tour_now - 1];
	}
	/// <summary>
	/// When get new spirits, update mission clear status
	/// </summary>
	/// <param name="missionID">Mission I.</param>
	/// <param name="isClear">If set to <c>true</c> is clear.</param>
	public static void SetMissionEnable(int missionID , bool isClear)
	{
		// Scans every city for the mission id. The city that holds it gets the city, the mission's
		// stage and the mission activated, and the clear flag is stored. An id found in no city
		// changes nothing.
		for (int i = 0; i < GlobalObjects.allCityData.Count; i++) {
			City tempCity = GlobalObjects.allCityData[i];
			Mission tempMision = tempCity.FindMission(missionID);
			if (tempMision != null){
				tempCity.SetActive(true);
				tempCity.FindStage(tempMision.stage).SetActive(true);
				tempMision.SetActive(true);
				tempMision.isClear = isClear;
			}
		}
	}

	/// <summary>
	/// When the mission is cleared, we need to update stage and city clear status
	/// </summary>
	public static void UpdateMissionClear()
	{
		for (int c_i = 0; c_i < allCityData.Count; c_i++) {
			City tempCity = GlobalObjects.allCityData[c_i];
			for (int i = 0; i < tempCity.stages.Count; i++) {
				// A stage is marked clear only when each of its missions is clear, and a stage
				// with no missions is marked clear. Only stage flags are written here; the cities
				// are walked but their own flags are left as they are.
				bool isStageClear = true;
				Stage tempStage = tempCity.stages [i];
				for (int j = 0; j < tempStage.missions.Count; j++){
					if (!tempStage.missions[j].isClear){
						isStageClear = false;
						break;
					}
				}
				tempStage.isClear = isStageClear;
			}
		}
	}

	public static void SetSessionKey(string _session_key)
	{
		// Persisted to PlayerPrefs, while GetSessionKey returns the in-memory copy.
		// ClearGlobalData resets only that copy.
		session_key = _session_key;
		PlayerPrefs.SetString("session_key", session_key);
	}

	public static string GetSessionKey()
	{
		return session_key;
	}
	
	/// <summary>
	/// Sets the mission data.
	/// Set the data which is used to battle
	/// If player download the cache files , then he can continue the battle
	/// </summary>
	/// <param name="missionData">Mission data.</param>
	/// <param name="mission">Mission.</param>
	/// <param name="saveData">If set to <c>true</c> save data.</param>
	public static void SetMissionData(MissionData missionData, Mission mission, OtherPlayer helper = null, bool saveData = true)
	{
		// Replaces any previous battle state. Mission and stage names come from the city whose id
		// equals mission.city, so that city must be present in allCityData. Each deck card becomes
		// a BattleSpirit in deck order, and nowBattleIndex keeps the value the BattleRelatedData
		// constructor gives it.
		battleRelatedData = new BattleRelatedData(BattleRelatedData.BattleType.Mission);
		battleRelatedData.missionID = mission.id;
		battleRelatedData.missionData = missionData;
		battleRelatedData.missionName = GlobalObjects.allCityData.Find(c => c.id == mission.city).FindMission(mission.id).name;
		battleRelatedData.stageName = GlobalObjects.allCityData.Find(c => c.id == mission.city).FindStage(mission.stage).name;
		battleRelatedData.helper = helper;
		battleRelatedData.city_id = mission.city;
		for (int i = 0; i < battleRelatedData.missionData.deck.Count; i++) {
			BattleSpirit spirit = new BattleSpirit(battleRelatedData.missionData.deck[i]);
			battleRelatedData.battleSpirits.Add(spirit);
		}
		// Passing false skips the disk write, so any earlier cacheData.txt stays on disk until
		// BattleComplete or a later save overwrites it.
		if (saveData){
			SaveMissionData();
		}
	}


	/// <summary>
	/// Sets the tournament data.
	/// </summary>
	/// <param name="tourData">Tour data.</param>
	public static void SetTournamentData(TournamentData tourData)
	{
		// The player is inserted at index 0 of the competitor list, with the first card of the
		// deck chosen by deck_id as captain, so competitor[0] is the player and the opponents
		// follow. Unlike SetMissionData, nothing is written to disk here.
		battleRelatedData = new BattleRelatedData(BattleRelatedData.BattleType.Tournament);
		battleRelatedData.tournamentData = tourData;
		Competitor playerCompetitor = new Competitor();
		playerCompetitor.captain = GetPlayer().deckData.deckList[GetPlayer().deck_id][0].id;
		playerCompetitor.comment = GetPlayer().comment;
		playerCompetitor.id = GetPlayer().user_id;
		playerCompetitor.lv = GetPlayer().lv;
		playerCompetitor.name = GetPlayer().name;
		battleRelatedData.tournamentData.competitor.Insert(0, playerCompetitor);
		// BattleComplete sets this back to true after each finished battle.
		battleRelatedData.isExploring = false;

		for (int i = 0; i < battleRelatedData.tournamentData.deck.Count; i++) {
			BattleSpirit spirit = new BattleSpirit(battleRelatedData.tournamentData.deck[i]);
			battleRelatedData.battleSpirits.Add(spirit);
		}
	}

	public static void SetTrainData(TrainData trainData)
	{
		// A fresh empty MissionLog replaces any log the passed object carried before it becomes
		// the shared trainData.
		trainData.log = new MissionLog();
		GlobalObjects.trainData = trainData;
	}

	public static void ClearTrainData()
	{
		trainData = null;
	}

	/// <summary>
	/// Saves the mission data.
	/// </summary>
	public static void SaveMissionData()
	{
		// Creates the folder if needed, then overwrites cacheData.txt with the whole battle state
		// as JSON; LoadMissionData reads the same path. battleRelatedData must be non-null. The
		// encrypted player record is rewritten too, but only once a player object exists.
		Directory.CreateDirectory(Application.persistentDataPath + "/mission");
		File.WriteAllText(Application.persistentDataPath + "/mission/cacheData.txt", battleRelatedData.GetJsonClass().ToString());
		if (playerData != null) {
			SavePlayerDataEncrypt();
		}
	}

	/// <summary>
	/// Loads the mission data.
	/// </summary>
	/// <returns>The mission data.</returns>
	public static IEnumerator LoadMissionData () {
		WWW getwww = new WWW ("file:///" + Application.persistentDataPath + "/mission/cacheData.txt");
		yield return getwww;
		// On any read error battleRelatedData becomes null, so callers can test for null to tell
		// whether a cached battle was restored.
		if (getwww.error == null) {
			LogUtil.Info(getwww.text);
			battleRelatedData = new BattleRelatedData(JSONNode.Parse(getwww.text));
		} else {
			battleRelatedData = null;
			LogUtil.Info(getwww.error);
		}
	}

	/// <summary>
	/// Deletes the mission cache data.
	/// </summary>
	public static void DeleteMissionCacheData()
	{
		// Does nothing when the file is absent.
		if (File.Exists(Application.persistentDataPath + "/mission/cacheData.txt")) {
			File.Delete(Application.persistentDataPath + "/mission/cacheData.txt");
		}
	}

    private static byte[] encryptKey = null;
    private static byte[] encryptIv = null ;
    private static void generatorKeyIv(string password)
    {
        // The key and IV are derived once and kept in statics. Later calls reuse the first result
        // even with a different password, and nothing in this class resets the statics.
        if (encryptKey == null || encryptIv == null) {
            char[] revertPass = password.ToCharArray ();
            Array.Reverse (revertPass);
            string salt2 = new string (revertPass);
            
            byte[] salt = { 0, 0, 0, 0, 0, 0, 0, 0 };
            byte[] c = Encoding.UTF8.GetBytes (password);
            byte[] c2 = Encoding.UTF8.GetBytes (salt2);
            
            // PBKDF2 with 8 iterations. The key and the IV are taken one after the other from the
            // same stream: the first 8 bytes are the key and the next 8 are the IV, matching DES's
            // 8-byte key and block size.
            Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes (c, salt, 8);
            Rfc2898DeriveBytes pdb2 = new Rfc2898DeriveBytes (c2, salt, 8);
            
            //get key and iv
            encryptKey = pdb.GetBytes (8);
            encryptIv = pdb.GetBytes (8);
        }
    }

	/// <summary>
	/// Saves the user data.
	/// </summary>
	public static void SavePlayerDataEncrypt()
	{
        // The password is the uuid stored in PlayerPrefs, and because of the caching the first
        // derivation in the process fixes the key. The old user.dat is deleted before File.Create
        // writes a new one.
        generatorKeyIv (PlayerPrefs.GetString ("uuid", "PASSWORD_PLACEHOLDER"));
		string userdataPath = Application.persistentDataPath + "/userdata";
		if (!Directory.Exists(userdataPath)) {
			Directory.CreateDirectory(userdataPath);
		}
        ClearPlayerData ();
		string path = userdataPath + "/user.dat";
		LogUtil.Info ("Save Path: " + path);
		
		DESCryptoServiceProvider desProvider = new DESCryptoServiceProvider ();
		BinaryFormatter bf = new BinaryFormatter ();
		// The CryptoStream sits inside the file stream's using block, so it is disposed first and
		// writes its final padded block before the file closes. A SerializationException is logged
		// and rethrown, and the file keeps whatever was written before the failure.
		using (Stream fileStream = File.Create(path)){
            using (Stream stream = new CryptoStream(fileStream, desProvider.CreateEncryptor(encryptKey, encryptIv), CryptoStreamMode.Write)){
				try { 
					bf.Serialize (stream, playerData);
					LogUtil.Info ("SavePlayerData success");
				} catch (SerializationException e) {
					LogUtil.Info("Failed to serialize. Reason: " + e.Message);
					throw;
				}
			}
		}
	}
	
	/// <summary>
	/// Loads the user data.
	/// </summary>
	public static void LoadPlayerDataDecrypt()
	{
        // Decrypting only works with the key and IV used when saving. When the folder or the file
        // is missing, nothing is loaded and playerData is left unchanged.
        generatorKeyIv (PlayerPrefs.GetString ("uuid", "PASSWORD_PLACEHOLDER"));

		string userdataPath = Application.persistentDataPath + "/userdata";
		string path = userdataPath + "/user.dat";
		LogUtil.Info ("Load Path: " + path);
		
		if (Directory.Exists(userdataPath) && File.Exists(path)) {
			DESCryptoServiceProvider desProvider = new DESCryptoServiceProvider();
			BinaryFormatter bf = new BinaryFormatter ();
			MyPlayer loadData = null;
			using (Stream fileStream = File.Open(path, FileMode.Open)){
                using (Stream stream = new CryptoStream(fileStream, desProvider.CreateDecryptor(encryptKey, encryptIv), CryptoStreamMode.Read)){
                    LogUtil.Info("try to read userdata");
					try { 
						loadData = (MyPlayer)bf.Deserialize (stream); 
					} catch (SerializationException e) {
						LogUtil.Info("Failed to deserialize. Reason: " + e.Message);
						throw;
					}
				}
			}
			// SetPlayer recomputes the requirement fields and re-encrypts the record straight back
			// to the same file.
			SetPlayer (loadData);
		}
	}

	/// <summary>
	/// Clears the player data.
	/// </summary>
	public static void ClearPlayerData()
	{
		string userdataPath = Application.persistentDataPath + "/userdata";
		string path = userdataPath + "/user.dat";
		if (Directory.Exists (userdataPath) && File.Exists (path)) {
			File.Delete(path);
		}
	}

    #region Battle Process Getter
	public static BattleData GetNowBattleData()
	{
		// Mission battles come from missionData and all other types from tournamentData, both
		// indexed by nowBattleIndex. An index past the end of the list throws.
		if (battleRelatedData.battleType == BattleRelatedData.BattleType.Mission)
			return battleRelatedData.missionData.battle [battleRelatedData.nowBattleIndex];
		else
			return battleRelatedData.tournamentData.battle [battleRelatedData.nowBattleIndex];
	}
	
	public static List<BattleEnemy> GetEnemyData()
	{
		if (battleRelatedData.battleType == BattleRelatedData.BattleType.Mission) {
			// Enemy wrappers are built on the first call for the current battle and reused until
			// BattleComplete clears them, so state held in the BattleEnemy objects lasts the whole
			// battle. A battle whose enemy list is empty rebuilds that empty list on every call.
			if (battleRelatedData.battleEnemys.Count == 0) {
				List<EnemySpirit> enemys = battleRelatedData.missionData.battle [battleRelatedData.nowBattleIndex].enemy;
				for (int i = 0; i < enemys.Count; i++) {
					EnemySpirit enemy = enemys[i];
					BattleEnemy BattleEnemy = new BattleEnemy(enemy);
					battleRelatedData.battleEnemys.Add(BattleEnemy);
				}
			}
			
			return battleRelatedData.battleEnemys;
		} else {
			if (battleRelatedData.battleEnemys.Count == 0) {
				List<EnemySpirit> enemys = battleRelatedData.tournamentData.battle [battleRelatedData.nowBattleIndex].enemy;
				for (int i = 0; i < enemys.Count; i++) {
					EnemySpirit enemy = enemys[i];
					BattleEnemy BattleEnemy = new BattleEnemy(enemy);
					battleRelatedData.battleEnemys.Add(BattleEnemy);
				}
			}
			
			return battleRelatedData.battleEnemys;
		}
	}
	
	public static List<BattleSpirit> GetBattleSpiritData()
	{
		return battleRelatedData.battleSpirits;	
	}
	
	public static int GetDropItem()
	{
		if (battleRelatedData.battleType == BattleRelatedData.BattleType.Mission) {
			// Returns the drop's value, or -1 when the current battle has no drop. The drop type
			// is not returned.
			if (battleRelatedData.missionData.battle[battleRelatedData.nowBattleIndex].drop != null){
				return battleRelatedData.missionData.battle [battleRelatedData.nowBattleIndex].drop.value;
			}else{
				return -1;
			}
		} else {
			if (battleRelatedData.tournamentData.battle[battleRelatedData.nowBattleIndex].drop != null){
				return battleRelatedData.tournamentData.battle [battleRelatedData.nowBattleIndex].drop.value;
			}else{
				return -1;
			}
		}
	}
	
	/// <summary>
	/// To check if need more question
	/// </summary>
	public static void CheckNeedMoreQuestion()
	{
		if (battleRelatedData.battleType == BattleRelatedData.BattleType.Mission) {
			// A refill request starts whenever 10 or fewer questions remain. The request is
			// asynchronous, so each call made before the reply arrives starts another request, and
			// the new questions are added later by QuestionMoreComplete.
			if (battleRelatedData.missionData.question.Count <= 10) {
				GetMoreQuestion();
			}
		} else {
			if (battleRelatedData.tournamentData.question.Count <= 10) {
				GetMoreQuestion();
			}
		}
	}
	
	public static Question GetQuestion()
	{
		if (battleRelatedData.battleType == BattleRelatedData.BattleType.Mission) {
			// Random.Range with int arguments excludes the upper bound, so index lies in
			// 0..Count-1. The question is copied and then removed so it cannot be drawn again. An
			// empty pool gives index 0 and the lookup throws.
			int index = UnityEngine.Random.Range (0, battleRelatedData.missionData.question.Count);
			Question tempQ = new Question (battleRelatedData.missionData.question [index]);
			battleRelatedData.missionData.question.RemoveAt (index);
			return tempQ;
		}else{
			int index = UnityEngine.Random.Range (0, battleRelatedData.tournamentData.question.Count);
			Question tempQ = new Question (battleRelatedData.tournamentData.question [index]);
			battleRelatedData.tournamentData.question.RemoveAt (index);
			return tempQ;
		}
	}

	/// <summary>
	/// Gets the newbie battle question.
    /// Because we need to know what question will use in the first battle, so we use *id to search and remove from question list 
    /// The other steps is not need to specify any question ids.
	/// </summary>
	/// <returns>The newbie battle question.</returns>
	/// <param name="qid">Qid.</param>
	public static Question GetNewbieBattleQuestion(int qid)
	{
		// Takes the question whose id is qid, or the first one in the pool when no question
		// matches. It reads only missionData, so it works for mission battles alone, and an empty
		// pool throws on the fallback.
		Question tmpQ = battleRelatedData.missionData.question.Find(x=>x.id == qid);
		Question tempQ = null;
		if (tmpQ != null) {
			tempQ = new Question(tmpQ);
			battleRelatedData.missionData.question.Remove(tmpQ);
		} else {
			tempQ = new Question(battleRelatedData.missionData.question[0]);
			battleRelatedData.missionData.question.RemoveAt(0);
		}
		return tempQ;
	}

	/// <summary>
	/// Gets the more question.
	/// If we need more questions, use the function
	/// </summary>
	static void GetMoreQuestion()
	{
		// Sends the current session key. Results go to QuestionMoreComplete, and a failure is only
		// logged.
		QuestionMoreAPI questionMoreApi = new QuestionMoreAPI (session_key);
		questionMoreApi.SetCallBack (QuestionMoreComplete, QuestionMoreError);
		questionMoreApi.Start ();
	}

	static void QuestionMoreComplete(APIBase api)
	{
		// The battle may have been cleared while the request was in flight, in which case the
		// result is dropped. Otherwise the questions are appended to the pool that matches the
		// current battle type.
		if (battleRelatedData != null) {
			if (battleRelatedData.battleType == BattleRelatedData.BattleType.Mission) {
				battleRelatedData.missionData.question.AddRange(((QuestionMoreAPI)api).GetQuestionList());
			} else {
				battleRelatedData.tournamentData.question.AddRange(((QuestionMoreAPI)api).GetQuestionList());
			}
		}
	}

	static void QuestionMoreError(APIBase api, int status, string message)
	{
		LogUtil.Info(message);
	}

	public static void BattleComplete()
	{
		// clear enemy
		battleRelatedData.battleEnemys.Clear();
		
		// For missions the index stops at the last battle: with 3 battles it goes 0, 1, 2 and then
		// stays at 2. In the else branch the tournament index is incremented on every call, with
		// no bound.
		if (battleRelatedData.battleType == BattleRelatedData.BattleType.Mission) {
			if (battleRelatedData.nowBattleIndex < battleRelatedData.missionData.battle.Count - 1) {
				battleRelatedData.nowBattleIndex += 1;
			}
		} else {
				battleRelatedData.nowBattleIndex += 1;
		}
		
		// The cache is rewritten after each battle, so reloading it resumes from the advanced
		// index with isExploring set.
		battleRelatedData.isExploring = true;
		
		SaveMissionData();
	}

    #endregion

	/// <summary>
	/// Clears the battle data.
	/// </summary>
	public static void ClearBattleData()
	{
		battleRelatedData = null;
	}
	
	#region UserInfo
	//my player data
	private static MyPlayer playerData = null;
	
	//session key
	private static string session_key = string.Empty;
	
	/// <summary>
	/// Gets the player data.
	/// </summary>
	/// <returns>The player.</returns>
	public static MyPlayer GetPlayer(){
		// Creates an empty MyPlayer on first access, so this never returns null. After
		// ClearGlobalData the next call creates a new one, while SaveMissionData checks the
		// private field and so skips the player save until it is set.
		if (playerData == null) {
			playerData = new MyPlayer();
		}
		return playerData;
	}
	
	/// <summary>
	/// Sets the player data.
	/// </summary>
	/// <param name="myPlayer">Player data.</param>
	public static void SetPlayer(MyPlayer myPlayer){
		// Each call also writes the encrypted record to disk. A null argument throws at the first
		// update call, before anything is stored on disk.
		playerData = myPlayer;
		playerData.UpdateLvUpRequireExp();
		playerData.UpdateTourUpRequireBP();
		SavePlayerDataEncrypt();
	}
	
	/// <summary>
	/// clear the global data when user logout
	/// </summary>
	public static void ClearGlobalData()
	{
		// Logout reset: drops the battle state and cache file, and blanks the in-memory URLs,
		// player, session key and helpers. PlayerPrefs entries, user.dat, the cached key and IV,
		// and collectionList are left as they are.
		ClearBattleData ();
		DeleteMissionCacheData ();
		picURL = string.Empty;
		newsURL = string.Empty;
		playerData = null;
		session_key = string.Empty;
		helpers = null;
	}
	#endregion

	/// <summary>
	/// New card filter.
	/// </summary>
	/// <returns>The card filter.</returns>
    /// <param name="spiritIDList">before filter spirit list.</param>
    public static List<int> NewCardFilter(List<int> spiritIDList)
	{
        // if list contain spirit then remove
        {
            // Returns, in input order, the ids found neither in collectionList nor earlier in the
            // same input, and adds each one to the collection as it is found. For input [5, 7, 5,
            // 9] with a collection of [7], it returns [5, 9] and the collection becomes [7, 5, 9];
            // PlayerPrefs is rewritten after each new id.
            List<int> newCardList = new List<int>();
            for (int i = 0; i < spiritIDList.Count; i++)
            {
                bool isNewCard = true;
                for (int j = 0; j < collectionList.Count; j++)
                {
                    if (collectionList[j] == spiritIDList[i])
                    {
                        isNewCard = false;
                        break;
                    }
                }
                if (isNewCard)
                {
                    for (int j = 0; j < newCardList.Count; j++)
                    {
                        if (newCardList[j] == spiritIDList[i])
                        {
                            isNewCard = false;
                            break;
                        }
                    }
                }

                if (isNewCard)
                {
                    newCardList.Add(spiritIDList[i]);
                    collectionList.Add(spiritIDList[i]);
                    PlayerPrefsX.SetIntArray("Collection", collectionList.ToArray());
                }
            }
            return newCardList;
        }
	}

    /// <summary>
    /// if server too big then update client , and vice versa
    /// </summary>
    /// <param name="serverCollectionList"></param>
    public static void UpdateCollectionList(List<int> serverCollectionList)
    {
        // get client local data
        List<int> clientCollectionList = PlayerPrefsX.GetIntArray("Collection").ToList();
        // Only the counts are compared and the contents are not merged. A client list of 12 ids
        // beats a server list of 10, and on a tie the server list wins and is written to
        // PlayerPrefs. When the client list wins, nothing is written.
        if (clientCollectionList.Count > serverCollectionList.Count)
        {
            collectionList = clientCollectionList;
        }
        else
        {
            collectionList = serverCollectionList;
            PlayerPrefsX.SetIntArray("Collection", serverCollectionList.ToArray());
        }
    }
}

public class InvokeObject{
	public enum InvokeType{
		Friendship	= 1,
		Crystal		= 2,
		CrystalEvent= 3,
	}
	public int id;
	public InvokeType type;
	public string name;
	public string descr;
	public List<MySpirit> promoteList;
	public int expireTime;

    public void SetJsonData(SimpleJSON.JSONNode json)
    {
        // A field changes only when its key is present, and for id, type and expire_time only when
        // the value is positive. Repeated calls can therefore layer partial updates onto one
        // object.
        if (json["id"] != null && json["id"].AsInt > 0)
        {
            id = json["id"].AsInt;
        }
        if (json["type"] != null && json["type"].AsInt > 0)
        {
            type = (InvokeType)json["type"].AsInt;
        }
        if (json["name"] != null)
        {
            name = (string)json["name"];
        }
        if (json["expire_time"] != null && json["expire_time"].AsInt > 0)
        {
            // Applied after the type key, so a positive expire_time forces CrystalEvent whatever
            // type the JSON gave.
            expireTime = json["expire_time"].AsInt;
            type = InvokeType.CrystalEvent;
        }
        if (json["descr"] != null)
        {
            descr = (string)json["descr"];
        }
        if (json["promote"] != null && json["promote"].AsArray != null)
        {
            promoteList = new List<MySpirit>();
            for (int i = 0; i < json["promote"].Count; i++)
            {
                // Each promoted card is a copy of the loaded card set to ten times its rank value:
                // a rank of 3 gives level 30.
                MySpirit updateCard = new MySpirit(GlobalObjects.allCardData.Find(s => s.id == json["promote"][i].AsInt));
                updateCard.SetLv((int)updateCard.rank * 10, false);
                promoteList.Add(updateCard);
            }
        }
    }

    public DateTime GetExpireTime()
    {
        // Reads expireTime as seconds since the Unix epoch. The resulting DateTime has Unspecified
        // kind, and timeOffset is not applied.
        return new DateTime(1970, 1 ,1 ,0 , 0,0).AddSeconds(expireTime);
    }
}

public class Message{
	public DateTime messageTime;
	public int target_user_id;
	public string userName;
	public string text;
	public MySpirit showSpirit;
	public int user_id;
}


#region classes
/// <summary>
/// One battle mission's report: per-battle results, multiple-choice and ordering answers, and an
/// optional per-battle table of answer rows that the question panel fills in.
/// </summary>
[Serializable]
public class MissionLog
{
	public List<BattleLog> battle;
	public List<QuestionLog> question;
	public List<SeqQuestionLog> question_seq;
	public List<List<List<float>>> record;

	public MissionLog()
	{
		battle = new List<BattleLog>();
		question = new List<QuestionLog>();
		question_seq = new List<SeqQuestionLog>();
	}

	/// <summary>
	/// Missing sections become empty lists, except record, which stays null unless its key is
	/// present. The question panel adds a record row only when record is non-null.
	/// </summary>
	public MissionLog(JSONNode json)
	{
		battle = new List<BattleLog>();
		question = new List<QuestionLog>();
		question_seq = new List<SeqQuestionLog>();
		if (json["battle"] != null) {
			for (int i = 0; i < json["battle"].Count; i++) {
				BattleLog log = new BattleLog(json["battle"][i]);
				battle.Add(log);
			}
		}
		if (json["question"] != null) {
			for (int i = 0; i < json["question"].Count; i++) {
				QuestionLog log = new QuestionLog(json["question"][i]);
				question.Add(log);
			}
		}
		if (json["question_seq"] != null) {
			for (int i = 0; i < json["question_seq"].Count; i++) {
				SeqQuestionLog log = new SeqQuestionLog(json["question_seq"][i]);
				question_seq.Add(log);
			}
		}
		if (json["record"] != null) {
			record = new List<List<List<float>>>();
			for (int i = 0; i < json["record"].Count; i++) {
				List<List<float>> record1 = new List<List<float>>();
				for (int j = 0; j < json["record"][i].Count; j++) {
					List<float> record2 = new List<float>();
					// record nests three deep: one list per battle, one row per answered question,
					// and floats within each row. The question panel writes rows as [1 or 0,
					// time].
					for (int k = 0; k < json["record"][i][j].Count; k++){
						record2.Add(json["record"][i][j][k].AsFloat);
					}
					record1.Add(record2);
				}
				record.Add(record1);
			}
		}

	}

	public JSONClass GetJsonClass()
	{
		JSONClass json = new JSONClass();
		if (battle != null) {
			for (int i = 0; i < this.battle.Count; i++) {
				// An empty list writes no key, and the JSON constructor reads a missing key back
				// as an empty list. For record, an empty but non-null list also writes no key and
				// so reads back as null.
				json ["battle"] [-1] = this.battle [i].GetJsonClass ();
			}
		}
		if (question != null) {
			for (int i = 0; i < question.Count; i++) {
				json["question"][-1] = question[i].GetJsonClass();
			}
		}
		if (question_seq != null) {
			for (int i = 0; i < question_seq.Count; i++) {
				json ["question_seq"] [-1] = question_seq [i].GetJsonClass ();
			}
		}
		// Each level is built by appending to a scratch "data" array and then moving that array
		// out, so record serializes as plain arrays nested three deep.
		if (record != null) {
			for (int i = 0; i < record.Count; i++) {
				JSONClass record1 = new JSONClass();
				for (int j = 0; j < record[i].Count; j++) {
					JSONClass record2 = new JSONClass();
					for (int k = 0; k < record[i][j].Count; k++){
						record2 ["data"][-1].AsFloat = record [i] [j] [k];
					}
					record1 ["data"][-1] = record2["data"];
				}
				json ["record"] [-1] = record1["data"];
			}
		}

		return json;
	}
}
 
[Serializable]
public class BattleLog
{
	public int pos;
	public int rounds;
	public int drop;

	public BattleLog()
	{
	}
	
	public BattleLog(JSONNode json)
	{
		if (json ["pos"] != null) {
			this.pos = json["pos"].AsInt;
		}
		if (json ["rounds"] != null) {
			this.rounds = json["rounds"].AsInt;
		}
		if (json ["drop"] != null) {
			this.drop = json["drop"].AsInt;
		}
	}

	public JSONClass GetJsonClass()
	{
		JSONClass json = new JSONClass();
		
		json ["pos"].AsInt = this.pos;
		json ["rounds"].AsInt = this.rounds;
		json ["drop"].AsInt = this.drop;
		
		return json;
	}
}

[Serializable]
public class QuestionLog
{
	public int id;
	public float time;
	/// <summary>
	/// The question panel stores 1 plus the parsed answer digit here, or -1 when time ran out.
	/// </summary>
	public int a;
	public Catogary cat;

	public QuestionLog()
	{
	}
	
	public QuestionLog(JSONNode json)
	{
		if (json ["id"] != null) {
			this.id = json["id"].AsInt;
		}
		if (json ["time"] != null) {
			this.time = json["time"].AsFloat;
		}
		if (json ["a"] != null) {
			this.a = json["a"].AsInt;
		}
		if (json ["cat"] != null) {
			this.cat = (Catogary)json["cat"].AsInt;
		}
	}

	public JSONClass GetJsonClass()
	{
		JSONClass json = new JSONClass ();
		
		json ["id"].AsInt = this.id;
		json ["time"].AsFloat = this.time;
		json ["a"].AsInt = this.a;
		json ["cat"].AsInt = (int)this.cat;
		
		return json;
	}
}

[Serializable]
public class SeqQuestionLog
{
	public int id;
	public float time;
	/// <summary>
	/// The ordering panel appends its four FSM picks here, each plus 1, in pick order.
	/// </summary>
	public List<int> a;

	public SeqQuestionLog()
	{
		a = new List<int>();
	}
	
	public SeqQuestionLog(JSONNode json)
	{
		a = new List<int>();
		if (json ["id"] != null) {
			this.id = json["id"].AsInt;
		}
		if (json ["time"] != null) {
			this.time = json["time"].AsFloat;
		}
		if (json ["a"] != null) {
			for (int i = 0; i < json["a"].Count; i++) {
				this.a.Add(json["a"][i].AsInt);
			}
		}
	}

	public JSONClass GetJsonClass()
	{
		JSONClass json = new JSONClass ();
		
		json ["id"].AsInt = this.id;
		json ["time"].AsFloat = this.time;
		if (a != null) {
			for (int i = 0; i < a.Count; i++) {
				json ["a"] [-1].AsInt = this.a [i];
			}
		}
		
		return json;
	}
}
#endregion

[Serializable]
public class MissionData
{
	public MissionSetting setting;			// setting
	public List<MySpirit> deck;				// spirit battle list
	public List<BattleData> battle;		// battle data
	public List<Question> question;		// question list
	public bool isNewbieMission;

	/// <summary>
	/// Deck cards are looked up in allCardData the way battle enemies are, but levelled with false
	/// as the second argument. allCardData must be loaded first.
	/// </summary>
	public MissionData(JSONNode json)
	{
		deck = new List<MySpirit>();
		battle = new List<BattleData>();
		question = new List<Question>();
		if (json ["setting"] != null) {
			setting = new MissionSetting (json["setting"]);
		}
		else
		{
			setting = new MissionSetting ();
		}
		if (json ["deck"] != null) {
			for (int i = 0; i < json["deck"].Count; i++) {
				MySpirit tempSpirit = new MySpirit(GlobalObjects.allCardData.Find(c=>c.id == json["deck"][i]["card_id"].AsInt));
				tempSpirit.SetLv(json["deck"][i]["lv"].AsInt, false);
				deck.Add(tempSpirit);
			}
		}
		if (json ["battle"] != null) {
			for (int i = 0; i < json["battle"].Count; i++) {
				BattleData battleData = new BattleData(json["battle"][i]);
				battle.Add(battleData);
			}
		}
		if (json ["question"] != null) {
			for (int i = 0; i < json["question"].Count; i++) {
				Question q = new Question(json["question"][i]);
				question.Add(q);
			}
		}
		if (json ["is_newbie_mission"] != null)
        {
			isNewbieMission = json["is_newbie_mission"].AsBool;
		}
	}
	
	/// <summary>
	/// Leaves every list and the setting null, and GetJsonClass skips null members.
	/// </summary>
	public MissionData ()
	{
	}

	public JSONClass GetJsonClass()
	{
		JSONClass json = new JSONClass();
		if (setting != null) {
			json ["setting"] = this.setting.GetJsonClass();	
		}
		if (deck != null) {
			for (int i = 0; i < deck.Count; i++) {
				json ["deck"] [-1] = this.deck [i].GetJsonClass ();
			}
		}
		if (battle != null) {
			for (int i = 0; i < battle.Count; i++) {
				json ["battle"] [-1] = this.battle [i].GetJsonClass ();
			}
		}
		if (question != null) {
			for (int i = 0; i < question.Count; i++) {
				json ["question"] [-1] = this.question [i].GetJsonClass ();
			}
		}
		// Written even when false, so a round trip keeps the flag explicit.
		json ["is_newbie_mission"].AsBool = this.isNewbieMission;
		return json;
	}
}

[Serializable]
public class MissionReward
{
	/// <summary>
	/// Defaults to -1, so a reward whose JSON has no rank key stays at -1 rather than 0.
	/// </summary>
	public int rank = -1;					// rank
	public int coin;						// coin
	public int exp;							// exp
	public int bp;							// bp
	public int bpGet;						// bp get
	public int pt;							// point
	public int totalPT;						// total point
	public List<int> drop;					// drop list
	public int gift;						//spirit gift

	public MissionReward()
	{
	}
	
	public MissionReward(JSONNode json)
	{
        drop = new List<int>();
		if (json ["rank"] != null) {
			this.rank = json["rank"].AsInt;
		}
		if (json ["coin"] != null) {
			this.coin = json["coin"].AsInt;
		}
		if (json ["exp"] != null) {
			this.exp = json["exp"].AsInt;
		}
		if (json ["bp"] != null) {
			this.bp = json["bp"].AsInt;
		}
		// The JSON keys bp_get and pt_total map to bpGet and totalPT. GetJsonClass writes the same
		// names back.
		if (json ["bp_get"] != null) {
			this.bpGet = json["bp_get"].AsInt;
		}
		if (json ["pt"] != null) {
			this.pt = json["pt"].AsInt;
		}
		if (json ["pt_total"] != null) {
			this.totalPT = json["pt_total"].AsInt;
		}
		if (json ["drop"] != null) {
			for (int i = 0; i < json["drop"].Count; i++) {
				this.drop.Add(json["drop"][i].AsInt);
			}
		}
		if (json ["gift"] != null) {
			this.gift = json["gift"].AsInt;
		}
	}

	public JSONClass GetJsonClass()
	{
		JSONClass json = new JSONClass();
		
		json ["rank"].AsInt =  this.rank;
		json ["coin"].AsInt =  this.coin;
		json ["exp"].AsInt =  this.exp;
		json ["bp"].AsInt =  this.bp;
		json ["bp_get"].AsInt =  this.bpGet;
		json ["pt"].AsInt =  this.pt;
		json ["pt_total"].AsInt =  this.totalPT;
		if (drop != null) {
			for (int i = 0; i < this.drop.Count; i++) {
				json ["drop"] [-1].AsInt = this.drop [i];
			}
		}
		json ["gift"].AsInt = this.gift;
		
		return json;
	}
}

[Serializable]
public class MissionSetting
{
	public int scene;						// background image

	public MissionSetting()
	{
	}

	public MissionSetting(JSONNode json)
	{
		// Reads scene without the presence check the other parsers use. A missing key gives
		// SimpleJSON's default of 0.
		this.scene = json["scene"].AsInt;
	}

	public JSONClass GetJsonClass()
	{
		JSONClass json = new JSONClass ();

		json ["scene"].AsInt = this.scene;

		return json;
	}
}

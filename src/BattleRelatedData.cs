/*
 * Holds the state of one battle run, either a mission or a tournament, and moves it to and from
 * SimpleJSON. The JSON constructor and GetJsonClass use the same key names, so data written by
 * GetJsonClass is read back by the constructor. Nested objects such as MissionData,
 * TournamentData, MissionLog, BattleSpirit, BattleEnemy and OtherPlayer convert themselves through
 * their own GetJsonClass and JSON constructors. GetNowBattleCount and GetAllBattleNum read
 * missionData, so it must be set before either is called.
 */
using System;
using System.Collections.Generic;


using SimpleJSON;

[System.Serializable]
public class BattleRelatedData
{
    public enum BattleType
    {
        Mission,
        Tournament
    }

    /// <summary>
    /// Saved as its integer value and cast straight back on load, so reordering the enum members
    /// changes the meaning of saved data.
    /// </summary>
    public BattleType battleType;
	
	//for Mission

	public MissionData missionData;

	public string stageName = String.Empty;   

	public string missionName = String.Empty; 

	/// <summary>
	/// Stays -1 unless a positive ID is loaded or assigned.
	/// </summary>
	public int missionID = -1;

    public TournamentData tournamentData;

	/// <summary>
	/// Index into missionData.battle of the current battle; GetNowBattleCount counts up to and
	/// including it.
	/// </summary>
	public int nowBattleIndex;
	public int nowQuestionIndex; 

	public double BGMTime;

	public int nowPos;
    public int showGetCard;
    public int showGetGold;

    public List<BattleSpirit> battleSpirits;
    public List<BattleEnemy> battleEnemys;

    public MissionLog missionLog;

	public bool isExploring = true;

    public OtherPlayer helper;

    public List<int> rewardCardIDs;

    public int topAnsCombo;
    public int nowAnsCombo;

    public int city_id;

    /// <summary>
    /// Leaves the lists and nested objects null; GetJsonClass skips null members, so such an
    /// instance serializes without those keys.
    /// </summary>
    public BattleRelatedData()
	{
	
	}

	/// <summary>
	/// Starts a run at the first battle and question with empty lists and a new MissionLog;
	/// missionData, tournamentData and helper stay null until assigned.
	/// </summary>
	public BattleRelatedData(BattleType battleType)
	{
		this.battleType = battleType;
        nowBattleIndex = 0;
        nowQuestionIndex = 0;
		BGMTime = 0;
		nowPos = 0;
        showGetCard = 0;
        showGetGold = 0;
        isExploring = true;
        battleSpirits = new List<BattleSpirit>();
        battleEnemys = new List<BattleEnemy>();
        missionLog = new MissionLog();
        rewardCardIDs = new List<int>();
		nowAnsCombo = 0;
		topAnsCombo = 0;
		
        missionID = -1;
    }

    /// <summary>
    /// The lists are created before parsing, so they exist even when their keys are absent.
    /// missionData, tournamentData and missionLog fall back to empty instances, so none of them is
    /// null afterwards, unlike after the parameterless constructor; helper stays null when absent.
    /// </summary>
    public BattleRelatedData(JSONNode json)
	{
        battleSpirits = new List<BattleSpirit>();
        battleEnemys = new List<BattleEnemy>();
        rewardCardIDs = new List<int>();

		// A SimpleJSON lookup of a missing key compares equal to null, so each check keeps the
		// field's default when the key is absent.
		if(json["battleType"] != null)
		{
			battleType = (BattleType)json["battleType"].AsInt;
		}

        if(json["missionData"] != null)
        {
            missionData = new MissionData(json["missionData"]);
        }
        else
        {
            missionData = new MissionData();
        }

        if (json["tournamentData"] != null)
        {
            tournamentData = new TournamentData(json["tournamentData"]);
		}
		else
		{
            tournamentData = new TournamentData();
		}

		if(json["nowBattleIndex"] != null)
		{
			nowBattleIndex = json["nowBattleIndex"].AsInt;
		}

		if(json["nowQuestionIndex"] != null)
		{
            nowQuestionIndex = json["nowQuestionIndex"].AsInt;
		}

		if(json["BGMTime"] != null)
		{
			BGMTime = json["BGMTime"].AsDouble;
		}



		if(json["nowPos"] != null)
		{
			nowPos = json["nowPos"].AsInt;
		}


        if (json["showGetCard"] != null)
        {
            showGetCard = json["showGetCard"].AsInt;
        }

		if (json["showGetGold"] != null)
		{
			showGetGold = json["showGetGold"].AsInt;
		}

		if(json["battleSpirits"] != null)
		{
			for (int i = 0 ; i < json["battleSpirits"].Count ; ++i)
			{
				BattleSpirit battleSpirit = new BattleSpirit(json["battleSpirits"][i]);

				battleSpirits.Add(battleSpirit);
				
			}
		}
		
		if(json["battleEnemys"] != null)
		{
			for (int i = 0 ; i < json["battleEnemys"].Count ; ++i)
			{
				BattleEnemy battleEnemy = new BattleEnemy(json["battleEnemys"][i]);

				battleEnemys.Add(battleEnemy);
				
			}
		}

		
		if (json["missionLog"] != null)
		{
			missionLog = new MissionLog(json["missionLog"]);
		} 
		else 
		{
			missionLog = new MissionLog();
		}

		if (json["isExploring"] != null) { isExploring = json["isExploring"].AsBool; }

		if (json["stageName"] != null) 
		{
			stageName = (string)json["stageName"];
		}
		
		if (json["missionName"] != null)
		{
			missionName = (string)json["missionName"];
		}
		
		// Only a positive ID is taken, so a saved -1 or 0 leaves the -1 initializer.
		if (json["missionID"] != null && json["missionID"].AsInt > 0)
		{
			missionID = json["missionID"].AsInt;
		}

        if(json["helper"] != null)
        {
            helper = new OtherPlayer(json["helper"]);
        }

        if (json["rewardCardIDs"] != null)
		{
			for(int i = 0; i < json["rewardCardIDs"].Count; i++)
			{
                rewardCardIDs.Add(json["rewardCardIDs"][i].AsInt);
			}
        }

        if (json["nowAnsCombo"] != null)
        {
            nowAnsCombo = json["nowAnsCombo"].AsInt;
        }
        if (json["topAnsCombo"] != null)
        {
            topAnsCombo = json["topAnsCombo"].AsInt;
        }

		if (json["city_id"] != null) 
		{
			city_id = json["city_id"].AsInt;
		}
    }
	
	/// <summary>
	/// Lists are written element by element, so an empty list writes no key, and the constructor
	/// reads that back as an empty list.
	/// </summary>
	public JSONClass GetJsonClass()
	{
		JSONClass dataJsonClass = new JSONClass();
		
		dataJsonClass["battleType"].AsInt = (int)battleType;
		
		if (missionData != null)
		{
			dataJsonClass["missionData"] = missionData.GetJsonClass();
        }

        if (tournamentData != null)
		{
			dataJsonClass["tournamentData"] = tournamentData.GetJsonClass();
        }

        dataJsonClass["nowBattleIndex"].AsInt = nowBattleIndex;
        dataJsonClass["nowQuestionIndex"].AsInt = nowQuestionIndex;
		dataJsonClass["BGMTime"].AsDouble = BGMTime;

		dataJsonClass["nowPos"].AsInt = nowPos;
        dataJsonClass["showGetCard"].AsInt = showGetCard;
        dataJsonClass["showGetGold"].AsInt = showGetGold;

		
		if (battleSpirits != null)
		{
			for(int i = 0 ; i < battleSpirits.Count ; ++i)
			{
				// Index -1 appends; SimpleJSON creates the array on the first assignment.
				dataJsonClass["battleSpirits"][-1] = battleSpirits[i].GetJsonClass();
			}
		}
		
		if (battleEnemys != null)
		{
			for(int i = 0 ; i < battleEnemys.Count ; ++i)
			{
				dataJsonClass["battleEnemys"][-1] = battleEnemys[i].GetJsonClass();
			}
		}
		
		if (missionLog != null)
		{
            dataJsonClass["missionLog"] = missionLog.GetJsonClass();
        }

		dataJsonClass["isExploring"].AsBool = isExploring;
		dataJsonClass["stageName"] = stageName;
		dataJsonClass["missionName"] = missionName;
		dataJsonClass["missionID"].AsInt = missionID;

        if (helper != null)
		{
			dataJsonClass["helper"] = helper.GetJsonClass();
        }

        if (rewardCardIDs != null)
        {
			for(int i = 0 ; i < rewardCardIDs.Count ; ++i)
			{
                dataJsonClass["rewardCardIDs"][-1].AsInt = rewardCardIDs[i];
            }
        }
		dataJsonClass["topAnsCombo"].AsInt = topAnsCombo;
		dataJsonClass["nowAnsCombo"].AsInt = nowAnsCombo;

		dataJsonClass["city_id"].AsInt = city_id;
        return dataJsonClass;
    }

    /// <summary>
    /// Counts regular battles in missionData.battle from 0 through nowBattleIndex, so other battle
    /// types do not advance the number. Example: types Regular, other, Regular with nowBattleIndex
    /// 2 give 2, and with nowBattleIndex 1 give 1. nowBattleIndex must be below battle.Count.
    /// </summary>
    public int GetNowBattleCount()
    {
        int cnt = 0;
        for(int i = 0; i < nowBattleIndex + 1; i++)
        {
            if(missionData.battle[i].type == BattleData.Type.RegularBattle)
            {
                cnt++;
            }
        }

        return cnt;
    }

    /// <summary>
    /// Total regular battles in the mission, counted the same way as GetNowBattleCount; gives 0
    /// when no battle is regular.
    /// </summary>
    public int GetAllBattleNum()
    {
        int cnt = 0;
        for(int i = 0; i < missionData.battle.Count; i++)
        {
            if(missionData.battle[i].type == BattleData.Type.RegularBattle)
            {
                cnt++;
            }
        }

        return cnt;
    }
}

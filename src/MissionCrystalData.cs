using System;
using SimpleJSON;

using UnityEngine;

/// <summary>
/// Player state read for a mission's crystal use; the -1 city_id means no city.
/// </summary>
[System.Serializable]
public class MissionCrystalData
{
    public MissionReward reward;

    public string missionName = String.Empty;//目前的missionName
    public string stageName = String.Empty;//目前的stageName
    public int lv_now = 0; //目前的召喚師等級
    public int exp_now = 0;//目前的經驗值
    public int mp_now = 0; //目前的體力
    public int city_id = -1;
    public int mp_time = 0;//體力 再生 初次開始倒數時間
    public int mp_limit = 0;//體力 最大值 
    public int deck_limit = 0;//卡片 身上攜帶的卡片數上限
}

/*
 * Static entry points that the mission flow calls to add, clear and save log text, together with
 * handlers for UI buttons.
 */
using UnityEngine;
using System;

public class MissionLogController : MonoBehaviour
{
    private static DateTime missionStartTime;

    void Start()
    {
    }

    public void OnButtonClick()
    {

    }

    public void OnSaveLogButtonClick()
    {

    }

    public static void AddLog(string s, bool isShowTimeStamp = true)
    {

    }

    public static void ClearLog()
    {
    }

    public static void SaveLog()
    {
    }
}

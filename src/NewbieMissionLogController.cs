/*
 * Every method here has an empty body, so AddLog, ClearLog, SaveLog and the button handlers return
 * without doing anything.
 */
using UnityEngine;

public class NewbieMissionLogController : MonoBehaviour
{
	static System.DateTime missionStartTime;
	public NewbieMissionLogController(){}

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

/*
 * Wipes local game state after the player confirms the dialog. It deletes PlayerPrefs, the global
 * data and the persistent-data files, logs out of Facebook, records an analytics event, cleans the
 * asset cache and returns to the Logo scene after a transition. The cancel action is null, so
 * cancelling changes nothing.
 */
using UnityEngine;
using System.Collections;
using System.IO;

public class ClearCacheButton : MonoBehaviour
{
	void OnClick() {
		GetComponent<MAComponent>().ShowConfirmDialog("清除快取資料",
		                                              "刪除遊戲資料後將清空您的所有遊戲進度及儲值資料，如果此進度曾登入FB，您可重新登入此FB帳號，來取回進度及資料。",
		                                              "確定",
		                                              "取消",
		                                              () => {
														PlayerPrefs.DeleteAll();
														GlobalObjects.ClearGlobalData();
														DeleteSavedData();
														if(FB.IsLoggedIn) {
															FB.Logout();
														}
														// The coroutine goes on in later frames, so the
														// analytics event and the cache clean below run
														// first.
														StartCoroutine(BackToLogoScene());
														
														//add event
														EventProperties _event =new EventProperties();
														_event.AddProperty("time",DateTimeUtil.GetNowTimestamp().ToString());
														AnalyticsManager.TrackEvent("delGameData",_event );
														
														Caching.CleanCache();
		                                              },
		                                              null
		);
	}
	
	private IEnumerator BackToLogoScene() {
		// Waits for the transition before stopping the music and loading Logo.
		yield return new WaitForSeconds(TransitionMaskController.TransitionStart(false));
		GetComponent<MAComponent>().GetNewAudioController().StopCurrentBGM(true);
		Application.LoadLevel("Logo");
	}
	
	/// <summary>
	/// Deletes every top-level file except the analytics database, and every subdirectory
	/// recursively; that database survives only because it sits at the top level.
	/// </summary>
	private void DeleteSavedData() {
		DirectoryInfo dir = new DirectoryInfo(Application.persistentDataPath);
		foreach (FileInfo files in dir.GetFiles())
		{
			if(files.Name != "mobile_analytic_event.db") {
				files.Delete();
			}
		}
		foreach (DirectoryInfo dirs in dir.GetDirectories())
		{
			dirs.Delete(true);
		}
	}
}

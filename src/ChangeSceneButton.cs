/*
 * On click, plays the transition mask, waits the seconds TransitionStart returns, then loads
 * sceneName. It loads either through CommonObjectsController or directly, after recording the
 * scene in GlobalObjects.nowScene. An empty sceneName makes the click do nothing, and a click
 * toward Tournament also logs a tap_Arena analytics event with the current timestamp.
 */
using UnityEngine;
using System.Collections;

public class ChangeSceneButton : MonoBehaviour {

    public string sceneName;

    public bool isLoadPreMain;

    void OnClick()
    {
        if (sceneName != string.Empty)
        {
            if (sceneName == "Tournament")
            {
                EventProperties properties = new EventProperties();
                properties.AddProperty("time", DateTimeUtil.GetNowTimestamp().ToString());
                AnalyticsManager.TrackEvent("tap_Arena", properties);
            }
            StartCoroutine(ChangeSceneAnimation());
        }
    }

    IEnumerator ChangeSceneAnimation()
    {
        yield return new WaitForSeconds(TransitionMaskController.TransitionStart(false));
        // isLoadPreMain chooses CommonObjectsController.LoadScene over a direct load; only the
        // direct path updates GlobalObjects.nowScene here.
        if (isLoadPreMain)
        {
            CommonObjectsController.LoadScene(sceneName);
        }
        else
        {
            GlobalObjects.nowScene = sceneName;
            Application.LoadLevel(sceneName);
        }
    }

}

/*
 * Drives one top-menu button that switches the game between scenes. Start and the parameterless
 * UpdateButtonSprite show the frame when GlobalObjects.nowScene contains this button's sceneName.
 * OnClick ignores repeat clicks, logs a store-tap event for the shop, and starts the ChangeScene
 * coroutine. ChangeScene either plays a camera animation, destroys objects tagged with the old
 * scene name and loads the new scene additively, or, when there is no animator, fades out and
 * loads the scene through CommonObjectsController. GlobalObjects.nowScene is shared state that
 * this class and MenuButtonsController both read and write.
 */
using UnityEngine;
using System.Collections;

public class MenuButtonScript : MonoBehaviour
{
    /// <summary>
    /// 顯示選項的Frame
    /// </summary>
    public UISprite frameSprite;

    public UISprite bgSprite;
    /// <summary>
    /// 選擇時要換場景的名稱
    /// </summary>
    public string sceneName;

    /// <summary>
    /// 未選時Frame的Sprite名稱
    /// </summary>
    public string frameSpriteName_disable;

    /// <summary>
    /// 選上時Frame的Sprite名稱
    /// </summary>
    public string frameSpriteName_enable;

    /// <summary>
    /// 未選時Frame中象形文字Sprite名稱
    /// </summary>
    public string wordSpriteName_disable;

    /// <summary>
    /// 選上時Frame中象形文字Sprite名稱
    /// </summary>
    public string wordSpriteName_enable;

    /// <summary>
    /// 未選時背景Sprite名稱
    /// </summary>
    public string bgSpriteName_disable;

    /// <summary>
    /// 選上時背景Sprite名稱
    /// </summary>
    public string bgSpriteName_enable;

    void Start()
    {
        UpdateButtonSprite();
    }

    /// <summary>
    /// Updates the button sprite by input status.
    /// </summary>
    /// <param name="isColored">If set to <c>true</c> is colored.</param>
    public void UpdateButtonSprite(bool isColored)
    {
        // A button whose sceneName is "Present" leaves its frame as it is.
        if(sceneName != "Present")
        {
        // A true isColored shows the frame; every other case hides it.
        if(isColored)
        {
            frameSprite.enabled = true;
        }
        else if(GetComponent<Collider>().enabled)
        {
            frameSprite.enabled = false;
        }
        else
        {
            frameSprite.enabled = false;
        }
        }
    }

    /// <summary>
    /// Updates the button sprite.
    /// </summary>
    public void UpdateButtonSprite()
    {
        // The test is containment, not equality, so a nowScene of "QuestsCity" also colors a
        // button whose sceneName is "Quests".
        UpdateButtonSprite(GlobalObjects.nowScene.Contains(sceneName));
    }

    void OnClick()
    {
        if(!string.IsNullOrEmpty(sceneName))
        {
            // Clicking the button of the scene already shown does nothing, except in "QuestsCity",
            // where a "Quests" button still works even though its name is contained in the current
            // scene.
            if(!GlobalObjects.nowScene.Contains(sceneName) || GlobalObjects.nowScene == "QuestsCity")
            {
                if(sceneName == "Shop")
                {
                    EventProperties properties = new EventProperties();
                    properties.AddProperty("time", DateTimeUtil.GetNowTimestamp().ToString());
                    AnalyticsManager.TrackEvent("tap_Store", properties);
                }
                StartCoroutine(ChangeScene());
                MenuButtonsController.SetEventPanelActive(false);

            // The event panel is hidden for every target, but the sub option panel is hidden only
            // when the target is not "Main".
            if(sceneName != "Main")
            {
                    MenuButtonsController.SetSubOptionPanelActive(false);
            }
        }
    }
    }
    private IEnumerator ChangeScene()
    {
        // The mask goes up before the transition starts, and this coroutine never takes it down.
        MenuButtonsController.instance.SetMaskActive(true);
        if(SceneCameraController.PlayAnimation(sceneName))
        {
            //場景轉換時的動畫
            TransitionMaskController.TransitionHoldTransparent();
            int i;
            // Every sibling under the same parent is set to uncolored before this button is
            // colored, so only the chosen button stays highlighted.
            for (i = 0; i < transform.parent.childCount; i++)
            {
                MenuButtonScript remainingButton = transform.parent.GetChild(i).GetComponent<MenuButtonScript>();
                if(remainingButton.transform != transform)
                {
                    remainingButton.UpdateButtonSprite(false);
                }
            }
            UpdateButtonSprite(true);

            // Old scene objects are collected by tag before nowScene changes, because the tag is
            // the old scene name.
            GameObject[] oldSceneObjs = GameObject.FindGameObjectsWithTag(GlobalObjects.nowScene);
            GlobalObjects.nowScene = sceneName;
            MenuButtonsController.SetInforPanelActive(true);

                if(oldSceneObjs != null)
    {
                    for(i = 0; i < oldSceneObjs.Length; i++)
        {
                        // DestroyImmediate removes them in this frame, before the new level starts
                        // loading.
                        DestroyImmediate(oldSceneObjs[i]);
        }
                    oldSceneObjs = null;
    }
            Animator myAnimator = SceneCameraController.GetAnimator();
            // The short wait lets the animator enter its transition, and the loop then polls every
            // frame until layer 0 is no longer transitioning.
            yield return new WaitForSeconds(0.2f);
            while(myAnimator.IsInTransition(0))
            {
                yield return null;
            }

            Singleton<AndroidBackManager>.Instance.ClearHistory();
            //載入新Scene的ui
            Application.LoadLevelAdditiveAsync(sceneName);
        }
        else if(SceneCameraController.GetAnimator() == null)
        {
            UpdateButtonSprite(true);

            // TransitionStart returns the fade duration in seconds, and the scene loads only after
            // that delay.
            yield return new WaitForSeconds (TransitionMaskController.TransitionStart (false));
            CommonObjectsController.LoadScene(sceneName);
        }
        yield return null;
    }
}

/*
 * Acts as the hub for the main-screen HUD. It holds references to each panel, button and badge,
 * and its static setters reach them through the instance assigned in Awake. Start wires the
 * top-menu buttons to handlers. Most handlers first hide the basic menus with
 * SetBasicMenusActive(false) and then open one panel, and several panel setters also register the
 * panel with AndroidBackManager. RenewButtonsStatus enables or disables buttons by tutorial stage
 * progress, and UpdateCounter refreshes the badge counts from GlobalObjects. The panel and counter
 * setters do nothing when there is no instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MenuButtonsController : MonoBehaviour {
    /* ----- 左上角持有量Panel ----- */
    public GameObject inforPanel;

    /* ----- 主頁面圖示選單Panel ----- */
    public GameObject menuPanel;

    /* ----- 訊息圖示 ----- */
    public GameObject newsPanel;

    /* ----- 狀態圖示 ----- */
    public GameObject statusPanel;

    /* ----- 禮物 Panel ----- */
    public GameObject giftPanel;
    /* ----- 抽卡,販賣 Panel ----- */
    public GameObject shopPanel;

    /* ----- 進程 Panel ----- */
    public GameObject optionPanel;

    /* ----- SN Panel ----- */
    public GameObject snPanel;

    /* ----- Help Panel ----- */
    public GameObject helpPanel;

    #region - - - - - - - - - - 主功能圖 Panel - - - - - - - - - -

    /* ----- 主畫面的上方圖示選單Panel Main Options ----- */
    public GameObject menuButtons;

    /// <summary>
    /// Start wires these buttons to their handlers through ButtonControl.AddEventListenerComponent.
    /// </summary>
    public GameObject openMenuButton;
    public GameObject openNewsButton;
    public GameObject openStatusButton;
    public GameObject openGiftButton;
    public GameObject openOptionButton;
    public GameObject openSNButton;
    public GameObject openHelpButton;
    public GameObject openFansButton;

    // 道館場景按鈕
    public GameObject spiritSceneButton;
    // 商店
    public GameObject shopSceneButton;
    // 武器開發
    public GameObject invokeSceneButton;

    /* ----- 任務的主畫面的上方圖示選單Panel ----- */
    public GameObject mainOptionPanel;

    /* ----- 子功能的左方圖示選單Panel ----- */
    public GameObject subOptionPanel;

    /* ----- tournament Button on Main Panel Panel ----- */
    public GameObject tournamentButton;

    /* ----- 活動圖示選單Panel ----- */
    public GameObject eventOptionPanel;
    /* ----- achievmentPanel ----- */
    public GameObject achievementPanel;

    #endregion - - - - - - - - - - - - - - - - - - - - - - - - - - - -

    /// <summary>
    /// Each badge object and its label are driven together by one of the Set...Counter methods
    /// below.
    /// </summary>
    public GameObject friendRequestCounter;
    public  UILabel friendRequestCounterLabel;

    public GameObject invokeCounter;
    public UILabel invokeCounterLabel;

    public GameObject giftCounter;
    public UILabel giftCounterLabel;

    public GameObject lobbyCounter;
    public UILabel lobbyCounterLabel;

    /* ----- 第一關完成提示 ----- */
    public GameObject newbieTips401;
    /// <summary>
    /// These buttons close the tutorial tips: the 401 button continues to the spirit scene, and the
    /// 402 button continues to the Quests scene.
    /// </summary>
    public GameObject newbieTips401Btn;

    /* ----- 第一關完成提示 ----- */
    public GameObject newbieTips402;
    public GameObject newbieTips402Btn;

    /// <summary>
    /// SetMaskActive shows or hides this object, and MenuButtonScript turns it on when a scene
    /// change begins.
    /// </summary>
    public GameObject mask;

    /// <summary>
    /// IsDisableMenuButtonClick switches all of these colliders together.
    /// </summary>
    public List<BoxCollider> menuColliderList;

    /// <summary>
    /// Only the first Awake sets this, so every static method acts on the first instance created.
    /// </summary>
    public static MenuButtonsController instance;

    private void Awake()
    {
        if (instance == null) instance = this;
    }

    void Start () 
    {
        ButtonControl.AddEventListenerComponent(openMenuButton, OnMenuButtonClick);
        ButtonControl.AddEventListenerComponent(openNewsButton, OnNewsButtonClick);
        ButtonControl.AddEventListenerComponent(openStatusButton, OnStatusButtonClick);
        ButtonControl.AddEventListenerComponent(openGiftButton, OnGiftButtonClick);
        ButtonControl.AddEventListenerComponent(openOptionButton, OnOptionButtonClick);
        ButtonControl.AddEventListenerComponent(openSNButton, OnSNButtonClick);
        ButtonControl.AddEventListenerComponent(openHelpButton, OnHelpButtonClick);
        ButtonControl.AddEventListenerComponent(openFansButton, OnFansButtonClick);

        ButtonControl.AddEventListenerComponent(newbieTips401Btn, OnNewbieTips401BtnClick);
        ButtonControl.AddEventListenerComponent(newbieTips402Btn, OnNewbieTips402BtnClick);

        #region - - - - - - -  - 依現階段新手教學狀態，Disable 某些Button - - - - - - - - - - 
        // These calls run after the listeners are added, so the first frame already reflects saved
        // progress and counts.
        RenewButtonsStatus();
        #endregion - - - - - - - - -  - - - - - - - - - - - - - - - - - - 
 
        UpdateCounter();
    }

    public void IsDisableMenuButtonClick(bool IsDisable)
    {
        // A true argument disables every listed collider; false enables them all.
        for(int i = 0 ; i<menuColliderList.Count; i++)
        {
            menuColliderList[i].enabled = !IsDisable;
        }
    }


    public void SetMaskActive(bool isActive)
    {
        mask.SetActive(isActive);
    }
    /// <summary>
    /// 依新手教學狀態更顯按鈕是否能Click
    /// </summary>
    public static void RenewButtonsStatus()
    {
        // Stage order 1 of the first city unlocks the invoke scene button, and stage order 2
        // unlocks the tournament button. Each button is set both ways, so calling this again after
        // progress changes re-enables it.
        if(!GlobalObjects.allCityData[0].FindStageByOrder(1).isClear)
        {
            instance.invokeSceneButton.GetComponent<UIButton>().isEnabled = false;
        }
        else
        {
            instance.invokeSceneButton.GetComponent<UIButton>().isEnabled = true;
        }

        if(!GlobalObjects.allCityData[0].FindStageByOrder(2).isClear)
        {
            instance.tournamentButton.GetComponent<UIButton>().isEnabled = false;
        }
        else
        {
            instance.tournamentButton.GetComponent<UIButton>().isEnabled = true;
        }

    }

    /// <summary>
    /// Updates all the counter 
    /// </summary>
    public static void UpdateCounter()
    {
        SetGiftCounter(GlobalObjects.giftCount);
        SetFriendRequestCounter(GlobalObjects.requestCount);
        int btnCount = 0;
        // For example, 450 friend points give 450 / 200 = 2 by integer division, and a free draw
        // adds 1, so the invoke badge shows 3.
        btnCount += GlobalObjects.GetPlayer().friend_point / 200;
        if(GlobalObjects.GetPlayer().free_draw)
            btnCount ++;
        SetInvokeCounter(btnCount);
    }

    void OnNewbieTips401BtnClick(GameObject go)
    {
        newbieTips401.SetActive(false);
        // SendMessage runs the spirit button's own OnClick, so the scene change takes the same
        // path as a real tap.
        instance.spiritSceneButton.SendMessage("OnClick");
    }

    void OnNewbieTips402BtnClick(GameObject go)
    {
        // The flag is saved before the scene change begins.
        NewbieFlagManager.SetFlagOn(NewbieFlagManager.FlagType.QuestMenu);
        NewbieFlagManager.SaveFlag();
        newbieTips402.SetActive(false);
        CoroutineController.GetInstance().MAStartCoroutine(ChangeQuestScene());
    }

    /// <summary>
    /// Follows the animated branch of MenuButtonScript.ChangeScene for the fixed "Quests" scene.
    /// Old tagged objects are removed with Destroy, which takes effect at the end of the frame.
    /// When PlayAnimation returns false, nothing happens.
    /// </summary>
    private IEnumerator ChangeQuestScene()
    {
        string sceneName = "Quests";
        if(SceneCameraController.PlayAnimation(sceneName))
        {
            GameObject[] oldSceneObjs = GameObject.FindGameObjectsWithTag(GlobalObjects.nowScene);
            if(oldSceneObjs != null)
            {
                for(int i = 0; i < oldSceneObjs.Length; i++)
                {
                    Destroy(oldSceneObjs[i]);
                }
                oldSceneObjs = null;
            }

            GlobalObjects.nowScene = sceneName;

            // FindObjectOfType without tag or any other things with scene name.
            MenuButtonScript[] menuButtons = FindObjectsOfType<MenuButtonScript>();
            // Each button recomputes its highlight from the new nowScene.
            for(int i = 0; i < menuButtons.Length; i++)
            {
                menuButtons[i].UpdateButtonSprite();
            }

            Animator myAnimator = SceneCameraController.GetAnimator();
            yield return new WaitForSeconds(0.2f);
            while(myAnimator.IsInTransition(0))
            {
                yield return null;
            }
            //載入新Scene的ui
            Application.LoadLevelAdditiveAsync(sceneName);
        }
        yield return null;
    }

    /// <summary>
    /// Toggles only the main option and info panels; SetBasicMenusActive below also toggles the
    /// cards and the sub option panel.
    /// </summary>
    public void SetUpLowActive (bool isActive) {
        SetMainOptionPanelActive(isActive);
        SetInforPanelActive(isActive);
    }

    public void SetBasicMenusActive (bool isActive) {
        MainControl.SetCardsActive(isActive);
        SetMainOptionPanelActive(isActive);
        SetSubOptionPanelActive(isActive);
        SetInforPanelActive(isActive);
    }

    /// <summary>
    /// The basic menus are hidden first, so the menu panel is the only UI shown.
    /// </summary>
    private void OnMenuButtonClick(GameObject button)
    {
        SetBasicMenusActive(false);
        SetMenuPanelActive(true);
    }

    /// <summary>
    /// The news panel opens without hiding the basic menus, and a tap_news event records the
    /// current timestamp.
    /// </summary>
    private void OnNewsButtonClick(GameObject button)
    {
        SetNewsPanelActive(true);
        EventProperties properties = new EventProperties();
        properties.AddProperty ("time", DateTimeUtil.GetNowTimestamp().ToString());
        AnalyticsManager.TrackEvent("tap_news", properties);
    }

    private void OnStatusButtonClick(GameObject button)
    {
        SetBasicMenusActive(false);
        SetMenuPanelActive(false);
        SetStatusPanelActive(true);
        // The status content is refreshed each time the panel opens, after the panel is active.
        statusPanel.GetComponent<MyStatusPanelController>().UpdateInformation();
    }

    private void OnGiftButtonClick(GameObject button)
    {
        SetBasicMenusActive(false);
        SetMenuPanelActive(false);
        SetGiftPanelActive(true);
    }

    private void OnOptionButtonClick(GameObject button)
    {
        SetBasicMenusActive(false);
        SetMenuPanelActive(false);
        SetOptionPanelActive(true);
    }

    private void OnSNButtonClick(GameObject button)
    {
        SetBasicMenusActive(false);
        SetMenuPanelActive(false);
        SetSNPanelActive(true);
    }

    private void OnHelpButtonClick(GameObject button)
    {
        SetBasicMenusActive(false);
        SetMenuPanelActive(false);
        SetHelpPanelActive(true);
    }

    void OnFansButtonClick(GameObject button)
    {
        LinkToFacebookFansPage();
    }

    /// <summary>
    /// Logs the tap, opens the fan page outside the app with Application.OpenURL, and records a
    /// tap_FBpage analytics event.
    /// </summary>
    private void LinkToFacebookFansPage () {

        LogUtil.Info ("Link to facebook fans page");

        Application.OpenURL ("https://www.facebook.com/examplefanpage");


        EventProperties properties = new EventProperties ();
        properties.AddProperty ("time", DateTimeUtil.GetNowTimestamp ().ToString ());
        AnalyticsManager.TrackEvent ("tap_FBpage", properties);
    }


    /// <summary>
    /// Each setter below does nothing when instance or its panel reference is null.
    /// </summary>
    public static void SetInforPanelActive (bool isActive) {
        if(instance != null && instance.inforPanel != null)
        {
            instance.inforPanel.SetActive (isActive);
        }
    }

    public static void SetMenuButtonActive (bool isActive) {
        if(instance != null && instance.menuButtons != null)
        {
            instance.menuButtons.SetActive (isActive);
        }
    }

    public static void SetMainOptionPanelActive (bool isActive) {
        if(instance != null && instance.mainOptionPanel != null)
        {
            instance.mainOptionPanel.SetActive (isActive);
        }
    }


    /// <summary>
    /// Every CityItem kanban is switched off first, whatever isActive is, and the panel is
    /// registered with the back manager even when it is being hidden.
    /// </summary>
    public static void SetMenuPanelActive (bool isActive) {
        if(instance != null && instance.menuPanel != null)
        {
            CityItem[] kanbans = FindObjectsOfType<CityItem>();
            for(int i = 0; i < kanbans.Length; i++)
            {
                kanbans[i].SetKanbanOn(false);
            }

            instance.menuPanel.SetActive (isActive);
            Singleton<AndroidBackManager>.Instance.AddObject(instance.menuPanel);
        }
    }

    public static void SetNewsPanelActive(bool isActive)
    {
        if(instance != null && instance.newsPanel != null)
        {
            string url = GlobalObjects.NewsURL;
            // An empty NewsURL falls back to a fixed address, and the panel opens through its
            // WebviewPanelController instead of SetActive.
            if(url == string.Empty)
            {
                url = "http://news.example";
            }
            instance.newsPanel.GetComponent<WebviewPanelController>().OpenWebview(url);
            Singleton<AndroidBackManager>.Instance.AddObject(instance.newsPanel);
        }
    }

    public static void SetStatusPanelActive (bool isActive) {
        if(instance != null && instance.statusPanel != null)
        {
            instance.statusPanel.SetActive (isActive);
            Singleton<AndroidBackManager>.Instance.AddObject(instance.statusPanel);
        }
    }

    public static void SetGiftPanelActive (bool isActive) {
        if(instance != null && instance.giftPanel != null)
        {
            instance.giftPanel.SetActive (isActive);
            Singleton<AndroidBackManager>.Instance.AddObject(instance.giftPanel);
        }
    }

    public static void SetShopPanelActive (bool isActive) {
        if(instance != null && instance.shopPanel != null)
        {
            instance.shopPanel.SetActive (isActive);
            Singleton<AndroidBackManager>.Instance.AddObject(instance.shopPanel);
        }
    }

    public static void SetOptionPanelActive (bool isActive) {
        if(instance != null && instance.optionPanel != null)
        {
            instance.optionPanel.SetActive (isActive);
            Singleton<AndroidBackManager>.Instance.AddObject(instance.optionPanel);
        }
    }

    public static void SetSNPanelActive (bool isActive) {
        if(instance != null && instance.snPanel != null)
        {
            instance.snPanel.SetActive (isActive);
            Singleton<AndroidBackManager>.Instance.AddObject(instance.snPanel);
        }
    }

    public static void SetHelpPanelActive (bool isActive) {
        if(instance != null && instance.helpPanel != null)
        {
            instance.helpPanel.SetActive (isActive);
            Singleton<AndroidBackManager>.Instance.AddObject(instance.helpPanel);
        }
    }

    public static void SetSubOptionPanelActive (bool isActive) {
        if(instance != null && instance.subOptionPanel != null)
        {
            instance.subOptionPanel.SetActive (isActive);
        }
    }

    public static void SetEventPanelActive (bool isActive) {
        if(instance != null && instance.eventOptionPanel != null)
        {
            instance.eventOptionPanel.SetActive (isActive);
        }
    }

    public static void SetAchievementPanelActive(bool isActive)
    {
        if(instance != null && instance.achievementPanel != null)
        {
            instance.achievementPanel.SetActive(isActive);
        }
    }

    /// <summary>
    /// Badge rule: 0 hides the badge and clears its text, anything above 99 shows "99+", and any
    /// other value shows the number. For example, 5 shows "5" and 150 shows "99+".
    /// </summary>
    public static void SetGiftCounter (int val) {
        if(instance == null)
            return;

        if (val == 0) {
            instance.giftCounter.SetActive (false);
            instance.giftCounterLabel.text = string.Empty;
        } else if (val > 99) {
            instance.giftCounter.SetActive (true);
            instance.giftCounterLabel.text = "99+";
        } else {
            instance.giftCounter.SetActive (true);
            instance.giftCounterLabel.text = val.ToString ();
        }
    }

    /// <summary>
    /// Uses the same display rule as SetGiftCounter, applied to the friend-request badge.
    /// </summary>
    public static void SetFriendRequestCounter (int val) {
        if(instance == null)
            return;

        if (val == 0) {
            instance.friendRequestCounter.SetActive (false);
            instance.friendRequestCounterLabel.text = string.Empty;
        } else if (val > 99) {
            instance.friendRequestCounter.SetActive (true);
            instance.friendRequestCounterLabel.text = "99+";
        } else {
            instance.friendRequestCounter.SetActive (true);
            instance.friendRequestCounterLabel.text = val.ToString ();
        }
    }

    /// <summary>
    /// 設置武器發現是否有背包未滿可領的紅計數
    /// </summary>
    /// <param name="val">Value.</param>
    public static void SetInvokeCounter (int val) {
        if(instance == null)
            return;

        if (val == 0) {
            instance.invokeCounter.SetActive (false);
            instance.invokeCounterLabel.text = string.Empty;
        } else if (val > 99) {
            instance.invokeCounter.SetActive (true);
            instance.invokeCounterLabel.text = "99+";
        } else {
            instance.invokeCounter.SetActive (true);
            instance.invokeCounterLabel.text = val.ToString ();
        }
    }

    /// <summary>
    /// Update the btn Animation of main option panel
    /// </summary>
    public static void UpdateMainOptionButtonsSprite()
    {
        // Only buttons under menuButtons are refreshed, using the same containment test as
        // MenuButtonScript.
        if(instance != null && instance.menuButtons != null)
        {
            MenuButtonScript[] menuButtons = instance.menuButtons.GetComponentsInChildren<MenuButtonScript>();
            if(menuButtons != null && menuButtons.Length > 0)
            {
                for(int i = 0; i < menuButtons.Length; i++)
                {
                    menuButtons[i].UpdateButtonSprite(GlobalObjects.nowScene.Contains(menuButtons[i].sceneName));
                }
            }
        }
    }
}

/*
 * Runs the friends menu scene: it shows the main panel, opens one of five sub-panels from its
 * buttons and restores the main view on escape. Awake wires the buttons; Start then picks what the
 * player sees first. With a saved FB token, unset newbie flags open the request message panel,
 * then the request MP panel; otherwise a one-time tutorial dialog appears. The request panels need
 * FB binding and FB invites need an invitable user list, else a dialog offers to load the "Logo"
 * scene. The friend list and add-friend panels register as the place the status panel returns to.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(MAComponent))]
public class FriendsCore : MonoBehaviour {
	public RequestListController requestListController;

    public GameObject friendScene;
    public GameObject requestMessageButton;
    public GameObject requestMPButton;
    public GameObject fbInviteButton;
    public GameObject friendListButton;
    public GameObject addFriendButton;

    public GameObject requestMessagePanel;
    public RequestMPListController requestMPPanel;
    public GameObject fbInvitePanel;
    public GameObject friendListPanel;
    public GameObject addFriendPanel;
    public GameObject friendStatusPanel;

    /// <summary>
    /// Panel the status panel returns to; the friend list and add-friend buttons set it.
    /// </summary>
    public GameObject friendStatusOriginPanel;

    public GameObject mainPanel;

    private NewAudioController audioController;

	void Awake () {

        friendScene.SetActive(true);
        // Fetched in Awake because Start uses it for the background music.
        audioController = GetComponent<MAComponent>().GetNewAudioController();

        ButtonControl.AddEventListenerComponent(requestMessageButton, OnRequestMessageButtonClick);
        ButtonControl.AddEventListenerComponent(requestMPButton, OnRequestMPButtonClick);
        ButtonControl.AddEventListenerComponent(fbInviteButton, OnFBInviteButtonClick);
        ButtonControl.AddEventListenerComponent(friendListButton, OnFriendListButtonClick);
        ButtonControl.AddEventListenerComponent(addFriendButton, OnAddFriendButtonClick);

	}

	void Start () 
    {
        MenuButtonsController.SetSubOptionPanelActive(false);
        MenuButtonsController.SetEventPanelActive(false);

        StartCoroutine(StartAnimation());

		audioController.PlayMyBGM(NewAudioController.BGM.InTown, true, true, 0f, 0f, true);

        NewbieFlagManager.LoadFlag();

        // At most one branch runs, checked in this order; the first two need a non-empty "FBToken"
        // preference. For example, token saved, FriendMsg set and FriendRequest unset opens the
        // request MP panel.
        if (PlayerPrefs.GetString("FBToken", string.Empty) != string.Empty && !NewbieFlagManager.GetFlag(NewbieFlagManager.FlagType.FriendMsg))
        {
            OnRequestMessageButtonClick(gameObject);
        }
        else if (PlayerPrefs.GetString("FBToken", string.Empty) != string.Empty && !NewbieFlagManager.GetFlag(NewbieFlagManager.FlagType.FriendRequest))
        {
            OnRequestMPButtonClick(gameObject);
        }
        else if(!NewbieFlagManager.GetFlag(NewbieFlagManager.FlagType.FriendMenu))
        {
            // Tutorial path, also reported as the "new_friends" analytics event.
            OwlDialogControl dialog = Singleton<ResourceLoadManager>.Instance.GetInst<OwlDialogControl>(gameObject, ResourcePreb.OwlDialog);
            dialog.AddString("所謂「三分天註定，七分靠交情」，\n朋友可在戰鬥中幫忙出擊，\n幫朋友助戰後可獲得友情點數獎勵，\n做任務時體力耗盡，\n還可以給FB好友發請求幫補體力的訊息！", OwlDialogControl.Type.Murmur);
            dialog.SetCallBack(OnDialog601End);

            EventProperties ep = new EventProperties();
            ep.AddProperty("time", DateTimeUtil.GetNowTimestamp().ToString());
            AnalyticsManager.TrackEvent("new_friends", ep);
        }

        // Runs whichever branch was taken, removing the menu mask.
        MenuButtonsController.instance.SetMaskActive(false);
	}

    void OnDialog601End()
    {
        Singleton<ResourceLoadManager>.Instance.DestroyUI(ResourcePreb.OwlDialog);
        // Setting and saving the FriendMenu flag keeps the tutorial from showing on later visits.
        NewbieFlagManager.SetFlagOn(NewbieFlagManager.FlagType.FriendMenu);
        NewbieFlagManager.SaveFlag();
    }

    IEnumerator StartAnimation()
    {
        // Waits for the scene transition to end; nothing follows the wait.
        yield return new WaitForSeconds(TransitionMaskController.TransitionEnd());

    }

	private void OnRequestListComplete(){
		LogUtil.Info("RequestListComplete");
	}

    void OnFriendStatusEscButtonClick(GameObject go)
    {
        friendStatusPanel.SetActive(false);
        friendStatusOriginPanel.SetActive(true);
    }

    public void OnEscButtonClick()
    {
        // Restores the main menu options and info panel and hides every sub-panel; the status
        // panel is left as it is.
        MenuButtonsController.SetMainOptionPanelActive(true);
        MenuButtonsController.SetInforPanelActive(true);

        mainPanel.SetActive(true);
        requestMessagePanel.SetActive(false);
        requestMPPanel.gameObject.SetActive(false);
        friendListPanel.SetActive(false);
        fbInvitePanel.gameObject.SetActive(false);
        addFriendPanel.SetActive(false);
    }

    private void OnRequestMessageButtonClick(GameObject go)
    {
        // Gated by the "isFBBind" preference, default false, not by the token Start checks.
        if (PlayerPrefsX.GetBool("isFBBind", false))
        {

            MenuButtonsController.SetMainOptionPanelActive(false);
            MenuButtonsController.SetInforPanelActive(false);

            mainPanel.SetActive(false);
            requestMessagePanel.SetActive(true);
        }
        else 
        {
            GetComponent<MAComponent>().ShowConfirmDialog(string.Empty, "要登入FB才能使用此功能", "登入", "取消", () =>
            {
                // Confirming leaves this scene for "Logo"; cancelling does nothing.
                Application.LoadLevel("Logo");
            });
        }
    }

    private void OnRequestMPButtonClick(GameObject go)
    {
        if (PlayerPrefsX.GetBool("isFBBind", false))
        {

            MenuButtonsController.SetMainOptionPanelActive(false);
            MenuButtonsController.SetInforPanelActive(false);

            mainPanel.SetActive(false);
            requestMPPanel.gameObject.SetActive(true);
        }
        else
        {
            GetComponent<MAComponent>().ShowConfirmDialog(string.Empty, "要登入FB才能使用此功能", "登入", "取消", () =>
            {
                Application.LoadLevel("Logo");
            });
        }
    }

    private void OnFriendListButtonClick(GameObject go)
    {
        MenuButtonsController.SetMainOptionPanelActive(false);
        MenuButtonsController.SetInforPanelActive(false);

        mainPanel.SetActive(false);
        friendListPanel.SetActive(true);
        // The status panel will return to the friend list when it closes.
        friendStatusOriginPanel = friendListPanel;
        friendStatusPanel.GetComponent<StatusPanelController>().SetOriginPanel(friendStatusOriginPanel);
    }

    private void OnFBInviteButtonClick(GameObject go)
    {
        // A non-null invitable FB user list is what counts as logged in here.
        if (GlobalObjects.GetPlayer().fbInvitableUserList != null)
        {
            MenuButtonsController.SetMainOptionPanelActive(false);
            MenuButtonsController.SetInforPanelActive(false);

            mainPanel.SetActive(false);
            fbInvitePanel.gameObject.SetActive(true);
        }
        else
        {
            GetComponent<MAComponent>().ShowConfirmDialog(string.Empty, "要登入FB才能使用好友功能", "登入", "取消", () =>
            {
                Application.LoadLevel("Logo");
            });
        }
    }

    private void OnAddFriendButtonClick(GameObject go)
    {
        MenuButtonsController.SetMainOptionPanelActive(false);
        MenuButtonsController.SetInforPanelActive(false);

        mainPanel.SetActive(false);
        addFriendPanel.SetActive(true);
        // The status panel will return to the add-friend panel when it closes.
        friendStatusOriginPanel = addFriendPanel;
        friendStatusPanel.GetComponent<StatusPanelController>().SetOriginPanel(friendStatusOriginPanel);
    }
}

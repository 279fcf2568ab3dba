/*
 * Runs the deck-editing screen for the player's current deck. It shows up to five members: the
 * first is the leader in leaderContainer and the rest sit in teamMemberTable. The pool controller
 * gets AddMaterial and RemoveMaterial as callbacks, so picking spirits in the pool builds the
 * deck, and every change sends the full pool-id list back through UpdateAllDeckState. The confirm
 * button's enabled state doubles as an unsaved-changes marker: saving goes through DeckEditAPI,
 * and a deck switch chosen together with saving waits for the API's success callback. While the
 * Spirit newbie flag is off, a chain of dialogs and tips 403 to 407 guides a swap and ends by
 * saving both the flag and the deck.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class DeckController : MonoBehaviour
{

    /// <summary>
    /// Instantiated once per member by AddMaterial, either under leaderContainer or under
    /// teamMemberTable.
    /// </summary>
    public GameObject teamMemberPrefab;
    public UITable teamMemberTable;
    public GameObject leaderContainer;
    public PoolController poolController;
    public UIButton confirmButton;
    public GameObject nextDeckButton;
    public GameObject preDeckButton;

    public UILabel deckNumLabel;
    public UILabel deckCostLabel;

    public SpiritInforPanelController spiritInforPanelController;
    public GameObject topPanelController;
    public GameObject centerPanelController;

    /// <summary>
    /// Order matters: index 0 is the leader, and each index matches the same index in poolIds.
    /// </summary>
    List<TeamMemberItemController> teamMembers;
    List<int> poolIds;

    /// <summary>
    /// Running sum of the members' deck_cost, compared against the player's deck_limit to enable
    /// confirm and to colour the cost label.
    /// </summary>
    int nowDeckCost;

    /// <summary>
    /// Set when the user saves before switching deck; ChangeDeckAfterNextUpdate consumes it once
    /// the save succeeds.
    /// </summary>
    bool isGoingToNextDeck = false;
    bool isGoingToPreDeck = false;

    //Tip 403 & 404 ============================================
    public GameObject newbieTips403;
    public TeamMemberItemController newbieFakeMember;

    public GameObject newbieTips404;
    public UI2DSprite newbieFakeSpirit404;

    public GameObject newbieTips405;
    public NewbieTips405Btn newbieTips405Btn;
    public UI2DSprite newbieFakeSpirit405;

    public GameObject newbieTips406;
    public SpiritInforPanelController newbieSpiritInforPanelController;
    public GameObject newbieTips406Btn;
    public GameObject newbieTips406EscBtn;
    public TopPanelConrtoller topPanelControl;
    public GameObject newbieTips407;
    public GameObject newbieTips407Btn;

    SpiritsCore spiritsCore;

    void Awake()
    {
        spiritsCore = FindObjectOfType<SpiritsCore>();
    }

    /// <summary>
    /// Rebuilds the screen from scratch, so it destroys member objects left from an earlier opening
    /// before allocating new lists.
    /// </summary>
    public void Init()
    {

        MenuButtonsController.SetInforPanelActive(false);
        topPanelController.SetActive(true);
        centerPanelController.SetActive(true);
        AndroidBackManager.Instance.AddObject(topPanelController);

        if (teamMembers != null && teamMembers.Count > 0)
        {
            for (int i = teamMembers.Count - 1; i >= 0; i--)
            {
                Destroy(teamMembers[i].gameObject);
            }
        }
        teamMembers = new List<TeamMemberItemController>();
        poolIds = new List<int>();

        ButtonControl.AddEventListenerComponent(confirmButton.gameObject, OnConfirmButtonClick);
        ButtonControl.AddEventListenerComponent(nextDeckButton, OnNextDeckButtonClick);
        ButtonControl.AddEventListenerComponent(preDeckButton, OnPreDeckButtonClick);

        // Stays off until a member is added; InstantiateTeamMemberObject turns it off again after
        // loading, so a freshly loaded deck counts as unsaved-free.
        confirmButton.isEnabled = false;

        //init pool
        poolController.Init(AddMaterial, RemoveMaterial);
        InstantiateTeamMemberObject();

        //New
        if (NewbieFlagManager.GetFlag(NewbieFlagManager.FlagType.Spirit) == false)
        {
            OwlDialogControl owlDialogControl = ResourceLoadManager.Instance.GetInst<OwlDialogControl>(this.gameObject, ResourcePreb.OwlDialog);
            owlDialogControl.AddString("當兵入伍是精靈應盡的義務，\n精靈要打怪也要先「入伍」，\n大人先把隊伍中的一隻廢柴精靈「退伍」，\n再調動一隻強的精靈入伍。",
                                OwlDialogControl.Type.Hello2);
            // The chain is OnDialog402End (tip 403, fake member), then NewbieRemoveMaterial (tip
            // 404), OnFakeSpirit404Click, OnDialog403End (tip 405), the long press in Update (tip
            // 406), and finally tip 407.
            owlDialogControl.SetCallBack(OnDialog402End);
            ButtonControl.AddEventListenerComponent(newbieFakeSpirit404.gameObject, OnFakeSpirit404Click);

            ButtonControl.AddEventListenerComponent(newbieTips406Btn, OnNewbieTips406BtnClick);
            ButtonControl.AddEventListenerComponent(newbieTips406EscBtn, OnNewbieTips406BtnClick);
            ButtonControl.AddEventListenerComponent(newbieTips407Btn, OnNewbieTips407BtnClick);

        }
    }

    void OnFakeSpirit404Click(GameObject go)
    {
        LogUtil.Info("OnFakeSpirit404Click");
        // Adds the player's spirit at index 6 of spiritsArray, so this step needs at least seven
        // owned spirits.
        AddMaterial(GlobalObjects.GetPlayer().spiritsArray[6]);
        newbieTips404.SetActive(false);
        OwlDialogControl owlDialogControl = ResourceLoadManager.Instance.GetInst<OwlDialogControl>(this.gameObject, ResourcePreb.OwlDialog);
        owlDialogControl.AddString("如何看出精靈是個天才還是個廢材？\n重點就是看它有沒有強大的特殊技能存在，\n讓下官為您一一道來～", OwlDialogControl.Type.Murmur);
        owlDialogControl.SetCallBack(OnDialog403End);
    }

    /// <summary>
    /// Restores each part of the tutorial info panel's surroundings that is assigned, then hides
    /// that panel and moves from tip 406 to tip 407.
    /// </summary>
    void OnNewbieTips406BtnClick(GameObject go)
    {
        if (newbieSpiritInforPanelController.poolController != null)
        {
            newbieSpiritInforPanelController.poolController.poolPanel.SetActive(true);
            newbieSpiritInforPanelController.poolController.ResetItemData();
        }
        if (newbieSpiritInforPanelController.centerPanelController != null)
        {
            newbieSpiritInforPanelController.centerPanelController.OpenPanel();
            newbieSpiritInforPanelController.centerPanelController.confirmButton.gameObject.SetActive(true);
        }
        if (newbieSpiritInforPanelController.collectionCenterPoolPanel != null)
        {
            newbieSpiritInforPanelController.collectionCenterPoolPanel.SetActive(true);
        }
        if (newbieSpiritInforPanelController.topPanelController != null)
        {
            newbieSpiritInforPanelController.topPanelController.gameObject.SetActive(true);
        }

        newbieSpiritInforPanelController.gameObject.SetActive(false);

        newbieTips406.SetActive(false);
        newbieTips407.SetActive(true);
    }
    /// <summary>
    /// Last tutorial step: persists the flag, saves the deck as currently edited, then leaves the
    /// screen through the top panel's back button.
    /// </summary>
    void OnNewbieTips407BtnClick(GameObject go)
    {
        newbieTips407.SetActive(false);

        NewbieFlagManager.SetFlagOn(NewbieFlagManager.FlagType.Spirit);
        NewbieFlagManager.SaveFlag();

        SaveCurrentDeckList();
        topPanelControl.OnBackButtonClick(go);
    }

    void OnDialog402End()
    {
        ResourceLoadManager.Instance.DestroyUI(ResourcePreb.OwlDialog);
        newbieTips403.SetActive(true);
        int deck_id = GlobalObjects.GetPlayer().deck_id;
        // The fake member shows the spirit at slot index 3 of the current deck. Its remove
        // callback is NewbieRemoveMaterial, so removing it also advances the tutorial.
        MySpirit spirit = GlobalObjects.GetPlayer().deckData.deckList[deck_id][3];
        newbieFakeMember.Init(spirit, NewbieRemoveMaterial, spiritInforPanelController);
    }
    void OnDialog403End()
    {
        ResourceLoadManager.Instance.DestroyUI(ResourcePreb.OwlDialog);
        DownloadFileComponent downloadFileComponent = new DownloadFileComponent();
        // The sprite arrives asynchronously: tip 405 is shown at once and its image fills in when
        // the callback fires.
        downloadFileComponent.DownloadMASprite(null, 75, Spirit.SpriteType.Small, spirit =>
        {
            newbieFakeSpirit405.sprite2D = spirit;
        }, null);
        newbieTips405.gameObject.SetActive(true);
    }

    /// <summary>
    /// Reloads the members from deckData for the current deck_id. For example, with three decks and
    /// deck_id 2, only the previous button is shown.
    /// </summary>
    void InstantiateTeamMemberObject()
    {
        int deck_id = GlobalObjects.GetPlayer().deck_id;

        preDeckButton.SetActive(deck_id > 0);
        nextDeckButton.SetActive(deck_id < GlobalObjects.GetPlayer().deckData.deckList.Count - 1);

        // Walks backwards because RemoveMaterial removes from teamMembers during the loop.
        for (int i = teamMembers.Count - 1; i >= 0; i--)
        {
            RemoveMaterial(teamMembers[i].GetSpiritData().pool_id);
        }
        poolIds = new List<int>();
        nowDeckCost = 0;
        for (int i = 0; i < GlobalObjects.GetPlayer().deckData.deckList[deck_id].Count; i++)
        {
            AddMaterial(GlobalObjects.GetPlayer().deckData.deckList[deck_id][i]);
        }
        confirmButton.isEnabled = false;
    }

    /// <summary>
    /// Returns false, changing nothing, when five members are already present; otherwise it places
    /// the spirit as leader when the deck is empty, or in the table. Example: with a limit of 50,
    /// members costing 20 and 20 give 40 and confirm stays on; adding one costing 15 gives 55 and
    /// turns confirm off.
    /// </summary>
    public bool AddMaterial(MySpirit spirit)
    {
        if (teamMembers.Count == 0)
        {
            TeamMemberItemController TM = NGUITools.AddChild(leaderContainer, teamMemberPrefab).GetComponent<TeamMemberItemController>();
            TM.Init(spirit, RemoveMaterial, spiritInforPanelController);
            teamMembers.Add(TM);
            poolIds.Add(spirit.pool_id);

            confirmButton.isEnabled = true;

            nowDeckCost += spirit.deck_cost;
            UpdateDeckCostLabel();

            TM.ResetSize(true);
            if (nowDeckCost > GlobalObjects.GetPlayer().deck_limit)
            {
                confirmButton.isEnabled = false;
            }

            // Sends the whole id list so the pool can refresh which items are in the deck.
            poolController.UpdateAllDeckState(poolIds);

            return true;
        }
        else if (teamMembers.Count < 5)
        {
            TeamMemberItemController TM = NGUITools.AddChild(teamMemberTable.gameObject, teamMemberPrefab).GetComponent<TeamMemberItemController>();
            TM.Init(spirit, RemoveMaterial, spiritInforPanelController);
            teamMembers.Add(TM);
            poolIds.Add(spirit.pool_id);

            // Asks the NGUI table to lay out its children again with the new member.
            teamMemberTable.repositionNow = true;

            confirmButton.isEnabled = true;

            nowDeckCost += spirit.deck_cost;
            UpdateDeckCostLabel();

            TM.ResetSize(false);
            if (nowDeckCost > GlobalObjects.GetPlayer().deck_limit)
            {
                confirmButton.isEnabled = false;
            }

            poolController.UpdateAllDeckState(poolIds);

            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Removes the last member whose pool_id matches and returns true, or returns false if none
    /// matches. UpdateMemberTable then promotes the new first member to leader. Confirm goes off
    /// for an empty deck and back on once the cost is within the limit; when the cost is still
    /// over, its state is left unchanged.
    /// </summary>
    public bool RemoveMaterial(int pool_id)
    {
        for (int i = teamMembers.Count - 1; i >= 0; i--)
        {
            if (teamMembers[i].GetSpiritData().pool_id == pool_id)
            {
                nowDeckCost -= teamMembers[i].GetSpiritData().deck_cost;
                UpdateDeckCostLabel();

                DestroyImmediate(teamMembers[i].gameObject);
                teamMembers.RemoveAt(i);
                poolIds.RemoveAt(i);

                UpdateMemberTable();
                poolController.UpdateAllDeckState(poolIds);

                if (teamMembers.Count == 0)
                {
                    confirmButton.isEnabled = false;
                }
                else if (nowDeckCost <= GlobalObjects.GetPlayer().deck_limit)
                {
                    confirmButton.isEnabled = true;
                }

                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Same bookkeeping as RemoveMaterial, but it also hides tip 403 and shows tip 404 with a
    /// sprite downloaded asynchronously.
    /// </summary>
    public bool NewbieRemoveMaterial(int pool_id)
    {
        newbieTips403.SetActive(false);
        for (int i = teamMembers.Count - 1; i >= 0; i--)
        {
            if (teamMembers[i].GetSpiritData().pool_id == pool_id)
            {
                nowDeckCost -= teamMembers[i].GetSpiritData().deck_cost;
                UpdateDeckCostLabel();

                Destroy(teamMembers[i].gameObject);
                teamMembers.RemoveAt(i);
                poolIds.RemoveAt(i);

                UpdateMemberTable();
                poolController.UpdateAllDeckState(poolIds);

                if (teamMembers.Count == 0)
                {
                    confirmButton.isEnabled = false;
                }
                else if (nowDeckCost <= GlobalObjects.GetPlayer().deck_limit)
                {
                    confirmButton.isEnabled = true;
                }

                newbieTips404.SetActive(true);
                DownloadFileComponent downloadFileComponent = new DownloadFileComponent();
                downloadFileComponent.DownloadMASprite(null, 75, Spirit.SpriteType.Small, spirit =>
                {
                    newbieFakeSpirit404.sprite2D = spirit;
                }, null);

                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Uses NGUI colour tags to show the cost in red when it is over the limit, for example
    /// "[FF0000]55[-]/50". The deck number is shown 1-based.
    /// </summary>
    void UpdateDeckCostLabel()
    {
        string deckCostString = string.Empty;
        if (nowDeckCost > GlobalObjects.GetPlayer().deck_limit)
        {
            deckCostString = "[FF0000]" + nowDeckCost + "[-]/" + GlobalObjects.GetPlayer().deck_limit;
        }
        else
        {
            deckCostString = nowDeckCost + "/" + GlobalObjects.GetPlayer().deck_limit;
        }

        deckNumLabel.text = "隊伍 " + (GlobalObjects.GetPlayer().deck_id + 1);
        deckCostLabel.text = deckCostString;
    }

    /// <summary>
    /// Re-parents every member by position: index 0 goes to the leader container at its origin with
    /// leader size, and the others go into the table, which is then repositioned.
    /// </summary>
    void UpdateMemberTable()
    {
        for (int i = 0; i < teamMembers.Count; i++)
        {

            if (i == 0)
            {
                teamMembers[i].transform.parent = leaderContainer.transform;
                teamMembers[i].transform.localPosition = Vector3.zero;
                teamMembers[i].ResetSize(true);
            }
            else
            {
                teamMembers[i].transform.parent = teamMemberTable.transform;
                teamMembers[i].ResetSize(false);
            }
        }
        teamMemberTable.repositionNow = true;
    }

    /// <summary>
    /// Offers to save when there are unsaved changes; choosing save defers the switch until the API
    /// succeeds. An empty or over-limit deck can't be saved, so the user can only keep editing
    /// (null callback) or discard and switch.
    /// </summary>
    void OnNextDeckButtonClick(GameObject go)
    {
        if (confirmButton.isEnabled)
        {
            //ask if user want to save
            GetComponent<MAComponent>().ShowConfirmDialog("警告", "隊伍尚未儲存，是否要儲存改變的內容？", "儲存", "放棄",
                delegate
                {
                    SaveCurrentDeckList();
                    isGoingToNextDeck = true;
                },
                delegate
                {
                    GoToNextDeck();
                });
        }
        else if (teamMembers.Count == 0)
        {
            //ask if user want to continue
            GetComponent<MAComponent>().ShowConfirmDialog("發生悲劇了!!", "隊伍不能沒人啊OAQ，是否繼續編輯這個隊伍？", "繼續編輯", "放棄",
                null,
                delegate
                {
                    GoToNextDeck();
                });
        }
        else if (nowDeckCost > GlobalObjects.GetPlayer().deck_limit)
        {
            //Not enough deck space
            GetComponent<MAComponent>().ShowConfirmDialog("發生悲劇了!!", "隊伍空間不足無法儲存，是否繼續編輯這個隊伍？", "繼續編輯", "放棄",
                null,
                delegate
                {
                    GoToNextDeck();
                });
        }
        else
        {
            GoToNextDeck();
        }

    }

    /// <summary>
    /// Mirrors OnNextDeckButtonClick but moves to the previous deck.
    /// </summary>
    void OnPreDeckButtonClick(GameObject go)
    {
        if (confirmButton.isEnabled)
        {
            //ask if user want to save
            GetComponent<MAComponent>().ShowConfirmDialog("警告", "隊伍尚未儲存，是否要儲存改變的內容？", "儲存", "放棄",
                delegate
                {
                    SaveCurrentDeckList();
                    isGoingToPreDeck = true;
                },
                delegate
                {
                    GoToPreviousDeck();
                });
        }
        else if (teamMembers.Count == 0)
        {
            //ask if user want to continue
            GetComponent<MAComponent>().ShowConfirmDialog("發生悲劇了!!", "隊伍不能沒人啊OAQ，是否繼續編輯這個隊伍？", "繼續編輯", "放棄",
                null,
                delegate
                {
                    GoToPreviousDeck();
                });
        }
        else if (nowDeckCost > GlobalObjects.GetPlayer().deck_limit)
        {
            //Not enough deck space
            GetComponent<MAComponent>().ShowConfirmDialog("發生悲劇了!!", "隊伍空間不足無法儲存，是否繼續編輯這個隊伍？", "繼續編輯", "放棄",
                null,
                delegate
                {
                    GoToPreviousDeck();
                });
        }
        else
        {
            GoToPreviousDeck();
        }
    }

    /// <summary>
    /// Stops at index 4 and reloads the members for the new deck; it does nothing at the last
    /// index.
    /// </summary>
    void GoToNextDeck()
    {
        if (GlobalObjects.GetPlayer().deck_id < 4)
        {
            GlobalObjects.GetPlayer().deck_id++;
            InstantiateTeamMemberObject();
        }
    }

    /// <summary>
    /// Stops at index 0 and reloads the members for the new deck.
    /// </summary>
    void GoToPreviousDeck()
    {
        if (GlobalObjects.GetPlayer().deck_id > 0)
        {
            GlobalObjects.GetPlayer().deck_id--;
            InstantiateTeamMemberObject();
        }
    }

    void OnConfirmButtonClick(GameObject go)
    {
        SaveCurrentDeckList();
    }

    /// <summary>
    /// Builds the ids in display order, so the leader comes first. The API takes a 1-based deck
    /// number, and this local list shadows the field of the same name.
    /// </summary>
    public void SaveCurrentDeckList()
    {
        List<int> poolIds = new List<int>();
        for (int i = 0; i < teamMembers.Count; i++)
        {
            poolIds.Add(teamMembers[i].GetSpiritData().pool_id);
        }
        DeckEditAPI deckEditAPI = new DeckEditAPI(GlobalObjects.GetSessionKey(), GlobalObjects.GetPlayer().deck_id + 1, poolIds);
        // Success and error callbacks run when the request finishes, after this method has
        // returned.
        deckEditAPI.SetCallBack((api) => OnDeckEditAPIComplete(api), (api, status, message) => OnDeckEditAPIError(api, status, message));
        deckEditAPI.Start();
    }

    /// <summary>
    /// Marks the deck as saved and replaces all deck data with the server's returned list before
    /// any pending switch runs.
    /// </summary>
    void OnDeckEditAPIComplete(APIBase api)
    {
        confirmButton.isEnabled = false;
        GlobalObjects.GetPlayer().deckData = new DeckObjects(((DeckEditAPI)api).GetDeckList());
        StartCoroutine(ChangeDeckAfterNextUpdate());
    }

    /// <summary>
    /// Waits one fixed update before switching, then clears whichever pending flag is set so each
    /// switch happens once.
    /// </summary>
    IEnumerator ChangeDeckAfterNextUpdate()
    {
        yield return new WaitForFixedUpdate();
        if (isGoingToPreDeck)
        {
            isGoingToPreDeck = false;
            GoToPreviousDeck();
        }

        if (isGoingToNextDeck)
        {
            isGoingToNextDeck = false;
            GoToNextDeck();
        }
    }

    /// <summary>
    /// Failures are only logged: confirm stays enabled and any pending switch flag stays set.
    /// </summary>
    void OnDeckEditAPIError(APIBase api, int status, string message)
    {
        LogUtil.Info("Error: " + message);
    }


    /// <summary>
    /// Detects a long press on the tip 405 button by comparing the elapsed time since
    /// pressStartTime with holdingTime.
    /// </summary>
    void Update()
    {
        if (newbieTips405.activeSelf && newbieTips405Btn.isPress)
        {
            if (Time.time - newbieTips405Btn.pressStartTime > newbieTips405Btn.holdingTime)
            {
                newbieTips405.gameObject.SetActive(false);
                newbieTips406.gameObject.SetActive(true);
                int deck_id = GlobalObjects.GetPlayer().deck_id;
                // Opens the tutorial info panel for the spirit at slot index 2 of the current
                // deck.
                MySpirit spirit = GlobalObjects.GetPlayer().deckData.deckList[deck_id][2];
                newbieSpiritInforPanelController.Init(spirit, true, false, false, null);
                // Clearing isPress makes the transition and analytics event fire only once per
                // press.
                newbieTips405Btn.isPress = false;

                // track event
                var properties = new EventProperties();
                properties.AddProperty("time", DateTimeUtil.GetNowTimestamp().ToString());
                AnalyticsManager.TrackEvent("new_popupInfo", properties);
            }
        }


    }
}

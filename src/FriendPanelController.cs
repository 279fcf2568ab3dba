/*
 * Shows one friend entry in an NGUI scroll view and recycles itself as the list scrolls, so a few
 * panel objects can stand in for a longer list. Init stores the shared friend list and row order,
 * wires the add and delete buttons and hooks scroll events. Each time the panel's collider leaves
 * the "DragScrollView" trigger, nowIndex steps up or down and ResetData repositions the panel,
 * swaps buttons and reloads it through LoadData. Sprites download into per-index caches and are
 * applied a fixed update later. Add and remove go to the server, flip the entry's type, then
 * refresh the following list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FriendPanelController : MonoBehaviour {

    public UI2DSprite spiritSprite;

    public UISprite spiritFrameSprite;
    public UISprite friendFrameSprite;

    public UI2DSprite friendFBPic;

    public GameObject deleteButton;
    public GameObject addButton;
    public UILabel lvLabel;
    public UILabel nameLabel;
    public UILabel spiritLvLabel;

    /// <summary>
    /// Shared with Init's caller; friends, panelType and the two sprite caches are all indexed by
    /// nowIndex.
    /// </summary>
    private List<OtherPlayer> friends;
    private Sprite[] friendFBPics;
    private Sprite[] spiritSprites;

    /// <summary>
    /// order[i] is the row slot where entry i is drawn; ResetPosition turns that slot into a y
    /// offset.
    /// </summary>
    private List<int> order;
    /// <summary>
    /// Per-entry Add/Delete state, starting as the Init type and flipped by the add and remove
    /// callbacks, so it outlives the recycling of this panel.
    /// </summary>
    private List<FriendPanelType> panelType;

    /// <summary>
    /// Entry currently shown; OnTriggerExit keeps it between 0 and friends.Count - 1.
    /// </summary>
    private int nowIndex;
    private Vector3 globalPos;
    private UIScrollView scrollPanel;

    private const float itemHeight = 103;

    /// <summary>
    /// Row count of the whole list; OnStopMoving compares order[nowIndex] with 0 and totalCount - 1
    /// to spot the list's ends.
    /// </summary>
    private int totalCount;

    private StatusPanelController statusPanelController;

    private UIPanel panel;

    private GameObject originPanel;

    private void OnTriggerExit(Collider collider)
    {
        if (collider.name == "DragScrollView")
        {
            // Position in the scroll view's parent frame; a positive y means the panel left the
            // trigger across the top, so it moves on to the next entry, otherwise it steps back
            // one.
            globalPos = transform.localPosition + transform.parent.localPosition;
            //check up or down
            if (globalPos.y > 0)
            {
                //up
                if (nowIndex < friends.Count-1)
                {
                    nowIndex++;
                    ResetData();
                }
            }
            else 
            {
                //down
                if (nowIndex > 0)
                {
                    nowIndex--;
                    ResetData();
                }
            }
        }
    }

    /// <summary>
    /// Must run before the panel is used. Both sprite caches are sized from friends.Count, so the
    /// list must not change length later. Without a statusPanelController, taps on the panel do
    /// nothing.
    /// </summary>
    public void Init(List<OtherPlayer> friends, List<int> order, FriendPanelType type, int totalCount, StatusPanelController statusPanelController = null)
    {
        this.friends = friends;
        this.order = order;
        this.statusPanelController = statusPanelController;
        this.totalCount = totalCount;
        scrollPanel = transform.parent.GetComponent<UIScrollView>();

        friendFBPics = new Sprite[friends.Count];
        spiritSprites = new Sprite[friends.Count];

        nowIndex = 0;

        ButtonControl.AddEventListenerComponent(deleteButton, OnDelete);
        ButtonControl.AddEventListenerComponent(addButton, OnAddFriend);


        // One entry per element of order, all starting as the given type.
        panelType = new List<FriendPanelType>(order.Count);

        for (int i = 0; i < order.Count; i++)
        {
            panelType.Add(type);
        }

        // ResetData relies on the caches and panelType built above, and ScrollPanelSet relies on
        // scrollPanel.
        ResetData();
        ColliderAdjust();
        ScrollPanelSet();
    }

    private void ResetData()
    {
        // Sprites are cleared first so a recycled panel does not keep the previous entry's
        // pictures while LoadData finds or downloads new ones.
        ResetPosition(order[nowIndex]);

        spiritSprite.sprite2D = null;
        friendFBPic.sprite2D = null;
        
        addButton.SetActive(panelType[nowIndex] == FriendPanelType.Add);
        deleteButton.SetActive(panelType[nowIndex] == FriendPanelType.Delete);

        LoadData(nowIndex);
    }

    private void ResetPosition(int index)
    {
        // Rows stack downward by itemHeight; for example slot 3 gives a y of -309.
        transform.localPosition = new Vector3(0, index*-1*itemHeight, 0);
    }

    private void ColliderAdjust()
    {
        BoxCollider bc = GetComponent<BoxCollider>();
        Vector3 temp = bc.size;
        // Only the height is forced to itemHeight; the other two sizes are taken from the old
        // size.
        bc.size = new Vector3(temp.x, itemHeight, temp.y);
    }

    private void ScrollPanelSet()
    {
        panel = scrollPanel.GetComponent<UIPanel>();
        // The scroll view's own restriction is off, so pulling the content back is left to
        // CheckRistrict.
        scrollPanel.restrictWithinPanel = false;
        scrollPanel.onStoppedMoving += OnStopMoving;
        scrollPanel.onDragFinished += OnStopMoving;
    }

    private void OnStopMoving()
    {
        // Only the panel showing the first or last row runs the restriction, so the other panels
        // never start a spring of their own.
        if (order[nowIndex] == totalCount - 1 || order[nowIndex] == 0)
        {
            CheckRistrict();
        }
    }

    void OnDestroy()
    {
        scrollPanel.onStoppedMoving -= OnStopMoving;
        scrollPanel.onDragFinished -= OnStopMoving;
    }

    public void CheckRistrict()
    {
        Bounds b = scrollPanel.bounds;
        // CalculateConstrainOffset gives how far the content bounds must move to fit inside the
        // panel's clip; offsets whose squared length is 0.1 or less are ignored.
        Vector3 co = panel.CalculateConstrainOffset(b.min, b.max);

        if (co.sqrMagnitude > 0.1f)
        {
            Vector3 ve = scrollPanel.transform.localPosition + co;
            // The target is rounded to whole units before SpringPanel eases the scroll view there
            // at speed 13 with strength 8.
            ve.x = Mathf.Round(ve.x);
            ve.y = Mathf.Round(ve.y); 
            SpringPanel.Begin(scrollPanel.gameObject, ve, 13f).strength = 8f;
        }
    }

    private void LoadData(int index)
    {
        DownloadFileComponent downloadFileComponent = new DownloadFileComponent();

        //spirit
        if (spiritSprites[index] == null)
        {
            // A cached sprite is shown at once; otherwise the download's result goes into the
            // cache and OnSpiritSpriteDownload applies it later.
            downloadFileComponent.DownloadMASprite(null, friends[index].leader.id, Spirit.SpriteType.Small, (Sprite r) =>
            {
                spiritSprites[index] = r;
            }, OnSpiritSpriteDownload);
        }
        else 
        {
            spiritSprite.sprite2D = spiritSprites[index];
        }

        //frame
        if (friends[index].playerType == OtherPlayer.PlayerType.FB)
        {
            // FB friends never show the delete button, whatever their panel type.
            deleteButton.SetActive(false);
            friendFrameSprite.spriteName = "general_frame_05";

            // Downloads only when nothing is cached and the friend has a picture; with no picture
            // the else branch assigns the empty cache, so no image shows.
            if (friendFBPics[index] == null && friends[index].fbUser.picture != null)//he may doesnt have profile picture
            {
                downloadFileComponent.DownloadFBSprite(null, friends[index].fbUser.id, friends[index].fbUser.picture, (Sprite r) =>
                {
                    friendFBPics[index] = r;
                }, OnFBSpriteDownload); 
                
            }
            else
            {
                friendFBPic.sprite2D = friendFBPics[index];
            }
        }
        else 
        {
            deleteButton.SetActive(panelType[index] == FriendPanelType.Delete);
            if (panelType[index] == FriendPanelType.Delete)
            {
                friendFrameSprite.spriteName = "general_frame_06";
            }
            else
            {
                // Non-FB entries of type Add get no frame.
                friendFrameSprite.spriteName = string.Empty;
            }
        }

        //spirit lv
        if (friends[index].leader.lv == (int)friends[index].leader.rank * 10)
        {
            spiritLvLabel.text = "Max";
        }
        else
        {
            spiritLvLabel.text = "Lv." + friends[index].leader.lv.ToString();
        }

        //element color
        if (friends[index].leader.type == Spirit.Type.Fire)
        {
            // Fire and Thunder each have their own frame; every other element shares a third one.
            spiritFrameSprite.spriteName = "general_frame_02";
        }
        else if (friends[index].leader.type == Spirit.Type.Thunder)
        {
            spiritFrameSprite.spriteName = "general_frame_03";
        }
        else
        {
            spiritFrameSprite.spriteName = "general_frame_04";
        }

        //lv
        lvLabel.text = "LV"+ friends[index].lv.ToString();

        //name
        nameLabel.text = friends[index].name;
    }

    /// <summary>
    /// NGUI sends OnClick when this panel's collider is tapped; it hides the origin panel and opens
    /// the status panel for the entry shown.
    /// </summary>
    private void OnClick()
    {
        if (statusPanelController != null)
        {
            statusPanelController.GetOriginPanel().SetActive(false);
            statusPanelController.gameObject.SetActive(true);
            statusPanelController.GetComponent<TweenScale>().PlayForward();
            statusPanelController.Init(friends[nowIndex]);
        }
    }

    void OnFBSpriteDownload(GameObject go, float progress)
    {
        // Only completion counts; progress is truncated, so 99.9 does not trigger the update.
        if ((int)progress == 100)
            StartCoroutine(SetFBSpriteNextUpdate());
    }

    IEnumerator SetFBSpriteNextUpdate()
    {
        // Waits one fixed update, then reads nowIndex at that moment, so a panel already recycled
        // to another entry shows that entry's cached sprite, or keeps its image if none is cached.
        yield return new WaitForFixedUpdate();
        if (friendFBPics[nowIndex] != null)
        {
            friendFBPic.sprite2D = friendFBPics[nowIndex];
        }
    }

    void OnSpiritSpriteDownload(GameObject go, float progress)
    {
        if ((int)progress == 100)
            StartCoroutine(SetSpiritSpriteNextUpdate());
    }

    IEnumerator SetSpiritSpriteNextUpdate()
    {
        yield return new WaitForFixedUpdate();
        if (spiritSprites[nowIndex] != null)
        {
            spiritSprite.sprite2D = spiritSprites[nowIndex];
        }
    }

    public enum FriendPanelType
    {
        Delete,
        Add
    }

    public void OnDelete(GameObject go)
    {
        // Removes the shown friend on the server by session key; the panel only changes once
        // OnFriendRemoveComplete runs.
        FriendRemoveAPI api = new FriendRemoveAPI(GlobalObjects.GetSessionKey(), friends[nowIndex].user_id);
        api.SetCallBack(OnFriendRemoveComplete, OnFriendRemoveError);
        api.Start();

        EventProperties ep = new EventProperties();
        ep.AddProperty("time", DateTimeUtil.GetNowTimestamp().ToString());
        AnalyticsManager.TrackEvent("tap_delFriend", ep);
    }

    void OnFriendRemoveComplete(APIBase api)
    {
        // The entry becomes addable again and its buttons swap at once; the following list is then
        // reloaded in the background.
        panelType[nowIndex] = FriendPanelType.Add;
        addButton.SetActive(true);
        deleteButton.SetActive(false);

        GetComponent<MAComponent>().ShowAlertDialog(string.Empty, "刪除好友成功！","確認");

        UpdateFriendList();
    }

    void OnFriendRemoveError(APIBase api, int status, string message)
    {
        LogUtil.Info(message);
    }

    public void OnAddFriend(GameObject go)
    {
        FriendAddAPI api = new FriendAddAPI(GlobalObjects.GetSessionKey(), friends[nowIndex].user_id);
        api.SetCallBack(OnFriendAddComplete, OnFriendAddError);
        api.Start();

        EventProperties ep = new EventProperties();
        ep.AddProperty("time", DateTimeUtil.GetNowTimestamp().ToString());
        AnalyticsManager.TrackEvent("tap_addFriend", ep);
    }

    void OnFriendAddComplete(APIBase api)
    {
        panelType[nowIndex] = FriendPanelType.Delete;
        addButton.SetActive(false);
        deleteButton.SetActive(true);
        GetComponent<MAComponent>().ShowAlertDialog(string.Empty, "新增好友成功！","確認");

        UpdateFriendList();
    }

    void OnFriendAddError(APIBase api, int status, string message)
    {
        // Only a full friend list and adding oneself get dialogs; every failure's message is
        // logged.
        switch((APIBase.ErrorCode)status)
        {
            case APIBase.ErrorCode.UserFollowingIsFull:
                GetComponent<MAComponent>().ShowAlertDialog("已達好友上限", "已達好友上限，請刪除目前好友後再加入新好友。", "確認");
                break;
            case APIBase.ErrorCode.YouShouldNotAddYourselfAsFriend:
                GetComponent<MAComponent>().ShowAlertDialog("發生錯誤了！", "請不要加自己為好友啊啊啊~~", "確認");
                break;
        }

        LogUtil.Info(message);
    }

    private void UpdateFriendList()
    {
        FriendListAPI api = new FriendListAPI(GlobalObjects.GetSessionKey());
        api.SetCallBack(OnFriendListComplete, OnFriendListError);
        api.Start();
    }

    void OnFriendListComplete(APIBase api)
    {
        FriendListAPI friendListAPI = (FriendListAPI)api;
        // Replaces the player's following list with the list the server returned.
        GlobalObjects.GetPlayer().followingList = friendListAPI.GetFriendList();
    }

    void OnFriendListError(APIBase api, int status, string message)
    {
        LogUtil.Info(message);
    }
}

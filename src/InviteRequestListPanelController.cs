/*
 * Displays one request row: the sender's level, name, leader spirit image and type frame, and for
 * FB players a profile picture, placed vertically by the request's index in the full list. Init
 * stores the requests and indices given by the list controller, sizes per-request sprite caches
 * and shows the entry at nowIndex. Images download asynchronously into the caches; when a download
 * reports 100 percent, a coroutine copies the cached sprite into the displayed image after the
 * next fixed update. The send button passes the shown request's id to the delegate from Init.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InviteRequestListPanelController : MonoBehaviour
{
    public delegate void VoidDelegate(int requestID);

    VoidDelegate onInviteRequestClick;

    List<RequestObject> requestList;
    List<int> order;

	public UILabel lvLabel;
    public UILabel nameLabel;
    public GameObject sendButton;
    public UI2DSprite friendFBPic;

    UnityEngine.Sprite[] friendFBPics;
    UnityEngine.Sprite[] spiritSprites;

    /// <summary>
    /// Index into requestList and order of the shown entry; only Init assigns it, setting it to 0.
    /// </summary>
    int nowIndex;
	public UI2DSprite spiritSprite;
    public UISprite spiritFrameSprite;
    public UISprite friendFrameSprite;

    public void Init (List<RequestObject> requestList, List<int> order, VoidDelegate onInviteRequestClick) {
        ButtonControl.AddEventListenerComponent(sendButton, OnButtonClick);
        this.requestList = requestList;
        this.order = order;
        this.onInviteRequestClick = onInviteRequestClick;
        // One cache slot per request, so each download fills its own slot.
        this.friendFBPics = new UnityEngine.Sprite[requestList.Count];
        this.spiritSprites = new UnityEngine.Sprite[requestList.Count];
        nowIndex = 0;

        ResetData();
    }

    void ResetData()
    {
        ResetPosition(order[nowIndex]);
        // Clears both images so a reused panel shows nothing until the new sprites arrive.
        spiritSprite.sprite2D = null;
        friendFBPic.sprite2D = null;
        LoadData(nowIndex);
    }

    void OnButtonClick(GameObject go)
    {
        onInviteRequestClick(this.requestList[nowIndex].request_id);
    }

    void ResetPosition(int index) {
        // Rows are 116 units apart downward: order index 3 puts the row at y = -348.
        transform.localPosition = new Vector3(0f, (float)(index * -116), 0f);
    }

    void LoadData(int index) {
        DownloadFileComponent downloadFileComponent = new DownloadFileComponent();
        lvLabel.text = "LV" + requestList[index].showUser.lv;
        nameLabel.text = requestList[index].showUser.name;
        // A cached sprite is shown at once; otherwise the download callback only fills the cache
        // and OnSpiritSpriteDownload shows it.
        if (this.spiritSprites[index] == null) {
            downloadFileComponent.DownloadMASprite(null, requestList[index].showUser.leader.id, Spirit.SpriteType.Small, delegate(UnityEngine.Sprite r) {
                this.spiritSprites[index] = r;
            }, new UIEventListener.FloatDelegate(OnSpiritSpriteDownload));

        } else {
            spiritSprite.sprite2D = this.spiritSprites[index];
        }

        if (requestList[index].showUser.playerType == OtherPlayer.PlayerType.FB) {
            friendFrameSprite.spriteName = "general_frame_05";
            // Without a picture value no download starts and the cache slot, possibly null, is
            // shown.
            if (this.friendFBPics[index] == null && requestList[index].showUser.fbUser.picture != null) {
                downloadFileComponent.DownloadFBSprite(null, requestList[index].showUser.fbUser.id, requestList[index].showUser.fbUser.picture, r => {
                    this.friendFBPics[index] = r;
                }, new UIEventListener.FloatDelegate(OnFBSpriteDownload));
            } else {
                friendFBPic.sprite2D = this.friendFBPics[index];
            }
        }else{
            friendFrameSprite.spriteName = "general_frame_06";
        }

        // Fire and Thunder leaders get their own frames, and every other type shares the last one.
        if (requestList[index].showUser.leader.type == Spirit.Type.Fire) {
            spiritFrameSprite.spriteName = "general_frame_02";
        }else if (requestList[index].showUser.leader.type == Spirit.Type.Thunder) {
            spiritFrameSprite.spriteName = "general_frame_03";
        }else{
            spiritFrameSprite.spriteName = "general_frame_04";
        }

        lvLabel.text = "LV" + requestList[index].showUser.lv;
        nameLabel.text = requestList[index].showUser.name;
    }

    IEnumerator SetSpiritSpriteNextUpdate() {
        // Waits one fixed update before reading the cache, and assigns nothing if the slot is
        // still empty.
        yield return new WaitForFixedUpdate();
        if (this.spiritSprites[nowIndex] != null) {
            spiritSprite.sprite2D = this.spiritSprites[nowIndex];
        }
    }

    void OnSpiritSpriteDownload(GameObject go, float progress) {
        // The cast truncates, so any progress from 100 up to just below 101 triggers the display.
        if ((int)progress == 100) {
            StartCoroutine(SetSpiritSpriteNextUpdate());
        }
    }

    IEnumerator SetFBSpriteNextUpdate() {
        yield return new WaitForFixedUpdate();
        if (this.friendFBPics[nowIndex] != null) {
            friendFBPic.sprite2D = this.friendFBPics[nowIndex];
        }
    }

    void OnFBSpriteDownload(GameObject go, float progress) {
        if ((int)progress == 100) {
            StartCoroutine(SetFBSpriteNextUpdate());
        }
    }
}

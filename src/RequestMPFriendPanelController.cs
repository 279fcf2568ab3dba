/*
 * Shows one friend at a time in a scroll-list row and lets the player tick that friend for a
 * request. Init stores the shared friend list and slot order, then places the row at the slot for
 * index 0 and hooks into the parent scroll view. When the row leaves the "RequestMPDragScrollView"
 * trigger, nowIndex moves up or down and ResetData moves the row and refills its name, picture,
 * checkbox and countdown. Selection lives on each friend entry, so it survives moving the row to
 * another index. Friends still in their waiting period show a countdown that Update refreshes each
 * frame until the checkbox returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RequestMPFriendPanelController : MonoBehaviour
{
    private const float itemHeight = 103.0f;

    public UI2DSprite  friendFBPic;
    public UILabel nameLabel;
    public UISprite selectSprite;
    public UISprite unselectSprite;
    public UILabel countdownLabel;
    public GameObject checkBox;

    public delegate void BoolDelegate(bool isSelected);

    private List<RequestMPListController.RequestMPFriend> friends;
    /// <summary>
    /// Slot position for each friend index; ResetData multiplies order[nowIndex] by itemHeight to
    /// place the row.
    /// </summary>
    private List<int> order;
    private int nowIndex;
    private Vector3 globalPos;
    private BoolDelegate onSelectedDelegate;
    private UIScrollView scrollPanel;
    private UIPanel panel;
    /// <summary>
    /// Number of slots; OnStopMoving compares against totalCount - 1 to detect the last slot.
    /// </summary>
    private int totalCount;
    private bool isCanResend;

    public void Init(List<RequestMPListController.RequestMPFriend> friends, List<int> order, int totalCount,
                     BoolDelegate onSelectedDelegate, bool isCanResend = false)
    {
        ButtonControl.AddEventListenerComponent(checkBox, OnCheckboxClick);
        this.friends = friends;
        this.order = order;
        this.onSelectedDelegate = onSelectedDelegate;
        this.totalCount = totalCount;
        this.isCanResend = isCanResend;
        // ResetData reads order and friends, so both must be set first; ScrollPanelSet needs a
        // parent UIScrollView.
        nowIndex = 0;
        ResetData();
        ColliderAdjust();
        ScrollPanelSet();
    }

    /// <summary>
    /// Every friend is updated, not just the one shown, and the delegate fires only when a friend's
    /// selection actually changes, so callers counting selections stay in step.
    /// </summary>
    public void SelectAll(bool select)
    {
        for (int i = 0; i < friends.Count; i++) {
            bool wasSelected = friends[i].isSelect;
            friends[i].isSelect = select;
            // This checks each friend's own countdown state, and clears the
            // selection while that countdown is active.
            if (IsWaiting(i)) {
                friends[i].isSelect = false;
            }
            //全選択チェックを監視するためActiveに問わわず全件分処理してしまう
            if (onSelectedDelegate != null && wasSelected != friends[i].isSelect) {
                onSelectedDelegate(friends[i].isSelect);
            }

            // Only the displayed friend has sprites on screen; the rest are drawn when LoadData
            // reaches them.
            if (i == nowIndex) {
                selectSprite.gameObject.SetActive(friends[nowIndex].isSelect);
                unselectSprite.gameObject.SetActive(!friends[nowIndex].isSelect);
            }

        }
        Common.GetAudioContorller().PlayMySE(NewAudioController.SE.Select);
    }

    /// <summary>
    /// Entries with a user, or without a friend, never wait. Example: timestamp 10:00 UTC, now
    /// 20:00, no resend: 10:00 next day minus now is 14 h, so it is waiting.
    /// </summary>
    private bool IsWaiting(int i)
    {
        if (friends[i].user != null || friends[i].friend == null) {
            return false;
        }
        int hours = isCanResend ? 0 : 24;
        return (friends[i].timestamp.AddHours(hours) - DateTime.UtcNow).TotalSeconds > 0;
    }

    private void ResetData()
    {
        // Position is set before the picture is cleared and reloaded, so the row never shows the
        // previous friend's image in the new slot.
        ResetPosition(order[nowIndex]);
        friendFBPic.sprite2D = null;
        LoadData(nowIndex);
    }

    private void LoadData(int index)
    {
        countdownLabel.gameObject.SetActive(false);
        if (friends[index].user != null) {
            nameLabel.text = friends[index].user.name;
        } else {
            nameLabel.text = "LV" + friends[index].friend.lv + "\n" + friends[index].friend.name;
        }
        if (friends[index].picture == null) {
            var download = new DownloadFileComponent();
            if (friends[index].user != null) {
                if (friends[index].user.picture != null) {
                    // The lambda stores the sprite on the entry, so a later LoadData for this
                    // index uses the cached picture instead of downloading again.
                    download.DownloadFBSprite(gameObject, friends[index].user.id, friends[index].user.picture, r => {
                        friends[index].picture = r;
                    }, OnFBSpriteDownload);
                }
            } else {
                if (friends[index].friend.fbUser.picture != null) {
                    download.DownloadFBSprite(gameObject, friends[index].friend.fbUser.id, friends[index].friend.fbUser.picture, r => {
                        friends[index].picture = r;
                    }, OnFBSpriteDownload);
                }
            }
        } else {
            friendFBPic.sprite2D = friends[index].picture;
        }

        //経過時間
        TimeSpan activeTime = new TimeSpan(1, 0, 0, 1);
        if (friends[index].friend != null) {
            activeTime = DateTime.UtcNow - friends[index].timestamp;
            Debug.Log("UTC: " + System.DateTime.UtcNow.ToString());
            Debug.Log("timestamp: " + friends[index].timestamp.ToString());
            LogUtil.Info(activeTime.TotalSeconds);   
        }
        // The check uses a fixed 24 hours and does not consult isCanResend.
        if (friends[index].user != null || (activeTime).TotalHours > 24) {
            checkBox.SetActive(true);
            selectSprite.gameObject.SetActive(friends[index].isSelect);
            unselectSprite.gameObject.SetActive(!friends[index].isSelect);
        } else {
            //24h経過していないユーザ
            countdownLabel.gameObject.SetActive(true);
            checkBox.SetActive(false);
        }
    }

    private void Update()
    {
        //24h以内なら更新
        if (countdownLabel.gameObject.activeInHierarchy) {
            int second = 24;
            if (isCanResend) {
                second = 0;
            }
            // Above one hour the label shows hours:minutes (14 h 5 m gives "14:05"); below it
            // minutes:seconds (45 m 9 s gives "45:09").
            TimeSpan tempTime = friends[nowIndex].timestamp.AddHours(second) - DateTime.UtcNow;
            if (tempTime.TotalSeconds > 60 * 60) {
                countdownLabel.text = tempTime.Hours.ToString("D2") + ":" + tempTime.Minutes.ToString("D2");
            } else if (tempTime.TotalSeconds <= 0) {
                // Once the wait ends the checkbox returns and the friend starts deselected.
                countdownLabel.gameObject.SetActive(false);
                checkBox.SetActive(true);
                friends[nowIndex].isSelect = false;
                selectSprite.gameObject.SetActive(friends[nowIndex].isSelect);
                unselectSprite.gameObject.SetActive(!friends[nowIndex].isSelect);
            } else {
                countdownLabel.text = tempTime.Minutes.ToString("D2") + ":" + tempTime.Seconds.ToString("D2");
            }
        }
    }

    private void OnFBSpriteDownload(GameObject go, float progress)
    {
        // Progress is truncated to an int, so only a reported value of 100 or just above starts
        // the follow-up.
        if ((int)progress == 100) {
            // Because the image is loaded asynchronously,
            // it allow one frame seconds to sprite is ready.
            CoroutineController.GetInstance().MAStartCoroutine(SetFBSpriteNextUpdate());
        }
    }

    private void ResetPosition(int index)
    {
        // Example: slot 3 gives local y of -309.
        transform.localPosition = new Vector3(0, index * (-1) * itemHeight, 0);
    }

    private void ColliderAdjust()
    {
        var boxCollider = GetComponent<BoxCollider>();
        var size = boxCollider.size;
        // Keeps the width and sets the height to one row.
        boxCollider.size = new Vector3(size.x, itemHeight, size.y);
    }

    //補正のため、ScrollPanel設定
    private void ScrollPanelSet()
    {
        scrollPanel = transform.parent.GetComponent<UIScrollView>();
        panel = scrollPanel.GetComponent<UIPanel>();
        // Built-in restriction is turned off, so CheckRistrict springs the view back instead.
        scrollPanel.restrictWithinPanel = false;
        scrollPanel.onStoppedMoving += OnStopMoving;
        scrollPanel.onDragFinished += OnStopMoving;
    }

    private void OnStopMoving()
    {
        // Only the rows at the first or last slot correct the scroll view, so the check runs once
        // per edge rather than for every row.
        if (order[nowIndex] == totalCount - 1 || order[nowIndex] == 0) {
            CheckRistrict();
        }
    }

    void OnDestroy()
    {
        // Both handlers must be removed, or the scroll view keeps calling into a destroyed row.
        scrollPanel.onStoppedMoving -= OnStopMoving;
        scrollPanel.onDragFinished -= OnStopMoving;
    }

    public void CheckRistrict()
    {
        Bounds b = scrollPanel.bounds;
        Vector3 constraint = panel.CalculateConstrainOffset(b.min, b.max);

        // Small offsets below 0.1 squared are ignored so a nearly aligned view does not start a
        // spring.
        if (constraint.sqrMagnitude > 0.1f) {
            Vector3 pos = scrollPanel.transform.localPosition + constraint;
            pos.x = Mathf.Round(pos.x);
            pos.y = Mathf.Round(pos.y);
            SpringPanel sp = SpringPanel.Begin(scrollPanel.gameObject, pos, 13f);
            sp.strength = 8f;
        }
    }

    private IEnumerator SetFBSpriteNextUpdate()
    {
        // the sprite is ready by next frame.
        yield return new WaitForFixedUpdate();
        // Reads the current nowIndex, so the image shown is whatever has been cached for the
        // friend on display by then.
        if (friends[nowIndex].picture != null) {
            friendFBPic.sprite2D = friends[nowIndex].picture;
        }
    }

    private void OnCheckboxClick(GameObject go)
    {
        Common.GetAudioContorller().PlayMySE(NewAudioController.SE.Select);
        friends[nowIndex].isSelect = !friends[nowIndex].isSelect;
        selectSprite.gameObject.SetActive(friends[nowIndex].isSelect);
        unselectSprite.gameObject.SetActive(!friends[nowIndex].isSelect);

            // The delegate receives the new state so listeners can adjust their count by one.
            if (onSelectedDelegate != null) {
                    onSelectedDelegate(friends[nowIndex].isSelect);
            }
    }

    private void OnTriggerExit(Collider collider)
    {
        //画像が範囲から出たとき
        if (collider.name == "RequestMPDragScrollView") {
            //画像が範囲から出たとき場所を調べるためにglobalを見る
            globalPos = transform.localPosition + transform.parent.localPosition;
            // A positive y means the row left over the top, so it takes the next friend; otherwise
            // the previous one, within list bounds.
            if (globalPos.y > 0) {
                //上に流れていたとき
                if (nowIndex < friends.Count - 1) {
                    nowIndex++;
                    ResetData();
                } 
            } else {
                //下に流れていたとき
                if (nowIndex > 0) {
                    nowIndex--;                
                    ResetData();
                } 
            }
        }
    }
}

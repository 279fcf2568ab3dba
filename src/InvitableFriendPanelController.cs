/*
 * Shows one invitable FB friend with a checkbox as a recycled row in a scroll view: leaving the
 * "InvitableDragScrollView" trigger steps nowIndex and redraws the row. Selection is stored on the
 * shared InvitableFriend objects rather than on the panel, so it survives recycling and SelectAll.
 * Every change is reported through onSelectedDelegate with the new state.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class InvitableFriendPanelController : MonoBehaviour 
{
    public UI2DSprite friendFBPic;
    public UILabel nameLabel;
    public UISprite selectSprite;
    public UISprite unselectSprite;
    public UILabel countdownLabel;
    public GameObject chceckBox;

    List<InvitableListController.InvitableFriend> friends;
    List<int> order;

    /// <summary>
    /// Index into friends and order of the entry shown; OnTriggerExit keeps it in range.
    /// </summary>
    int nowIndex;

    Vector3 globalPos;

    /// <summary>
    /// Optional; receives true on select and false on deselect.
    /// </summary>
    BoolDelegate onSelectedDelegate;

    public void Init(List<InvitableListController.InvitableFriend> friends, List<int> order, BoolDelegate onSelectedDelegate)
    {
        ButtonControl.AddEventListenerComponent(chceckBox, OnCheckboxClick);

        this.friends = friends;
        this.order = order;
        this.onSelectedDelegate = onSelectedDelegate;

        nowIndex = 0;
        ResetData();
    }

    /// <summary>
    /// Every panel that calls this sets the flags on all entries, but only redraws its own row. The
    /// delegate fires only for entries whose flag actually changes, so a selection counter stays exact.
    /// </summary>
    public void SelectAll(bool select)
    {
        for (int i = 0; i < friends.Count; i++)
        {
            bool wasSelected = friends[i].isSelect;
            friends[i].isSelect = select;

            if (i == nowIndex)
            {
                selectSprite.gameObject.SetActive(friends[nowIndex].isSelect);
                unselectSprite.gameObject.SetActive(!friends[nowIndex].isSelect);
            }

            if (onSelectedDelegate != null && wasSelected != select)
            {
                onSelectedDelegate(select);
            }
        }

        Common.GetAudioContorller().PlayMySE(NewAudioController.SE.Select, 0f, false);
    }

    void ResetData()
    {
        ResetPosition(order[nowIndex]);

        friendFBPic.sprite2D = null;

        LoadData(nowIndex);
    }

    private void ResetPosition(int index)
    {
        // Fixed 103-unit rows; slot 2 gives a y of -206.
        transform.localPosition = new Vector3(0, index * -103, 0);
    }

    private void LoadData(int index)
    {
        nameLabel.text = friends[index].name;

        // Downloads only when no picture is stored and a URL exists; the result is stored on the
        // shared entry, so any row showing it later reuses it.
        if (friends[index].picture == null && friends[index].pictureUrl != null)
        {
            DownloadFileComponent downloadFileComponent = new DownloadFileComponent();
            downloadFileComponent.DownloadFBSprite(gameObject, friends[index].id, friends[index].pictureUrl, (Sprite r) =>
            {
                friends[index].picture = r;
            }, OnFBSpriteDownload);
        }
        else
        {
            friendFBPic.sprite2D = friends[index].picture;
        }

        selectSprite.gameObject.SetActive(friends[index].isSelect);
        unselectSprite.gameObject.SetActive(!friends[index].isSelect);
    }

    void OnFBSpriteDownload(GameObject go, float progress)
    {
        if ((int)progress == 100)
            CoroutineController.GetInstance().MAStartCoroutine(SetFBSpriteNextUpdate());
    }

    IEnumerator SetFBSpriteNextUpdate()
    {
        yield return new WaitForFixedUpdate();
        // Reads nowIndex at apply time, so a recycled row gets its current entry's picture if one
        // is stored.
        if (friends[nowIndex].picture != null)
        {
            friendFBPic.sprite2D = friends[nowIndex].picture;
        }
    }

    void OnCheckboxClick(GameObject go)
    {
        // Toggles the shared flag and redraws; the delegate then gets the new value.
        friends[nowIndex].isSelect = !friends[nowIndex].isSelect;
        
        selectSprite.gameObject.SetActive(friends[nowIndex].isSelect);
        unselectSprite.gameObject.SetActive(!friends[nowIndex].isSelect);

        if (onSelectedDelegate != null)
        {
            onSelectedDelegate(friends[nowIndex].isSelect);
        }

        Common.GetAudioContorller().PlayMySE(NewAudioController.SE.Select, 0f, false);
    }

    void OnTriggerExit(Collider collider)
    {
        if (collider.name == "InvitableDragScrollView")
        {
            globalPos = transform.localPosition + transform.parent.localPosition;
            //check up or down

            if (globalPos.y > 0)
            {
                //up
                if (nowIndex < friends.Count - 1)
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

    public delegate void BoolDelegate(bool isSelected);
}

/*
 * Shows a locked spirit's stats and evolution slots and lets the player unlock it either through
 * friends or by paying crystals. Init fills the labels, hides the pool, centre and top panels and
 * wires the buttons; the escape path shows those panels again and hides this page. Both unlock
 * routes end in UnLock, which calls CardUnLockAPI. On success the local crystal count and lock
 * flag are updated, a new-card animation plays when the spirit is new, and the callback from
 * RegistUnlockEnd receives the spirit. Init must run first, since every handler reads spiritData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SealUnLockUIController : MonoBehaviour
{
    public UILabel lvLabel;
    public UILabel hpLabel;
    public UILabel atkLabel;
    public UILabel costLabel;
    public UILabel typeLabel;
    public UILabel nameLabel;
    public UI2DSprite mainCardSprite;
    public List<UISprite> pointSpriteList;
    public List<UISprite> slotSpriteList;
    public List<SealSpriteController> friendPicSpriteList;
    public GameObject friendSealButton;
    public GameObject holyWaterSealButton;
    public GameObject escapeButton;
    public GameObject page;
    public UIPanel panel;
    /// <summary>
    /// Set in Awake from the attached MAComponent; used for the unlock sound.
    /// </summary>
    private NewAudioController audioController;

    private string requestSealMassage = "請好友幫忙解除封印";
    public RankInfoObjectController rankInfoObjectController;

    private string comfirmCrystalTitle = "解鎖確定";
    private string lackCrystalTitle = "聖水不足";

    private MySpirit spiritData;
    private RequestMPListController requestUI;
    private string waterSlotString = "spirits_icon_14";
    private string fireSlotString = "spirits_icon_13";
    private string thunderSlotString = "spirits_icon_15";

    private string waterPointString = "spirits_icon_11";
    private string firePointString = "spirits_icon_10";
    private string thunderPointString = "spirits_icon_12";
    private string friendUnLockString = "spirits_btn_25";
    private string nowUnLockString = "spirits_btn_50";

    private int unlockFriendNeedCount = 3;
    /// <summary>
    /// Crystals sent with the last unlock request, 0 on the friend route; subtracted from the
    /// player's balance on success.
    /// </summary>
    private int useCrystalNum;
    private static DialogControl.DialogDelegate ael;

    private UnLockDelegate unLockEnd;
    /// <summary>
    /// The three panel fields are hidden in Init and restored in OnEscapeButtonClick; null ones are
    /// skipped both times.
    /// </summary>
    private TopPanelConrtoller topPanelController;
    private CenterPanelController centerPanelController;
    private PoolController poolController;

    private RankInfoObjectController info;

    private void Awake()
    {
        audioController = this.GetComponent<MAComponent>().GetNewAudioController();
    }

    /// <summary>
    /// pool_id and id joined by an underscore, e.g. pool_id 12 and id 305 give "12_305"; empty
    /// until Init assigns a spirit.
    /// </summary>
    public string GetNowUnLockValue
    {
        get
        {
            string unLockId = string.Empty;
  
            if (spiritData != null)
            {
                string poolId = spiritData.pool_id.ToString();
                string id = spiritData.id.ToString();
                unLockId = poolId + "_" + id;
            }

            return unLockId;
        }
    }

    /// <summary>
    /// Hides this page and shows the request list. If the stored isFBBind flag is not true, it also
    /// asks the player to log in, and confirming returns to the title scene.
    /// </summary>
    void OnFriendSealButtonClick(GameObject go)
    {
        Show(false);
        requestUI.gameObject.SetActive(true);

        if (!PlayerPrefsX.GetBool("isFBBind"))
        {
            Singleton<DialogManager>.Instance.ShowConfirmDialog(string.Empty, "登入fb才能請朋友幫解此精靈的封印，登入fb？", "登入", "取消", delegate()
            {
                Common.BackToTitleScene();
            },
            null, false);
        }
    }

    void OnUnLockButtonClick(GameObject go)
    {
        UnLock(false);
    }

    /// <summary>
    /// A balance equal to the cost counts as enough. When short, a dialog offers the shop;
    /// otherwise a confirmation leads to UnLock(true).
    /// </summary>
    void OnCrystalUnLockButtonClick(GameObject go)
    {
        int myCrystalNum = GlobalObjects.GetPlayer().crystal;
        int needCrystalNum = spiritData.unlock_crystal;
        if (myCrystalNum < needCrystalNum)
        {
            Singleton<DialogManager>.Instance.ShowConfirmDialog(lackCrystalTitle, "您有" + myCrystalNum.ToString() + "聖水,您的聖水不足無法直接解封印", "去商店購買", "取消", OnGoToShopClick,null, false);
        }
        else
        {
            Singleton<DialogManager>.Instance.ShowConfirmDialog(comfirmCrystalTitle, "您有" + myCrystalNum.ToString() + "聖水,用" + needCrystalNum + "聖水可直接解此精靈封印。", "聖水解封印", "取消", OnComfirmUnlockClick, null, false);
        }
    }

    /// <summary>
    /// Closes this panel first, restoring the hidden panels, then asks the object found by the name
    /// SpiritsCore to switch to the shop scene.
    /// </summary>
    void OnGoToShopClick()
    {
        OnEscapeButtonClick(null);
        GameObject core = GameObject.Find("SpiritsCore");
        core.GetComponent<SpiritsCore>().StartToShopScene();
    }

    void OnEscapeButtonClick(GameObject go)
    {
        if (poolController != null)
        {
            poolController.poolPanel.SetActive(true);
        }

        if (centerPanelController != null)
        {
            centerPanelController.OpenPanel();
            centerPanelController.confirmButton.gameObject.SetActive(true);
        }

        if (topPanelController != null)
        {
            topPanelController.gameObject.SetActive(true);
        }
        Show(false);
    }

    void OnComfirmUnlockClick()
    {
        UnLock(true);
    }

    /// <summary>
    /// The crystal amount is stored before the request starts so OnUnlockComplete subtracts exactly
    /// what was sent; the friend route sends 0. The analytics event is tracked only on the friend
    /// route, right after the request starts rather than on its result.
    /// </summary>
    void UnLock(bool isCrystalUse)
    {
        this.useCrystalNum = isCrystalUse ? this.spiritData.unlock_crystal : 0;

        CardUnLockAPI api = new CardUnLockAPI(GlobalObjects.GetSessionKey(), spiritData.pool_id, useCrystalNum);
        api.SetCallBack(OnUnlockComplete, OnUnlockError);
        api.Start();

        if (!isCrystalUse)
        {
            EventProperties properties = new EventProperties();
            properties.AddProperty("time", DateTimeUtil.GetNowTimestamp().ToString());

            AnalyticsManager.TrackEvent("tap_unlockFB", properties);
        }
    }

    /// <summary>
    /// Updates the local balance and lock flag to match the completed request, then hands the
    /// animation and closing to the coroutine.
    /// </summary>
    void OnUnlockComplete(APIBase api)
    {
        this.audioController.PlayMySE(NewAudioController.SE.UseWater, 0f, false);
        GlobalObjects.GetPlayer().crystal -= this.useCrystalNum;
        this.spiritData.is_lock = false;
        
        StartCoroutine(NewCardAnimation());
    }

    /// <summary>
    /// Only when NewCardFilter returns a non-empty list does it hide this page, load the rank info
    /// and the new-card scene, and wait for the animation. In every case it then restores the other
    /// panels and calls the unlock-end callback, which PoolController uses to open the info panel.
    /// </summary>
    IEnumerator NewCardAnimation()
    {
        int spiritID = spiritData.id;
        List<int> newCardIDList = GlobalObjects.NewCardFilter(new List<int> { spiritID });

        LogUtil.Info("newCards" + newCardIDList.Count);
        if (newCardIDList.Count > 0)
        {
            this.Show(false);

            info = Singleton<ResourceLoadManager>.Instance.GetInst<RankInfoObjectController>(gameObject,
                ResourcePreb.RankInfo);

            NewCardSceneController newCardSceneController = Singleton<ResourceLoadManager>.Instance.GetInst<NewCardSceneController>
            (
                Singleton<ResourceLoadManager>.Instance.gameObject,
                ResourcePreb.NewCardScene
            );

            newCardSceneController.Init(newCardIDList, NewCardAnimCompelete, info);
            yield return StartCoroutine(newCardSceneController.PlayAnimation());
        }

        this.OnEscapeButtonClick(null);
        if (this.unLockEnd != null)
        {
            this.unLockEnd(spiritData);
        }
    }

    /// <summary>
    /// Removes the new-card scene once its animation reports completion.
    /// </summary>
    void NewCardAnimCompelete()
    {
        Singleton<ResourceLoadManager>.Instance.DestroyUI(ResourcePreb.NewCardScene);
    }

    /// <summary>
    /// Shows a generic error; the spirit stays locked and this panel stays open.
    /// </summary>
    void OnUnlockError(APIBase api, int status, string message)
    {
        Common.ShowCommonError();
    }

    /// <summary>
    /// Downloads the middle-size art only when no sprite is set. Init clears the sprite first, so
    /// each Init starts a download whose callback fills the sprite when it arrives.
    /// </summary>
    void UpdateCardSprite()
    {
        DownloadFileComponent downLoader = new DownloadFileComponent();

        if (this.mainCardSprite.sprite2D == null)
        {
            downLoader.DownloadMASprite(null, this.spiritData.id, Spirit.SpriteType.Middle
            , (r) =>
            {
                this.mainCardSprite.sprite2D = r;
            }, null);
        }
    }

    /// <summary>
    /// Walks slotSpriteList and uses the same index in pointSpriteList, so pointSpriteList needs at
    /// least as many entries. Slots below evo_max and points below evo_now are shown and styled by
    /// type; e.g. with five slots, evo_max 3 and evo_now 1 show slots 0-2 and point 0. Types other
    /// than the three listed keep their previous sprite name.
    /// </summary>
    void EvoPointSet()
    {
        for (int i = 0; i < slotSpriteList.Count; i++)
        {
            if (i < spiritData.evo_max)
            {
                slotSpriteList[i].gameObject.SetActive(true);
                switch (spiritData.type)
                {
                    case Spirit.Type.Water:
                        slotSpriteList[i].spriteName = waterSlotString;
                        break;
                    case Spirit.Type.Thunder:
                        slotSpriteList[i].spriteName = thunderSlotString;
                        break;
                    case Spirit.Type.Fire:
                        slotSpriteList[i].spriteName = fireSlotString;
                        break;
                }
            }
            else
            {
                slotSpriteList[i].gameObject.SetActive(false);
            }

            if (i < spiritData.evo_now)
            {
                pointSpriteList[i].gameObject.SetActive(true);
                switch (spiritData.type)
                {
                    case Spirit.Type.Water:
                        pointSpriteList[i].spriteName = waterPointString;
                        break;
                    case Spirit.Type.Thunder:
                        pointSpriteList[i].spriteName = thunderPointString;
                        break;
                    case Spirit.Type.Fire:
                        pointSpriteList[i].spriteName = firePointString;
                        break;
                }
            }
            else
            {
                pointSpriteList[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Three or more friend unlocks turn the friend button into an immediate unlock that calls
    /// UnLock with no crystals; fewer send it to the request flow. Listeners are added again on
    /// every Init.
    /// </summary>
    void SetButtonListenerMethod()
    {
        ButtonControl.AddEventListenerComponent(holyWaterSealButton, OnCrystalUnLockButtonClick);

        ButtonControl.AddEventListenerComponent(escapeButton, OnEscapeButtonClick);
        if (spiritData.unlock_friends.Count < 3)
        {
            friendSealButton.GetComponentInChildren<UILabel>().text = "找朋友幫解封印";
            ButtonControl.AddEventListenerComponent(friendSealButton, OnFriendSealButtonClick);
        }
        else
        {
            friendSealButton.GetComponentInChildren<UILabel>().text = "立即解封印";
            ButtonControl.AddEventListenerComponent(friendSealButton, OnUnLockButtonClick);
        }
    }

    /// <summary>
    /// Fills one picture per friend who has helped, in list order, and clears the remaining slots.
    /// </summary>
    void FriendSealSpriteUpdate()
    {
        //解鎖朋友圖片初始化
        for (int i = 0; i < friendPicSpriteList.Count; i++)
        {
            if (i < spiritData.unlock_friends.Count)
            {
                friendPicSpriteList[i].Init(spiritData.unlock_friends[i]);
            }
            else
            {
                friendPicSpriteList[i].RemoveSprite();
            }
        }
    }

    /// <summary>
    /// Optional panel arguments may be null and are then skipped when hiding or restoring; a depth
    /// of -1 keeps the panel's current depth.
    /// </summary>
    public void Init(MySpirit spiritData, int depth = -1, TopPanelConrtoller topPanelController = null, CenterPanelController centerPanelController = null, PoolController poolController = null)
    {
        LogUtil.Info("spiritData.unlock_friends.Count=" + spiritData.unlock_friends.Count);
        LogUtil.Info("spiritData.pool_id" + spiritData.pool_id);

        this.spiritData = spiritData;
        this.topPanelController = topPanelController;
        this.centerPanelController = centerPanelController;
        this.poolController = poolController;
        this.mainCardSprite.sprite2D = null;
        UpdateCardSprite();

        // Level over cap, with the cap as rank*10, e.g. level 12 at rank 4 shows "12/40".
        lvLabel.text = spiritData.lv.ToString() + "/" + ((int)spiritData.rank * 10).ToString();
        hpLabel.text = spiritData.hp_now.ToString();
        atkLabel.text = spiritData.atk_now.ToString();
        costLabel.text = spiritData.deck_cost.ToString();
        typeLabel.text = spiritData.descr;
        nameLabel.text = spiritData.name;

        EvoPointSet();

        if (depth != -1)
        {
            panel.depth = depth;
        }

        Show(true);

        // Created once under this object's parent and moved to this object's position on each
        // Init.
        if (requestUI == null)
        {
            requestUI = Singleton<ResourceLoadManager>.Instance.GetInst<RequestMPListController>(this.transform.parent.gameObject, ResourcePreb.RequestMp);
        }

        // Re-initialised on each call with the seal request type, the message and the current
        // unlock value.
        requestUI.InitRequestType(RequestMPListController.RequestType.Seal, requestSealMassage, GetNowUnLockValue);
        requestUI.transform.localPosition = this.transform.localPosition;

        if (poolController != null)
        {
            poolController.poolPanel.SetActive(false);
        }

        if (centerPanelController != null)
        {
            centerPanelController.CloseAllPanel();
            centerPanelController.confirmButton.gameObject.SetActive(false);
        }

        if (topPanelController != null)
        {
            topPanelController.gameObject.SetActive(false);
        }

        SetButtonListenerMethod();
        FriendSealSpriteUpdate();
    }

    public void Show(bool isShow)
    {
        page.SetActive(isShow);
    }

    /// <summary>
    /// Replaces any earlier callback; only one is kept.
    /// </summary>
    public void RegistUnlockEnd(UnLockDelegate method)
    {
        this.unLockEnd = method;
    }

    public delegate void UnLockDelegate(MySpirit spiritData);
}

/*
 * Runs the summon screen. On start it fetches the available summons from the server, lays out one
 * scroll-list item per entry and leads new players through tutorial tips. When a summon result
 * arrives through DoInvokeAnim, it preloads four images per summoned spirit and counts finished
 * downloads in Progress. Once the count is done, it swaps the menu for the summon scene and waits
 * for a press on the touch mask. Press and release drive the single or ten-card animator,
 * FixedUpdate polls for its End state, and ShowNewCard then ShowInforPanel show newly collected
 * spirits and the result panel before restoring the menu. invokeSpiritList and downloadFlag carry
 * state across these steps, so DoInvokeAnim must run before the mask is pressed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(MAComponent))]
public class InvokeCore : MonoBehaviour
{
    /// <summary>
    /// Taken in Awake from the required MAComponent, so it is ready before Start plays the
    /// background music.
    /// </summary>
    private NewAudioController audioController;

    public GameObject invokeScene;

    public GameObject friendshipInvokePrefab;
    public GameObject crystalInvokePrefab;
    public GameObject eventInvokePrefab;
    public GameObject termOfUsePrefab;

    public GameObject itemParent;
    public UIScrollBar scrollbar;

    /// <summary>
    /// Filled by InstantiateList in layout order. The tutorial buttons and MegaInvokeAgain act on
    /// the first entry that matches.
    /// </summary>
    private List<InvokeItemController> itemList = new List<InvokeItemController>();

    public SpiritInforPanelController spiritInfoPanelController;
    public SpiritInforPanel10Controller spiritInforPanel10Controller;

    public WebviewPanelController webviewPanel;

    public GameObject newbieTips1301;
    public GameObject newbieTips1301Btn;
    public GameObject newbieTips1401;
    public GameObject newbieTips1401Btn;
    public GameObject newbieTips1501;
    public GameObject newbieTips1501Btn;

    public GameObject normalInvokeScene;
    public GameObject crystalInvokeScene;

    public GameObject invoke1Anim; //召喚動畫
    public GameObject invoke10Anim;
    public GameObject invoke1Renderer; //實際精靈大頭貼
    /// <summary>
    /// Indexed by position in invokeSpiritList, like invoke10CardBackRenderer, so slot i shows
    /// spirit i.
    /// </summary>
    public GameObject[] invoke10Renderer;
    public GameObject[] invoke10CardBackRenderer;

    /// <summary>
    /// Set by DoInvokeAnim and read by Progress; invokeSpiritList is read by the press handler,
    /// FixedUpdate path and result panels.
    /// </summary>
    private InvokeObject invokeObject;
    private List<MySpirit> invokeSpiritList;

    public GameObject touchDetectionMask;

    public GameObject loadAPIMask;

    /// <summary>
    /// Number of image downloads still pending, set to four per spirit and counted down by
    /// Progress; the summon scene opens when it reaches zero.
    /// </summary>
    private int downloadFlag = 0;

    /// <summary>
    /// Becomes true on the first press of the touch mask and is reset by DoInvokeAnim, so each
    /// summon reacts to one press and one release.
    /// </summary>
    private bool isClick = false;

    public Texture cardBackS;
    public Texture cardBackA;
    public Texture cardBackB;
    public Texture cardBackC;

    /// <summary>
    /// Receives the small, big and deck textures; those downloads still count toward downloadFlag
    /// through Progress.
    /// </summary>
    private Texture tempTexture;

    public RankInfoObjectController rankInfoObjectController;

    void Awake()
    {
        invokeScene.SetActive(true);

        audioController = GetComponent<MAComponent>().GetNewAudioController();
    }

    /// <summary>
    /// Requests the player's collection with the session key and stores it globally. Errors are
    /// only logged. It runs at Start and again after each summon result, so new spirits are
    /// included.
    /// </summary>
    private void GetCollectionList()
    {
        CollectionListAPI api = new CollectionListAPI(GlobalObjects.GetSessionKey());
        api.SetCallBack(CollectionListComplete, CollectionListError);
        api.Start();
    }

    private void CollectionListComplete(APIBase api)
    {
        List<int> collectionList = ((CollectionListAPI)api).GetCollectionList();

        GlobalObjects.UpdateCollectionList(collectionList);

        LogUtil.Info("GlobalObjects.collectionList.Count" + GlobalObjects.collectionList.Count);
    }

    private void CollectionListError(APIBase api, int status, string message)
    {
        LogUtil.Info(message);
    }

    /// <summary>
    /// Entry point for a summon result. It stores the result and starts the image downloads that
    /// gate the animation. Choosing the single or ten-card layout depends only on whether the list
    /// has exactly one spirit.
    /// </summary>
    public void DoInvokeAnim(InvokeObject invokeObject, List<MySpirit> invokeSpiritList)
    {
        this.invokeObject = invokeObject;
        this.invokeSpiritList = invokeSpiritList;

        // Blocks input while loading; Progress hides it once every download has reported
        // completion.
        loadAPIMask.SetActive(true);

        isClick = false;

        if (invokeSpiritList.Count == 1)
        {
            // One spirit gives 1 * 4 = 4 downloads to wait for.
            downloadFlag = invokeSpiritList.Count * 4;

            //精靈圖片中圖大圖(大頭貼、戰鬥圖、地圖圖)預先下載
            DownloadFileComponent d = new DownloadFileComponent();
            // Only the middle image is shown, on the single-summon portrait; the other three are
            // fetched so they are on hand later.
            d.DownloadMATexture2D(null, invokeSpiritList[0].id, Spirit.SpriteType.Middle, 
                (r) => {
                    invoke1Renderer.GetComponent<Renderer>().material.mainTexture = r;
                }, new UIEventListener.FloatDelegate(Progress));
            d.DownloadMATexture2D(null, invokeSpiritList[0].id, Spirit.SpriteType.Small,
                (r) => { 
                    tempTexture = r; 
                }, new UIEventListener.FloatDelegate(Progress));
            d.DownloadMATexture2D(null, invokeSpiritList[0].id, Spirit.SpriteType.Big,
                (r) => { 
                    tempTexture = r; 
                }, new UIEventListener.FloatDelegate(Progress));
            d.DownloadMATexture2D(null, invokeSpiritList[0].id, Spirit.SpriteType.Deck,
                (r) => { 
                    tempTexture = r; 
                }, new UIEventListener.FloatDelegate(Progress));

            // FadeOut only waits out the transition; the downloads keep running meanwhile.
            StartCoroutine(FadeOut());
        }
        else 
        {
            // For example, ten spirits give 10 * 4 = 40 downloads before the scene opens.
            downloadFlag = invokeSpiritList.Count * 4;

            DownloadFileComponent d = new DownloadFileComponent();

            for (int i = 0; i < this.invokeSpiritList.Count; i++)
            {
                // A per-iteration copy captured by the lambdas, so each callback writes its own
                // slot. Capturing i directly would give every callback the loop's final value.
                int index = i;

                // Picks the card back by rank, with each plus rank sharing its base rank's back. A
                // rank not listed leaves the slot's previous texture.
                switch (this.invokeSpiritList[index].rank)
                {

                    case Spirit.Rank.S:
                    case Spirit.Rank.Sp:
                        invoke10CardBackRenderer[index].GetComponent<Renderer>().material.mainTexture = cardBackS;
                        break;
                    case Spirit.Rank.A:
                    case Spirit.Rank.Ap:
                        invoke10CardBackRenderer[index].GetComponent<Renderer>().material.mainTexture = cardBackA;
                        break;
                    case Spirit.Rank.B:
                    case Spirit.Rank.Bp:
                        invoke10CardBackRenderer[index].GetComponent<Renderer>().material.mainTexture = cardBackB;
                        break;
                    case Spirit.Rank.C:
                    case Spirit.Rank.Cp:
                        invoke10CardBackRenderer[index].GetComponent<Renderer>().material.mainTexture = cardBackC;
                        break;
                }

                //精靈圖片中圖大圖(大頭貼、戰鬥圖、地圖圖)預先下載
                d.DownloadMATexture2D(null, invokeSpiritList[i].id, Spirit.SpriteType.Middle, 
                    (r) => {
                        invoke10Renderer[index].GetComponent<Renderer>().material.mainTexture = r; 
                    },
                    new UIEventListener.FloatDelegate(Progress));

                d.DownloadMATexture2D(null, invokeSpiritList[i].id, Spirit.SpriteType.Small, 
                    (r) => { 
                        tempTexture = r; 
                    }, new UIEventListener.FloatDelegate(Progress));
                d.DownloadMATexture2D(null, invokeSpiritList[i].id, Spirit.SpriteType.Big, 
                    (r) => {
                        tempTexture = r;
                    }, new UIEventListener.FloatDelegate(Progress));
                d.DownloadMATexture2D(null, invokeSpiritList[i].id, Spirit.SpriteType.Deck, 
                    (r) => {
                        tempTexture = r;
                    }, new UIEventListener.FloatDelegate(Progress));
            }

            StartCoroutine(FadeOut());
        }
    }

    /// <summary>
    /// Press and release on the touch mask. The first press starts the animation. For a single
    /// summon, the release tells the animator to go on.
    /// </summary>
    private void OnDetectionMaskPress(GameObject go, bool isPress)
    {
        if (!isClick && isPress)
        {
            LogUtil.Info("DetectionMask Press");

            isClick = true;

            // The Animator gets Rank 1 to 4 for S down to C; the mask stays active so the release
            // can still be caught.
            if (invokeSpiritList.Count == 1)
            {
                invoke1Anim.SetActive(true);

                switch (invokeSpiritList[0].rank)
                {
                    case Spirit.Rank.S:
                    case Spirit.Rank.Sp:
                        invoke1Anim.GetComponentInChildren<Animator>().SetInteger("Rank", 1);
                        break;
                    case Spirit.Rank.A:
                    case Spirit.Rank.Ap:
                        invoke1Anim.GetComponentInChildren<Animator>().SetInteger("Rank", 2);
                        break;
                    case Spirit.Rank.B:
                    case Spirit.Rank.Bp:
                        invoke1Anim.GetComponentInChildren<Animator>().SetInteger("Rank", 3);
                        break;
                    case Spirit.Rank.C:
                    case Spirit.Rank.Cp:
                        invoke1Anim.GetComponentInChildren<Animator>().SetInteger("Rank", 4);
                        break;
                }
            }
            else
            {
                // The ten-card path hides the mask on press, so its release is never delivered and
                // needs no handling.
                touchDetectionMask.SetActive(false);
                invoke10Anim.SetActive(true);
            }

            audioController.PlayMySE(NewAudioController.SE.MagicCharge, 0f, false);
        }
        else if (isClick && !isPress)
        {
            LogUtil.Info("DetectionMask Release");
            if (invokeSpiritList.Count == 1)
            {
                touchDetectionMask.SetActive(false);
                invoke1Anim.GetComponentInChildren<Animator>().SetBool("IsRelease", true);
            }
        }
    }

    /// <summary>
    /// Removes the new-card scene before the result panel opens.
    /// </summary>
    private void NewCardSceneCallback()
    {
        Singleton<ResourceLoadManager>.Instance.DestroyUI(ResourcePreb.NewCardScene);
        ShowInforPanel();
    }

    private void ShowInforPanel()
    {
        // If the spirit count exceeds bag_limit, an alert says the extra spirits were placed on
        // the gift page; the result panel still opens.
        if (GlobalObjects.GetPlayer().spiritsArray.Count > GlobalObjects.GetPlayer().bag_limit)
        {
            Singleton<DialogManager>.Instance.ShowAlertDialog(string.Empty, "您的背包容量不足，超出背包容量的精靈，已為您放入「禮物」頁。", "確定", null);
        }
        if (invokeSpiritList.Count == 1)
        {
            // CheckNewbieInvoke is passed as the panel's callback so the tutorial chain can
            // continue from there.
            spiritInfoPanelController.Init(invokeSpiritList[0], false, true, false, CheckNewbieInvoke);
        }
        else
        {
            spiritInforPanel10Controller.Init(invokeObject, invokeSpiritList);
        }

        GetCollectionList();

        // Undoes what Progress hid: the summon list and the three menu panels.
        invokeScene.SetActive(true);

        MenuButtonsController.instance.menuButtons.SetActive(true);
        MenuButtonsController.instance.inforPanel.SetActive(true);
        MenuButtonsController.instance.mainOptionPanel.SetActive(true);

        StartCoroutine(FadeIn());
    }

    /// <summary>
    /// Collects the summoned ids and keeps those NewCardFilter returns. If any remain, the new-card
    /// scene plays and its callback reaches ShowInforPanel through NewCardSceneCallback; otherwise
    /// the panel opens at once.
    /// </summary>
    private void ShowNewCard()
    {
        List<int> invokeSpiritIDList = new List<int>();
        for (int i = 0; i < invokeSpiritList.Count; i++)
        {
            invokeSpiritIDList.Add(invokeSpiritList[i].id);
        }

        List<int> filteredNewSpiritIDList = GlobalObjects.NewCardFilter(invokeSpiritIDList);
        if (filteredNewSpiritIDList.Count > 0)
        {
            NewCardSceneController newCardSceneController = Singleton<ResourceLoadManager>.Instance.GetInst<NewCardSceneController>(Singleton<ResourceLoadManager>.Instance.gameObject, ResourcePreb.NewCardScene);
            newCardSceneController.Init(filteredNewSpiritIDList, NewCardSceneCallback, rankInfoObjectController);
            StartCoroutine(newCardSceneController.PlayAnimation());
        }
        else
        {
            ShowInforPanel();
        }

    }

    /// <summary>
    /// Polls the active summon animator each physics step for the End state on layer 0, then tears
    /// the scene down and moves on to the new-card step.
    /// </summary>
    void FixedUpdate()
    {
        //單抽動畫播完隱藏
        if (invoke1Anim.activeSelf)
        {
            if (invoke1Anim.GetComponentInChildren<Animator>().GetCurrentAnimatorStateInfo(0).IsName("End"))
            {
                StartCoroutine(FadeOut());

                // Resets the animator and rotation, then deactivates the object, so the next
                // summon starts clean and this check stops firing.
                invoke1Anim.GetComponentInChildren<Animator>().SetTrigger("End");
                invoke1Anim.GetComponentInChildren<Animator>().gameObject.transform.localRotation = Quaternion.identity;
                invoke1Anim.SetActive(false);
                normalInvokeScene.SetActive(false);
                crystalInvokeScene.SetActive(false);

                audioController.StopCurrentSE();

                ShowNewCard();
                // Returning skips the ten-card check in the same step, so ShowNewCard runs only
                // once.
                return;
            }
        }

        //十連抽動畫播完隱藏
        if (invoke10Anim.activeSelf)
        {
            if (invoke10Anim.GetComponentInChildren<Animator>().GetCurrentAnimatorStateInfo(0).IsName("End"))
            {
                StartCoroutine(FadeOut());

                invoke10Anim.GetComponentInChildren<Animator>().SetTrigger("End");
                invoke10Anim.SetActive(false);
                normalInvokeScene.SetActive(false);
                crystalInvokeScene.SetActive(false);

                audioController.StopCurrentSE();

                ShowNewCard();
            }
        }
    }

    /// <summary>
    /// Progress callback shared by every download. The cast truncates, so only a value of at least
    /// 100 counts; for example, 99.9 becomes 99 and is ignored.
    /// </summary>
    private void Progress(GameObject go, float progress)
    {
        if ((int)progress == 100)
        {
            downloadFlag--;
            // With 40 pending downloads, the scene opens on the 40th report of completion.
            if (downloadFlag == 0)
            {
                StartCoroutine(FadeIn());
                touchDetectionMask.SetActive(true);
                loadAPIMask.SetActive(false);
                audioController.PlayMySE(NewAudioController.SE.SummonRiver, 0f, true);

                // Friendship summons use the normal scene; every other type uses the crystal
                // scene.
                if (invokeObject.type == InvokeObject.InvokeType.Friendship)
                {
                    normalInvokeScene.SetActive(true);
                }
                else
                {
                    crystalInvokeScene.SetActive(true);
                }

                invokeScene.SetActive(false);
                MenuButtonsController.instance.menuButtons.SetActive(false);
                MenuButtonsController.instance.inforPanel.SetActive(false);
                MenuButtonsController.instance.mainOptionPanel.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Requests the summon list asynchronously, so itemList stays empty until
    /// OnInvokeListAPIComplete runs. The tutorial tip buttons registered here search that list when
    /// clicked.
    /// </summary>
    void Start()
    {
        MenuButtonsController.SetSubOptionPanelActive(false);
        MenuButtonsController.SetEventPanelActive(false);

        StartCoroutine(StartAnimation());

        audioController.PlayMyBGM(NewAudioController.BGM.InTown, true, true, 0f, 0f, true);

        GetInvokeList();

        ButtonControl.AddEventListenerComponent(newbieTips1301Btn, OnNewbieTips1301BtnClick);
        ButtonControl.AddEventListenerComponent(newbieTips1401Btn, OnNewbieTips1401BtnClick);
        ButtonControl.AddEventListenerComponent(newbieTips1501Btn, OnNewbieTips1501BtnClick);

        ButtonControl.AddPressEventListenerComponent(touchDetectionMask, OnDetectionMaskPress);

        // May show a tutorial tip before the list items exist.
        CheckNewbieInvoke();

        MenuButtonsController.instance.SetMaskActive(false);

        GetCollectionList();
    }

    /// <summary>
    /// Reloads the tutorial flags and acts only on the first unset one, in order: free friendship
    /// summon, friendship summon, crystal summon. If all are set it does nothing.
    /// </summary>
    public void CheckNewbieInvoke()
    {
        NewbieFlagManager.LoadFlag();
        if (!NewbieFlagManager.GetFlag(NewbieFlagManager.FlagType.InvokeFriendFree))
        {
            newbieTips1301.SetActive(true);
        }
        else if (!NewbieFlagManager.GetFlag(NewbieFlagManager.FlagType.InvokeFriend))
        {
            newbieTips1401.SetActive(true);
        }
        else if (!NewbieFlagManager.GetFlag(NewbieFlagManager.FlagType.InvokeCrystle))
        {
            // The crystal step first shows the owl dialog; tip 1501 appears only when that dialog
            // ends.
            GameObject gameObject = GameObject.Find("UI Root");
            OwlDialogControl owlDialogControl = Singleton<ResourceLoadManager>.Instance.GetInst<OwlDialogControl>(gameObject, ResourcePreb.OwlDialog);
            owlDialogControl.AddString("接下來下官為大人收集了50顆聖水，\n" + "讓大人來免費體驗一次聖水召喚的感覺！", OwlDialogControl.Type.Idle1);
            owlDialogControl.SetCallBack(OnDialog1501End);
        }
    }

    /// <summary>
    /// Closes the owl dialog and shows tip 1501. It scrolls the list back to its start, then shifts
    /// it by a fixed amount.
    /// </summary>
    void OnDialog1501End()
    {
        Singleton<ResourceLoadManager>.Instance.DestroyUI(ResourcePreb.OwlDialog);
        newbieTips1501.SetActive(true);
        itemParent.GetComponent<UIScrollView>().ResetPosition();
        itemParent.GetComponent<UIScrollView>().MoveRelative(new Vector3(0, 480, 0));
    }

    /// <summary>
    /// Each tutorial tip button hides its tip and triggers the first item of the needed type,
    /// logging one analytics event with the current timestamp. If no such item exists, only the tip
    /// is hidden.
    /// </summary>
    void OnNewbieTips1301BtnClick(GameObject go)
    {
        newbieTips1301.SetActive(false);
        for (int i = 0; i < itemList.Count; i++)
        {
            if (itemList[i].invoke.type == InvokeObject.InvokeType.Friendship)
            {
                itemList[i].OnNewbieFriendshipInvokeButton1Click(go);

                EventProperties prop = new EventProperties();
                prop.AddProperty("time", DateTimeUtil.GetNowTimestamp().ToString());
                AnalyticsManager.TrackEvent("new_freeSummon", prop);

                break;
            }
        }
    }

    void OnNewbieTips1401BtnClick(GameObject go)
    {
        newbieTips1401.SetActive(false);
        for (int i = 0; i < itemList.Count; i++)
        {
            if (itemList[i].invoke.type == InvokeObject.InvokeType.Friendship)
            {
                itemList[i].OnNewbieFriendshipInvokeButton2Click(go);

                EventProperties prop = new EventProperties();
                prop.AddProperty("time", DateTimeUtil.GetNowTimestamp().ToString());
                AnalyticsManager.TrackEvent("new_pointSummon", prop);

                break;
            }
        }
    }

    void OnNewbieTips1501BtnClick(GameObject go)
    {
        newbieTips1501.SetActive(false);
        for (int i = 0; i < itemList.Count; i++)
        {
            if (itemList[i].invoke.type == InvokeObject.InvokeType.Crystal)
            {
                itemList[i].OnNewbieCrystalInvokeButtonClick(go);

                EventProperties prop = new EventProperties();
                prop.AddProperty("time", DateTimeUtil.GetNowTimestamp().ToString());
                AnalyticsManager.TrackEvent("new_waterSummon", prop);

                break;
            }
        }
    }

    /// <summary>
    /// Repeats a summon from elsewhere. Friendship matches the first friendship item. Other types
    /// must match both type and id, so the default id of -1 finds an item only if one has that id.
    /// </summary>
    public void MegaInvokeAgain(InvokeObject.InvokeType invokeType, int id = -1)
    {
        //友情召喚
        if (invokeType == InvokeObject.InvokeType.Friendship)
        {
            for (int i = 0; i < itemList.Count; i++)
            {
                if (itemList[i].invoke.type == invokeType)
                {
                    itemList[i].OnMegaFriendshipInvokeButtonClick(gameObject);
                    break;
                }
            }
        }
        else
        {
            for (int i = 0; i < itemList.Count; i++)
            {
                if (itemList[i].invoke.type == invokeType && itemList[i].invoke.id == id)
                {
                    itemList[i].OnMegaCrystalInvokeButtonClick(gameObject);
                    break;
                }
            }
        }


    }

    /// <summary>
    /// Only waits for the duration TransitionEnd returns.
    /// </summary>
    private IEnumerator StartAnimation()
    {
        yield return new WaitForSeconds(TransitionMaskController.TransitionEnd());
    }

    private void GetInvokeList()
    {
        InvokeListAPI api = new InvokeListAPI(GlobalObjects.GetSessionKey());
        api.SetCallBack(OnInvokeListAPIComplete, OnInvokeListAPIError);
        api.Start();
    }

    private void OnInvokeListAPIComplete(APIBase api)
    {
        List<InvokeObject> invokeList = ((InvokeListAPI)api).GetInvokeList();
        // Stores the friend point total before the list is built from the same response.
        GlobalObjects.GetPlayer().UpdateFriendPoint(((InvokeListAPI)api).GetFriendPoint());
        InstantiateList(invokeList);
    }

    private void OnInvokeListAPIError(APIBase api, int status, string message)
    {
        LogUtil.Info("InvokeList API Error: " + message);
    }

    /// <summary>
    /// Builds the scroll list top to bottom, then adds the terms-of-use entry below it. A null list
    /// adds nothing, not even the terms entry.
    /// </summary>
    private void InstantiateList(List<InvokeObject> invokeList)
    {
        if (invokeList != null)
        {
            int y = 0;

            // Sorts by type name in descending order. For the types handled here, that gives
            // Friendship, then CrystalEvent, then Crystal.
            invokeList.Sort((left, right) => -left.type.ToString().CompareTo(right.type.ToString()));
            for (int i = 0; i < invokeList.Count; i++)
            {
                // Skips event summons whose expireTime has passed; other types are never filtered
                // by time.
                if (invokeList[i].type != InvokeObject.InvokeType.CrystalEvent ||
                        invokeList[i].expireTime > DateTimeUtil.GetNowTimestamp())
                {
                    InvokeItemController item = null;
                    NewbieFlagManager.LoadFlag();
                    switch (invokeList[i].type)
                    {
                        case InvokeObject.InvokeType.Friendship:
                            item = NGUITools.AddChild(itemParent, friendshipInvokePrefab).GetComponent<InvokeItemController>();
                            break;
                        case InvokeObject.InvokeType.Crystal:
                            item = NGUITools.AddChild(itemParent, crystalInvokePrefab).GetComponent<InvokeItemController>();
                            break;
                        case InvokeObject.InvokeType.CrystalEvent:
                            // Event summons are listed only after the crystal tutorial flag is
                            // set.
                            if (NewbieFlagManager.GetFlag(NewbieFlagManager.FlagType.InvokeCrystle))
                            {
                                item = NGUITools.AddChild(itemParent, eventInvokePrefab).GetComponent<InvokeItemController>();
                            }
                            break;
                    }

                    // Types not handled by the switch, and locked events, leave item null; they
                    // are skipped and do not move y.
                    if (item != null)
                    {
                        item.Init(invokeList[i], spiritInfoPanelController, spiritInforPanel10Controller, webviewPanel);
                        item.transform.localPosition = new Vector3(0, y, 0);

                        // Stacks items downward with a 30-unit gap. With heights 200 and 150, the
                        // items sit at 0 and -230 and the terms entry at -410.
                        y -= (item.GetItemHeight() + 30);

                        itemList.Add(item);
                    }
                }
            }

            GameObject termOfUseItem = NGUITools.AddChild(itemParent, termOfUsePrefab);
            termOfUseItem.transform.localPosition = new Vector3(0, y, 0);
            ButtonControl.AddEventListenerComponent(termOfUseItem, OnTermsOfUseButtonClick);
        }
    }

    void OnTermsOfUseButtonClick(GameObject go)
    {
        webviewPanel.OpenWebview("http://www.game-terms.example/provision.html");
    }

    /// <summary>
    /// FadeOut and FadeIn start a transition and wait for the duration it returns. Callers do not
    /// wait on them, so the following code runs right away.
    /// </summary>
    private IEnumerator FadeOut()
    {
        yield return new WaitForSeconds(TransitionMaskController.TransitionStart(0.25f, false));
    }

    private IEnumerator FadeIn()
    {
        yield return new WaitForSeconds(TransitionMaskController.TransitionEnd(0.25f));
    }
}

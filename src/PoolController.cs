/*
 * Builds and maintains the scrolling grid of the player's spirits. Init reads the saved sort
 * choice, copies the player's spirits, sorts them, and creates up to 40 item controllers, each
 * holding every 40th spirit of the sorted list. Sort buttons only record a pending sort type and
 * order; closing the sort panel applies them by re-sorting, picking the stat the items display and
 * re-feeding the existing items through ResetItemData. The UpdateAll*State methods remember the
 * scene type and the selected positions, so every re-feed can reapply them. While a drag is in
 * progress, Update moves the scroll bar to match the scroll view's position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PoolController : MonoBehaviour
{
    public GameObject itemPrefab;
    public GameObject poolTable;
    public UILabel poolLimitLabel;
    public UILabel sortButtonLabel;
    public UIButton[] sortButtons;
    public UIButton lowToHighButton;
    public UIButton highToLowButton;
    public UIButton sortEscButton;
    public GameObject inforPanelEscButton;
    public GameObject poolPanel;
    public SpiritInforPanelController spiritInforPanelController;
    public GameObject cardAppearPanel;
    /// <summary>
    /// Item controllers created by InstantiateItems, at most allLine*5 of them; ResetItemData
    /// reuses these rather than creating new ones.
    /// </summary>
    private List<SpiritItemController> itemList;
    /// <summary>
    /// allLine*5 = 40 is both the maximum number of item controllers and the stride used to share
    /// spirits among them.
    /// </summary>
    private int allLine = 8;
    /// <summary>
    /// Rows visible at once; Init combines it with the row count to size the scroll bar and its
    /// travel range.
    /// </summary>
    private int showLine = 4;
    /// <summary>
    /// The sort that is applied; newSortType and newSortOrderType hold the sort panel's choice
    /// until OnSortEscButtonClick applies it.
    /// </summary>
    private SortType nowSortType;
    private SortOrderType nowSortOrderType;
    private SortType newSortType;
    private SortOrderType newSortOrderType;
    /// <summary>
    /// The player's spirits in the current sort order; positions in this list are the pool ids
    /// given to items and to the UpdateAll*State methods.
    /// </summary>
    private List<MySpirit> spiritList;
    /// <summary>
    /// Which stat the items display, chosen in SortSpiritList from the sort type.
    /// </summary>
    private SpiritItemController.InforType infor;
    private SceneType sceneType;
    /// <summary>
    /// Last selection passed to an UpdateAll*State method, replayed by ResetItemData; oldMainPoolId
    /// is -1 when none has been recorded since Init.
    /// </summary>
    private List<int> oldPoolIds;
    private int oldMainPoolId;
    /// <summary>
    /// Created on the first Init and kept across later Init calls.
    /// </summary>
    private SealUnLockUIController sealUI;

    public enum SceneType
    {
        Deck,
        Enhance,
        Evolve,
        Sell
    }

    public enum SortType
    {
        Fav,            //最愛
        GetTime,        //入手順
        DeckCost,       //Deck Cost
        LV,             //LV
        HP,             //Hp
        ATK,            //攻擊力
        Type,           //屬性
        EvoMaterial,    //evo material
        Rank,           //星星
    }

    public enum SortOrderType
    {
        LowToHigh,
        HighToLow
    }

    public SceneType NowSceneType
    {
        get
        {
            return sceneType;
        }
    }

    /// <summary>
    /// Must run before the sort, reset and scroll methods, which rely on spiritList, itemList and
    /// the scroll fields set here. The two delegates reach only the items created in this call.
    /// </summary>
    public void Init(SpiritItemController.AddSpiritDelegate addSpiritDelegate,SpiritItemController.RemoveSpiritDelegate removeSpiritDelegate)
    {
        // Until the EvolutionMenu newbie flag is set, the saved preference is ignored and get-time
        // order is used.
        if (!NewbieFlagManager.GetFlag(NewbieFlagManager.FlagType.EvolutionMenu))
        {
            this.nowSortType = SortType.GetTime;
        }
        else
        {
            // Preferences are keyed by scene name, so each scene keeps its own choice; the
            // fallback 5 is SortType.ATK and the order fallback 1 is SortOrderType.HighToLow.
            this.nowSortType = (SortType)PlayerPrefs.GetInt(SpiritsCore.currentScene.ToString() + "SortType", 5);
        }

        this.nowSortOrderType = (SortOrderType)PlayerPrefs.GetInt(SpiritsCore.currentScene.ToString() + "SortOrderType", 1);
        this.newSortType = nowSortType;
        this.newSortOrderType = nowSortOrderType;
        this.sortButtonLabel.text = GetSortString(nowSortType);
        // ToList builds a separate list, so sorting it leaves the order of the player's
        // spiritsArray untouched.
        this.spiritList = GlobalObjects.GetPlayer().spiritsArray.ToList();

        // Items from an earlier Init are destroyed before itemList is replaced below.
        if (itemList != null && itemList.Count > 0)
        {
            for (int i = itemList.Count - 1; i >= 0; i--)
            {
                Destroy(itemList[i].gameObject);
            }
        }

        if (sealUI == null)
        {
            sealUI = Singleton<ResourceLoadManager>.Instance.GetInst<SealUnLockUIController>(this.gameObject, ResourcePreb.SealUnlock);
            // Sets the unlock UI's y to the negation of this controller's local y, e.g. 200 gives
            // -200.
            sealUI.transform.localPosition = new Vector3(0, this.transform.localPosition.y*-1, 0);
            // When an unlock finishes, SealUnlockEndCallBack opens the info panel for the unlocked
            // spirit.
            sealUI.RegistUnlockEnd(SealUnlockEndCallBack);
        }
        
        this.itemList = new List<SpiritItemController>();
        this.oldPoolIds = new List<int>();
        // -1 means no main selection until an UpdateAll*State call records one.
        this.oldMainPoolId = -1;

        // Sorting comes before InstantiateItems so items receive spirits in sorted order; the
        // ResetItemData call inside SortSpiritList has no items to touch yet at this point.
        this.SortSpiritList();
        this.InstantiateItems(addSpiritDelegate, removeSpiritDelegate);
        poolTable.GetComponentInParent<UIScrollView>().ResetPosition();
        // Owned count over bag limit, e.g. "37/100"; the leading empty string makes the + chain
        // concatenate strings.
        this.poolLimitLabel.text = string.Empty + GlobalObjects.GetPlayer().spiritsArray.Count + "/" + GlobalObjects.GetPlayer().bag_limit;

        // Button i stands for SortType i, so sortButtons must follow the enum order; the applied
        // type's button is disabled to mark it as chosen.
        for (int i = 0; i < sortButtons.Length; i++)
        {
            this.sortButtons[i].isEnabled = ((int)this.nowSortType == i) ? false : true;
            // Renames the buttons "00", "01" and so on.
            this.sortButtons[i].gameObject.name = i.ToString("D2");
            ButtonControl.AddEventListenerComponent(sortButtons[i].gameObject, OnSortButtonClick);
        }
        // The button for the applied order is disabled, the other enabled.
        this.lowToHighButton.isEnabled = (nowSortOrderType == SortOrderType.LowToHigh) ? false : true;
        this.highToLowButton.isEnabled = (nowSortOrderType == SortOrderType.HighToLow) ? false : true;
        ButtonControl.AddEventListenerComponent(lowToHighButton.gameObject, OnLowToHighButtonClick);
        ButtonControl.AddEventListenerComponent(highToLowButton.gameObject, OnHighToLowButtonClick);
        ButtonControl.AddEventListenerComponent(sortEscButton.gameObject, OnSortEscButtonClick);

        ButtonControl.AddEventListenerComponent(inforPanelEscButton.gameObject, OnInforPanelEscButtonClick);
        // Rows needed at five spirits per row. For example, 23 spirits give ceil(4.6) = 5 rows, a
        // bar size of 4/5 = 0.8 and a travel of (5 - 4) * 116 = 116.
        float scrollStep = Mathf.Ceil(spiritList.Count / 5.0f);
        scrollBar.barSize = showLine / scrollStep;
        denominator = (scrollStep - showLine) * 116;
        // Drag start and stop toggle isMoving, which Update polls.
        scrollView.onDragStarted += OnMovingStart;
        scrollView.onStoppedMoving += OnMovingEnd;
        scrollBar.value = 0;
    }

    /// <summary>
    /// Creates min(40, count) items. Item i gets the spirits at sorted positions i, i+40, i+80 and
    /// so on, together with those positions as pool ids. With 95 spirits, 40 items are made and
    /// item 3 holds positions 3, 43 and 83.
    /// </summary>
    void InstantiateItems(SpiritItemController.AddSpiritDelegate addSpiritDelegate, SpiritItemController.RemoveSpiritDelegate removeSpiritDelegate)
    {
        for (int i = 0; i < Mathf.Min(allLine * 5, spiritList.Count); i++)
        {
            SpiritItemController item = NGUITools.AddChild(this.poolTable, this.itemPrefab).GetComponent<SpiritItemController>();
            // Zero-padded names such as item00003.
            item.name = "item" + i.ToString("D5");

            List<MySpirit> spiritDataList = new List<MySpirit>();
            List<int> poolIdList = new List<int>();

            for (int j = i; j < spiritList.Count; j += allLine * 5)
            {
                spiritDataList.Add(spiritList[j]);
                poolIdList.Add(j);
            }

            item.Init(spiritDataList, poolIdList, this.infor, addSpiritDelegate, removeSpiritDelegate, spiritInforPanelController, this, sealUI);
            itemList.Add(item);
        }
    }

    /// <summary>
    /// Closing the info panel re-feeds every item from spiritList and replays the last selection
    /// state.
    /// </summary>
    void OnInforPanelEscButtonClick(GameObject go)
    {
        ResetItemData();
    }

    /// <summary>
    /// Reopens the info panel on the spirit that was just unlocked.
    /// </summary>
    void SealUnlockEndCallBack(MySpirit spiritData)
    {
        spiritInforPanelController.Init(spiritData, false, true, true, null);
    }

    /// <summary>
    /// Reassigns data to the existing items using the same stride-40 split as InstantiateItems,
    /// passing null for the delegates and references. The number of items stays as it was at Init.
    /// It then replays the last UpdateAll*State call for the recorded scene type.
    /// </summary>
    public void ResetItemData()
    {
        if (itemList == null)
        {
            return;
        }

        for (int i = 0; i < itemList.Count; i++)
        {
            SpiritItemController item = itemList[i];
            List<MySpirit> spiritDataList = new List<MySpirit>();
            List<int> poolIdList = new List<int>();

            for (int j = i; j < spiritList.Count; j += allLine * 5)
            {
                spiritDataList.Add(spiritList[j]);
                poolIdList.Add(j);
            }
            
            item.Init(spiritDataList, poolIdList, this.infor, null, null, null, null, null);
        }

        // sceneType starts as Deck, so before any UpdateAll*State call this replays the deck state
        // with the empty list from Init.
        switch (sceneType)
        {
            case SceneType.Deck:
                UpdateAllDeckState(oldPoolIds);
                break;
            case SceneType.Enhance:
                UpdateAllEnhanceState(oldPoolIds, oldMainPoolId);
                break;
            case SceneType.Evolve:
                UpdateAllEvolveState(oldPoolIds, oldMainPoolId);
                break;
            case SceneType.Sell:
                UpdateAllSellState(oldPoolIds);
                break;
        }
    }

    /// <summary>
    /// Each UpdateAll*State method records the scene and selection (positions in spiritList) before
    /// pushing them to every item, so a later re-sort or reset can reapply them.
    /// </summary>
    public void UpdateAllDeckState(List<int> poolIds)
    {
        this.sceneType = SceneType.Deck;
        this.oldPoolIds = poolIds;

        for (int i = 0; i < this.itemList.Count; i++)
        {
            this.itemList[i].ResetDeckState(poolIds);
        }
    }

    public void UpdateAllEnhanceState(List<int> poolIds, int mainPoolId)
    {
        this.sceneType = SceneType.Enhance;
        this.oldPoolIds = poolIds;
        this.oldMainPoolId = mainPoolId;

        for (int i = 0; i < this.itemList.Count; i++)
        {
            this.itemList[i].ResetEnhanceState(poolIds, mainPoolId);
        }
    }

    public void UpdateAllEvolveState(List<int> poolIds, int mainPoolId)
    {
        this.sceneType = SceneType.Evolve;
        this.oldPoolIds = poolIds;
        this.oldMainPoolId = mainPoolId;

        for (int i = 0; i < this.itemList.Count; i++)
        {
            this.itemList[i].ResetEvolveState(poolIds, mainPoolId);
        }
    }

    public void UpdateAllSellState(List<int> poolIds)
    {
        this.sceneType = SceneType.Sell;
        this.oldPoolIds = poolIds;

        for (int i = 0; i < this.itemList.Count; i++)
        {
            this.itemList[i].ResetSellState(poolIds);
        }
    }

    /// <summary>
    /// Only records the pending type and saves it to PlayerPrefs at once; the list is not re-sorted
    /// until the sort panel is closed.
    /// </summary>
    void OnSortButtonClick(GameObject go)
    {
        for (int i = 0; i < sortButtons.Length; i++)
        {
            if (sortButtons[i].gameObject == go)
            {
                sortButtons[i].isEnabled = false;
                newSortType = (SortType)i;
                PlayerPrefs.SetInt(SpiritsCore.currentScene.ToString() + "SortType", i);
            }
            else
            {
                sortButtons[i].isEnabled = true;
            }
        }
    }

    /// <summary>
    /// Records LowToHigh as pending and saves it; it takes effect when the sort panel closes.
    /// </summary>
    void OnLowToHighButtonClick(GameObject go)
    {
        lowToHighButton.isEnabled = false;
        highToLowButton.isEnabled = true;
        newSortOrderType = SortOrderType.LowToHigh;
        PlayerPrefs.SetInt(SpiritsCore.currentScene.ToString() + "SortOrderType", (int)SortOrderType.LowToHigh);
    }

    /// <summary>
    /// Records HighToLow as pending and saves it; it takes effect when the sort panel closes.
    /// </summary>
    void OnHighToLowButtonClick(GameObject go)
    {
        lowToHighButton.isEnabled = true;
        highToLowButton.isEnabled = false;
        newSortOrderType = SortOrderType.HighToLow;
        PlayerPrefs.SetInt(SpiritsCore.currentScene.ToString() + "SortOrderType", (int)SortOrderType.HighToLow);
    }

    /// <summary>
    /// Re-sorts only if the pending type or order differs from the applied one.
    /// </summary>
    void OnSortEscButtonClick(GameObject go)
    {
        if (nowSortType != newSortType || nowSortOrderType != newSortOrderType)
        {
            nowSortType = newSortType;
            nowSortOrderType = newSortOrderType;
            SortSpiritList();
        }
    }

    /// <summary>
    /// Sorts ascending by the chosen key, with ties broken by larger no first, then reverses the
    /// whole list for HighToLow. Afterwards it picks the stat the items display and re-feeds the
    /// items.
    /// </summary>
    void SortSpiritList()
    {
        this.sortButtonLabel.text = GetSortString(nowSortType);

        // List.Sort is not stable, so spirits that compare equal may change places between sorts.
        spiritList.Sort(delegate(MySpirit spiritX, MySpirit spiritY)
        {
            switch (this.nowSortType)
            {
                // Non-favourites come before favourites in this pass, so the HighToLow reverse
                // puts favourites first; within each group a larger no comes first.
                case SortType.Fav:
                    if (spiritX.is_fav && !spiritY.is_fav)
                    {
                        return 1;
                    }
                    else if ((spiritX.is_fav && spiritY.is_fav) || (!spiritX.is_fav && !spiritY.is_fav))
                    {
                        if (spiritX.no < spiritY.no) { return 1; }
                        else if (spiritX.no > spiritY.no) { return -1; }
                    }
                    else
                    {
                        return -1;
                    }

                    break;
                case SortType.GetTime:

                    // A larger pool_id comes first in this pass; HighToLow reverses it so smaller
                    // pool ids lead.
                    if (spiritX.pool_id < spiritY.pool_id) { return 1; }
                    else if (spiritX.pool_id > spiritY.pool_id) { return -1; }
                    break;
                case SortType.HP:
                    // Ascending by current HP, e.g. 500 before 800; equal HP falls back to larger
                    // no first.
                    if (spiritX.hp_now > spiritY.hp_now) { return 1; }
                    else if (spiritX.hp_now < spiritY.hp_now) { return -1; }
                    else
                    {
                        if (spiritX.no < spiritY.no) { return 1; }
                        else if (spiritX.no > spiritY.no) { return -1; }
                    }
                    break;
                case SortType.ATK:
                    if (spiritX.atk_now > spiritY.atk_now) { return 1; }
                    else if (spiritX.atk_now < spiritY.atk_now) { return -1; }
                    else
                    {
                        if (spiritX.no < spiritY.no) { return 1; }
                        else if (spiritX.no > spiritY.no) { return -1; }
                    }
                    break;
                case SortType.DeckCost:
                    if (spiritX.deck_cost > spiritY.deck_cost) { return 1; }
                    else if (spiritX.deck_cost < spiritY.deck_cost) { return -1; }
                    else
                    {
                        if (spiritX.no < spiritY.no) { return 1; }
                        else if (spiritX.no > spiritY.no) { return -1; }
                    }

                    break;
                case SortType.EvoMaterial:
                    // Same pattern as Fav: spirits without is_evo come before those with it, then
                    // larger no first.
                    if (spiritX.is_evo && !spiritY.is_evo)
                    {
                        return 1;
                    }
                    else if ((spiritX.is_evo && spiritY.is_evo) || (!spiritX.is_evo && !spiritY.is_evo))
                    {
                        if (spiritX.no < spiritY.no) { return 1; }
                        else if (spiritX.no > spiritY.no) { return -1; }
                    }
                    else
                    {
                        return -1;
                    }

                    break;
                case SortType.LV:
                    if (spiritX.lv > spiritY.lv) { return 1; }
                    else if (spiritX.lv < spiritY.lv) { return -1; }
                    else
                    {
                        if (spiritX.no < spiritY.no) { return 1; }
                        else if (spiritX.no > spiritY.no) { return -1; }
                    }
                    break;
                case SortType.Rank:
                    if (spiritX.rank > spiritY.rank) { return 1; }
                    else if (spiritX.rank < spiritY.rank) { return -1; }
                    else
                    {
                        if (spiritX.no < spiritY.no) { return 1; }
                        else if (spiritX.no > spiritY.no) { return -1; }
                    }
                    break;
                case SortType.Type:

                    if (spiritX.type > spiritY.type) { return 1; }
                    else if (spiritX.type < spiritY.type) { return -1; }
                    else
                    {
                        if (spiritX.no < spiritY.no) { return 1; }
                        else if (spiritX.no > spiritY.no) { return -1; }
                    }

                    break;
            }

            // Every comparison that finds no difference ends here with 0.
            return 0;
        }

        );

        // Reversing also flips the no tie-break, so HighToLow lists smaller no first among equal
        // keys.
        if (this.nowSortOrderType == SortOrderType.HighToLow)
        {
            spiritList.Reverse();
        }

        // Items show HP, ATK or deck cost when sorted by that stat, and level for every other
        // sort.
        infor = SpiritItemController.InforType.Lv;
        switch (this.nowSortType)
        {
            case SortType.Fav:
            case SortType.GetTime:
            case SortType.LV:
            case SortType.Type:
            case SortType.EvoMaterial:
            case SortType.Rank:

                infor = SpiritItemController.InforType.Lv;
                break;
            case SortType.HP:
                infor = SpiritItemController.InforType.Hp;
                break;
            case SortType.ATK:
                infor = SpiritItemController.InforType.Atk;
                break;
            case SortType.DeckCost:
                infor = SpiritItemController.InforType.DC;

                break;
        }

        // Re-feeds the items so they show the new order and stat.
        ResetItemData();
    }

    /// <summary>
    /// Returns the sort button label for each type; a type with no case gives an empty string.
    /// </summary>
    private string GetSortString(SortType type)
    {
        string result = string.Empty;

        switch (type)
        {
            case SortType.ATK:
                result = "攻擊";
                break;

            case SortType.DeckCost:
                result = "空間";
                break;

            case SortType.EvoMaterial:
                result = "進化素材";
                break;

            case SortType.Fav:
                result = "最愛";
                break;

            case SortType.GetTime:
                result = "入手時間";
                break;

            case SortType.HP:
                result = "生命";
                break;

            case SortType.LV:
                result = "等級";
                break;

            case SortType.Rank:
                result = "稀有";
                break;

            case SortType.Type:
                result = "屬性";

                break;
        }

        return result;
    }

    public UIScrollView scrollView;
    public UIScrollBar scrollBar;
    /// <summary>
    /// Scroll view y at which the bar reads 1, set in Init from the row count.
    /// </summary>
    private float denominator;
    /// <summary>
    /// True between drag start and stop.
    /// </summary>
    private bool isMoving;
    void OnMovingStart()
    {
        isMoving = true;
    }

    void OnMovingEnd()
    {
        isMoving = false;
    }

    /// <summary>
    /// The checks run in order: a position at or past denominator gives 1; otherwise a denominator
    /// of zero or less gives 0; otherwise the ratio is used, e.g. y 58 over 116 gives 0.5.
    /// </summary>
    void OnMoving()
    {
        if (scrollView.transform.localPosition.y >= denominator)
        {
            scrollBar.value = 1;
        }
        else if (denominator <= 0)
        {
            scrollBar.value = 0;
        }
        else
        {
            scrollBar.value = scrollView.transform.localPosition.y / denominator;
        }
    }

    /// <summary>
    /// Polls the scroll position every frame, but only while a drag is in progress.
    /// </summary>
    void Update()
    {
        if (isMoving)
        {
            OnMoving();
        }
    }
}

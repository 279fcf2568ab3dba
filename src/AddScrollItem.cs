/*
 * Builds a small recycled pool of list items for an NGUI scroll view. InitItem first clears any
 * earlier pool, then creates a trigger range object next to this object, then clones sampleItem at
 * most itemNum times under targetScrollView. Each clone gets every itemNum-th index starting at
 * its own number, so the pool together covers indices 0 to totalNum-1. ScrollViewItemAdjust later
 * moves each clone between its indices as it leaves the range.
 */
using UnityEngine;
using System.Collections.Generic;

public class AddScrollItem : MonoBehaviour {
    public int itemNum = 7;
    public float itemDistance = 100;
    public int totalNum = 30;
    public ScrollViewItemAdjust sampleItem;
    public UIScrollView targetScrollView;

    private string rangeName = "Range";

    private float rangeWidth = 2000;
    private Vector2 rangeSize;
    private GameObject adjustRangeTargat;


    /// <summary>
    /// Guards Init so the range object is created only once per Reset; Reset clears the flag so the
    /// next InitItem builds a fresh range.
    /// </summary>
    private bool isInit = false;

    List<GameObject> itemList = new List<GameObject>();

    public List<GameObject> ItemList {
        get {
            return itemList;
        }
        set {
            itemList = value;
        }
    }

    void Init() {
        if(!isInit) {
            isInit = true;
            // The range is rangeWidth wide and itemNum * itemDistance tall, e.g. 7 * 100 = 700, so
            // its height matches the whole pool.
            rangeSize = new Vector2(this.rangeWidth, this.itemNum * this.itemDistance);
             
            CreateRange();
        }
    }

    private void CreateRange() {
        // The range is a sibling of this object (a child of its parent), and its name is passed to
        // every item, whose trigger check compares collider names.
        this.adjustRangeTargat = NGUITools.AddChild(this.transform.parent.gameObject);
        this.adjustRangeTargat.name = this.rangeName;

        NGUITools.AddWidgetCollider(this.adjustRangeTargat);
        this.adjustRangeTargat.GetComponent<BoxCollider>().size = new Vector3(this.rangeSize.x, this.rangeSize.y, 0);
    }

    private void Reset() {
        this.isInit = false;

        if(this.adjustRangeTargat != null){
            Destroy(this.adjustRangeTargat);
        }
            
        if (this.itemList.Count > 0) {
            for(int i = 0 ; i < itemList.Count ; i ++) {
                Destroy (this.itemList [i]);
            }
        }

        this.itemList.Clear();
    }

    public void InitItem(int totalNum) {
        Reset ();
        Init ();
        this.totalNum = totalNum;

        // With itemNum 7 and totalNum 30, clone 0 gets 0,7,14,21,28 and clone 2 gets 2,9,16,23;
        // with totalNum 3 only three clones are made.
        for(int i = 0 ; i < Mathf.Min(totalNum, this.itemNum) ; i ++) {
            GameObject newItem = NGUITools.AddChild(this.targetScrollView.gameObject, this.sampleItem.gameObject);
            itemList.Add(newItem);
            ScrollViewItemAdjust newItemAdjust = newItem.GetComponent<ScrollViewItemAdjust>();
            newItemAdjust.scrollPanel = this.targetScrollView;

            List<int> orderList = new List<int>();

            for(int j = i ; j < totalNum; j += this.itemNum) {
                orderList.Add(j);
            }

            newItemAdjust.Init(orderList, totalNum, this.adjustRangeTargat.name);
        }

        this.targetScrollView.ResetPosition ();
    }
}

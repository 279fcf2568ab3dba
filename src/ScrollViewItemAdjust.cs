/*
 * Moves one recycled scroll-view item among a fixed list of slot indices. Init must run first: it
 * stores the slots, places and names the item, sizes its collider and subscribes to the scroll
 * view's stop and drag-finished events, which OnDestroy removes again. When the item's trigger
 * leaves the collider named targetRangeName, it steps to the next slot if its y plus its parent's
 * y is above zero, or to the previous slot otherwise. It then repositions, renames and calls
 * updateDelegate so the owner can refresh the content.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScrollViewItemAdjust : MonoBehaviour {
    [HideInInspector]
    public UIScrollView scrollPanel;
    public delegate void ItemUpdateDelegate();
    public ItemUpdateDelegate updateDelegate;

    [HideInInspector]
    public string namePrefix = "Item";
    private float gridDistance = 100;
    private float totalCount = 30;

    List<int> orderList;

    /// <summary>
    /// Returns -1 before Init supplies orderList; otherwise the slot currently shown.
    /// </summary>
    public int NowOrder {
        get {
            if (this.orderList == null) {
                return -1;
            }

            int nowOrder = this.orderList[this.nowOrderIndex];

            return nowOrder;
        }
    }

    int nowOrderIndex = 0;

    // When vertical is false ,reposition with x coordinate.
    private bool isVertical = true;
    public float GridDistance {
        get {
            return gridDistance;
        }
    }
    int closeCount = 0;
    private string targetRangeName = "DragScrollView";
    private UIPanel panel;

    void Reposition() {
        int nowOrder = this.orderList[this.nowOrderIndex];
        // Slot 9 with gridDistance 100 gives -900, so higher slots sit further down, or further
        // left when isVertical is false.
        float localPosition = -1 * nowOrder * this.gridDistance;

        if (this.isVertical) {
            this.gameObject.transform.localPosition = new Vector3(0, localPosition, 0);
        }else {
            this.gameObject.transform.localPosition = new Vector3(localPosition, 0, 0);
        }
    }

    void OnTriggerExit(Collider collider) {
        if(this.orderList == null){
            return;
        }
            
        if(collider.name == this.targetRangeName) {
            if((this.transform.localPosition + this.transform.parent.localPosition).y > 0) {
                if(this.nowOrderIndex < this.orderList.Count - 1){
                    this.nowOrderIndex ++;
                    UpdateItem();
                }
            } else {
                if(this.nowOrderIndex > 0){
                    this.nowOrderIndex --;
                    UpdateItem();
                }
            }

        }
    }

    void SetName() {
        // The name follows the slot, e.g. Item9, so it identifies which index the item currently
        // shows.
        this.gameObject.name = this.namePrefix + this.orderList[this.nowOrderIndex];
    }

    void UpdateItem() {
        Reposition();
        SetName();

        if (this.updateDelegate != null) {
            this.updateDelegate();
        }
    }

    void ColliderAdjust() {
        BoxCollider itemCollider = this.GetComponent<BoxCollider>();
        Vector3 nowSize = itemCollider.size;
        // Keeps the width, sets the height to one grid step and moves the old height into z.
        itemCollider.size = new Vector3(nowSize.x, this.gridDistance, nowSize.y);
    }

    void Update() {
    }

    void OnStopMoving() {
        // Only an item showing slot 0 or the last slot (totalCount - 1) checks bounds, since those
        // sit at the ends of the content.
        if(this.orderList[this.nowOrderIndex] == totalCount - 1 || this.orderList[this.nowOrderIndex] == 0){
            CheckRistrict();
        }
    }

    void OnDestroy() {
        this.scrollPanel.onStoppedMoving -= this.OnStopMoving;
        this.scrollPanel.onDragFinished -= this.OnStopMoving;
    }

    void ScrollPanelSet() {
        this.panel = this.scrollPanel.GetComponent<UIPanel>();
        // With the panel's own restriction off, CheckRistrict is what pulls the content back
        // inside the panel.
        this.scrollPanel.restrictWithinPanel = false;
        this.scrollPanel.onStoppedMoving += this.OnStopMoving;
        this.scrollPanel.onDragFinished += this.OnStopMoving;
    }

    public void Init(List<int> orderList, int totalCount, string targetRangeName) {
        this.orderList = orderList;
        this.targetRangeName = targetRangeName;
        this.totalCount = totalCount;
        Reposition();
        SetName();
        ColliderAdjust();
        ScrollPanelSet();
    }

    public void CheckRistrict() {
        var bounds = scrollPanel.bounds;
        Vector3 constraint = this.panel.CalculateConstrainOffset(bounds.min, bounds.max);

        // An offset whose squared length is 0.1 or less is ignored; otherwise the panel springs to
        // its position plus the offset, rounded to whole units.
        if(constraint.sqrMagnitude > 0.1f) {
            var target = scrollPanel.transform.localPosition + constraint;
            target.x = Mathf.Round(target.x);
            target.y = Mathf.Round(target.y);
            SpringPanel.Begin(scrollPanel.gameObject, target, 13).strength = 8;
        }
    }
}

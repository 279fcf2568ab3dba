/*
 * Runs the card collection screen. Init hides the menu panels, destroys old cells and requests the
 * player's collection list. On success, the count label shows owned cards over all cards.
 * InstantiateItems then builds up to 75 recycled grid cells over allCardData, marking each card as
 * owned or not. It also shows the panels, registers the top panel with the Android back manager
 * and sizes the scroll bar. While a drag is in progress, Update keeps the scroll bar value matched
 * to the scroll view's position.
 */
using UnityEngine;
using System.Collections.Generic;

public class CollectionController : MonoBehaviour {
	public GameObject itemPrefab;
	public GameObject itemParent;
	public UILabel numberLabel;
	public SpiritInforPanelController spiritInforPanelController;
	public GameObject topPanelController;
	public GameObject centerPanel;
	private List<CollectionItemController> itemList;
	private List<int> collectionList;
	public UIScrollView scrollView;
	public UIScrollBar scrollBar;

	private int allLine = 15;
	private int showLine = 7;
	private float denominator;
	private bool isMoving;

	public void Init() {
		MenuButtonsController.SetInforPanelActive (false);
		MenuButtonsController.SetMainOptionPanelActive (false);
		// Old cells are destroyed here, and the list holding them is replaced in
		// CollectionListComplete.
		if (this.itemList != null && this.itemList.Count > 0) {
			for (int i = this.itemList.Count - 1; i >= 0; i--) {
				Destroy(this.itemList[i].gameObject);
			}
		}

		this.GetCollectionList();
		this.scrollBar.value = 0;
	}

	private void GetCollectionList() {
		var api = new CollectionListAPI(GlobalObjects.GetSessionKey());
		api.SetCallBack(this.CollectionListComplete, this.CollectionListError);
		api.Start();
	}

	private void CollectionListComplete(APIBase api) {
		this.collectionList = ((CollectionListAPI)api).GetCollectionList();
		this.numberLabel.text = this.collectionList.Count + "/" + GlobalObjects.allCardData.Count;
		this.itemList = new List<CollectionItemController>();
		this.InstantiateItems(GlobalObjects.allCardData);
	}

	private void CollectionListError(APIBase api, int status, string message) {
		LogUtil.Info(message);
		// After an error, the cell list is only emptied and no new cells are built.
		if (this.itemList != null) {
			this.itemList.Clear();
		}
	}

	private void InstantiateItems(List<MySpirit> spiritList) {
		// At most allLine * 5 = 75 cells; cell i shows cards i, i+75, i+150...
		for (int i = 0; i < Mathf.Min(this.allLine * 5, spiritList.Count); i++) {
			var itemController = NGUITools.AddChild(this.itemParent, this.itemPrefab).GetComponent<CollectionItemController>();
			itemController.name = "item" + i.ToString("D5");

			var spiritsTemp = new List<MySpirit>();
			var isShowTemp = new List<bool>();
			var tempItemCenterOrder = new List<int>();
			for (int j = i; j < spiritList.Count; j += this.allLine * 5) {
				spiritsTemp.Add(spiritList[j]);
				tempItemCenterOrder.Add(j);
				isShowTemp.Add(false);
				// A card shows as owned only when its ID is in collectionList and it is not
				// is_lock. The matched ID is removed, so one collection entry marks at most one
				// card. The count label was already set before this loop removes anything.
				for (int k = 0; k < this.collectionList.Count; k++) {
					if (this.collectionList[k] == spiritList[j].id && !spiritList[j].is_lock) {
						isShowTemp[isShowTemp.Count - 1] = true;
						this.collectionList.RemoveAt(k);
						break;
					}
				}
			}
			itemController.Init(spiritsTemp, isShowTemp, tempItemCenterOrder, this.spiritInforPanelController);
			this.itemList.Add(itemController);
		}

		this.topPanelController.SetActive(true);
		this.centerPanel.SetActive(true);
		Singleton<AndroidBackManager>.Instance.AddObject(topPanelController);
		this.itemParent.GetComponentInParent<UIScrollView>().ResetPosition();
		// col is the number of 5-card grid rows. With 230 cards, col = 46, barSize = 7/46 and
		// denominator = (46 - 7) * 116 = 4524 units of scroll.
		var col = Mathf.Ceil(spiritList.Count / 5f);
		scrollBar.barSize = showLine / col;
		this.denominator = (col - showLine) * 116;

		this.scrollView.onDragStarted += this.OnMovingStart;
		this.scrollView.onStoppedMoving += this.OnMovingEnd;
	}

	private void OnMovingStart() {
		this.isMoving = true;
	}

	private void OnMovingEnd() {
		this.isMoving = false;
	}

	private void OnMoving() {
		// A position at or past the end sets the bar to 1. A non-positive denominator (7 rows or
		// fewer) sets it to 0. Otherwise the value is the fraction scrolled, so y = 2262 of 4524
		// gives 0.5.
		if(this.scrollView.transform.localPosition.y >= this.denominator) {
			this.scrollBar.value = 1;
		} else if (this.denominator <= 0) {	 
			this.scrollBar.value = 0;
		} else {
			this.scrollBar.value = this.scrollView.transform.localPosition.y / this.denominator;
		}
	}

	void Update() {
		// The bar only follows the view between onDragStarted and onStoppedMoving.
		if (this.isMoving) {
			this.OnMoving();
		}
	}
}

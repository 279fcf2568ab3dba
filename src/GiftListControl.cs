/*
 * Loads the player's gift list and lays it out with a fixed pool of recycled rows; it also drives
 * a manual scroll bar and handles taking all gifts at once. Each load destroys the old rows and
 * requests the list. On reply it rebuilds rows from the list, reversed in place, updates the
 * menu's gift counter and resets scrolling. Take-all sends every non-bread id, then refreshes
 * currency, the card list and the gift list. It compares card gifts before and after to find the
 * cards received, reports the result and starts the reveal for them.
 */
using UnityEngine;
using System.Collections.Generic;

public class GiftListControl : MonoBehaviour {

	List<Gift> giftItemList;

	/// <summary>
	/// Number of row objects created; rows are recycled, so no more than this many exist however
	/// long the list is.
	/// </summary>
	int showLine = 15;

	public GameObject itemPrefab; //子物件的prefab
	public GameObject itemParent; //子物件的父物件
	
	public UIScrollView scrollView; //scrollview本人
	public UIScrollBar scrollBar; //scrollbar

	/// <summary>
	/// Scroll distance that maps to a full scroll bar, set in RefreshGiftList.
	/// </summary>
	float denominator;
	bool isMoving;

	public GameObject takeAllButton;	//全領按鈕

	List<GiftBarPanelControl> itemList;

	/// <summary>
	/// Gift count when take-all started, used to report how many were taken.
	/// </summary>
	int giftCountBeforeTake;

	/// <summary>
	/// Card ids among the gifts before and after take-all; their difference gives the cards
	/// received.
	/// </summary>
	List<int> getOldGiftCardList;
	List<int> getNewGiftCardList;

	public MenuPanelControl menuPanelControl;

	public GameObject nullLabel;

	private static bool isSKUMapped = false;
	
	void OnEnable(){
		// The list is fetched again on every enable.
		UpdateGiftList(OnGiftListComplete);
		ButtonControl.AddEventListenerComponent(takeAllButton,OnTakeAllButtonClick);
	}

	private int GetGiftCardCount(){
		int count = 0;
		for (int i = 0; i < giftItemList.Count; i++) {
			if(giftItemList[i].type == Gift.Type.Card || giftItemList[i].type == Gift.Type.UnlockSpirit)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Only Type.Card values are collected; unlock gifts count in GetGiftCardCount but not here.
	/// </summary>
	private List<int> GetGiftCardList(){
		List<int> cardList = new List<int>();
		for (int i = 0; i < giftItemList.Count; i++) {
			if(giftItemList[i].type == Gift.Type.Card)
			{
				cardList.Add(giftItemList[i].value);
			}
		}
		return cardList;
	}

	private void OnTakeAllButtonClick(GameObject go){
		LogUtil.Info("Take All Gift");
		getOldGiftCardList = GetGiftCardList();

		giftCountBeforeTake = giftItemList.Count;

		if(giftItemList.Count <= 0)
        {
			GetComponent<MAComponent>().ShowAlertDialog("", "沒有禮物可以領取。", "確定", null);
			return;
		}

        int cardCount = GetGiftCardCount();

		// Blocked only when every gift is a card and the bag is full; with any other gift present
		// the take goes ahead, and OnTakeAllGiftComplete reports what is left.
		if (cardCount > 0 
                && GlobalObjects.GetPlayer().spiritsArray.Count >= GlobalObjects.GetPlayer().bag_limit
                && cardCount == giftItemList.Count)
        {
            GetComponent<MAComponent> ().ShowConfirmDialog (string.Empty, "背包已滿，無法領取，是否前往【精靈】功能整理或擴大背包？", "去整理背包", "取消", ()=>{
				MenuButtonsController.SetMenuPanelActive(false);
				MenuButtonsController.SetGiftPanelActive(false);
				MenuButtonsController.SetMainOptionPanelActive(true);
				MenuButtonsController.instance.spiritSceneButton.SendMessage("OnClick");
			}, null);
			return;
		}

		List<int> idList = new List<int>();
		for (int i = 0; i < giftItemList.Count; i++) {
			// Bread is never taken in bulk; with nothing else present the request is skipped
			// below.
			if(giftItemList[i].type != Gift.Type.MPFull){
				idList.Add(giftItemList[i].id);
			}
		}

		if (idList.Count <= 0) {
			GetComponent<MAComponent>().ShowAlertDialog("", "麵包無法使用一次全領。", "確定", null);
			return;
		}

		// InstantiateList reversed giftItemList in place, so reversing the ids restores the order
		// the list API returned.
		idList.Reverse ();
		GiftTakeAPI api = new GiftTakeAPI(GlobalObjects.GetSessionKey(),idList);
		api.SetCallBack(OnGiftTakeComplete,OnGiftTakeError);
		api.Start();
	}

	//建立列表		
	void InstantiateList(List<Gift> items)
	{
		itemList = new List<GiftBarPanelControl>();

		// Reverses the caller's list itself, so giftItemList stays reversed afterwards.
		items.Reverse();
		
		for (int i = 0; i < Mathf.Min(showLine,items.Count); ++i)
		{
			GiftBarPanelControl item = NGUITools.AddChild(itemParent, itemPrefab).GetComponent<GiftBarPanelControl>();
			item.name = "item" + i.ToString("D5");
			
			List<Gift> giftList = new List<Gift>();
			List<int> order = new List<int>();

			// Row i takes every showLine-th gift starting at index i; with 32 gifts, row 1 gets 1,
			// 16 and 31 and row 14 gets 14 and 29.
			for (int index=i; index < items.Count; index+=showLine)
			{
				giftList.Add(items[index]);
				order.Add(index);
			}
			
			// The full count lets each row recognise when it holds the last gift.
			item.Init(giftList,order,items.Count);

			itemList.Add(item);
		}

		if(items.Count <= 0)
			nullLabel.SetActive(true);
		else
			nullLabel.SetActive(false);
	}

	public void UpdateGiftList(APIDelegate.APICompleteDelegate apiCompleteDelegate)
	{
		if(itemList != null){
			for (int i = 0; i < itemList.Count; i++) {
				// Rows are destroyed before the new list arrives; the callback passed in decides
				// how the reply is handled.
				Destroy(itemList[i].gameObject);
			}
		}
		itemList = new List<GiftBarPanelControl>();
		GiftListAPI api = new GiftListAPI(GlobalObjects.GetSessionKey());
		api.SetCallBack(apiCompleteDelegate, OnGiftListError);
		api.Start();
	}

	//建立或刷新列表
	private void RefreshGiftList(){

		InstantiateList(giftItemList);

		GlobalObjects.giftCount = giftItemList.Count;
		MenuButtonsController.SetGiftCounter(GlobalObjects.giftCount);

		scrollView.ResetPosition();
		scrollBar.value = 0;
		
		float itemCount = giftItemList.Count;
		if(itemCount <= showLine)  //如果項目數沒有超過總顯示行數，就
		{
			scrollBar.gameObject.SetActive(false);  //stack的資料就不會改變所以就(hide)移動scrollbar
		}
		else                       //否則
		{
			scrollBar.gameObject.SetActive(true);
			// Bar size is the visible share of the list, e.g. 15 of 30 gives 0.5; the denominator
			// allows 116 units per extra row, 1740 for 30 gifts.
			scrollBar.barSize = showLine / ((float)itemCount); //依總顯示行數和項目總數，來決定scrollbar的長度
			denominator = (itemCount - showLine) * 116f;        //計算分母
			
			scrollView.onDragStarted += OnMovingStart;   //註冊監聽scrollview movement事件
			scrollView.onStoppedMoving += OnMovingEnd;
		}
	}

	void OnGiftListError(APIBase api, int status, string message){
		LogUtil.Info(message);
	}

	public void OnGiftListComplete(APIBase api){
		giftItemList = ((GiftListAPI)api).GetGiftList();
		RefreshGiftList();
	}

	void OnGiftTakeComplete(APIBase api){
		LogUtil.Info("GiftTakeComplete");
		
		GlobalObjects.GetPlayer().coin = ((GiftTakeAPI)api).GetCoinNow();
		GlobalObjects.GetPlayer().crystal = ((GiftTakeAPI)api).GetCrystalNow();
		GlobalObjects.GetPlayer().UpdateFriendPoint(((GiftTakeAPI)api).GetFPNow());

		UpdateCardList();
	}
	
	void OnGiftTakeError(APIBase api, int status, string message){
		LogUtil.Info(message);
	}

	void UpdateCardList(){
		CardListAPI api = new CardListAPI(GlobalObjects.GetSessionKey());
		api.SetCallBack(OnGetCardListComplete,OnGetCardListError);
		api.Start();
	}
	
	void OnGetCardListComplete(APIBase api){
		CardListAPI cardListAPI = (CardListAPI)api;
		GlobalObjects.GetPlayer().spiritsArray = cardListAPI.GetCardList();

		UpdateGiftList(OnTakeAllGiftComplete);

		LogUtil.Info("GetCardListComplete");
	}
	
	void OnGetCardListError(APIBase api, int status, string message){
		LogUtil.Info(message);
	}

	private List<int> GetCardInPakeage(List<int> oldList, List<int> newList){
		// Removes one matching old entry per remaining card, leaving the cards actually taken; old
		// [5,7,7] with new [7] gives [5,7]. The old list itself is changed and returned.
		for (int i = 0; i < newList.Count; i++) {
			oldList.Remove(newList[i]);
		}
		return oldList;
	}

	void OnTakeAllGiftComplete(APIBase api){
		giftItemList = ((GiftListAPI)api).GetGiftList();
		int currentGiftCount = giftItemList.Count;
		// Gifts taken is the count before minus the count now, e.g. 20 before and 3 left gives 17.
		int giftDiffCount = giftCountBeforeTake - currentGiftCount;
		giftCountBeforeTake = currentGiftCount;

		getNewGiftCardList = GetGiftCardList();
		List<int> cardlist = GetCardInPakeage(getOldGiftCardList,getNewGiftCardList);

		// Any card or unlock gift still present means the bag ran out of room, so a partial-take
		// message replaces the count.
		if(GetGiftCardCount() > 0)
        {
            GetComponent<MAComponent> ().ShowConfirmDialog (string.Empty, "背包空間不足，先領取可領的部份禮物，但無法領取全部禮物，是否前往【精靈】功能整理或擴大背包？", "去整理背包", "取消", ()=>{
				MenuButtonsController.SetMenuPanelActive(false);
				MenuButtonsController.SetGiftPanelActive(false);
				MenuButtonsController.SetMainOptionPanelActive(true);
				MenuButtonsController.instance.spiritSceneButton.SendMessage("OnClick");
			}, null);
		} else {
			GetComponent<MAComponent>().ShowAlertDialog(string.Empty,"已領取"+ giftDiffCount + "個禮物。","確定",null);
		}

		LogUtil.Info("Gift Take Complete");
        RefreshGiftList();

		// The reveal starts after the list is rebuilt and only when some card was received.
		if(cardlist.Count > 0){
			Singleton<GiftGetNewCardControl>.Instance.CheckNewCard(cardlist);
		}
	}
	
	void OnTakeAllGiftError(APIBase api, int status, string message){
		LogUtil.Info(message);
	}
	
	void OnMoving(){
		// Maps the view's y to 0..1: with denominator 1740, y = 870 gives 0.5; any y at or past
		// the end gives 1, and an empty range gives 0.
		if(scrollView.transform.localPosition.y >= denominator) {
			scrollBar.value = 1;
		}
		else if(denominator <= 0)
		{
			scrollBar.value = 0;
		}
		else {
			scrollBar.value = (scrollView.transform.localPosition.y / denominator);
		}
	}
	
	void Update(){
		// The bar follows the view only between drag start and stop.
		if(isMoving){
			OnMoving();
		}    
	}
	
	void OnMovingStart(){
		isMoving = true;
	}
	
	void OnMovingEnd(){
		isMoving = false;
	}
}

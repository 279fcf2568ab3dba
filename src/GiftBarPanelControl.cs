/*
 * Displays one row of a recycled gift list and lets the player claim the gift it shows. Each bar
 * holds every gift whose list index falls in its slot, and order gives those indices. When the bar
 * leaves the drag trigger it steps to the previous or next of its gifts and jumps to that gift's
 * row. Init must run first: it stores the data, places the bar, sizes its collider and hooks the
 * scroll events that spring the view back at either end. A click sends a take request, refreshes
 * the player, card list and parent gift list, then shows a result.
 */
using UnityEngine;
using System.Collections.Generic;

public class GiftBarPanelControl : MonoBehaviour {

	/// <summary>
	/// Row spacing in local units; ResetPosition places gift index n at y = -n*103, so gift 16 sits
	/// at -1648.
	/// </summary>
	private const float itemHeight = 103f;

	public UILabel nameLabelA;	//禮物名稱
	public UILabel nameLabelB;	//禮物內容
	public GameObject cardSprite;	//卡片框
	public UI2DSprite spiritSprite;	//精靈圖
	public GameObject coinSprite;	//金幣圖
	public GameObject crystalSprite;	//鑽石圖
	public GameObject friendPointSprite; //友情點圖
	public GameObject mpFullSprite;	//麵包

	/// <summary>
	/// Gifts this bar can show, in the order it steps through them; entry k pairs with order[k].
	/// </summary>
	List<Gift> gifts;

	/// <summary>
	/// Global list index for each entry of gifts, e.g. with 15 rows and 40 gifts bar 1 holds 1, 16
	/// and 31.
	/// </summary>
	List<int> order;
	/// <summary>
	/// Length of the whole list, used to spot the bar showing the last gift.
	/// </summary>
	int totalCount;

	/// <summary>
	/// Stays within 0..gifts.Count-1, since OnTriggerExit only steps while a neighbour exists.
	/// </summary>
	int nowIndex = 0;		//顯示的第幾個禮物

	Vector3 globalPos;

	UIScrollView scrollPanel;
	UIPanel panel;

	void OnTriggerExit(Collider collider){
		// Only exits from the drag area's trigger count; a bar leaving it has scrolled past one
		// edge of the view.
		if(collider.name == "DragScrollView"){
			// Adds the scroll view's offset to the bar's own to get its y above the scroll view.
			// At or below zero it left past the bottom and takes its previous gift; otherwise it
			// left past the top and takes its next.
			globalPos = this.transform.localPosition + this.transform.parent.localPosition;
			if(globalPos.y <= 0)
			{
				if(nowIndex > 0)
				{
					// The jump in position equals the gap between consecutive order entries,
					// moving the bar to the far side of the visible rows.
					nowIndex--;
					ResetData();
				}
			}
			else
			{
				if(nowIndex < gifts.Count-1) 
				{
					nowIndex++;
					ResetData();
				}
			}
		}
	}

	public void Init(List<Gift> gifts, List<int> order, int totalCount){
		this.gifts = gifts;
		this.order = order;
		this.totalCount = totalCount;

		// The parent must carry UIScrollView; ScrollPanelSet and CheckRistrict rely on it being
		// set here.
		scrollPanel = this.transform.parent.GetComponent<UIScrollView>();
		nowIndex = 0;
		// ResetData reads gifts and order, so it must follow the assignments above.
		ResetData();
		ColliderAdjust();
		ScrollPanelSet ();
	}

	private void ScrollPanelSet(){
		panel = scrollPanel.GetComponent<UIPanel> ();
		// With built-in clamping off the view can be dragged past its ends, and CheckRistrict
		// springs it back instead.
		scrollPanel.restrictWithinPanel = false;
		// Both events go to OnStopMoving, so the check runs whether the view coasts to a stop or
		// is simply released.
		scrollPanel.onStoppedMoving += OnStopMoving;
		scrollPanel.onDragFinished += OnStopMoving;
	}

	void OnStopMoving(){
		// Only a bar showing the first or last gift of the whole list checks bounds, so the
		// pull-back happens only at the list ends.
		if(order[nowIndex] == totalCount-1  || order[nowIndex] == 0)
		{
			CheckRistrict();
		}
	}

	void OnDestroy(){
		// GiftListControl destroys and recreates the bars while the scroll view stays, so the
		// handlers are removed here.
		scrollPanel.onStoppedMoving -= OnStopMoving;
		scrollPanel.onDragFinished -= OnStopMoving;
	}

	public void CheckRistrict (){
		Bounds b1 = scrollPanel.bounds;
		// Offset needed to bring the content bounds back inside the panel's clip area; near zero
		// when already inside.
		Vector3 co = panel.CalculateConstrainOffset(b1.min, b1.max);
		// Offsets shorter than about 0.3 units (squared length 0.1) are ignored.
		if(co.sqrMagnitude > 0.1f){
			Vector3 vector31 = scrollPanel.transform.localPosition + co;
			vector31.x = (float) Mathf.RoundToInt(vector31.x);
			vector31.y = (float) Mathf.RoundToInt(vector31.y);
			
			// Springs the view to the rounded target; the returned spring's strength is then
			// changed from 13 to 8.
			SpringPanel.Begin(scrollPanel.gameObject, vector31, 13f).strength = 8f;

		}
	}

	private void ResetData(){
		// Places the bar at its current gift's global row before filling in the content.
		ResetPosition(order[nowIndex]);
		LoadData(nowIndex);
	}

	private void CheckRistrict(bool isMoveUp){
		if(order[nowIndex] == 0)
		{
			if(isMoveUp)
			{
				scrollPanel.restrictWithinPanel = false;
			}
			else
			{
				scrollPanel.restrictWithinPanel = true;
			}
		}

		if(order[nowIndex] == totalCount-1)
		{
			if(isMoveUp)
			{
				scrollPanel.restrictWithinPanel = true;
			}
			else
			{
				scrollPanel.restrictWithinPanel = false;
			}
		}
	}

	private void ResetPosition(int index){
		this.transform.localPosition = new Vector3(0,index*-1*itemHeight,0);
	}

	private void ColliderAdjust(){
		BoxCollider collider = this.GetComponent<BoxCollider>();
		Vector3 size = collider.size;
		// The collider's height becomes one row (103 units) and its width is kept.
		collider.size = new Vector3(size.x,itemHeight,size.y);
	}
	
	private void LoadData(int index){
		nameLabelA.text = gifts[index].GetGiftName().ToString();
		
		int intTime = gifts[index].create_time;
		
		System.DateTime dtStart = new System.DateTime(1970, 1, 1, 0, 0, 0);
		// create_time is read as Unix seconds in UTC; the span to now is truncated to whole days,
		// so a gift 2.9 days old shows 2.
		System.TimeSpan toNow = System.DateTime.UtcNow - dtStart.AddSeconds(intTime);
		int days = toNow.Days;
		
		nameLabelA.text = nameLabelA.text+"（"+days+"天前）";
		
		nameLabelB.text = gifts[index].descr;

		// Every icon is hidden first so a recycled bar keeps none of the previous gift's icons;
		// the switch then shows at most one.
		cardSprite.SetActive(false);
		coinSprite.SetActive(false);
		crystalSprite.SetActive(false);
		friendPointSprite.SetActive(false);
		mpFullSprite.SetActive(false);

		switch(gifts[index].type)
		{
			case Gift.Type.Card:
			case Gift.Type.UnlockSpirit:
				cardSprite.SetActive(true);
				// Finds the card definition whose id equals the gift's value; its id and element
				// drive the image and frame below.
				MySpirit spirit = new MySpirit(GlobalObjects.allCardData.Find(delegate(MySpirit c){
					return c.id == gifts[index].value;
				}));
				DownloadFileComponent fileCompo = new DownloadFileComponent();
				// The gift is captured so the late download callback sets the image only if the
				// bar still shows this gift after any recycling.
				Gift shownGift = gifts[index];
				fileCompo.DownloadMASprite(gameObject, spirit.id, Spirit.SpriteType.Small,(Sprite r)=>{
					if(gifts[nowIndex] == shownGift) spiritSprite.sprite2D = r;
				}, null);

				// The frame sprite follows the card's element, and every element other than these
				// two shares the last frame.
				if(spirit.type == Spirit.Type.Fire)
					this.cardSprite.GetComponent<UISprite>().spriteName = "general_frame_02";
				else if(spirit.type == Spirit.Type.Thunder)
					this.cardSprite.GetComponent<UISprite>().spriteName = "general_frame_03";
				else
					this.cardSprite.GetComponent<UISprite>().spriteName = "general_frame_04";

				this.cardSprite.transform.localScale = new Vector3(0.7f,0.7f,0.7f);
				break;
			case Gift.Type.Coin:
				coinSprite.SetActive(true);
				break;
			case Gift.Type.Crystal:
				crystalSprite.SetActive(true);
				break;
			case Gift.Type.FriendPoint:
				friendPointSprite.SetActive(true);
				break;
			case Gift.Type.MPFull:
				mpFullSprite.SetActive(true);
				break;
		}
	}

	private void OnClick(){
		LogUtil.Info("Click Gift Index:"+nowIndex);

		// Card and unlock gifts are blocked when the bag is at or over its limit; confirming
		// closes the menu and gift panels and opens the spirit screen.
		if((gifts[nowIndex].type == Gift.Type.Card || gifts[nowIndex].type == Gift.Type.UnlockSpirit)
            && GlobalObjects.GetPlayer().spiritsArray.Count >= GlobalObjects.GetPlayer().bag_limit){
            GetComponent<MAComponent>().ShowConfirmDialog(string.Empty,"背包已滿，無法領取，是否前往【精靈】功能整理或擴大背包？","去整理背包","取消",()=>{
				MenuButtonsController.SetMenuPanelActive(false);
				MenuButtonsController.SetGiftPanelActive(false);
				MenuButtonsController.SetMainOptionPanelActive(true);
				MenuButtonsController.instance.spiritSceneButton.SendMessage("OnClick");
			}, null);
			return;
		} else if(gifts[nowIndex].type == Gift.Type.MPFull
            && GlobalObjects.GetPlayer().mp_now >= GlobalObjects.GetPlayer().mp_limit){
            GetComponent<MAComponent> ().ShowAlertDialog (string.Empty, "目前體力已滿，不能使用麵包。", "確定", null);
			return;
		}

		// Only this one gift's id is sent; the reply arrives in OnGiftTakeComplete or
		// OnGiftTakeError.
		List<int> idList = new List<int>();
		idList.Add(gifts[nowIndex].id);
		GiftTakeAPI api = new GiftTakeAPI(GlobalObjects.GetSessionKey(),idList);
		api.SetCallBack(OnGiftTakeComplete,OnGiftTakeError);
		api.Start();
	}

	void OnGiftTakeComplete(APIBase api){
		LogUtil.Info("GiftTakeComplete");

		// Coin, crystal and friend points are replaced with the server's totals, not incremented.
		GlobalObjects.GetPlayer().coin = ((GiftTakeAPI)api).GetCoinNow();
		GlobalObjects.GetPlayer().crystal = ((GiftTakeAPI)api).GetCrystalNow();
		GlobalObjects.GetPlayer().UpdateFriendPoint(((GiftTakeAPI)api).GetFPNow());

		// Card gifts reload the card list first and the gift list afterwards in
		// OnGetCardListComplete; other gifts reload the gift list at once.
		if(gifts[nowIndex].type == Gift.Type.Card || gifts[nowIndex].type == Gift.Type.UnlockSpirit){
			UpdateCardList();
		} else {
			// UpdateGiftList destroys every bar including this one, but Destroy takes effect at
			// the end of the frame, so FinishMessage still reads this bar's gift.
			gameObject.GetComponentInParent<GiftListControl>().UpdateGiftList(gameObject.GetComponentInParent<GiftListControl>().OnGiftListComplete);
			FinishMessage();
		}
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
		// The card list is replaced so the next bag-full check counts the new card.
		GlobalObjects.GetPlayer().spiritsArray = cardListAPI.GetCardList();

		gameObject.GetComponentInParent<GiftListControl>().UpdateGiftList(gameObject.GetComponentInParent<GiftListControl>().OnGiftListComplete);
		FinishMessage();
	}

	void OnGetCardListError(APIBase api, int status, string message){
		LogUtil.Info(message);
	}
    
    /// <summary>
    /// 顯示訊息
    /// </summary>
    void FinishMessage(){
        if(gifts[nowIndex].type == Gift.Type.MPFull)
        {
            GetComponent<MAComponent>().ShowAlertDialog(string.Empty,"已使用麵包，補滿體力。","確定", null);
            // MP is set to its limit locally after bread, with no value from the server.
            GlobalObjects.GetPlayer().mp_now = GlobalObjects.GetPlayer().mp_limit;
        }
        else
        {
            string msg = gifts[nowIndex].GetGiftName();
            int giftValue = gifts[nowIndex].value;
            GetComponent<MAComponent>().ShowAlertDialog(string.Empty,"已領取"+ msg + "成功！","確定",null);
			// Only plain card gifts, not unlock gifts, go to the new-card check.
			if(gifts[nowIndex].type == Gift.Type.Card){
				List<int> gainCardList = new List<int>();
				gainCardList.Add(giftValue);
				Singleton<GiftGetNewCardControl>.Instance.CheckNewCard(gainCardList);
			}
        }
    }
}

/*
 * Drives the spirit selling screen. The pool list reports picks through AddMaterial and
 * RemoveMaterial, which keep up to ten selected items, a parallel list of their pool ids, and the
 * coin total shown. Selling sends the selected pool ids in a CardSellAPI call, asking for
 * confirmation first when any selected spirit ranks above B. On success the player's spirits, deck
 * list and coin are replaced with the server values, and Init rebuilds the screen with an empty
 * selection. On error the selection is left as it is.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpiritSellController : MonoBehaviour {
	public GameObject materialPrefab;

	public UITable materialTable;
	public PoolController poolController;
	public UILabel getCoinLabel;
	public UILabel nowCoinLabel;
	public UIButton sellButton;

	public SpiritInforPanelController spiritInforPanelController;

	public GameObject topPanelController;
	public GameObject centerPanelController;

	private List<MaterialItemController> materialList;

	/// <summary>
	/// Holds the pool id of each entry in materialList at the same index. RemoveMaterial relies on
	/// this when it removes both lists at index i.
	/// </summary>
	private List<int> poolIds;

	private NewAudioController audioController;

	/// <summary>
	/// 初始化販賣介面
	/// </summary>
	public void Init(){
		MenuButtonsController.SetInforPanelActive(false);
		topPanelController.SetActive(true);
		centerPanelController.SetActive(true);
		Singleton<AndroidBackManager>.Instance.AddObject(topPanelController);

		// Items from a previous round are destroyed before the list is replaced, so a re-init
		// after a sale starts empty.
		if(materialList != null && materialList.Count > 0){
			for(int i=materialList.Count-1; i>=0; i--){
				Destroy(materialList[i].gameObject);
			}
		}
		materialList = new List<MaterialItemController>();
		
		ResetCoin();
		ButtonControl.AddEventListenerComponent(sellButton.gameObject, OnSellButtonClick);
		
		poolIds = new List<int>();
		poolController.Init(AddMaterial, RemoveMaterial); 
		// Called with the new empty id list, so the pool shows nothing as selected.
		poolController.UpdateAllSellState(poolIds);
	}

	/// <summary>
	/// 重置金額相關顯示
	/// </summary>
	private void ResetCoin(){
		getCoinLabel.text = "0";
		nowCoinLabel.text = GlobalObjects.GetPlayer().coin.ToString();
		sellButton.isEnabled = false;
	}

	/// <summary>
	/// 添加一個materialItem
	/// </summary>
	/// <param name="spirit">Spirit.</param>
	public bool AddMaterial(MySpirit spirit){
		// Caps the selection at ten. With ten items already held, a further pick returns false and
		// changes nothing, which lets the caller refuse it.
		if(materialList.Count < 10){
			MaterialItemController materialItem = NGUITools.AddChild(materialTable.gameObject, materialPrefab).GetComponent<MaterialItemController>();
			materialItem.Init(spirit, RemoveMaterial, spiritInforPanelController);
			materialList.Add(materialItem);

			poolIds.Add(spirit.pool_id);

			materialTable.repositionNow = true;
			UpdateCoin();

			poolController.UpdateAllSellState(poolIds);
			return true;
		}
		return false;
	}

	/// <summary>
	/// 移除materialItem
	/// </summary>
	/// <param name="pool_id">Pool_id.</param>
	public bool RemoveMaterial(int pool_id){
		for(int i=0; i<materialList.Count; i++){
			if(materialList[i].GetSpiritData().pool_id == pool_id){
				Destroy(materialList[i].gameObject);
				materialList.RemoveAt(i);
				poolIds.RemoveAt(i);

				materialTable.repositionNow = true;
				UpdateCoin();
				poolController.UpdateAllSellState(poolIds);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// 透過materialList更新金額
	/// </summary>
	private void UpdateCoin(){
		int getCoin = 0;
		for (int i=0; i< materialList.Count; i++){
			MySpirit spiritData = materialList[i].GetSpiritData();
			// Locked spirits pay lock_price instead of price. For example, a price 100 spirit plus
			// a locked one with lock_price 30 shows 130.
			int coin = spiritData.is_lock ? spiritData.lock_price : spiritData.price;
			getCoin += coin;
		}
		getCoinLabel.text = getCoin.ToString();

		if(materialList.Count > 0) {
			sellButton.isEnabled = true;
		} else {
			sellButton.isEnabled = false;
		}
	}

	/// <summary>
	/// 按下販賣按鈕時
	/// </summary>
	/// <param name="go">Go.</param>
	private void OnSellButtonClick(GameObject go){

		bool hasHigh = false;
		for (int i = 0; i < materialList.Count; i++) {
			// The comparison follows the numeric values of Spirit.Rank, so any rank valued above B
			// triggers the confirmation dialog.
			if (materialList[i].GetSpiritData().rank > Spirit.Rank.B) {
				hasHigh = true;
			}
		}
		
		if (hasHigh) {
			GetComponent<MAComponent>().ShowConfirmDialog(string.Empty, "販賣卡片包含B等級以上卡片，是否確定販賣？", "確定", "取消", () => {
				StartSell();
			}, null);
		}
		else {
			StartSell();
		}
	}

	private void StartSell(){
		List<int> poolIds = new List<int>();

		for(int i=0; i<materialList.Count; i++){
			poolIds.Add(materialList[i].GetSpiritData().pool_id);
		}

		CardSellAPI cardSellAPI = new CardSellAPI(GlobalObjects.GetSessionKey(), poolIds);
		cardSellAPI.SetCallBack(OnCardSellAPIComplete, OnCardSellAPIError);
		cardSellAPI.Start();
	}


	/// <summary>
	/// 販賣API成功時更新卡片與金額，並重新初始化販賣介面
	/// </summary>
	/// <param name="api">API.</param>
	void OnCardSellAPIComplete(APIBase api){
		
		if(audioController == null){
			audioController = GameObject.Find("NewAudioController").GetComponent<NewAudioController>();
		}
		audioController.PlayMySE(NewAudioController.SE.GetGold);
		
		List<MySpirit> spirits = ((CardSellAPI)api).GetCardList();
		if(spirits != null){
			GlobalObjects.GetPlayer().spiritsArray = spirits;
			GlobalObjects.GetPlayer().deckData.UpdateDeckList();
		}

		GlobalObjects.GetPlayer().coin = ((CardSellAPI)api).GetCoin();
		
		// Both panels are deactivated first so that the SetActive(true) calls in Init run their
		// OnEnable again and refresh the top panel.
		topPanelController.SetActive(false);
		centerPanelController.SetActive(false);
		Init();
	}

	/// <summary>
	/// 錯誤顯示
	/// </summary>
	/// <param name="api">API.</param>
	/// <param name="status">Status.</param>
	/// <param name="message">Message.</param>
	void OnCardSellAPIError(APIBase api, int status, string message){
		LogUtil.Info("Error: " +message);
	}
}

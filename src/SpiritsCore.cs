/*
 * Hub of the spirits menu. Its buttons open the deck, enhance, evolve, sell and collection screens
 * by setting the static currentScene, hiding spiritsScene and calling that screen's Init.
 * TopPanelConrtoller and SpiritMenuButton read currentScene to decide which icons and back
 * behaviour apply. currentScene is reset to None in Start, on disable, and by the top panel's back
 * action. The hub also shows the bag count against the bag limit, and lets the player buy five
 * more slots for ten crystal through PoolBuyAPI, or go to the shop when crystal runs short.
 */
using UnityEngine;
using System.Collections;

//精靈介面相關控管
[RequireComponent(typeof(MAComponent))]
public class SpiritsCore : MonoBehaviour {

	public enum CurrentScene {
		None,
		Deck,
		Enhance,
		Evolve,
		SpiritSell,
		Collection
	};

	/// <summary>
	/// Static so other components can read the open sub-screen without a reference to this object.
	/// None means the spirits hub itself is showing.
	/// </summary>
	public static CurrentScene currentScene = CurrentScene.None;

	private NewAudioController audioController;

	public GameObject spiritsScenesObj;
	public GameObject increaseSpiritsLimitButton;
	public GameObject deckButton;
	public GameObject enhanceButton;
	public GameObject evolveButton;
	public GameObject sellButton;
	public GameObject collectionButton;

	public UILabel labelPoolLimit;
	
	public DeckController deckController;
	public EnhanceController enhanceController;
	public EvolveController evolveController;
	public SpiritSellController spiritSellController;
	public CollectionController collectionController;
	
	public GameObject spiritsScene;
	
	void Awake()
	{
		spiritsScenesObj.SetActive(true);
		audioController = GetComponent<MAComponent>().GetNewAudioController();
	}

	void OnEnable()
	{
		// Refreshed on every enable as well as in Start, since a sale or a bag purchase changes
		// the count or the limit between visits.
		ShowPoolLimit();
	}
	
	void OnDisable() {
		currentScene = CurrentScene.None;
	}

	// Use this for initialization
	void Start () {
		MenuButtonsController.SetSubOptionPanelActive(false);
		MenuButtonsController.SetEventPanelActive(false);

		StartCoroutine(StartAnimation());
		
		currentScene = CurrentScene.None;
		
		audioController.PlayMyBGM(NewAudioController.BGM.InTown, true, true, 0, 0, true);

		ShowPoolLimit();

		ButtonControl.AddEventListenerComponent (deckButton, OnDeckButtonClick);
		ButtonControl.AddEventListenerComponent (enhanceButton, OnEnhanceButtonClick);
		ButtonControl.AddEventListenerComponent (evolveButton, OnEvolveButtonClick);
		ButtonControl.AddEventListenerComponent (sellButton, OnSellButtonClick);
		ButtonControl.AddEventListenerComponent (collectionButton, OnCollectionButtonClick);
		ButtonControl.AddEventListenerComponent (increaseSpiritsLimitButton, OnIncreaseButtonClick);
		
		MenuButtonsController.instance.SetMaskActive(false);
		// The collection button stays disabled until the stage with order 2 in the first city is
		// cleared.
		if(GlobalObjects.allCityData[0].FindStageByOrder(2).isClear == false)
			{
				collectionButton.GetComponent<UIButton>().isEnabled = false;
			}
		else
			collectionButton.GetComponent<UIButton>().isEnabled = true;
	}

	// -------------------------------
	//	功能性動畫
	// -------------------------------
	IEnumerator StartAnimation() {
		yield return new WaitForSeconds(TransitionMaskController.TransitionEnd());
	}

	// -------------------------------	
	//	增加道具背包格數
	// -------------------------------
	void OnIncreaseButtonClick(GameObject button){
		string message = string.Format("使用10個聖水，可擴大5格背包上限。\n是否要增加？\n（現有 {0} 聖水）", GlobalObjects.GetPlayer().crystal);
		
		Singleton<DialogManager>.Instance.ShowConfirmDialog("擴大背包", message, "是", "否",
		                             () => {
			// Checks the locally cached crystal before calling the server. With 8 crystal, for
			// example, the player is offered the shop instead.
			if(GlobalObjects.GetPlayer().crystal >= 10){
				PoolBuyAPI poolBuyAPI = new PoolBuyAPI(GlobalObjects.GetSessionKey());
				poolBuyAPI.SetCallBack(OnPoolBuyAPIComplete, OnPoolBuyAPIError);
				poolBuyAPI.Start();
			}else{
				Singleton<DialogManager>.Instance.ShowConfirmDialog("擴大背包", "您現有 "+GlobalObjects.GetPlayer().crystal+" 聖水，聖水不足。", "商店購買聖水", "取消", 
				                   () => {
						StartToShopScene();
				}, null, false);
			}
		}, null, false);
	}

	public void StartToShopScene(){
		StartCoroutine(ChangeToShopScene());
	}

	// -------------------------------	
	//	打開隊伍介面
	// -------------------------------
	public void OnDeckButtonClick(GameObject button){
		// currentScene is set before Init so that any top panel activated during Init reads the
		// new screen in its OnEnable; the sell screen's Init does exactly that.
		currentScene = CurrentScene.Deck;
		spiritsScene.SetActive(false);
		deckController.Init();
	}
	// -------------------------------	
	//	打開強化介面
	// -------------------------------
	public void OnEnhanceButtonClick(GameObject button){
		audioController.PlayMyBGM(NewAudioController.BGM.Enhance, true, true, 0, 0, true);
		// Cleared before Init on every entry, both here and from the top panel's enhance button.
		enhanceController.lastEnhanceSpirit = null;
		currentScene = CurrentScene.Enhance;
		
		spiritsScene.SetActive(false);
		enhanceController.Init();
	}
	// -------------------------------	
	//	打開進化介面
	// -------------------------------
	public void OnEvolveButtonClick(GameObject button){
		audioController.PlayMyBGM(NewAudioController.BGM.Enhance, true, true, 0, 0, true);
		currentScene = CurrentScene.Evolve;
		spiritsScene.SetActive(false);
		evolveController.Init();
	}
	// -------------------------------	
	//	打開販賣介面
	// -------------------------------
	void OnSellButtonClick(GameObject button){
		currentScene = CurrentScene.SpiritSell;
		spiritsScene.SetActive(false);
		spiritSellController.Init();
	}
	// -------------------------------	
	//	打開圖鑑介面
	// -------------------------------
	void OnCollectionButtonClick(GameObject button){
		currentScene = CurrentScene.Collection;
		spiritsScene.SetActive(false);
		collectionController.Init();
		
		EventProperties properties = new EventProperties();
		properties.AddProperty("time", DateTimeUtil.GetNowTimestamp().ToString());
		AnalyticsManager.TrackEvent("tap_collection", properties);
	}
	// -------------------------------	
	//	更新道具背包容量顯示	
	// -------------------------------
	public void ShowPoolLimit(){
		// Shown as count/limit, for example 52/50. The colour tween is reset first, then played
		// only when the count exceeds the limit; otherwise it is stopped and the label set back to
		// white. Exactly at the limit (50/50) the label stays white.
		labelPoolLimit.text = string.Format("{0}/{1}", GlobalObjects.GetPlayer().spiritsArray.Count, GlobalObjects.GetPlayer().bag_limit);
		
		labelPoolLimit.GetComponent<TweenColor>().ResetToBeginning();
		
		if(GlobalObjects.GetPlayer().spiritsArray.Count > GlobalObjects.GetPlayer().bag_limit){
			labelPoolLimit.GetComponent<TweenColor>().PlayForward();
		}else{
			labelPoolLimit.GetComponent<TweenColor>().enabled = false;
			labelPoolLimit.GetComponent<UILabel>().color = Color.white;
		}
	}

	/// <summary>
	/// 使用crystal增加背包，若成功則重新初始化ShowPoolLimit
	/// </summary>
	/// <param name="api">API.</param>
	void OnPoolBuyAPIComplete(APIBase api){
		// Crystal and bag limit are taken from the server reply rather than computed locally.
		GlobalObjects.GetPlayer().crystal = ((PoolBuyAPI)api).GetCrystal();
		GlobalObjects.GetPlayer().bag_limit = ((PoolBuyAPI)api).GetPoolLimit();
		
		ShowPoolLimit();
		GetComponent<MAComponent>().ShowAlertDialog("擴大背包", "背包空間已經增大了！", "確認", null);
		
		audioController.PlayMySE(NewAudioController.SE.UseWater);
	}

	// GP GUI
	public void OnUnlockAC(bool result) {
		LogUtil.Info ("GPGUI: OnUnlockAC " + result);
	}
	
	void OnPoolBuyAPIError(APIBase api, int status, string message){
		LogUtil.Info("error: " + message);
	}

	// 切換場景到Shop做處理所以另外制定
	IEnumerator ChangeToShopScene(){
		// Waits for the duration that TransitionStart returns, so the mask covers the screen
		// before the Shop scene loads.
		yield return new WaitForSeconds(TransitionMaskController.TransitionStart(false));
		CommonObjectsController.LoadScene("Shop");
	}
}

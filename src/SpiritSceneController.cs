/*
 * Runs the spirits menu tutorial. Each time the menu is enabled, it reloads the tutorial flags and
 * starts only the first unfinished step, in this order: spirit, enhance, evolution menu, quest
 * menu. The enhance and evolution steps open an owl dialog whose end callback destroys the dialog
 * and reveals a tip. Pressing that tip's button hides it, opens the matching sub-screen through
 * SpiritsCore, hands off to that screen's next dialog and logs an analytics event with the current
 * timestamp. The quest step ends by showing the main menu's tip instead.
 */
using UnityEngine;

public class SpiritSceneController : MonoBehaviour {
	// 頭次進入精靈介面
	public GameObject newbieTips402;
	public GameObject newbieTips402Btn;
	public GameObject newbieTips501;
	public GameObject newbieTips501Btn;
	public GameObject newbieTips1601;
	public GameObject newbieTips1601Btn;

	private SpiritsCore spiritsCore;

	public EnhanceController enhanceController;
	public EvolveController evolveController;
	// end


	void Awake()
	{
		// Cached here because the tip button handlers forward to SpiritsCore to open the deck,
		// enhance and evolve screens.
		spiritsCore = FindObjectOfType<SpiritsCore>();
	}

	void OnEnable()
	{
		// 進入精靈選單強制檢查引導狀態
		NewbieFlagManager.LoadFlag();
		if(!NewbieFlagManager.GetFlag(NewbieFlagManager.FlagType.Spirit))
		{
			newbieTips402.SetActive(true);
		}
		else if(!NewbieFlagManager.GetFlag(NewbieFlagManager.FlagType.Enhance))
		{
			OwlDialog501Start();
		}
		else if(!NewbieFlagManager.GetFlag(NewbieFlagManager.FlagType.EvolutionMenu))
		{
			OwlDialog1601Start();
		}
		else if(!NewbieFlagManager.GetFlag(NewbieFlagManager.FlagType.QuestMenu))
		{
			OwlDialogControl targetDialog = Singleton<ResourceLoadManager>.Instance.GetInst<OwlDialogControl>(gameObject, ResourcePreb.OwlDialog);
			targetDialog.AddString("我和你，上好就到這....\n現在下官的導遊工作先告一段落，\n要來去領「扁東」了，\n大人趕快去點「任務」把第一關全破，\n才能開放更多的功能喔！", OwlDialogControl.Type.Hello2);
			targetDialog.SetCallBack(OnQuestDialogEnd);
		}
	}

	/// <summary>
	/// Unlike the other steps, closing this dialog shows a tip owned by MenuButtonsController
	/// rather than one of this component's tips.
	/// </summary>
	void OnQuestDialogEnd()
	{
		Singleton<ResourceLoadManager>.Instance.DestroyUI(ResourcePreb.OwlDialog);
		MenuButtonsController.instance.newbieTips402.SetActive(true);
	}

	// Use this for initialization
	void Start () {
		// The tip buttons are wired once here. The tips themselves stay hidden until OnEnable or a
		// dialog end callback activates them.
		ButtonControl.AddEventListenerComponent(newbieTips402Btn, OnNewbieTips402BtnClick);
		ButtonControl.AddEventListenerComponent(newbieTips501Btn, OnNewbieTips501BtnClick);
		ButtonControl.AddEventListenerComponent(newbieTips1601Btn, OnNewbieTips1601BtnClick);
	}
	
	void OnDialog501End()
	{
		Singleton<ResourceLoadManager>.Instance.DestroyUI(ResourcePreb.OwlDialog);
		newbieTips501.gameObject.SetActive(true);
	}

	void OnDialog1601End()
	{
		Singleton<ResourceLoadManager>.Instance.DestroyUI(ResourcePreb.OwlDialog);
		newbieTips1601.gameObject.SetActive(true);	
	}

	void OnNewbieTips402BtnClick(GameObject go)
	{
		newbieTips402.SetActive(false);
		spiritsCore.OnDeckButtonClick(go);
		EventProperties properties = new EventProperties();
		properties.AddProperty("time", DateTimeUtil.GetNowTimestamp().ToString());
		AnalyticsManager.TrackEvent("new_tapTeam",properties);
	}

	void OnNewbieTips501BtnClick(GameObject go)
	{
		newbieTips501.SetActive(false);
		spiritsCore.OnEnhanceButtonClick(go);
		enhanceController.OwlDialog502Start();
		EventProperties properties = new EventProperties();
		properties.AddProperty("time", DateTimeUtil.GetNowTimestamp().ToString());
		AnalyticsManager.TrackEvent("new_enhance",properties);
	}

	void OnNewbieTips1601BtnClick(GameObject go)
	{
		newbieTips1601.SetActive(false);
		spiritsCore.OnEvolveButtonClick(go);
		evolveController.OwlDialog1502Start();
		EventProperties properties = new EventProperties();
		properties.AddProperty("time", DateTimeUtil.GetNowTimestamp().ToString());
		AnalyticsManager.TrackEvent("new_evolve",properties);	
	}

	//資訊圓貓1
	public void OwlDialog501Start()
	{				
		OwlDialogControl targetDialog = Singleton<ResourceLoadManager>.Instance.GetInst<OwlDialogControl>(gameObject, ResourcePreb.OwlDialog);
		targetDialog.AddString("遇到打不過的怪物嗎？\n「強化」是提昇精靈能力最直接的方法！\n請大人一定要來強化！\n「強化」可以吸收廢柴精靈進行轉化，\n讓「天才」精靈升級得更加強大。", OwlDialogControl.Type.Idle2);
		targetDialog.SetCallBack(OnDialog501End);
	}

	public void OwlDialog1601Start()
	{
		OwlDialogControl targetDialog = Singleton<ResourceLoadManager>.Instance.GetInst<OwlDialogControl>(gameObject, ResourcePreb.OwlDialog);
		targetDialog.AddString("當精靈強化到MAX就遇到了考驗，\n需要進一步的「進化」來突破界線！\n「進化」除了需要精靈等級達到MAX極限，\n還要收集足夠的進化素材精靈做準備。", OwlDialogControl.Type.Murmur);
		targetDialog.SetCallBack(OnDialog1601End);
	}
}

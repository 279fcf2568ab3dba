/*
 * Sets up a city screen. On start it closes menu panels, plays the town music and shows only the
 * map and background that match GlobalObjects.nowCityId. It binds each signboard in that city's
 * kanban list to the city's stage of the same order, and marks the first unlocked but uncleared
 * stage as current with a bobbing tween. Start may then reopen the event panel, jump straight into
 * a stage chosen elsewhere, show a tutorial dialog, and disable the event and tournament buttons
 * until the first city's second stage is cleared. After that, Update moves the active background's
 * sky and mountain layers at fractions of the scroll view's x to give a parallax effect.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(MAComponent))]
public class CityControl : MonoBehaviour
{
	/// <summary>
	/// Fetched in Awake so it is ready before Start plays the background music.
	/// </summary>
	private NewAudioController audioController;
	
	public GameObject button_backToMap;
	public GameObject[] cityMaps;
	
	/// <summary>
	/// Signboards for cities 1, 2 and 3; the board at index i shows the stage whose order is i+1.
	/// </summary>
	public GameObject[] kanbanList1;
	public GameObject[] kanbanList2;
	public GameObject[] kanbanList3;
	
	private GameObject[] nowKanbanList;
	
	public GameObject eventButton;
	public GameObject tournamentButton;
	
	public GameObject[] cityMapsBg;
	
	public GameObject BgMountain1;
	public GameObject BgSky1;
	public GameObject BgMountain2;
	public GameObject BgSky2;
	public GameObject BgMountain3;
	public GameObject BgSky3;
	
	public GameObject ScrollView;
	
	/// <summary>
	/// Last scroll x handled; the layers move only when the scroll x differs from it. It starts at
	/// 0, so a first frame at x 0 leaves the layers where they are.
	/// </summary>
	private float oldBgX;
	
	[System.Serializable]
	public class CityModel
	{
		public int id;
		public GameObject modelObj;
	}

	private void Awake() {
		audioController = GetComponent<MAComponent>().GetNewAudioController();
	}
	
	private void Update(){
		float scrollX = ScrollView.transform.localPosition.x;
		
		// The sky follows at 0.1 and the mountains at 0.3 of the scroll, keeping their y and z;
		// for example, scroll x -200 puts the sky at -20 and the mountains at -60. Only the first
		// active background of the three is moved.
		if(oldBgX != scrollX){
			oldBgX = scrollX;
			if(cityMapsBg[0].activeSelf){
				BgSky1.transform.localPosition = new Vector3(scrollX * 0.1f,BgSky1.transform.localPosition.y,BgSky1.transform.localPosition.z);
				BgMountain1.transform.localPosition = new Vector3(scrollX * 0.3f,BgMountain1.transform.localPosition.y,BgMountain1.transform.localPosition.z);
			}
			else if(cityMapsBg[1].activeSelf){
				BgSky2.transform.localPosition = new Vector3(scrollX * 0.1f,BgSky2.transform.localPosition.y,BgSky2.transform.localPosition.z);
				BgMountain2.transform.localPosition = new Vector3(scrollX * 0.3f,BgMountain2.transform.localPosition.y,BgMountain2.transform.localPosition.z);
			}
			else if(cityMapsBg[2].activeSelf){
				BgSky3.transform.localPosition = new Vector3(scrollX * 0.1f,BgSky3.transform.localPosition.y,BgSky3.transform.localPosition.z);
				BgMountain3.transform.localPosition = new Vector3(scrollX * 0.3f,BgMountain3.transform.localPosition.y,BgMountain3.transform.localPosition.z);
			}
		}
		
	}

	// Use this for initialization
	void Start () {
		//面版關閉
		MenuButtonsController.SetSubOptionPanelActive(false);
		MenuButtonsController.SetEventPanelActive(false);
		
		StartCoroutine(StartAnimation());
		
		//播放背景音樂
		audioController.PlayMyBGM(NewAudioController.BGM.InTown, true, true, 0f, 0f, true);
		ButtonControl.AddEventListenerComponent(button_backToMap, OnBackClick);
		
		// cityMapsBg is indexed with the same i, so it needs at least as many entries as cityMaps.
		for(int i = 0; i < cityMaps.Length; i++){
			cityMaps[i].SetActive(false);
			cityMapsBg[i].SetActive(false);
		}
		
		// Ids outside 1..cityMaps.Length fall back to city 1, so map_id below is a valid index.
		if(GlobalObjects.nowCityId < 1 || GlobalObjects.nowCityId > cityMaps.Length){
			GlobalObjects.nowCityId = 1;
		}
		int map_id = GlobalObjects.nowCityId -1;
		cityMaps[map_id].SetActive(true);
		cityMapsBg[map_id].SetActive(true);

		// An id above 3 can only get here when cityMaps has more than three entries; it reuses the
		// first list.
		switch(GlobalObjects.nowCityId){
			case 1:
				nowKanbanList = kanbanList1;
				break;
			case 2:
				nowKanbanList = kanbanList2;
				break;
			case 3:
				nowKanbanList = kanbanList3;
				break;
			default:
				nowKanbanList = kanbanList1;
				break;
		}
		City city = GlobalObjects.allCityData.Find((c)=>{return c.id == GlobalObjects.nowCityId;});

		// Every board is initialised with its stage, but only boards whose stage is active are
		// shown.
		for(int i = 0; i < nowKanbanList.Length;i++){
			nowKanbanList[i].SetActive(city.FindStageByOrder(i+1).IsActive());
			nowKanbanList[i].GetComponent<StageItem>().Init(city.FindStageByOrder(i+1));
		}
		
		// The loop stops at the first active, uncleared stage, so at most one board is marked
		// current and animated. Its child sprite ping-pongs toward y -20 over one second.
		for(int i = 0; i < nowKanbanList.Length;i++){
			if(city.FindStageByOrder(i+1).IsActive()
			&& !city.FindStageByOrder(i+1).isClear){
				nowKanbanList[i].GetComponent<StageItem>().SetStageNow(true);
				TweenPosition tp = TweenPosition.Begin(nowKanbanList[i].GetComponentInChildren<UISprite>().gameObject, 1,new Vector3(0,-20,0));
				tp.style = UITweener.Style.PingPong;
				tp.method = UITweener.Method.EaseIn;
				tp.duration = 1.0f;
				break;
			}
		}
		
		// The flag is reset right after the panel opens, so the automatic opening happens once per
		// setting.
		if(PlayerPrefsX.GetBool("IsAutoOpenEventPanel")){
			eventButton.GetComponent<StageItem>().OnClick();
			PlayerPrefsX.SetBool("IsAutoOpenEventPanel", false);
		}
		
		//GlobalObjects.nowStageId == 0 則不會自動跳關卡
		if(GlobalObjects.nowStageId > 0 && GlobalObjects.nowMissionId > 0) {
			LogUtil.Info("nowStageId: "+ GlobalObjects.nowStageId);
			Stage stage = city.FindStage(GlobalObjects.nowStageId);
			if( stage != null) {
				//主線關卡
				nowKanbanList[stage.order-1].GetComponent<StageItem>().OnClick();
				GlobalObjects.nowStageId = 0;
			}
			else {
				Stage eventStage = GlobalObjects.eventList.Find( x => x.id == GlobalObjects.nowStageId);  
				if(eventStage != null) {
					eventButton.GetComponent<StageItem>().OnClick();
				}
			}
			
		}
		
		//新手教學
		NewbieFlagManager.LoadFlag();
		// The tutorial dialog appears only while the InvokeCrystle flag is unset and the city's
		// first stage is cleared. OnDialog1201End runs when the dialog calls back.
		if(!NewbieFlagManager.GetFlag(NewbieFlagManager.FlagType.InvokeCrystle) && city.FindStageByOrder(1).isClear){
			GameObject go = GameObject.Find("UI Root");
			OwlDialogControl owlDialog = Singleton<ResourceLoadManager>.Instance.GetInst<OwlDialogControl>(go, ResourcePreb.OwlDialog);
			
			owlDialog.AddString("歡迎來到魔法大地的星河人力資源中心！\n這裡可以召喚各種各樣的精靈！\n快來試試手氣，\n召喚熱情有勁的精靈！", OwlDialogControl.Type.Hello2);
			owlDialog.SetCallBack(OnDialog1201End);
		}

		//關卡解鎖檢查，關卡2通關前秘境按鈕關閉
		if(!GlobalObjects.allCityData[0].FindStageByOrder(2).isClear
		){
			//秘境按鈕
			eventButton.GetComponent<UIButton>().isEnabled = false;
			//競技按鈕
			tournamentButton.GetComponent<UIButton>().isEnabled = false;
		}

		// The mask is switched off only after all of the setup above.
		MenuButtonsController.instance.SetMaskActive(false);
	}

	//精靈對話事件：問候
	private void OnDialog1201End ()
	{
		// Removes the owl dialog first, then sends OnClick to the invoke-scene button of the menu.
		Singleton<ResourceLoadManager>.Instance.DestroyUI(ResourcePreb.OwlDialog);
		MenuButtonsController.instance.invokeSceneButton.SendMessage("OnClick");
	}


	/// <summary>
	/// Waits for the duration that TransitionEnd returns; Start does not wait on this coroutine.
	/// </summary>
	private IEnumerator StartAnimation() {
		yield return new WaitForSeconds(TransitionMaskController.TransitionEnd());
	}
	
	/// <summary>
	/// The objects tagged with the current scene name are found before nowScene is overwritten,
	/// because after that the tag lookup would find the new scene. The back history is then cleared
	/// and "Quests" is loaded additively.
	/// </summary>
	private void OnBackClick(GameObject button) {
		string scene = "Quests";
		float timeout = TransitionMaskController.TransitionStart(false);
		GameObject[] oldScene = GameObject.FindGameObjectsWithTag( GlobalObjects.nowScene ); //刪除舊場景
		GlobalObjects.nowScene = scene;
		MenuButtonsController.SetInforPanelActive(true); 
		if (oldScene != null) {
            for (int i = 0; i < oldScene.Length; i++) {
                Destroy(oldScene[i]);
            }
            oldScene = null;
        }
		Singleton<AndroidBackManager>.Instance.ClearHistory();
		MenuButtonsController.SetEventPanelActive(false);
		Application.LoadLevelAdditiveAsync(scene);
	}

	/// <summary>
	/// Waits for the transition to start, then goes through CommonObjectsController, which loads
	/// PreMain and then the stored "Quests" scene.
	/// </summary>
	private IEnumerator BackToMapAnimation() {
		float timeout = TransitionMaskController.TransitionStart(false);
		yield return new WaitForSeconds(timeout);
		
		GlobalObjects.nowScene = "PreMain";
		CommonObjectsController.LoadScene("Quests");
	}
}

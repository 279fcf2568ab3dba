/*
 * Sets up a city screen variant. It plays the town music, instantiates the 3D model whose id
 * matches nowCityId, ends the transition and shows one of three signboard groups chosen by city
 * id. Each board in that group is bound to the stage of the same order. The last board in the
 * leading run of active stages loops up and down with iTween. The back button waits out a
 * transition and reloads "Quests" through CommonObjectsController.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

[RequireComponent(typeof(MAComponent))]
public class CityCore : MonoBehaviour
{
	public GameObject panel_city;
	public GameObject panel_stage;
	public GameObject button_backToMap;
	
	[System.Serializable]
	public class CityModel
	{
		public int id;
		public GameObject modelObj;
	}
	/// <summary>
	/// Searched by id in Start; if no entry matches, no model is created.
	/// </summary>
	public List<CityModel> cityModels;
	
	public CityPanelController cityPanelController;
	private NewAudioController audioController;
	
	public GameObject kanbanVillage;
	public GameObject[] kanbanVillageList;
	public GameObject kanbanTown;
	public GameObject[] kanbanTownList;
	public GameObject kanbanForest;
	public GameObject[] kanbanForestList;
	
	private GameObject[] nowKanbanList;
	
	private void Awake() {
		audioController = GetComponent<MAComponent>().GetNewAudioController();
	}
	
	/// <summary>
	/// Called first by EnableKanbanButton, so exactly one group shows for ids 1 to 3; any other id
	/// shows none and leaves nowKanbanList unassigned.
	/// </summary>
	private void DisableKanbanButton() {
		kanbanVillage.SetActive(false);
		kanbanTown.SetActive(false);
		kanbanForest.SetActive(false);
	}
	
	private void EnableKanbanButton() {
		DisableKanbanButton();
		switch(GlobalObjects.nowCityId) {
			case 1:
				kanbanVillage.SetActive(true);
				nowKanbanList = kanbanVillageList;
				break;
			case 2:
				kanbanTown.SetActive(true);
				nowKanbanList = kanbanTownList;
				break;
			case 3:
				kanbanForest.SetActive(true);
				nowKanbanList = kanbanForestList;
				break;
		}
	}

	// Use this for initialization
	void Start () {
		//播放背景音樂
		audioController.PlayMyBGM(NewAudioController.BGM.InTown, true, true, 0f, 0f, true);
		ButtonControl.AddEventListenerComponent(button_backToMap, OnBackClick);
		
		if(cityModels != null) {
			CityModel cm = cityModels.Find( c => c.id == GlobalObjects.nowCityId);
			if(cm != null) {
				// The new instance is not kept in a field.
				GameObject go = (GameObject)Instantiate(cm.modelObj);
			}
		}
		TransitionMaskController.TransitionEnd();
		
		//kanban
		EnableKanbanButton();
		City city = GlobalObjects.allCityData.Find((c)=>{return c.id == GlobalObjects.nowCityId;});
		for(int i = 0; i < nowKanbanList.Length;i++){
			nowKanbanList[i].SetActive(city.FindStageByOrder(i+1).IsActive());
			nowKanbanList[i].GetComponent<StageItem>().Init(city.FindStageByOrder(i+1));
		}
		
		// Index of the last board in the unbroken run of active stages from order 1; for example,
		// active, active, inactive gives 1. It stays 0 even when the first stage is inactive.
		int clearStage = 0;
		for(int i = 0; i < nowKanbanList.Length;i++){
			bool active = city.FindStageByOrder(i+1).IsActive();
			if(active){
				clearStage=i;
			}else{
				break;
			}
		}
		
		// iTween moves the board to 0.5 units above its world y over 0.8 seconds with no delay and
		// ping-pongs it endlessly.
		Hashtable _hash =new Hashtable();
		_hash.Add("y",nowKanbanList[clearStage].transform.position.y+0.5f); //Y軸的位置
		_hash.Add("time",0.8); 
		_hash.Add("delay",0); 
		_hash.Add("looptype", iTween.LoopType.pingPong); 
		iTween.MoveTo(nowKanbanList[clearStage].gameObject,_hash);
	}
	
	private void OnBackClick(GameObject button) {
		// Started by name, which lets StopCoroutine stop it by the same name.
		StartCoroutine("BackToMapAnimation");
	}
	
	private IEnumerator BackToMapAnimation() {
		float timeout = TransitionMaskController.TransitionStart(false);		
		yield return new WaitForSeconds(timeout);
		
		GlobalObjects.nowScene = "PreMain";
		CommonObjectsController.LoadScene("Quests");
	}
}

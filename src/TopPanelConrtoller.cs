/*
 * Top bar of the spirits sub-screens. Each time it is enabled, it reads SpiritsCore.currentScene
 * to show the back button, the icon of the open screen, and a shortcut between enhance and evolve.
 * Back returns to the spirits hub. The shortcuts switch screens directly, setting currentScene
 * first and then hiding this bar.
 */
using UnityEngine;

public class TopPanelConrtoller : MonoBehaviour {
	public GameObject backButton;

	public GameObject deckIcon;
	public GameObject enhanceIcon;
	public GameObject evolveIcon;
	public GameObject sellIcon;
	public GameObject collectionIcon;

	public GameObject enhanceButton;
	public GameObject evolveButton;

	public GameObject centerPanel;
	public GameObject collectionCenterPanel;
	
	public GameObject spiritsScene;

	private NewAudioController audioController;
	
	private SpiritsCore spiritsCore;

	void Awake() {
		spiritsCore = FindObjectOfType<SpiritsCore>();
		audioController = GetComponent<MAComponent>().GetNewAudioController();
		
	}
	void OnEnable(){
		// Visible only inside a sub-screen; with currentScene None there is nothing to go back to.
		backButton.SetActive(SpiritsCore.currentScene != SpiritsCore.CurrentScene.None);

		enhanceButton.SetActive (SpiritsCore.currentScene == SpiritsCore.CurrentScene.Evolve);
		evolveButton.SetActive (SpiritsCore.currentScene == SpiritsCore.CurrentScene.Enhance);
		
		deckIcon.SetActive(SpiritsCore.currentScene == SpiritsCore.CurrentScene.Deck);
		enhanceIcon.SetActive(SpiritsCore.currentScene == SpiritsCore.CurrentScene.Enhance);
		evolveIcon.SetActive(SpiritsCore.currentScene == SpiritsCore.CurrentScene.Evolve);
		sellIcon.SetActive(SpiritsCore.currentScene == SpiritsCore.CurrentScene.SpiritSell);
		collectionIcon.SetActive(SpiritsCore.currentScene == SpiritsCore.CurrentScene.Collection);

		if(SpiritsCore.currentScene == SpiritsCore.CurrentScene.Enhance){
			// Only the visible shortcut gets a listener: the evolve button in the enhance screen,
			// and the enhance button in the evolve screen.
			ButtonControl.AddEventListenerComponent(evolveButton, OnEvolveButtonClick);
		}else if(SpiritsCore.currentScene == SpiritsCore.CurrentScene.Evolve){
			ButtonControl.AddEventListenerComponent(enhanceButton, OnEnhanceButtonClick);
		}
		ButtonControl.AddEventListenerComponent(backButton, OnBackButtonClick);
	}
	/// <summary>
	/// The button argument is not read, so SpiritMenuButton and OnAndroidBackButtonClick call this
	/// with null.
	/// </summary>
	public void OnBackButtonClick(GameObject button){
		if(audioController){
			audioController.PlayMyBGM(NewAudioController.BGM.InTown, true, true, 0, 0, true);
		}
		Common.UnLoadAssets();
	
		// Resetting currentScene here also stops SpiritMenuButton from triggering back again while
		// the hub is showing.
		SpiritsCore.currentScene = SpiritsCore.CurrentScene.None;
	
		MenuButtonsController.SetInforPanelActive(true);
		MenuButtonsController.SetMainOptionPanelActive(true);
		
		centerPanel.SetActive(false);
		collectionCenterPanel.SetActive(false);
		gameObject.SetActive(false);
		
		spiritsScene.SetActive(true);
		spiritsCore.ShowPoolLimit();
	}

	void OnAndroidBackButtonClick(){
		OnBackButtonClick(null);
	}

	void OnEnhanceButtonClick(GameObject button){
		SpiritsCore.currentScene = SpiritsCore.CurrentScene.Enhance;
	
		// Deactivating the bar lets a later activation run OnEnable again and pick up the new
		// currentScene.
		gameObject.SetActive(false);
		
		spiritsCore.enhanceController.lastEnhanceSpirit = null;
		spiritsCore.evolveController.centerPanelController.SetActive(false);
		spiritsCore.enhanceController.Init();
	}
	void OnEvolveButtonClick(GameObject button){
		SpiritsCore.currentScene = SpiritsCore.CurrentScene.Evolve;
	
		gameObject.SetActive(false);
		
		spiritsCore.enhanceController.centerPanelController.SetActive(false);
		spiritsCore.evolveController.Init();
	}
}

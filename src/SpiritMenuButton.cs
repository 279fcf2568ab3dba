/*
 * Sends a click to the spirits top panel's back action, but only while a spirits sub-screen is
 * open.
 */
using UnityEngine;

public class SpiritMenuButton : MonoBehaviour {
	void OnClick(){
		if(GlobalObjects.nowScene == "Spirits" && SpiritsCore.currentScene != SpiritsCore.CurrentScene.None){
			TopPanelConrtoller topPanelController = FindObjectOfType<TopPanelConrtoller>();
			if(topPanelController != null){
				topPanelController.OnBackButtonClick(null);
			}
		}
	}
}

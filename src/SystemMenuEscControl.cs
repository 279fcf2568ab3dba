/*
 * The ESC button hides this object and shows the menu panel. The Android back handler does the
 * same, passing a null button, which the handler does not use.
 */
using UnityEngine;

public class SystemMenuEscControl : MonoBehaviour {

	public GameObject escButton;
	public GameObject menuPanel;

	// Use this for initialization
	void Start () {
		ButtonControl.AddEventListenerComponent (escButton, OnESCButtonClick);
	}
	
	private void OnESCButtonClick(GameObject button){

		gameObject.SetActive (false);
		menuPanel.SetActive (true);
	}

	private void OnAndroidBackButtonClick(){
		OnESCButtonClick (null);
	}
}

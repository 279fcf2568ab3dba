/*
 * Hides this status panel and reactivates the panel returned by
 * statusPanelController.GetOriginPanel, whether from the escape button or from
 * OnAndroidBackButtonClick.
 */
using UnityEngine;

public class FriendStatusMenuEscControl : MonoBehaviour
{
	public GameObject escButton;
	
	public StatusPanelController statusPanelController;
	
	// Use this for initialization
	void Start () {
		ButtonControl.AddEventListenerComponent(escButton, OnESCButtonClick);
	}
	
	private void OnESCButtonClick(GameObject button) {
		gameObject.SetActive(false);
		statusPanelController.GetOriginPanel().SetActive(true);
	}
	
	/// <summary>
	/// Passes null, since OnESCButtonClick does not use its argument.
	/// </summary>
	private void OnAndroidBackButtonClick() {
		OnESCButtonClick(null);
	}
}

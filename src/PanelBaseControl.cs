/*
 * Handles closing a popup panel: both the ESC button and the Android back callback hide this
 * panel, restore the main option, sub option and info panels according to the three inspector
 * flags, and show the cards again.
 */
using UnityEngine;

public class PanelBaseControl : MonoBehaviour {
    /* ----- ESC 按鈕 ----- */
    public GameObject escButton;

    /* ----- 設定關閉此Panel後要開啟哪邊的選單 ----- */
    public bool activeMainOption;
    /// <summary>
    /// On close, each flag goes straight to the matching MenuButtonsController setter; false keeps
    /// that panel hidden.
    /// </summary>
    public bool activeSubOption;
    public bool activeInforPanel;

	void Start () {
        ButtonControl.AddEventListenerComponent(escButton, OnESCButtonClick);
	}

    private void OnESCButtonClick (GameObject button) {
        gameObject.SetActive (false);
        MenuButtonsController.SetMainOptionPanelActive(activeMainOption);
        MenuButtonsController.SetSubOptionPanelActive(activeSubOption);
        MenuButtonsController.SetInforPanelActive(activeInforPanel);
        MainControl.SetCardsActive(true);

    }

    /// <summary>
    /// Raises the android back button click event.
    /// </summary>
    private void OnAndroidBackButtonClick()
    {
        OnESCButtonClick(null);
    }
}

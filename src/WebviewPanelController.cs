/*
 * Shows this panel and loads a URL into its MAWebView. Both are closed when the escape button is
 * pressed or OnAndroidBackButtonClick is called.
 */
using UnityEngine;

public class WebviewPanelController : MonoBehaviour {
	
	public MAWebView webview;
	public GameObject escButton;
	
	// Use this for initialization
	void Start () {
		ButtonControl.AddEventListenerComponent(escButton, OnEscButtonClick);
	}
	
	public void OpenWebview() {
		if (webview != null) {
			// Reloads whichever URL is already set on the webview.
			OpenWebview(webview.url);
		}
	}
	
	public void OpenWebview(string url){
		if (webview != null) {
			this.gameObject.SetActive(true);
			webview.url = url;
			webview.InitWebView();
		}
	}
	
	void OnEscButtonClick(GameObject go){
		if (webview != null) {
			webview.CloseWebView();
			this.gameObject.SetActive(false);
		}
	}
	
	void OnAndroidBackButtonClick(){
		OnEscButtonClick(null);
	}
}

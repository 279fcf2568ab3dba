// Stand-in for the UniWebView plugin (1.x/2.x; its UniWebViewHelper.cs file is in src): no web page is shown. The
// view keeps its url and insets, reports every load as complete, and keeps whether it is shown.
using UnityEngine;

public struct UniWebViewEdgeInsets
{
	public int top, left, bottom, right;
	public UniWebViewEdgeInsets(int aTop, int aLeft, int aBottom, int aRight) { top = aTop; left = aLeft; bottom = aBottom; right = aRight; }
}

public class UniWebView : MonoBehaviour
{
	public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
	public delegate bool WebViewShouldCloseDelegate(UniWebView webView);
	public delegate void ReceivedKeyCodeDelegate(UniWebView webView, int keyCode);

	public event LoadCompleteDelegate OnLoadComplete;
	public event WebViewShouldCloseDelegate OnWebViewShouldClose;
	public event ReceivedKeyCodeDelegate OnReceivedKeyCode;

	public string url;
	public UniWebViewEdgeInsets insets;
	public bool autoShowWhenLoadComplete;
	public bool backButtonEnable = true;
	// What a test can look at: the url last loaded and whether the view is on screen.
	public string loadedUrl { get; private set; }
	public bool isShowing { get; private set; }

	public void Load()
	{
		loadedUrl = url;
		if (autoShowWhenLoadComplete) isShowing = true;
		if (OnLoadComplete != null) OnLoadComplete(this, true, null);
	}

	public void Show() { isShowing = true; }
	public void Hide() { isShowing = false; }
}

/*
 * Shows a UniWebView page for url inside an NGUI layout. InitWebView reuses or adds the UniWebView
 * component, hooks the load, close and key events, sets edge insets from the sizes of offsetRef
 * and background and the position of baseObject, then loads with automatic show. CloseWebView
 * hides the view, unhooks the same three handlers and destroys the component. It does nothing
 * unless InitWebView ran and OnWebViewShouldClose has not already cleared the view.
 */
using UnityEngine;

public class MAWebView : MonoBehaviour {
    public string url;

    public UISprite background;
    public RectOffset offset;
    public GameObject baseObject;
    public UISprite offsetRef;
    private UniWebView _webView;

    private void Start()
    {
    }

    private void OnLoadComplete(UniWebView webView, bool success, string errorMessage)
    {
        if (success)
        {
            LogUtil.Info("LoadWebViewSuccess");
        }
        else
        {
            LogUtil.Info("Something wrong in webview loading: " + errorMessage);
        }
    }

    public void InitWebView()
    {
        _webView = this.GetComponent<UniWebView>();
        if (_webView == null)
        {
            _webView = this.gameObject.AddComponent<UniWebView>();
        }

        _webView.backButtonEnable = false;

        _webView.OnLoadComplete += OnLoadComplete;
        _webView.OnWebViewShouldClose += OnWebViewShouldClose;

        // pixelSizeAdjustment scales screen pixels to NGUI units; the insets are worked out in
        // NGUI units and divided by it again to get back to pixels.
        float viewSizeRatio = FindObjectOfType<UIRoot>().pixelSizeAdjustment;

        // Half the space left beside offsetRef, shifted by baseObject's x: a 1080-wide screen,
        // ratio 1, a 1000-wide offsetRef and x 0 give (1080-1000)/2 = 40, and both horizontal
        // insets use it.
        int webViewWidth = (int)((UniWebViewHelper.screenWidth * viewSizeRatio - offsetRef.width) / 2f + baseObject.transform.localPosition.x);
        int webviewLeft = webViewWidth;
        int webviewtop =
            (int)((UniWebViewHelper.screenHeight * viewSizeRatio - offsetRef.height) / 2f + baseObject.transform.localPosition.y);
        // Bottom is measured against background rather than offsetRef, and offset.bottom is added
        // afterwards in pixels.
        int webviewBottom = (int)((UniWebViewHelper.screenHeight * viewSizeRatio - background.height) / 2f + baseObject.transform.localPosition.y);

        _webView.insets = new UniWebViewEdgeInsets((int)(webviewtop / viewSizeRatio),
            (int)(webViewWidth / viewSizeRatio),
            (int)(webviewBottom / viewSizeRatio) +
             offset.bottom,
            (int)(webviewLeft / viewSizeRatio));

        _webView.OnReceivedKeyCode += OnAndroidBackButtonClick;

        _webView.url = url;

        _webView.autoShowWhenLoadComplete = true;

        _webView.Load();
    }

    public void CloseWebView()
    {
        if (_webView != null)
        {
            _webView.Hide();
            _webView.OnLoadComplete -= OnLoadComplete;
            _webView.OnWebViewShouldClose -= OnWebViewShouldClose;
            _webView.OnReceivedKeyCode -= OnAndroidBackButtonClick;
            Destroy(_webView);
        }
    }

    public void OnAndroidBackButtonClick(UniWebView webView, int keyCode)
    {
        if (keyCode == AndroidBackManager.KEYCODE_BACK)
        {
            Singleton<AndroidBackManager>.Instance.OnBackButtonClick();
        }
    }

    private bool OnWebViewShouldClose(UniWebView webView)
    {
        if (webView == _webView)
        {
            // Clearing the field makes a later CloseWebView skip teardown for a view that is
            // already closing.
            _webView = null;
            return true;
        }
        return false;
    }
}

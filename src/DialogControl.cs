/*
 * Drives one reusable pop-up dialog. An Init call fills the title and message, plays an open sound
 * and a scale tween, and wires the buttons to handlers, keeping the caller's callbacks in fields.
 * A click plays a sound and starts CloseDialog. CloseDialog reverses the tween and waits for it,
 * hides the page, waits one fixed time step, then calls the stored positive or negative callback.
 * The callbacks live in fields, so an Init on the same instance before a close finishes replaces
 * the callback that close will run.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class DialogControl : MonoBehaviour {
    #region ENUM & DELEGATE
    public delegate void DialogDelegate(); 

    public enum DialogType {
        AlertDialog,
        OptionDialog
    }

    private enum ButtonType {
        Positive,
        Negative,
        Esc
    }
    #endregion

    #region INSPECTOR VARIABLES
    public UILabel labelTitle;
    public UILabel labelMessage;
    public UILabel labelPositiveMessage;
    public UILabel labelNegativeMessage;
    public UIGrid gird;
    public UISprite frame;
    public GameObject positiveButton;
    public GameObject negativeButton;
    public GameObject escButton;
    public GameObject banner;
    public GameObject page;
    public TweenScale tweenScale;
    #endregion

    #region PRIVATE VARIABLES
    private bool isAndroid;
    private DialogDelegate onPositiveButtonClicked;
    private DialogDelegate onNegativeButtonClicked;

    private NewAudioController audioController;
    #endregion

    #region INIT COMMON DIALOG
    private void Init(string title, string message) {

        page.SetActive(true);

        // The audio controller is set only here, so the click handlers need some Init to have run
        // first.
        audioController = GetComponent<MAComponent>().GetNewAudioController();

        audioController.PlayMySE(NewAudioController.SE.DialogBox, 0.0f);

        labelTitle.text = title;
        labelMessage.text = message;

        // Pass string.Empty as the title to hide the banner row.
        banner.SetActive(title != string.Empty);

        tweenScale.PlayForward();

        // The common setup turns the negative button on. InitAlertDialog then turns it off again
        // and lays out the grid a second time.
        negativeButton.SetActive(true);

        gird.Reposition();
    }   
    #endregion

    #region INIT ALERT DIALOG
    public void InitAlertDialog(string title, string message, string positiveMessage, DialogDelegate positiveCallback, bool isEscButton = false) {

        Init(title, message);
        
        positiveButton.GetComponentInChildren<UILabel>().text = positiveMessage;

        ButtonControl.AddEventListenerComponent(positiveButton, OnPositiveButtonClicked);
        // Stored after the listener is added. This field is read only when the close coroutine
        // finishes.
        onPositiveButtonClicked = positiveCallback;

        if (isEscButton)
        {
            ButtonControl.AddEventListenerComponent(escButton, OnEscButtonClicked);
            escButton.SetActive(true);
        }
        else
        {
            escButton.SetActive(false);
        }

        // Hidden after Init enabled it. The reposition below then lays out the positive button
        // without it.
        negativeButton.SetActive(false);

        gird.Reposition();
    }
    #endregion

    #region INIT CONFIRM DIALOG
    public void InitConfirmDialog(string title, string message, string positiveMessage, string negativeMessage, DialogDelegate positiveCallback = null, DialogDelegate negativeCallback = null, bool isEscButton = false) {

        Init(title, message);

        positiveButton.GetComponentInChildren<UILabel>().text = positiveMessage;

        negativeButton.GetComponentInChildren<UILabel>().text = negativeMessage;

        ButtonControl.AddEventListenerComponent(positiveButton, OnPositiveButtonClicked);

        ButtonControl.AddEventListenerComponent(negativeButton, OnNegativeButtonClicked);

        onPositiveButtonClicked = positiveCallback;
        onNegativeButtonClicked = negativeCallback;

        // Unlike the alert variant, this one allows escButton to be null. No grid reposition
        // follows, so the layout stays as Init left it, with both buttons active.
        if (escButton != null && isEscButton)
        {
            ButtonControl.AddEventListenerComponent(escButton, OnEscButtonClicked);

            escButton.SetActive(true);
        }
        else if (escButton != null)
        {
            escButton.SetActive(false);
        }
    }
    #endregion

    #region INIT AND CALLBACK
    private void OnPositiveButtonClicked(GameObject go) {
        audioController.PlayMySE(NewAudioController.SE.OK, 0.0f);

        StartCoroutine(CloseDialog(ButtonType.Positive));
    }

    private void OnNegativeButtonClicked(GameObject go)
    {
        audioController.PlayMySE(NewAudioController.SE.Cancel, 0.0f);

        StartCoroutine(CloseDialog(ButtonType.Negative));
    }

    private void OnEscButtonClicked(GameObject go) {
        audioController.PlayMySE(NewAudioController.SE.Back, 0.0f);

        StartCoroutine(CloseDialog(ButtonType.Esc));
    }

    /// <summary>
    /// Maps the back key to the least committal visible button: first esc, then negative, then
    /// positive. If none is active it does nothing. The null sender is never read by the handlers.
    /// </summary>
    private void OnAndroidBackButtonClick() {

        if (escButton.activeInHierarchy)
        {
            OnEscButtonClicked(null);
        }
        else if (negativeButton.activeInHierarchy)
        {
            OnNegativeButtonClicked(null);
        }
        else if (positiveButton.activeInHierarchy)
        {
            OnPositiveButtonClicked(null);
        }
    }

    #endregion

    #region CLOSE DIALOG
    private IEnumerator CloseDialog(ButtonType bt) {

        tweenScale.PlayReverse();

        // Waits the tween's duration, measured on RealTime, one frame at a time, so the page is
        // hidden only after the reverse animation has run.
        float startTime = RealTime.time;

        while (RealTime.time - startTime < tweenScale.duration)
        {
            yield return null;
        }

        page.SetActive(false);

        // A TimeSwitch of one fixed time step is polled each frame, so the callback runs a short
        // moment after the page is deactivated.
        TimeSwitch ts = new TimeSwitch(Time.fixedDeltaTime);

        ts.StartOnce();

        while (!ts.IsArrived())
        {
            yield return null;
        }

        // Only the positive and negative paths run a callback, and each one is skipped when null.
        if (bt == ButtonType.Positive)
        {
            if (onPositiveButtonClicked != null)
            {
                onPositiveButtonClicked();
            }
        }
        else if (bt == ButtonType.Negative)
        {
            if (onNegativeButtonClicked != null)
            {
                onNegativeButtonClicked();
            }
        }
        else if (bt == ButtonType.Esc)
        {

        }
    }
    #endregion
}

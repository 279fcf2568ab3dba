/*
 * Handles the Escape key, which Unity reports for the Android back button, in two ways. A press
 * pops the most recently registered GameObject from a history stack and sends it the
 * OnAndroidBackButtonClick message, or asks whether to quit when the stack is empty. Holding the
 * key counts frames and asks the same question once the count passes 100. AddObject and
 * RemoveObject maintain the stack, and isBackClickable gates only the press path, not the
 * long-press path.
 */
using UnityEngine;
using System.Collections.Generic;

public class AndroidBackManager : Singleton<AndroidBackManager> {
    public static int KEYCODE_BACK = 4;

    /// <summary>
    /// Used as a stack: the last entry is the UI that the next back press closes.
    /// </summary>
    private List<GameObject> historyList = new List<GameObject>();

    /// <summary>
    /// Number of frames the key has been held; compared against 100 in DetectLongPress.
    /// </summary>
    private int backCount = 0;
    private bool isBackClickable = true;
    public bool IsBackClickable {
        get {
            return isBackClickable;
        }
        set {
            isBackClickable = value;
        }
    }
    /// <summary>
    /// Cleared while the long-press dialog is open so it is shown once; the dialog's cancel
    /// callback sets it again and zeroes the count.
    /// </summary>
    private bool isBackCountable = true;

	void Update () {
        if (UnityEngine.Input.GetKeyDown(KeyCode.Escape)) {
            this.OnBackButtonClick();
        }

        // Both checks run in the same frame, so a long press also performs the single-press action
        // on its first frame.
        this.DetectLongPress();
    }

    private void DetectLongPress() {
        if (UnityEngine.Input.GetKey(KeyCode.Escape) && this.isBackCountable) {
            this.backCount++;

            //Quit the application after press backButton 2 secs.
            if (this.backCount > 100) {
                this.isBackCountable = false;

                Singleton<DialogManager>.Instance.ShowConfirmDialog(string.Empty, "是否要退出遊戲？", "確定", "取消", delegate() {
                    Application.Quit();
                }, delegate() {
                    this.isBackCountable = true;
                    this.backCount = 0;
                }, false);
            }
        }

        // Releasing the key resets the count, except while the dialog is open, where the cancel
        // callback does the reset.
        if (this.isBackCountable && UnityEngine.Input.GetKeyUp(KeyCode.Escape)) {
            this.backCount = 0;
        }
    }

    public void OnBackButtonClick() {
        // Init empties the list and sets clicks to disabled until someone turns them back on.
        if (this.isBackClickable) {
            if (this.historyList.Count > 0) {
                GameObject lastShowUI = this.historyList[this.historyList.Count - 1];
                lastShowUI.SendMessage("OnAndroidBackButtonClick");

                // Removal follows the message, so each press shrinks the list by one; Remove drops
                // only the first occurrence if the same object was added twice.
                this.RemoveObject(lastShowUI);

                LogUtil.Info("back button click: " + lastShowUI.name);
            }
            else {
                Singleton<DialogManager>.Instance.ShowConfirmDialog(string.Empty, "是否要退出遊戲？", "確定", "取消", delegate() {
                    Application.Quit();
                }, null, false);
                            
                LogUtil.Info("back button click: exit");
            }
        }
    }

    public void Init() {
        this.IsBackClickable = false;
        this.historyList = new List<GameObject>();
    }

    public void AddObject(GameObject go) {
        LogUtil.Info("AddObject: " + go.name);
        this.historyList.Add(go);
    }

    public void RemoveObject(GameObject go) {
        LogUtil.Info("RemoveObject: " + go.name);
        this.historyList.Remove(go);
    }

    public void RemoveObject(int index) {
        // Indices outside 0 to Count-1 are logged and ignored instead of throwing.
        if(index < this.historyList.Count && index > -1){
            LogUtil.Info("RemoveObject: " + historyList[index].name);
            this.historyList.RemoveAt(index);
        }else{
            LogUtil.Info("Index out of range!");
        }
    }

    public void ClearHistory() {
        this.historyList.Clear();
    }
}

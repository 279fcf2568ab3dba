/*
 * Hands out two dialog instances, a general one and a mission one. Each is built on first use from
 * its prefab under the object named "UI Root" and reused after that. Every Show call fetches its
 * dialog, registers it with AndroidBackManager, then reinitialises it. A call made while a dialog
 * is on screen therefore overwrites its text and callbacks.
 */
using UnityEngine;

public class DialogManager : Singleton<DialogManager>
{
    #region PRIVATE VARIABLES
    private DialogControl dialogControl;
    private DialogControl missionDialogControl;
    #endregion

    #region PUBLIC FUNC
    public void ShowAlertDialog(string title, string message, string positiveMessage, DialogControl.DialogDelegate positiveCallback = null)
    {
        var dlg = GetDialog();
        // isEscButton is not passed on, so alert dialogs shown this way never get an esc button.
        dlg.InitAlertDialog(title, message, positiveMessage, positiveCallback);
    }

    public void ShowConfirmDialog(string title, string message, string positiveMessage, string negativeMessage, DialogControl.DialogDelegate positiveCallback = null, DialogControl.DialogDelegate negativeCallback = null, bool isEscButton = false)
    {
        var dlg = GetDialog();
        dlg.InitConfirmDialog(title, message, positiveMessage, negativeMessage, positiveCallback, negativeCallback, isEscButton);
    }

    public void ShowMissionConfirmDialog(string title, string message, string positiveMessage, string negativeMessage, DialogControl.DialogDelegate positiveCallback = null, DialogControl.DialogDelegate negativeCallback = null, bool isEscButton = false)
    {
        var dlg = GetMissionDialog();
        dlg.InitConfirmDialog(title, message, positiveMessage, negativeMessage, positiveCallback, negativeCallback, isEscButton);
    }
    #endregion

    #region CREATE DIALOG
    public DialogControl GetDialog()
    {

        // Only the first call builds the instance. After that the cached component is returned.
        if (dialogControl == null)
        {
            GameObject root = GameObject.Find("UI Root");
            dialogControl = Singleton<ResourceLoadManager>.Instance.GetInst<DialogControl>(root, ResourcePreb.Dialog);
        }

        // Registration runs on every fetch, not only when the dialog is first created.
        Singleton<AndroidBackManager>.Instance.AddObject(dialogControl.gameObject);
        
        return dialogControl;
    }

    DialogControl GetMissionDialog()
    {
        if (missionDialogControl == null)
        {
            GameObject root = GameObject.Find("UI Root");
            missionDialogControl = Singleton<ResourceLoadManager>.Instance.GetInst<DialogControl>(root, ResourcePreb.DialogMission);
        }

        // Same as the general dialog, but with a separate instance built from the mission prefab.
        Singleton<AndroidBackManager>.Instance.AddObject(missionDialogControl.gameObject);

        return missionDialogControl;
    }

    #endregion
}

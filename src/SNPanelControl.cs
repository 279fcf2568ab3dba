/*
 * Handles serial-code redemption. The confirm button checks a failure count and timestamp kept in
 * PlayerPrefs, then sends the code through SerialGetAPI. On success it resets the count, refreshes
 * the gift, friend-request and invoke badges through InfoListAPI, and offers a jump to the gift
 * panel. On failure the error code picks the message: invalid codes raise the count, and after
 * three failures input is blocked for 30 minutes.
 */
using UnityEngine;
using System;

public class SNPanelControl : MonoBehaviour
{
    public GameObject confirmButton;
    public UIInput input;
    public MenuPanelControl menuPanelControl;

    /// <summary>
    /// The number of stored failures that starts the lockout.
    /// </summary>
    private int maxErrorCount = 3;

    void OnEnable()
    {
        // The input is cleared each time the panel is shown.
        input.value = string.Empty;
    }

	void Start () 
    {
        ButtonControl.AddEventListenerComponent(confirmButton, OnConfirmButton);
	}

    private void OnConfirmButton(GameObject go)
    {
        int cnt = PlayerPrefs.GetInt("SerialErrorCount", 0);
        int tempTime = PlayerPrefs.GetInt("LastSeriralErrorTime", 0);
        if (cnt >= maxErrorCount)
        {
            int now = DateTimeUtil.GetNowTimestamp();
            // Elapsed minutes are the timestamp difference divided by 60 with integer division.
            // For example, a difference of 1799 gives 29 and keeps the lock, while 1800 gives 30
            // and clears it.
            int canDoTime = (now - tempTime) / 60;
            if (canDoTime < 30)
            {
                GetComponent<MAComponent>().ShowAlertDialog(string.Empty,
                    "已輸入錯誤" + cnt + "次，需等候30分鐘才能再輸入序號。", "確認", null);
                return;
            }
            else
            {
                // Once the lock has expired, the count and time are reset, so three new attempts
                // are allowed.
                PlayerPrefs.SetInt("SerialErrorCount", 0);
                PlayerPrefs.SetInt("LastSeriralErrorTime",0);
                cnt = 0;
            }
        }

        // Empty input sends nothing.
        if (cnt < maxErrorCount && input.value != string.Empty)
        {
            string serialCode = input.value;
            LogUtil.Info("Serial Number submitted");
            SerialGetAPI api = new SerialGetAPI(GlobalObjects.GetSessionKey(), serialCode);
            api.SetCallBack(OnSerialGetComplete, OnSerialGetError);
            api.Start();
        }
    }

    private void OnSerialGetComplete(APIBase api)
    {
        // A successful redemption clears the stored failure count and time.
        PlayerPrefs.SetInt("SerialErrorCount", 0);
        PlayerPrefs.SetInt("LastSeriralErrorTime", 0);
        InfoListAPI infoListAPI = new InfoListAPI(GlobalObjects.GetSessionKey());
        infoListAPI.SetCallBack(OnInfoListComplete, OnInfoListError);
        infoListAPI.Start();
    }

    private void OnInfoListComplete(APIBase api)
    {
        GlobalObjects.giftCount = ((InfoListAPI)api).GetGiftCount();
        GlobalObjects.requestCount = ((InfoListAPI)api).GetRequestCount();
        MenuButtonsController.SetGiftCounter(GlobalObjects.giftCount);
        MenuButtonsController.SetFriendRequestCounter(GlobalObjects.requestCount);

        // Uses the same invoke badge formula as MenuButtonsController.UpdateCounter: one per 200
        // friend points plus one for a free draw.
        int btnCount = 0;
        btnCount += GlobalObjects.GetPlayer().friend_point / 200;
        if (GlobalObjects.GetPlayer().free_draw)
            btnCount++;
        MenuButtonsController.SetInvokeCounter(btnCount);

        // Confirming clears the input and swaps the SN panel for the gift panel; cancelling leaves
        // the SN panel open.
        GetComponent<MAComponent>().ShowConfirmDialog("序號領取成功", "請前往主頁的禮物列表中領取禮物。", "去領禮物", "取消", delegate()
        {
            input.value = string.Empty;
            MenuButtonsController.SetSNPanelActive(false);
            MenuButtonsController.SetGiftPanelActive(true);
        }, null);
    }

    private void OnInfoListError(APIBase api, int status, string message)
    {
        LogUtil.Info(message);
    }
    private void OnSerialGetError(APIBase api, int status, string message)
    {
        int time = 0;
        DateTime dateTime;
        string dateStr1 = "";
        switch ((APIBase.ErrorCode)status)
        {
            case APIBase.ErrorCode.InvalidSerial:
                // Each invalid code stores a higher count and the current time. The third one
                // shows the lockout message, and the lock itself is enforced on the next confirm.
                int cnt = PlayerPrefs.GetInt("SerialErrorCount", 0);
                cnt++;
                PlayerPrefs.SetInt("SerialErrorCount", cnt);
                int LastSeriralErrorTime = DateTimeUtil.GetNowTimestamp();
                PlayerPrefs.SetInt("LastSeriralErrorTime", LastSeriralErrorTime);

                if (cnt >= maxErrorCount) GetComponent<MAComponent>().ShowAlertDialog(string.Empty, "已輸入錯誤" + cnt + "次，需等候30分鐘才能再輸入序號。", "確認", null);
                else                                   GetComponent<MAComponent>().ShowAlertDialog(string.Empty, "序號錯誤" + cnt + "次：請輸入正確的序號。", "確認", null);
                break;
            case APIBase.ErrorCode.SerialExpired:
                // Expired and already-used codes show the API's time field formatted as
                // yyyy/MM/dd.
                time = ((SerialGetAPI)api).time;
                dateTime = DateTimeUtil.GetDateTime(time);
                dateStr1 = String.Format("{0:yyyy/MM/dd}", dateTime);
                LogUtil.Info("time" + "=" + time);
                GetComponent<MAComponent>().ShowAlertDialog(string.Empty, "序號已過期：此序號活動已在" + dateStr1 + "結束。", "確認", null);
                break;
            case APIBase.ErrorCode.SerialHasBeenUsed:
                time = ((SerialGetAPI)api).time;
                dateTime = DateTimeUtil.GetDateTime(time);
                dateStr1 = String.Format("{0:yyyy/MM/dd}", dateTime);
                LogUtil.Info("time" + "=" + time);

                GetComponent<MAComponent>().ShowAlertDialog(string.Empty, "序號已領過：此序號已在" + dateStr1 + "兌換過獎勵。", "確認", null);
                break;
            case APIBase.ErrorCode.SerialEventUsed:
                GetComponent<MAComponent>().ShowAlertDialog(string.Empty, "此帳號已兌換過此活動，同一帳號用不同序號不可重複兌換獎勵。", "確認", null);
                break;
        }

        // Error codes not listed above show no dialog, but the server message is logged in every
        // case.
        LogUtil.Info(message);
    }
}

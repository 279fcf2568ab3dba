/*
 * Collects a support request from form fields and sends it through the feedback API. The submit
 * handler checks the required fields and the chosen category and maps the category label to an
 * issue value. For payment issues it also requires an order id. On success the text fields are
 * cleared; on failure the server's message is turned into display text.
 */
using UnityEngine;

public class HelpPanelControl : MonoBehaviour {

	public GameObject submitButton;

	public UIInput nameInput;
	public UIInput emailInput;
	public UIInput deviceInput;
	public UIInput iapOrderIDInput;
	public UIPopupList typePop;
	public UIInput descInput;

	void Start () {
		ButtonControl.AddEventListenerComponent(submitButton, OnSubmitButton);
	}

	private FeedbackAPI.Issue GetIssue(string name){
		// Labels not matched below fall back to Other.
		FeedbackAPI.Issue issue = FeedbackAPI.Issue.Other;
		switch(name){
		case "安裝/更新問題":
			issue = FeedbackAPI.Issue.InstallOrUpdate;
			break;
		case "無法登入/閃退":
			issue = FeedbackAPI.Issue.LoginOrCrash;
			break;
		case "相關bug回報":
			issue = FeedbackAPI.Issue.BugReport;
			break;
		case "帳號資料查詢":
			issue = FeedbackAPI.Issue.Account;
			break;
		case "儲值/付費問題":
			issue = FeedbackAPI.Issue.Purchasing;
			break;
		case "道具/卡片問題":
			issue = FeedbackAPI.Issue.ItemOrCard;
			break;
		case "活動相關問題":
			issue = FeedbackAPI.Issue.Event;
			break;
		case "建議與回饋":
			issue = FeedbackAPI.Issue.Feedback;
			break;
		case "其它":
			issue = FeedbackAPI.Issue.Other;
			break;
		}
		return issue;
	}

	void OnSubmitButton(GameObject go){
		// Name, email, device and description are required for every category; the order id is
		// required only for payments.
		if(nameInput.value == string.Empty
		   || emailInput.value == string.Empty
		   || deviceInput.value == string.Empty
		   || descInput.value == string.Empty ){
			Singleton<DialogManager>.Instance.ShowAlertDialog(string.Empty,"資料不完全，請填寫必填資料。","確認", null);
			return;
		}

		if(typePop.value == string.Empty){
			Singleton<DialogManager>.Instance.ShowAlertDialog(string.Empty,"請選擇類型","確認", null);
			return;
		}

		FeedbackAPI.Issue issue = GetIssue(typePop.value);
		// Stays null unless the issue is a payment one.
		string iapOrderID = null;
		if(issue == FeedbackAPI.Issue.Purchasing){
			if(iapOrderIDInput.value == string.Empty){
				Singleton<DialogManager>.Instance.ShowAlertDialog(string.Empty,"資料不完全，請填寫必填資料。","確認", null);
				return;
			} else {
				iapOrderID = iapOrderIDInput.value;
			}
		}

		LogUtil.Info(nameInput.value+","+emailInput.value+","+deviceInput.value+","+iapOrderIDInput.value+","+issue.ToString()+","+descInput.value);

		// The player's id, the device's network IP and the bundle version come from outside the
		// form; the fifth argument is always empty.
		FeedbackAPI api = new FeedbackAPI(GlobalObjects.GetPlayer().user_id.ToString(), emailInput.value, nameInput.value, deviceInput.value, string.Empty,
                                          Network.player.ipAddress, issue, descInput.value, CurrentBundleVersion.version, iapOrderID);

		api.SetCallback(OnFeedbackAPIComplete, OnFeedbackAPIError);
		api.Start();
	}

	void OnFeedbackAPIComplete(){
		Singleton<DialogManager>.Instance.ShowAlertDialog(string.Empty,"感謝您的支持與回報，我們將盡快處理。","確認", null);
		// The category popup keeps its choice; only the text inputs are cleared.
		nameInput.value = string.Empty;
		emailInput.value = string.Empty;
		deviceInput.value = string.Empty;
		iapOrderIDInput.value = string.Empty;
		descInput.value = string.Empty;
	}

	void OnFeedbackAPIError(string message){
		LogUtil.Info(message);
		// Messages not listed below keep this generic failure text.
		string displayMsg = "發送訊息失敗";
		switch(message){
		case "illegal ip":
			displayMsg = "ip 不合法";
			break;
		case "parameter incomplete":
			displayMsg = "請提供必填的資料";
			break;
		case "email format incorrect":
			displayMsg = "Email 格式錯誤";
			break;
		case "game_code incorrect":
			displayMsg = "遊戲代碼不正確";
			break;
		case "issue_id incorrect":
			displayMsg = "問題分類不正確";
			break;
		case "time incorrect":
			displayMsg = "時間戳記錯誤";
			break;
		}
		Singleton<DialogManager>.Instance.ShowAlertDialog(string.Empty,displayMsg,"確認", null);
	}
}

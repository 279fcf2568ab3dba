/*
 * Sends a problem report to problem_report.php with the session key: player name, email, device,
 * an integer question type, description, debug log and an in-app purchase order id. It defines no
 * ParseData override, so reply handling is whatever APIBase provides.
 */
using SimpleJSON;
using UnityEngine;

public class ProblemReportAPI : APIBase {

	private string session_key;

	private string name;
	private string email;
	private string device;
	private int questionType;
	private string description;
	private string debugLog;
	private string iapOrderID;

	public ProblemReportAPI(string session_key, string name, string email, string device, int questionType, string description, string debugLog, string iapOrderID)
	{
		this.session_key = session_key;

		this.name = name;
		this.email = email;
		this.device = device;
		this.questionType = questionType;
		this.description = description;
		this.debugLog = debugLog;
		this.iapOrderID = iapOrderID;
	}

	public void Start()
	{
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", this.session_key);
		wwwForm.AddField("name", this.name);
		wwwForm.AddField("email", this.email);
		wwwForm.AddField("device", this.device);
		// questionType is sent as a plain integer, and no range is checked here.
		wwwForm.AddField("questionType", this.questionType);
		wwwForm.AddField("description", this.description);
		wwwForm.AddField("debugLog", this.debugLog);
		wwwForm.AddField("iapOrderID", this.iapOrderID);

		CoroutineController.GetInstance().MAStartCoroutine(Start("problem_report.php", wwwForm));
	}
}

/*
 * Drives the scripted tutorial battle: tip overlays are switched on and off, clicks on their
 * buttons are replayed on the real battle controls by object name, and owl dialogs explain each
 * step. Awake keeps the first scene instance in a static field, and the static Open and Close
 * methods depend on it, so they must not run before Awake; Start then wires each tip's Mask child
 * or button to a handler. Each handler hides the current overlays, replays the matching battle
 * click, and starts the next owl dialog, whose end callback opens the following overlay, so the
 * steps form a chain. The static Progress stage gates the owl tips, and timed coroutines pause and
 * resume the question panel so the battle halts while a tip is up.
 */
using UnityEngine;
using System.Collections;

public class NewbieBattleTipsController : MonoBehaviour {
	/// <summary>
	/// Parent of every overlay; each Open method activates it together with one tip, while
	/// CloseTips hides only the individual tips and leaves this parent active.
	/// </summary>
	public GameObject newbieTips;
	public GameObject questionTypeAndCategoryTip;
	public GameObject selectQuestionTip;
	public GameObject selectQuestionButton;
	public GameObject spiritAndEnemyTip;
	public GameObject answerPanelTip;
	public GameObject selectAnswerButton;
	public GameObject selectAnswerTip;
	public GameObject suppressedByTip;
	public GameObject useSpecialSkillSpirit;
	public GameObject useSpecialSkillTip;
	public GameObject confirmToUseSpecialSkillButton;
	public GameObject confirmToUseSpecialSkillTip;
	public GameObject assignEnemyTip;
	public GameObject selectQuestionToAnswerSkillButton;
	public GameObject selectQuestionToAnswerSkillTip;
	public GameObject answerSkillTip;
	public GameObject selectAnswerToAnswerSkillButton;
	public GameObject selectAnswerToAnswerSkillTip;

	/// <summary>
	/// Added in Start; its audio controller plays the confirm sound at each tip step.
	/// </summary>
	private MAComponent macomponent;
	private NewAudioController newAudioController;

	public enum OwlTips{
		None=0,
		QuestionCategoryTip=1,
		QuestionTypeTip=2,
		AnswerTip=3,
		ShowAttackTip=4,
		BattleWinTip=5,
		TypeSuppressedByTip=6,
		TypeSuppressedByTip2=7,
		SpecialSkillTip=8,
		AssignTip=9,
		PrepareToAnswerSkillTip=10,
		AnswerSkillTip=11,
		NewbieBattleEndTip=12,
	}


	/// <summary>
	/// Highest owl tip stage already shown, shared by all instances and never lowered here, so once
	/// a stage is reached every tip at or below it is skipped.
	/// </summary>
	public static NewbieBattleTipsController.OwlTips Progress;
	/// <summary>
	/// Set only by the first Awake; every static Open method and CloseTips dereference it.
	/// </summary>
	public static NewbieBattleTipsController instance = null;

	/// <summary>
	/// Found by scene object name in Start; PauseAfterSeconds, OpenSelectQuestionTip and the owl
	/// callbacks call it with no null check.
	/// </summary>
	private static NewbieQuestionPanelController newbieQuestionPanelController;


	void Awake(){
		// A second controller leaves the first one in place, so static calls keep reaching the
		// original.
		if(instance==null){
			instance = this;
		}
	}

	// Use this for initialization
	void Start () {
		// If no object has this name, the static panel field keeps whatever value it already had.
		GameObject questionPanel = GameObject.Find ("QuestionPanelController");
		if (questionPanel != null) {
			newbieQuestionPanelController = (NewbieQuestionPanelController)questionPanel.GetComponent<NewbieQuestionPanelController> ();
		}

		// Nothing assigns this field before this point, so the component is added here and its
		// audio controller is fetched once.
		if (macomponent == null) {
			macomponent = gameObject.AddComponent<MAComponent> ();
			newAudioController = macomponent.GetNewAudioController();
		}
		// A tip with a Mask child closes when that mask is tapped, while plain buttons are wired
		// directly; FindMask returns null when a tip has no Mask child.
		ButtonControl.AddEventListenerComponent (FindMask (questionTypeAndCategoryTip), new UIEventListener.VoidDelegate (CloseQuestionTypeAndCategoryTip));
		ButtonControl.AddEventListenerComponent (selectQuestionButton, new UIEventListener.VoidDelegate (OnSelectQuestionButtonClick));
		ButtonControl.AddEventListenerComponent (FindMask (spiritAndEnemyTip), new UIEventListener.VoidDelegate (CloseSpiritAndEnemyTip));
		ButtonControl.AddEventListenerComponent (FindMask (answerPanelTip), new UIEventListener.VoidDelegate (CloseAnswerPanelTip));
		ButtonControl.AddEventListenerComponent (selectAnswerButton, new UIEventListener.VoidDelegate (OnSelectAnswerButtonClick));
		ButtonControl.AddEventListenerComponent (FindMask (suppressedByTip), new UIEventListener.VoidDelegate (CloseSuppressedByTip));
		ButtonControl.AddEventListenerComponent (useSpecialSkillSpirit, new UIEventListener.VoidDelegate (OnUseSpecialSkillSpiritClick));
		ButtonControl.AddEventListenerComponent (confirmToUseSpecialSkillButton, new UIEventListener.VoidDelegate (OnConfirmToUseSpecialSkillButtonClick));
		ButtonControl.AddEventListenerComponent (selectQuestionToAnswerSkillButton, new UIEventListener.VoidDelegate (OnSelectQuestionToAnswerSkillButtonClick));
		ButtonControl.AddEventListenerComponent (FindMask (answerSkillTip), new UIEventListener.VoidDelegate (CloseAnswerSkillTip));
		ButtonControl.AddEventListenerComponent (selectAnswerToAnswerSkillButton, new UIEventListener.VoidDelegate (OnSelectAnswerToAnswerSkillButtonClick));
	}


	/// <summary>
	/// Returns the tip's child named Mask, or null when either the tip or that child is missing,
	/// and logs which case occurred.
	/// </summary>
	private GameObject FindMask(GameObject go){
		if (go == null) {
			LogUtil.Info ("Cannot find mask");
			return null;
		}
		Transform mask = go.transform.FindChild ("Mask");
		if (mask != null) {
			LogUtil.Info ("Find mask");
			return mask.gameObject;
		} else {
			LogUtil.Info ("Cannot find mask");
			return null;
		}
	}

	/// <summary>
	/// Tapping the first tip's mask leads straight to the select-question overlay, which also
	/// pauses the question panel.
	/// </summary>
	private void CloseQuestionTypeAndCategoryTip(GameObject go){
		CloseTips ();
		OpenSelectQuestionTip ();
		newAudioController.PlayMySE (NewAudioController.SE.OK, 0, false);
	}

	/// <summary>
	/// Acts for the player choosing a question: the highlight button is hidden, and its click is
	/// replayed through SendMessage on the entry named 3 under Questions.
	/// </summary>
	private void OnSelectQuestionButtonClick(GameObject go){
		newAudioController.PlayMySE (NewAudioController.SE.OK, 0, false);

		go.SetActive (false);

		GameObject questions = GameObject.Find ("Questions");
		if (questions != null) {
			Transform question3 = questions.transform.Find ("3");
			if (question3 != null) {
				question3.gameObject.SendMessage ("OnClick");
			}
		}

		// The panel pauses three seconds later, while the owl dialog is already up; this coroutine
		// runs on the CoroutineController object, not on this one.
		CoroutineController.GetInstance().StartCoroutine (PauseAfterSeconds (3));
		CloseTips ();
		// If Progress has already reached QuestionTypeTip, the dialog is skipped and this callback
		// never runs, which stops the chain at this step.
		ShowQuestionTypeTip (() => {
			CloseOwlDialog();

			OpenSpiritAndEnemyTip();
			// Resume lets the battle run briefly, and the panel is paused again three seconds
			// later, so the spirit-and-enemy overlay ends up over a halted battle.
			newbieQuestionPanelController.Resume();
			CoroutineController.GetInstance().StartCoroutine (PauseAfterSeconds (3));
		});


		// Records the first question pick, with the current timestamp as a string.
		EventProperties dic=new EventProperties();
		dic.AddProperty("time", DateTimeUtil.GetNowTimestamp().ToString());
		AnalyticsManager.TrackEvent("new_firstQuestion", dic);
	}

	/// <summary>
	/// WaitForSeconds counts scaled time, so this delay does not advance while Time.timeScale is 0.
	/// </summary>
	private IEnumerator PauseAfterSeconds(int sec){
		yield return new WaitForSeconds (sec);
		newbieQuestionPanelController.Pause ();
	}

	/// <summary>
	/// From the spirit overlay, the chain goes to the answer owl tip and then to the answer panel
	/// overlay.
	/// </summary>
	private void CloseSpiritAndEnemyTip(GameObject go){
		newAudioController.PlayMySE (NewAudioController.SE.OK, 0, false);
		CloseTips ();
		ShowAnswerTip (() => {
			CloseOwlDialog();
			OpenAnswerPanelTip();
		});
	}
	/// <summary>
	/// Next comes the attack owl tip, and after it the overlay that points at the answer to pick.
	/// </summary>
	private void CloseAnswerPanelTip(GameObject go){
		newAudioController.PlayMySE (NewAudioController.SE.OK, 0, false);
		CloseTips ();
		ShowAttackTip (() => {
			CloseOwlDialog();
			OpenSelectAnswerTip();
		});
	}

	/// <summary>
	/// Replays a click on the choice named 3 under Selections, then sets Time.timeScale back to 1
	/// so the battle runs at normal speed after the answer.
	/// </summary>
	private void OnSelectAnswerButtonClick(GameObject go){
		newAudioController.PlayMySE (NewAudioController.SE.OK, 0, false);
		go.SetActive (false);
		GameObject selects = GameObject.Find ("Selections");
		if (selects != null) {
			Transform select3 = selects.transform.Find ("3");
			if (select3 != null) {
				select3.gameObject.SendMessage ("OnClick");
			}
		}
		CloseTips ();
		Time.timeScale = 1.0f;
	}


	/// <summary>
	/// Two owl dialogs run back to back, the second opened from the first one's end callback,
	/// before the special-skill overlay appears; a skipped tip ends the chain.
	/// </summary>
	void CloseSuppressedByTip(GameObject go){
		newAudioController.PlayMySE (NewAudioController.SE.OK, 0, false);
		CloseTips ();
		ShowTypeSuppressedByTip2 (() => {
			CloseOwlDialog();
			ShowSpecialSkillTip(() => {
				CloseOwlDialog();
				OpenUseSpecialSkillTip();
			});
		});
	}

	/// <summary>
	/// Forwards the tap to the object named Spirit0 and records the tap with a timestamp.
	/// </summary>
	void OnUseSpecialSkillSpiritClick(GameObject go){
		newAudioController.PlayMySE (NewAudioController.SE.OK, 0, false);
		go.SetActive (false);

		CloseTips ();
		GameObject spirit0 = GameObject.Find ("Spirit0");
		if (spirit0 != null) {
			spirit0.SendMessage ("OnClick");
		}

		EventProperties dic=new EventProperties();
		dic.AddProperty("time", DateTimeUtil.GetNowTimestamp().ToString());
		AnalyticsManager.TrackEvent("new_tapIcon", dic);
	}

	void OnConfirmToUseSpecialSkillButtonClick(GameObject go){
		newAudioController.PlayMySE (NewAudioController.SE.OK, 0, false);

		// Lowers the tips panel back to depth 5 from the 101 set in
		// OpenConfirmToUseSpecialSkillTip, before the click on PositiveButton is replayed.
		instance.gameObject.GetComponent<UIPanel> ().depth = 5;
		go.SetActive (false);
		CloseTips ();
		GameObject positiveButton = GameObject.Find ("PositiveButton");
		if (positiveButton != null) {
			positiveButton.SendMessage ("OnClick");
		}
	}

	/// <summary>
	/// Replays a click on the question named 2; two three-second coroutines then start together,
	/// one pausing the panel and the other opening the answer-skill owl tip.
	/// </summary>
	void OnSelectQuestionToAnswerSkillButtonClick(GameObject go){
		newAudioController.PlayMySE (NewAudioController.SE.OK, 0, false);
		go.SetActive (false);
		GameObject questions = GameObject.Find ("Questions");
		if (questions != null) {
			Transform question2 = questions.transform.Find ("2");
			if (question2 != null) {
				question2.gameObject.SendMessage ("OnClick");
			}
		}

		CloseTips ();

		CoroutineController.GetInstance().StartCoroutine (PauseAfterSeconds (3));
		CoroutineController.GetInstance ().StartCoroutine (DelayShowAnswerSkillTip());
	}

	/// <summary>
	/// When the owl dialog ends, the answer-skill overlay opens, the panel resumes, and it is
	/// paused again one second later.
	/// </summary>
	IEnumerator DelayShowAnswerSkillTip(){
		yield return new WaitForSeconds (3);
		ShowAnswerSkillTip (() => {
			CloseOwlDialog();
			OpenAnswerSkillTip();
			newbieQuestionPanelController.Resume();
			CoroutineController.GetInstance().StartCoroutine (PauseAfterSeconds (1));
		});
	}


	/// <summary>
	/// Closing the answer-skill overlay opens the overlay that points at the answer to choose.
	/// </summary>
	void CloseAnswerSkillTip(GameObject go){
		newAudioController.PlayMySE (NewAudioController.SE.OK, 0, false);
		CloseTips ();
		OpenSelectAnswerToAnswerSkillTip ();
	}
	/// <summary>
	/// Opens the same overlay as OpenSelectAnswerToAnswerSkillTip, but only after sec seconds of
	/// scaled time.
	/// </summary>
	IEnumerator OpenSelectAnswerToAnswerSkillTipAfterSeconds(float sec){
		yield return new WaitForSeconds (sec);
		OpenSelectAnswerToAnswerSkillTip ();
	}

	/// <summary>
	/// Replays a click on the choice named 3 under Selections and records the answer-skill event;
	/// unlike OnSelectAnswerButtonClick, it leaves Time.timeScale unchanged.
	/// </summary>
	void OnSelectAnswerToAnswerSkillButtonClick(GameObject go){
		newAudioController.PlayMySE (NewAudioController.SE.OK, 0, false);
		go.SetActive (false);
		GameObject selects = GameObject.Find ("Selections");
		if (selects != null) {
			Transform select3 = selects.transform.Find ("3");
			if (select3 != null) {
				select3.gameObject.SendMessage ("OnClick");
			}
		}
		CloseTips ();

		EventProperties dic=new EventProperties();
		dic.AddProperty("time", DateTimeUtil.GetNowTimestamp().ToString());
		AnalyticsManager.TrackEvent("new_answerSkill", dic);
	}





	//Owl part
	static private void ShowTip(string message, OwlTips tip, OwlDialogControl.OnDialogEnd cb) {
		// Progress advances before the dialog is built, so the stage counts as shown even if the
		// dialog never finishes.
		Progress = tip;
		GameObject go = GameObject.Find("UI Root");
		// Instantiates the owl dialog prefab under the object named UI Root; cb becomes the
		// dialog's end callback.
		OwlDialogControl msgBox = Singleton<ResourceLoadManager>.Instance.GetInst<OwlDialogControl>(go, ResourcePreb.OwlDialog);
		msgBox.AddString(message, OwlDialogControl.Type.Murmur);
		msgBox.SetCallBack(cb);
	}
	/// <summary>
	/// Works like ShowTip, but queues every message in the list into one dialog, in list order.
	/// </summary>
	static private void ShopTip(System.Collections.Generic.List<string> messages, OwlTips tip, OwlDialogControl.OnDialogEnd cb) {
		Progress = tip;
		GameObject go = GameObject.Find("UI Root");
		OwlDialogControl msgBox = Singleton<ResourceLoadManager>.Instance.GetInst<OwlDialogControl>(go, ResourcePreb.OwlDialog);
		for (int i=0; i<messages.Count; i++)
			msgBox.AddString(messages[i], OwlDialogControl.Type.Murmur);
		msgBox.SetCallBack(cb);
	}
	/// <summary>
	/// Every Show method below follows this pattern: it returns without showing anything or calling
	/// cb when Progress is already at or past its own stage, e.g. ShowQuestionCategoryTip (stage 1)
	/// does nothing once Progress has reached 4.
	/// </summary>
	static public void ShowQuestionCategoryTip(OwlDialogControl.OnDialogEnd cb = null)
	{
		if (Progress >= OwlTips.QuestionCategoryTip) return;

		string s = "智慧型打怪要先選擇「題型」，\n分為科學、娛樂、生活、文史、動漫、運動六大題型。\n每個題型都會帶有屬性，\n有[ff0000]日（紅）[-][4A86E8]月（藍）[-][ffff00]星（黃）[-]三種屬性。";
		ShowTip(s, OwlTips.QuestionCategoryTip, cb);
	}
	static public void ShowQuestionTypeTip(OwlDialogControl.OnDialogEnd cb = null)
	{
		if (Progress >= OwlTips.QuestionTypeTip) return;

		string s = "選擇好了題型，\n與此題型屬性對應的精靈會向前一步站定，\n準備發動攻擊。\n不對應的精靈不會出戰攻擊。";
		ShowTip(s, OwlTips.QuestionTypeTip, cb);
	}
	static public void ShowAnswerTip(OwlDialogControl.OnDialogEnd cb = null)
	{
		if (Progress >= OwlTips.AnswerTip) return;

		string s = "接下來要在倒數時間內選擇一個答案，\n答對才能讓備戰的精靈獲得能量，\n來發動攻擊去海K怪物。";
		ShowTip(s, OwlTips.AnswerTip, cb);
	}
	static public void ShowAttackTip(OwlDialogControl.OnDialogEnd cb = null)
	{
		if (Progress >= OwlTips.ShowAttackTip) return;

		string s = "金罵就來發動一次攻擊吧！";
		ShowTip(s, OwlTips.ShowAttackTip, cb);
	}
	static public void ShowBattleWinTip(OwlDialogControl.OnDialogEnd cb = null)
	{
		if (Progress >= OwlTips.BattleWinTip) return;

		string s = "答對了！輕鬆就把怪物給往生超渡了是也。";
		ShowTip(s, OwlTips.BattleWinTip, cb);
	}
	static public void ShowTypeSuppressedByTip(OwlDialogControl.OnDialogEnd cb = null)
	{
		if (Progress >= OwlTips.TypeSuppressedByTip) return;

		string s = "補充說明一下：\n遊戲中精靈屬性顏色分為[ff0000]日（紅）[-][4A86E8]月（藍）[-][ffff00]星（黃）[-]三種顏色。\n相剋關係：[ff0000]日[-]剋[ffff00]星[-]，[ffff00]星[-]剋[4A86E8]月[-]，[4A86E8]月[-]剋[ff0000]日[-]。\n怪物和精靈的相剋關係顯示在畫面右下角。";
		ShowTip(s, OwlTips.TypeSuppressedByTip, cb);
	}
	static public void ShowTypeSuppressedByTip2(OwlDialogControl.OnDialogEnd cb = null)
	{
		if (Progress >= OwlTips.TypeSuppressedByTip2) return;

		string s = "精靈攻擊被剋制的怪物時，\n攻擊效果加強，\n對上剋制精靈的怪物時，\n攻擊效果減弱。";
		ShowTip(s, OwlTips.TypeSuppressedByTip2, cb);
	}
	static public void ShowSpecialSkillTip(OwlDialogControl.OnDialogEnd cb = null)
	{
		if (Progress >= OwlTips.SpecialSkillTip) return;

		string s = "接下來是技能攻擊的解說：\n精靈頭像外框發亮的時候，\n代表特殊技能可以發動，\n直接點擊精靈頭像上頭，\n就可以發動技能攻擊怪獸！";
		ShowTip(s, OwlTips.SpecialSkillTip, cb);
	}
	static public void ShowAssignTip(OwlDialogControl.OnDialogEnd cb = null)
	{
		if (Progress >= OwlTips.AssignTip) return;

		string s = "呼～技能的威力真強！\n如果要針對某隻的怪物攻擊，\n可以逐一將精靈圖像拉到大人要指定攻擊的怪物圖像上，\n這些精靈就會優先攻擊被指定的怪物。";
		ShowTip(s, OwlTips.AssignTip, cb);
	}
	static public void ShowPrepareToAnswerSkillTip(OwlDialogControl.OnDialogEnd cb = null)
	{
		if (Progress >= OwlTips.PrepareToAnswerSkillTip) return;

		string s = "看來大人已熟悉戰鬥的基本操作啦！\n我們來進行下一場吧！";
		ShowTip(s, OwlTips.PrepareToAnswerSkillTip, cb);
	}
	/// <summary>
	/// Showing this stage (11) also marks every lower stage as passed, so any later call to an
	/// earlier Show method is skipped.
	/// </summary>
	static public void ShowAnswerSkillTip(OwlDialogControl.OnDialogEnd cb = null)
	{
		if (Progress >= OwlTips.AnswerSkillTip) return;

		string s = "答題時會有倒數計時，\n在5秒內答對，\n將發動備戰精靈的「快答技能」，\n加強攻擊威力！";
		ShowTip(s, OwlTips.AnswerSkillTip, cb);
	}
	static public void ShowNewbieBattleEndTip(OwlDialogControl.OnDialogEnd cb = null)
	{
		if (Progress >= OwlTips.NewbieBattleEndTip) return;

		string s = "大人已經明白戰鬥的咩咩角角了，\n接下來讓我們繼續看下去！";
		ShowTip(s, OwlTips.NewbieBattleEndTip, cb);
	}

	/// <summary>
	/// Destroys the owl dialog through the resource manager.
	/// </summary>
	static public void CloseOwlDialog(OwlDialogControl.OnDialogEnd cb = null) {
		Singleton<ResourceLoadManager>.Instance.DestroyUI(ResourcePreb.OwlDialog);
	}

	/// <summary>
	/// Each Open method activates the shared newbieTips parent plus one overlay, and assumes
	/// instance and that overlay field are set.
	/// </summary>
	static public void OpenQuestionTypeAndCategoryTip(){
		instance.newbieTips.SetActive (true);
		instance.questionTypeAndCategoryTip.SetActive (true);
	}
	/// <summary>
	/// Also pauses the question panel at once, using the static panel reference found in Start.
	/// </summary>
	static public void OpenSelectQuestionTip(){
		instance.newbieTips.SetActive (true);
		instance.selectQuestionTip.SetActive (true);
		newbieQuestionPanelController.Pause();
	}
	static public void OpenSpiritAndEnemyTip(){
		instance.newbieTips.SetActive (true);
		instance.spiritAndEnemyTip.SetActive (true);
	}
	static public void OpenAnswerPanelTip(){
		instance.newbieTips.SetActive (true);
		instance.answerPanelTip.SetActive (true);
	}
	static public void OpenSelectAnswerTip(){
		instance.newbieTips.SetActive (true);
		instance.selectAnswerTip.SetActive (true);
	}
	static public void OpenSuppressedByTip(){
		instance.newbieTips.SetActive (true);
		instance.suppressedByTip.SetActive (true);
	}
	/// <summary>
	/// FindObjectsOfType returns only active spirit items; the one named Spirit0 gets UpdateSpeCD
	/// called twenty times in a row.
	/// </summary>
	static public void OpenUseSpecialSkillTip(){
		instance.newbieTips.SetActive (true);
		instance.useSpecialSkillTip.SetActive (true);

		NewbieBattleSpiritItem[] spiritItems = (NewbieBattleSpiritItem[])FindObjectsOfType (typeof(NewbieBattleSpiritItem));
		foreach (NewbieBattleSpiritItem spiritItem in spiritItems) {
			if (spiritItem.name == "Spirit0") {
				for(int i=0;i<20;i++){
					spiritItem.UpdateSpeCD();
				}
			}
		}
	}
	/// <summary>
	/// Raises the tips panel to depth 101 so it draws over the battle UI, then shows the confirm
	/// overlay 0.2 seconds later through a coroutine.
	/// </summary>
	static public void OpenConfirmToUseSpecialSkillTip(){
		instance.gameObject.GetComponent<UIPanel> ().depth = 101;
		instance.newbieTips.SetActive (true);

		CoroutineController.GetInstance ().StartCoroutine (DelayOpenConfirmToUseSpecialSkillTip());
	}
	static IEnumerator DelayOpenConfirmToUseSpecialSkillTip(){
		yield return new WaitForSeconds (0.2f);
		instance.confirmToUseSpecialSkillTip.SetActive (true);
	}
	/// <summary>
	/// Deactivates the first active spirit item named Spirit2, then stops searching.
	/// </summary>
	static public void OpenAssignEnemyTip(){
		instance.newbieTips.SetActive (true);
		instance.assignEnemyTip.SetActive (true);

		NewbieBattleSpiritItem[] spiritItems = (NewbieBattleSpiritItem[])FindObjectsOfType (typeof(NewbieBattleSpiritItem));
		foreach (NewbieBattleSpiritItem spiritItem in spiritItems) {
			if (spiritItem.name == "Spirit2") {
				spiritItem.gameObject.SetActive(false);
				break;
			}
		}
	}


	static public void OpenSelectQuestionToAnswerSkillTip(){
		instance.newbieTips.SetActive (true);
		instance.selectQuestionToAnswerSkillTip.SetActive (true);
	}
	static public void OpenAnswerSkillTip(){
		instance.newbieTips.SetActive (true);
		instance.answerSkillTip.SetActive (true);
	}
	static public void OpenSelectAnswerToAnswerSkillTip(){
		instance.newbieTips.SetActive (true);
		instance.selectAnswerToAnswerSkillTip.SetActive (true);
	}

	/// <summary>
	/// Hides all twelve individual overlays but leaves the newbieTips parent active; every overlay
	/// field must be assigned, or a NullReferenceException is thrown.
	/// </summary>
	static public void CloseTips(){
		

		instance.questionTypeAndCategoryTip.SetActive (false);
		instance.selectQuestionTip.SetActive (false);
		instance.spiritAndEnemyTip.SetActive (false);
		instance.answerPanelTip.SetActive (false);
		instance.selectAnswerTip.SetActive (false);
		instance.suppressedByTip.SetActive (false);
		instance.useSpecialSkillTip.SetActive (false);
		instance.confirmToUseSpecialSkillTip.SetActive (false);
		instance.assignEnemyTip.SetActive (false);
		instance.selectQuestionToAnswerSkillTip.SetActive (false);
		instance.answerSkillTip.SetActive (false);
		instance.selectAnswerToAnswerSkillTip.SetActive (false);
	}
}

/*
 * Drives the single-choice question panel: Init and ShowText fill the category, the correct-rate
 * text and a typed-out question, and Update then runs a 20 s countdown on a start time read from
 * RealTime. Update is active only while the PlayMaker FSM bool "isTiming" is true. It writes the
 * elapsed time back into the FSM float "duringTime", recolours the time bar and sets
 * "answerTimeRange" from 0 to 3 by speed. On timeout it broadcasts "TimesUp". SetQuestionLog turns
 * the FSM's answer variables into a QuestionLog entry. Pause and Resume let the FSM stop the clock
 * and continue it without losing elapsed time.
 */
using HutongGames.PlayMaker;
using UnityEngine;

public class NewQuestionPanelController : MonoBehaviour
{
	private PlayMakerFSM fsm;

	public UILabel label_question;

	public UILabel label_time;

	public UISlider slider_timebar;

	public UILabel label_cat;

	public UILabel label_percent;

	private NewAudioController audioController;

	private UISprite slider_fg;

	private float startTime;

	private float duringTime_old;

	/// <summary>
	/// Kept so ResetText can stop a typing coroutine that is still running.
	/// </summary>
	private System.Collections.IEnumerator typingAnimation;

	/// <summary>
	/// Set while timing runs, so the first frame after timing stops calls StopCurrentSE once and
	/// then clears the flag.
	/// </summary>
	private bool isUsingAudioController;

	private float timeForAnswer = 20f;

	private void Start()
	{
		slider_fg = slider_timebar.transform.Find("Foreground").GetComponent<UISprite>();
		fsm = GetComponent<PlayMakerFSM>();
	}

	/// <summary>
	/// Puts the panel back in its idle state (full bar, "20.00", starting cyan colour) before the
	/// next question is shown.
	/// </summary>
	private void ResetText()
	{
		label_question.text = string.Empty;
		label_time.text = "20.00";
		slider_timebar.value = 1f;
		label_cat.text = string.Empty;
		label_percent.text = string.Empty;
		slider_fg.color = new Color(0.39f, 0.9f, 0.94f, 1f);
		if (typingAnimation != null)
		{
			StopCoroutine(typingAnimation);
		}
	}

	/// <summary>
	/// Maps the current question's category to its display label. A category not listed in the
	/// switch leaves the label empty.
	/// </summary>
	private void Init()
	{
		string text = string.Empty;
		switch (MissionCore.GetNowQuestion().cat)
		{
			case Catogary.ACG:
				text = "動漫";
				break;
			case Catogary.Entertain:
				text = "娛樂";
				break;
			case Catogary.History:
				text = "文史";
				break;
			case Catogary.LifeStyle:
				text = "生活";
				break;
			case Catogary.Science:
				text = "科學";
				break;
			case Catogary.Sports:
				text = "運動";
				break;
			case Catogary.EventQ:
				text = "Event";
				break;
		}
		label_cat.text = text;
		label_percent.text = "答對率：" + MissionCore.GetNowQuestion().percent + "%";
	}

	private void ShowText()
	{
		// The question text is typed over 3.5 s. startTime is taken right after the coroutine
		// starts, so the countdown runs while the text is still typing.
		typingAnimation = AnimationControl.Typing(MissionCore.GetNowQuestion().q, 3.5f, label_question);
		StartCoroutine(typingAnimation);

		startTime = RealTime.time;
	}

	private void Update()
	{
		if (fsm.FsmVariables.GetFsmBool("isTiming").Value)
		{
			isUsingAudioController = true;
			// The audio controller is found lazily by object name the first time it is needed.
			if (audioController == null)
			{
				audioController = GameObject.Find("NewAudioController").GetComponent<NewAudioController>();
			}
			// Elapsed time is wall-clock based, so it keeps counting even if Time.timeScale is
			// lowered.
			fsm.FsmVariables.GetFsmFloat("duringTime").Value = RealTime.time - startTime;
			// For example, 12.3 s elapsed gives "7.70", and the bar value below becomes 1 -
			// 12.3/20 = 0.385.
			label_time.text = Mathf.Max(0f, timeForAnswer - fsm.FsmVariables.GetFsmFloat("duringTime").Value).ToString("F2");

			// The clamp keeps the bar from going negative on the frame that passes 20 s.
			if (fsm.FsmVariables.GetFsmFloat("duringTime").Value > 20f)
			{
				fsm.FsmVariables.GetFsmFloat("duringTime").Value = 20f;
			}

			slider_timebar.value = 1f - fsm.FsmVariables.GetFsmFloat("duringTime").Value / timeForAnswer;

			if (fsm.FsmVariables.GetFsmFloat("duringTime").Value >= 20f)
			{
				fsm.FsmVariables.GetFsmBool("isTiming").Value = false;
				fsm.FsmVariables.GetFsmFloat("duringTime").Value = 20f;
				// -1 marks "no answer chosen", which SetQuestionLog later records as an answer of
				// -1.
				fsm.FsmVariables.GetFsmInt("selectAnsId").Value = -1;

				// Set before the broadcast, so listeners reacting to "TimesUp" read the timed-out
				// range.
				fsm.FsmVariables.GetFsmInt("answerTimeRange").Value = -1;

				FsmEventTarget target = new FsmEventTarget();
				target.target = FsmEventTarget.EventTarget.BroadcastAll;
				fsm.Fsm.Event(target, "TimesUp");
			}
			else if (fsm.FsmVariables.GetFsmFloat("duringTime").Value > 15f)
			{
				// While more than 15 s have passed, this call is made on every timed frame. The
				// range value 3 marks the slowest band.
				audioController.PlayMySE(NewAudioController.SE.Countdown, 0f, true);
				slider_fg.color = Color.red;
				fsm.FsmVariables.GetFsmInt("answerTimeRange").Value = 3;
			}
			else if (fsm.FsmVariables.GetFsmFloat("duringTime").Value > 10f)
			{
				slider_fg.color = new Color(1f, 0.32f, 0f, 1f);
				fsm.FsmVariables.GetFsmInt("answerTimeRange").Value = 2;
			}
			else if (fsm.FsmVariables.GetFsmFloat("duringTime").Value > 5f)
			{
				slider_fg.color = new Color(0.52f, 0.97f, 0.04f, 1f);
				fsm.FsmVariables.GetFsmInt("answerTimeRange").Value = 1;
			}
			else
			{
				fsm.FsmVariables.GetFsmInt("answerTimeRange").Value = 0;
				slider_fg.color = new Color(0.39f, 0.9f, 0.94f, 1f);
			}
		}
		else if (isUsingAudioController)
		{
			if (audioController == null)
			{
				audioController = GameObject.Find("NewAudioController").GetComponent<NewAudioController>();
			}
			audioController.StopCurrentSE();
			isUsingAudioController = false;
		}
	}

	/// <summary>
	/// Called after an answer or a timeout. It appends to missionLog.question and, when the
	/// per-battle record exists, to the current battle's record.
	/// </summary>
	private void SetQuestionLog()
	{
		var questionLog = new QuestionLog();

		//回答內容存在ansOrderString，如果按到2, 取出第2(index=1)個字元做int轉換
		questionLog.a = fsm.FsmVariables.GetFsmInt("selectAnsId").Value == -1 ? -1 : int.Parse(fsm.FsmVariables.GetFsmString("ansOrderString").Value.Substring(fsm.FsmVariables.GetFsmInt("selectAnsId").Value, 1)) + 1;
		questionLog.id = MissionCore.GetNowQuestion().id;
		questionLog.cat = MissionCore.GetNowQuestion().cat;
		// Rounds the time to two decimals: 7.456 s becomes 746, which gives 7.46.
		questionLog.time = Mathf.RoundToInt(fsm.FsmVariables.GetFsmFloat("duringTime").Value * 100f) * 0.01f;

		GlobalObjects.battleRelatedData.missionLog.question.Add(questionLog);

		if (GlobalObjects.battleRelatedData.missionLog.record != null)
		{
			var record = new System.Collections.Generic.List<float>();
			// The record holds 1 only when the original first answer (a == 1) was picked, followed
			// by the rounded time.
			record.Add(questionLog.a == 1 ? 1f : 0f);
			record.Add(questionLog.time);

			GlobalObjects.battleRelatedData.missionLog.record[GlobalObjects.battleRelatedData.nowBattleIndex].Add(record);
		}
		else
		{
			audioController.StopCurrentSE();
		}
	}

	/// <summary>
	/// Saves elapsed time so Resume can continue from it.
	/// </summary>
	private void Pause()
	{
		fsm.FsmVariables.GetFsmBool("isTiming").Value = false;
		duringTime_old = fsm.FsmVariables.GetFsmFloat("duringTime").Value;
	}

	private void Resume()
	{
		// Moves startTime back by the saved time. For example, pausing at 8 s and resuming at
		// RealTime 100 sets startTime to 92, so Update continues from 8 s.
		startTime = RealTime.time - duringTime_old;
		fsm.FsmVariables.GetFsmBool("isTiming").Value = true;
	}
}

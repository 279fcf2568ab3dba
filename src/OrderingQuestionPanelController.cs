/*
 * Drives the ordering-question panel with the same 20 s wall-clock countdown as the single-choice
 * panel, sharing the FSM variables "isTiming" and "duringTime". The question types in over 2.5 s
 * and the bar changes colour every 5 s. The countdown sends "DisableSelection" just before the
 * limit and "OrderingTimesUp" when the limit is reached. SetQuestionLog records the four picked
 * positions and the raw elapsed time in missionLog.question_seq.
 */
using HutongGames.PlayMaker;
using UnityEngine;

public class OrderingQuestionPanelController : MonoBehaviour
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

	private bool isUsingAudioController;

	private float timeForAnswer = 20f;

	private void Start()
	{
		slider_fg = slider_timebar.transform.Find("Foreground").GetComponent<UISprite>();
		fsm = GetComponent<PlayMakerFSM>();
	}

	private void ResetText()
	{
		label_question.text = string.Empty;
		// Unlike the single-choice panel, this reset does not stop a typing coroutine that is
		// still running.
		label_time.text = "20.00";
		slider_timebar.value = 1f;
		label_cat.text = string.Empty;
		label_percent.text = string.Empty;
		slider_fg.color = new Color(0.39f, 0.9f, 0.94f, 1f);
	}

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
		StartCoroutine(AnimationControl.Typing(MissionCore.GetNowQuestion().q, 2.5f, label_question));
		startTime = RealTime.time;
	}

	private void Update()
	{
		if (fsm.FsmVariables.GetFsmBool("isTiming").Value)
		{
			isUsingAudioController = true;
			if (audioController == null)
			{
				audioController = GameObject.Find("NewAudioController").GetComponent<NewAudioController>();
			}
			// Elapsed time comes from RealTime, so a lowered Time.timeScale does not slow it.
			fsm.FsmVariables.GetFsmFloat("duringTime").Value = RealTime.time - startTime;
			label_time.text = Mathf.Max(0f, timeForAnswer - fsm.FsmVariables.GetFsmFloat("duringTime").Value).ToString("F2");

			if (fsm.FsmVariables.GetFsmFloat("duringTime").Value > 20f)
			{
				fsm.FsmVariables.GetFsmFloat("duringTime").Value = 20f;
			}

			slider_timebar.value = 1f - fsm.FsmVariables.GetFsmFloat("duringTime").Value / timeForAnswer;

			// Unlike the single-choice panel, no answer id or time range is written before the
			// timeout broadcast.
			if (fsm.FsmVariables.GetFsmFloat("duringTime").Value >= 20f)
			{
				fsm.FsmVariables.GetFsmBool("isTiming").Value = false;
				fsm.FsmVariables.GetFsmFloat("duringTime").Value = 20f;
				FsmEventTarget target = new FsmEventTarget();
				target.target = FsmEventTarget.EventTarget.BroadcastAll;
				fsm.Fsm.Event(target, "OrderingTimesUp");
			}
			else if (fsm.FsmVariables.GetFsmFloat("duringTime").Value > 19.8f)
			{
				FsmEventTarget target1 = new FsmEventTarget();
				target1.target = FsmEventTarget.EventTarget.BroadcastAll;
				fsm.Fsm.Event(target1, "DisableSelection");
			}
			else if (fsm.FsmVariables.GetFsmFloat("duringTime").Value > 15f)
			{
				audioController.PlayMySE(NewAudioController.SE.Countdown, 0f, true);
				slider_fg.color = Color.red;
			}
			else if (fsm.FsmVariables.GetFsmFloat("duringTime").Value > 10f)
			{
				slider_fg.color = new Color(1f, 0.32f, 0f, 1f);
			}
			else if (fsm.FsmVariables.GetFsmFloat("duringTime").Value > 5f)
			{
				slider_fg.color = new Color(0.52f, 0.97f, 0.04f, 1f);
			}
			else
			{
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

	private void SetQuestionLog()
	{
		var seqQuestionLog = new SeqQuestionLog();

		// Each FSM pick is zero-based, so one is added. A full correct ordering is logged as
		// 1,2,3,4.
		seqQuestionLog.a.Add(fsm.FsmVariables.GetFsmInt("orderingAns1").Value + 1);
		seqQuestionLog.a.Add(fsm.FsmVariables.GetFsmInt("orderingAns2").Value + 1);
		seqQuestionLog.a.Add(fsm.FsmVariables.GetFsmInt("orderingAns3").Value + 1);
		seqQuestionLog.a.Add(fsm.FsmVariables.GetFsmInt("orderingAns4").Value + 1);

		seqQuestionLog.id = MissionCore.GetNowQuestion().id;
		// The time is stored unrounded, unlike the single-choice log.
		seqQuestionLog.time = fsm.FsmVariables.GetFsmFloat("duringTime").Value;

		GlobalObjects.battleRelatedData.missionLog.question_seq.Add(seqQuestionLog);
	}
}

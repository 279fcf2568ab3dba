/*
 * Multiple-choice question panel for the newbie mission. It types out the current question, times
 * a 20-second window on the unscaled clock, recolours the bar by elapsed time, and writes a
 * QuestionLog for the answer, plus a record row when recording is on. Besides isTiming and
 * duringTime, it shares selectAnsId, answerTimeRange and ansOrderString with its PlayMakerFSM.
 * Pause and Resume let other code freeze the count and continue it from the same point.
 */
using UnityEngine;
using System.Collections.Generic;
using HutongGames.PlayMaker;

public class NewbieQuestionPanelController : MonoBehaviour 
{
	public UILabel label_question;
	public UILabel label_time;
	public UISlider slider_timebar;
	public UILabel label_cat;
    public UILabel label_percent;

    NewAudioController audioController;

    UISprite slider_fg;

    PlayMakerFSM fsm;

    float startTime;
    float duringTime_old;
    bool isUsingAudioController = false;

    float timeForAnswer = 20f;

	// Use this for initialization
	void Start () 
    {
        slider_fg = slider_timebar.transform.Find("Foreground").GetComponent<UISprite>();
        fsm = GetComponent<PlayMakerFSM>();
	}

    void ResetText()
    {
        label_question.text = string.Empty;
        label_time.text = "20.00";
        slider_timebar.value = 1f;
        label_cat.text = string.Empty;
        label_percent.text = string.Empty;

        slider_fg.color = new Color(100f / 255f, 230f / 255f, 240f / 255f, 1);
    }
	
    void Init()
    {
        string catString = string.Empty;
        switch (NewbieMissionCore.GetNowQuestion().cat)
        {
            case Catogary.ACG:
                catString = "動漫"; break;

            case Catogary.Entertain:
                catString = "娛樂"; break;

            case Catogary.History:
                catString = "文史"; break;

            case Catogary.LifeStyle:
                catString = "生活"; break;

            case Catogary.Science:
                catString = "科學"; break;

            case Catogary.Sports:
                catString = "運動"; break;

            case Catogary.EventQ:
                catString = "Event"; break;
        }
        label_cat.text = catString;
        label_percent.text = "答對率：" + NewbieMissionCore.GetNowQuestion().percent.ToString() + "%";
    }

	void ShowText()
	{
		StartCoroutine(AnimationControl.Typing(NewbieMissionCore.GetNowQuestion().q, 3.5f , label_question));

		startTime = RealTime.time;
	}
	
	// Update is called once per frame
	void Update ()
    {
        if (fsm.FsmVariables.GetFsmBool("isTiming").Value)
        {
            isUsingAudioController = true;

            if (audioController == null)
            {
                audioController = GameObject.Find("NewAudioController").GetComponent<NewAudioController>();
            }

            fsm.FsmVariables.GetFsmFloat("duringTime").Value = RealTime.time - startTime;
            label_time.text = Mathf.Max(0, timeForAnswer - fsm.FsmVariables.GetFsmFloat("duringTime").Value).ToString("F2");

            if (fsm.FsmVariables.GetFsmFloat("duringTime").Value > 20f)
            {
                fsm.FsmVariables.GetFsmFloat("duringTime").Value = 20f;
            }

            slider_timebar.value = 1f - fsm.FsmVariables.GetFsmFloat("duringTime").Value / timeForAnswer;

            if (fsm.FsmVariables.GetFsmFloat("duringTime").Value >= 20f)
            {
                fsm.FsmVariables.GetFsmBool("isTiming").Value = false;
                fsm.FsmVariables.GetFsmFloat("duringTime").Value = 20f;
                // A time-out marks the selection -1, which SetQuestionLog turns into a logged
                // answer of -1.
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
                audioController.PlayMySE(NewAudioController.SE.Countdown, delayTime: 0, isLoop: true);
                slider_fg.color = Color.red;
                // answerTimeRange buckets elapsed time for the FSM: 0 up to 5 s, 1 above 5 s, 2
                // above 10 s, 3 above 15 s, and -1 on time-out.
                fsm.FsmVariables.GetFsmInt("answerTimeRange").Value = 3;
            }
            else if (fsm.FsmVariables.GetFsmFloat("duringTime").Value > 10f)
            {
                slider_fg.color = new Color(1f, 82f/255f, 0f, 1);
                fsm.FsmVariables.GetFsmInt("answerTimeRange").Value = 2;
            }
            else if (fsm.FsmVariables.GetFsmFloat("duringTime").Value > 5f)
            {
                slider_fg.color = new Color(132f/255f, 248f / 255f, 11f / 255f, 1);
                fsm.FsmVariables.GetFsmInt("answerTimeRange").Value = 1;
            }
            else
            {
                fsm.FsmVariables.GetFsmInt("answerTimeRange").Value = 0;
                slider_fg.color = new Color(100f / 255f, 230f / 255f, 240f / 255f, 1);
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

    void SetQuestionLog()
    {
        QuestionLog log = new QuestionLog();
        // With ansOrderString "2031" and selectAnsId 1, the digit taken is 0, so the log stores 1.
        // A selection of -1 logs -1.
        log.a = fsm.FsmVariables.GetFsmInt("selectAnsId").Value == -1 ? -1 : int.Parse(fsm.FsmVariables.GetFsmString("ansOrderString").Value.Substring(fsm.FsmVariables.GetFsmInt("selectAnsId").Value, 1)) + 1;
        log.id = NewbieMissionCore.GetNowQuestion().id;
        log.cat = NewbieMissionCore.GetNowQuestion().cat;
        // Rounded to hundredths: 7.256 gives RoundToInt(725.6) = 726, which stores 7.26.
        log.time = Mathf.RoundToInt(fsm.FsmVariables.GetFsmFloat("duringTime").Value * 100f) * 0.01f;

        GlobalObjects.battleRelatedData.missionLog.question.Add(log);

        if (GlobalObjects.battleRelatedData.missionLog.record != null)
        {
            List<float> l = new List<float>();
            // The row is [1 if the logged answer is 1 else 0, time]. It is appended at
            // nowBattleIndex, so record must already hold a list for that index.
            l.Add(log.a == 1 ? 1f : 0f);
            l.Add(log.time);
            GlobalObjects.battleRelatedData.missionLog.record[GlobalObjects.battleRelatedData.nowBattleIndex].Add(l);
        }
    }

    public void Pause()
    {
        fsm.FsmVariables.GetFsmBool("isTiming").Value = false;
        // Clearing isTiming first stops Update from writing duringTime, so the saved value is the
        // frozen elapsed time.
        duringTime_old = fsm.FsmVariables.GetFsmFloat("duringTime").Value;
    }

    public void Resume()
    {
        // Moves startTime back by the saved elapsed time: paused at 8 s and resumed at real time
        // 100 gives startTime 92. Before any Pause the saved value is 0, so the count restarts
        // from full time.
        startTime = RealTime.time - duringTime_old;
        fsm.FsmVariables.GetFsmBool("isTiming").Value = true;
    }
}

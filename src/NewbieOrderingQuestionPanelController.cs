/*
 * Question panel for ordering questions in the newbie mission. It types out NewbieMissionCore's
 * current question, counts down 20 seconds of unscaled time, recolours the time bar in 5-second
 * bands, and logs the player's four picks as a SeqQuestionLog. It shares state with the
 * PlayMakerFSM on the same object: the FSM's isTiming starts and stops the countdown, Update
 * writes elapsed seconds into duringTime, and the orderingAns variables carry the picks. In its
 * last 0.2 seconds it broadcasts DisableSelection, and at 20 seconds it broadcasts
 * OrderingTimesUp.
 */
using UnityEngine;
using HutongGames.PlayMaker;

public class NewbieOrderingQuestionPanelController : MonoBehaviour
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
    bool isUsingAudioController = false;

    /// <summary>
    /// Only the label and the slider use this field. The cut-off checks in Update use a literal 20,
    /// so both must change together.
    /// </summary>
    float timeForAnswer = 20f;

    // Use this for initialization
    void Start()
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

        // Same cyan as the first time band in Update.
        slider_fg.color = new Color(100f / 255f, 230f / 255f, 240f / 255f, 1);
    }

    void Init()
    {
        string catString = string.Empty;
        // This reads NewbieMissionCore, as the percentage below and the question text do.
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
        StartCoroutine(AnimationControl.Typing(NewbieMissionCore.GetNowQuestion().q, 2.5f, label_question));

        // Elapsed time is measured from this call, so the typing animation runs inside the answer
        // window.
        startTime = RealTime.time;
    }
    

    // Update is called once per frame
    void Update()
    {
        if (fsm.FsmVariables.GetFsmBool("isTiming").Value)
        {
            isUsingAudioController = true;

            if (audioController == null)
            {
                audioController = GameObject.Find("NewAudioController").GetComponent<NewAudioController>();
            }

            // RealTime.time is NGUI's unscaled clock, so the countdown keeps running whatever
            // Time.timeScale is.
            fsm.FsmVariables.GetFsmFloat("duringTime").Value = RealTime.time - startTime;
            // Shows the remaining time with two decimals and never below zero: 7.25 s elapsed
            // shows 12.75.
            label_time.text = Mathf.Max(0, timeForAnswer - fsm.FsmVariables.GetFsmFloat("duringTime").Value).ToString("F2");

            // A frame landing at 20.03 s is clamped to 20, so the slider stops at 0 instead of
            // going negative.
            if (fsm.FsmVariables.GetFsmFloat("duringTime").Value > 20f)
            {
                fsm.FsmVariables.GetFsmFloat("duringTime").Value = 20f;
            }

            slider_timebar.value = 1f - fsm.FsmVariables.GetFsmFloat("duringTime").Value / timeForAnswer;

            if (fsm.FsmVariables.GetFsmFloat("duringTime").Value >= 20f)
            {
                // Timing stops before the event is broadcast, so this branch fires only once per
                // question.
                fsm.FsmVariables.GetFsmBool("isTiming").Value = false;
                fsm.FsmVariables.GetFsmFloat("duringTime").Value = 20f;
                FsmEventTarget target = new FsmEventTarget();
                target.target = FsmEventTarget.EventTarget.BroadcastAll;
                fsm.Fsm.Event(target, "OrderingTimesUp");
            }
            else if (fsm.FsmVariables.GetFsmFloat("duringTime").Value > 19.8f)
            {
                // Broadcast again on every frame while elapsed time is between 19.8 and 20 s.
                FsmEventTarget target = new FsmEventTarget();
                target.target = FsmEventTarget.EventTarget.BroadcastAll;
                fsm.Fsm.Event(target, "DisableSelection");
            }
            else if (fsm.FsmVariables.GetFsmFloat("duringTime").Value > 15f)
            {
                // This is called on every frame past 15 s, and isLoop: true is passed on each call.
                audioController.PlayMySE(NewAudioController.SE.Countdown, delayTime: 0, isLoop: true);
                slider_fg.color = Color.red;
            }
            else if (fsm.FsmVariables.GetFsmFloat("duringTime").Value > 10f)
            {
                // Bands by elapsed time: up to 5 s cyan, above 5 s green, above 10 s orange, above
                // 15 s red.
                slider_fg.color = new Color(1f, 82f / 255f, 0f, 1);
            }
            else if (fsm.FsmVariables.GetFsmFloat("duringTime").Value > 5f)
            {
                slider_fg.color = new Color(132f / 255f, 248f / 255f, 11f / 255f, 1);
            }
            else
            {
                slider_fg.color = new Color(100f / 255f, 230f / 255f, 240f / 255f, 1);
            }
        }
        else if (isUsingAudioController)
        {
            // The flag makes StopCurrentSE run once after timing ends instead of on every idle
            // frame.
            if (audioController == null)
            {
                audioController = GameObject.Find("NewAudioController").GetComponent<NewAudioController>();
            }

            audioController.StopCurrentSE();
            isUsingAudioController = false;
        }
    }

    void OnDisable()
    {
        // Only stops the sound when a controller was found, which happens once timing has run.
        if (audioController != null)
        {
            audioController.StopCurrentSE();
        }
    }

    void SetQuestionLog()
    {
        SeqQuestionLog log = new SeqQuestionLog();

        // Adds 1 to each of the four FSM picks: values 2, 0, 3, 1 log as [3, 1, 4, 2].
        log.a.Add(fsm.FsmVariables.GetFsmInt("orderingAns1").Value + 1);
        log.a.Add(fsm.FsmVariables.GetFsmInt("orderingAns2").Value + 1);
        log.a.Add(fsm.FsmVariables.GetFsmInt("orderingAns3").Value + 1);
        log.a.Add(fsm.FsmVariables.GetFsmInt("orderingAns4").Value + 1);

        log.id = NewbieMissionCore.GetNowQuestion().id;
        
        // The time is logged unrounded, and no record row is added, unlike the multiple-choice
        // panel.
        log.time = fsm.FsmVariables.GetFsmFloat("duringTime").Value;

        GlobalObjects.battleRelatedData.missionLog.question_seq.Add(log);
    }
}

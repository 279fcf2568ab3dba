/*
 * Runs the ranking screen shown between tournament battles and after the last one. Start records
 * the player's result for the battle just played, sorts all competitors by it, shows the list with
 * a title based on how far the tournament has progressed and stores the ranking via AddRankData.
 * After the final battle it also ends video recording, shows the share buttons and captures a
 * screenshot that the Facebook photo share later sends. The next and confirm buttons both run the
 * transition and then load either the next battle or the ending scene.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(MAComponent))]
public class TournamentRankingCore : MonoBehaviour {

    public GameObject	button_next;

    public UILabel titleLabel;
    public RankingListController rankingListController;

    public GameObject buttons;
    public GameObject button_confirm;
    public GameObject button_shareVideo;
    public GameObject button_shareRanking;

    /// <summary>
    /// Static, so the PNG bytes outlive this screen and keep the last capture until a new one
    /// replaces them; null before any capture.
    /// </summary>
    public static byte[] screenshot;

    public UIInput photoShareInput;
    public TweenScale photoSharePanelTween;

    private NewAudioController audioController;

    void OnEnable() {
        FBController.sendPhotoEvent += this.OnPhotoShared;
    }

    void OnDisable() {
        FBController.sendPhotoEvent -= this.OnPhotoShared;
    }

    void Awake() {
        this.audioController = this.GetComponent<MAComponent>().GetNewAudioController ();
        // The mask held here is released in Start when battles remain, or by ScreenshotCoroutine
        // after the final battle.
        TransitionMaskController.TransitionHold();
    }
		
    void Start () {
        GlobalObjects.SaveMissionData();

        // nowBattleIndex counts battles already played, so a value below battle.Count means more
        // battles remain.
        if (GlobalObjects.battleRelatedData.nowBattleIndex < GlobalObjects.battleRelatedData.tournamentData.battle.Count) {
            audioController.PlayMyBGM (NewAudioController.BGM.Tbattle, true, true, 0F, 0F, true);
            TransitionMaskController.TransitionEnd ();
        } else {
            if (Everyplay.IsRecording()) {
                Everyplay.StopRecording();
            } else {
                // Share video is disabled when nothing was being recorded.
                this.button_shareVideo.GetComponent<UIButton>().isEnabled = false;
            }
                
            this.button_next.SetActive(false);
            this.buttons.SetActive(true);
            audioController.PlayMyBGM (NewAudioController.BGM.Tournament, true, true, 0F, 0F, true);

            StartCoroutine(this.ScreenshotCoroutine());
        }

        ButtonControl.AddEventListenerComponent(this.button_next, this.OnNextButtonClick);
        ButtonControl.AddEventListenerComponent(this.button_confirm, this.OnNextButtonClick);
        ButtonControl.AddEventListenerComponent(this.button_shareVideo, this.OnShareVideoButtonClick);
        ButtonControl.AddEventListenerComponent(this.button_shareRanking, this.OnShareRankingButtonClick);

        List<Competitor> competitor = GlobalObjects.battleRelatedData.tournamentData.competitor;
        // Index of the battle just finished; -1 on the first visit, when no results exist yet.
        int lastBattleIndex = GlobalObjects.battleRelatedData.nowBattleIndex - 1;

        Competitor me = competitor.Find (c => c.id == GlobalObjects.GetPlayer().user_id);

        if (lastBattleIndex >= 0) {
            float ans_time = 0F;

            for (int i = 0; i < GlobalObjects.battleRelatedData.missionLog.question.Count; i++) {
                // The player's time is the sum of the per-question times, and the turn count is
                // the number of questions in the log.
                ans_time += GlobalObjects.battleRelatedData.missionLog.question [i].time;
            }

            // Each competitor's lists need one entry per earlier battle so that index
            // lastBattleIndex refers to this battle.
            me.ans_time.Add (ans_time);
            me.ans_turns.Add (GlobalObjects.battleRelatedData.missionLog.question.Count);

            // Sorts ascending, with fewer turns first and ties broken by less time. Example: C
            // with 4 turns and 40s, B with 5 turns and 25s, and A with 5 turns and 30s sort as C,
            // B, A.
            competitor.Sort (delegate(Competitor x, Competitor y) {
                if (x.ans_turns [lastBattleIndex] > y.ans_turns [lastBattleIndex])
                    return 1;
                else if (x.ans_turns [lastBattleIndex] < y.ans_turns [lastBattleIndex])
                    return -1;
                else if (x.ans_time [lastBattleIndex] > y.ans_time [lastBattleIndex])
                    return 1;
                else if (x.ans_time [lastBattleIndex] < y.ans_time [lastBattleIndex])
                    return -1;
                else
                    return 0;
            });
        }

        if(GlobalObjects.battleRelatedData != null){
            if(GlobalObjects.battleRelatedData.nowBattleIndex == 0){
                titleLabel.text = "比賽名單";
                this.rankingListController.PrefabInstantiate(competitor, RankingListController.RankingType.Start);
            } else if (GlobalObjects.battleRelatedData.nowBattleIndex < GlobalObjects.battleRelatedData.tournamentData.battle.Count) {
                titleLabel.text = "目前排名";
                this.rankingListController.PrefabInstantiate (competitor, RankingListController.RankingType.Middle);
            } else {
                titleLabel.text = "比賽結果";
                this.rankingListController.PrefabInstantiate (competitor, RankingListController.RankingType.End);
            }

            // Each entry's rank is its 1-based position after sorting, with time and turns from
            // the battle just played.
            if (GlobalObjects.battleRelatedData.tournamentData != null && GlobalObjects.battleRelatedData.nowBattleIndex != 0) {
                SimpleJSON.JSONClass tourdataJson = new SimpleJSON.JSONClass ();

                for (int i = 0; i < competitor.Count; i++) {
                    SimpleJSON.JSONClass rankJson = new SimpleJSON.JSONClass ();
                    rankJson ["rank"].AsInt = i + 1;
                    rankJson ["id"].AsInt = competitor [i].id;
                    rankJson ["time"].AsFloat = competitor [i].ans_time [GlobalObjects.battleRelatedData.nowBattleIndex - 1];
                    rankJson ["turn"].AsInt = competitor [i].ans_turns [GlobalObjects.battleRelatedData.nowBattleIndex - 1];

                    tourdataJson ["data"].Add (rankJson);
                }

                GlobalObjects.battleRelatedData.tournamentData.AddRankData (tourdataJson ["data"]);
            }
        }
    }
		
    private void OnNextButtonClick(GameObject button) {
        StartCoroutine(this.EnterBattleAnimation ());
    }

    private IEnumerator EnterBattleAnimation(){
        // Waits for the duration TransitionStart returns before loading a scene.
        yield return new WaitForSeconds(TransitionMaskController.TransitionStart(isTransitionScene: false));

        if(GlobalObjects.battleRelatedData.nowBattleIndex < GlobalObjects.battleRelatedData.tournamentData.battle.Count){
            Application.LoadLevel("NewBattle");
        } else {
            BattleLog battleLog = new BattleLog ();
            battleLog.pos = 100;
            GlobalObjects.battleRelatedData.missionLog.battle.Add (battleLog);

            Application.LoadLevel ("BattleEnding");
        }
    }

    private void OnShareVideoButtonClick(GameObject button) {
        if(Everyplay.IsRecording()) {
            Everyplay.StopRecording();
        }

        int total_correct = 0;

        for (int j = 0; j < GlobalObjects.battleRelatedData.missionLog.question.Count; j++) {
            // Questions whose a equals 1 are counted as correct.
            if(GlobalObjects.battleRelatedData.missionLog.question[j].a == 1){
                total_correct++;
            }
        }

        int total_ans = GlobalObjects.battleRelatedData.missionLog.question.Count;

        Everyplay.SetMetadata("name", GlobalObjects.GetPlayer().name);
        Everyplay.SetMetadata("mission", "tournament");
        Everyplay.SetMetadata("correct", total_correct);
        Everyplay.SetMetadata("ans", total_ans); 

        Everyplay.ShowSharingModal();
    }

    private IEnumerator ScreenshotCoroutine() {
        // We have to wait until the fobs animation is completed. It does have delay, must wait for 
        // that delay.
        yield return new WaitForSeconds (TransitionMaskController.TransitionEnd ());

        // We should only read the screen buffer after rendering is complete
        yield return new WaitForEndOfFrame();

        // Create a texture the size of the screen, RGB24 format
        int width = Screen.width;
        int height = Screen.height;
        Texture2D tex = new Texture2D( width, height, TextureFormat.RGB24, false );

        // Read screen contents into the texture
        tex.ReadPixels( new Rect(0, 0, width, height), 0, 0 );
        tex.Apply();
        screenshot = tex.EncodeToPNG();
    }

    private void OnShareRankingButtonClick(GameObject go) {
        // Sharing needs the isFBBind preference; without it an alert is shown instead of the share
        // panel.
        if(!PlayerPrefsX.GetBool("isFBBind", false)){
            this.GetComponent<MAComponent>().ShowAlertDialog ("未登入Facebook", "需登入FB才能使用分享功能", "確認");
        }else{
            this.photoSharePanelTween.gameObject.SetActive(true);
            this.photoSharePanelTween.PlayForward ();
        }
    }

    public void OnShareConfirmButtonClick() {
        // Sends whatever screenshot currently holds, captioned with the input text.
        FBController.GetInstance().SendPhoto(screenshot, this.photoShareInput.value);
    }

    /// <summary>
    /// Subscribed only while enabled; shows the success alert without inspecting result.
    /// </summary>
    private void OnPhotoShared(FBResult result) {
        this.GetComponent<MAComponent>().ShowAlertDialog(string.Empty, "發佈成功！", "確認");
    }
}

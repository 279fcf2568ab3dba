/*
 * Lists the player's tournament history. Awake hides the NoRecord label and caches the table;
 * Start plays music, holds the transition mask and requests the history. The success callback adds
 * one record panel per entry, shows the label when the list is empty and repositions the table.
 * Both callbacks release the mask, so it stays up until the request finishes.
 */
using UnityEngine;
using System.Collections.Generic;

public class TournamentRecordCore : MonoBehaviour {
    public GameObject recordTabel;
    public GameObject recordPanelPrefab;

    private GameObject noRecordLabel;
    private NewAudioController audioController;
    private UITable recordTableUI;

    void Awake () {
        this.audioController = this.GetComponent<MAComponent>().GetNewAudioController ();
        // GameObject.Find only finds active objects, so NoRecord has to be active when the scene
        // loads; it is hidden right away.
        this.noRecordLabel = GameObject.Find ("NoRecord");
        this.noRecordLabel.SetActive (false);
        this.recordTableUI = this.recordTabel.GetComponent<UITable> ();
    }

    void Start () {
        this.audioController.PlayMyBGM (NewAudioController.BGM.Tournament, true, true, 0F, 0F, true);
        //Solve problem which first enter the scene, will receive touch envently.
        TransitionMaskController.TransitionHold();
        GetTourRecordList ();
    }

    private void GetTourRecordList() {
        TourHistoryAPI tourHistoryAPI = new TourHistoryAPI(GlobalObjects.GetSessionKey());

        tourHistoryAPI.SetCallBack(
            new APIDelegate.APICompleteDelegate(this.OnTourHistoryComplete),
            new APIDelegate.APIErrorDelegate(this.OnTourHistoryError));

        tourHistoryAPI.Start();
    }

    private void OnTourHistoryComplete(APIBase api) {
        List<TourRecord> tourRecordList = ((TourHistoryAPI)api).GetTourRecordList ();

        for (int i = 0; i < tourRecordList.Count; i++) {
            // Each panel is parented under recordTabel and filled from one TourRecord.
            RecordPanelController recordPanelController = NGUITools.AddChild (recordTabel, recordPanelPrefab).GetComponent<RecordPanelController> ();
            recordPanelController.Init(tourRecordList [i]);
        }

        if (tourRecordList.Count == 0) {
            this.noRecordLabel.SetActive (true);
        }

        // Lays out the newly added children in the table.
        recordTableUI.Reposition ();

        //Solve problem which first enter the scene, will receive touch envently.
        TransitionMaskController.TransitionEnd();
    }

    /// <summary>
    /// On error the "no record" label is shown and the mask is released.
    /// </summary>
    private void OnTourHistoryError(APIBase api, int status, string message) {
        LogUtil.Info(message);
        this.noRecordLabel.SetActive (true);
        TransitionMaskController.TransitionEnd();
    }
}

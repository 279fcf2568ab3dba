/*
 * In tournament battles, sorts other competitors' answers for the current battle into one list per
 * question, ordered by answer time, and spawns an icon for each entry of the current question; in
 * any other battle type the object turns itself off. Icons report back through
 * LeaveAnimationComplete, which counts iconShowCount down so isLeaveAnimationComplete turns true
 * once every icon has reported. A second panel lists competitors whose answer count for this
 * battle equals the current question index. The panel hides when its item animation ends or on any
 * touch or click.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class CompetitorController : MonoBehaviour
{
    public GameObject competitorParent;
    public GameObject competitorIconPrefab;
    public GameObject competitorBG;

    public GameObject competitorClearPanel;
    public GameObject competitorClearItemPrefab;

    private List<Competitor> competitors;
    /// <summary>
    /// Outer index is the question number within the current battle; each inner list holds one
    /// entry per competitor who answered that question.
    /// </summary>
    private List<List<CompetitorIcon>> icons;
    private List<CompetitorIconController> iconObjectList;
    private CompetitorClearItemController competitorClearItem;

    /// <summary>
    /// Number of icons still expected to report that they left; zero means the leave phase is
    /// finished.
    /// </summary>
    private int iconShowCount;

    void Start()
    {
        if (GlobalObjects.battleRelatedData.battleType == BattleRelatedData.BattleType.Tournament)
        {
            competitorBG.SetActive(true);
            competitorClearItem = NGUITools.AddChild(competitorClearPanel, competitorClearItemPrefab).GetComponent<CompetitorClearItemController>();
            competitors = new List<Competitor>(GlobalObjects.battleRelatedData.tournamentData.competitor);
            icons = new List<List<CompetitorIcon>>();
            iconObjectList = new List<CompetitorIconController>();

            int nowBattle = GlobalObjects.battleRelatedData.nowBattleIndex;
            int nowQuestion = GlobalObjects.battleRelatedData.nowQuestionIndex;

            for (int i = 0; i < competitors.Count; i++)
            {
                Competitor competitor = competitors[i];

                // Skips the player's own entry and any competitor whose answer list does not yet
                // reach the current battle.
                if (competitor.id != GlobalObjects.GetPlayer().user_id &&
                    competitor.ans.Count > nowBattle)
                {
                    for (int j = 0; j < competitor.ans[nowBattle].Count; j++)
                    {
                        // Grows the outer list as needed, so a competitor with three answers makes
                        // sure lists 0, 1 and 2 exist.
                        if (icons.Count <= j)
                        {
                            List<CompetitorIcon> list = new List<CompetitorIcon>();
                            icons.Add(list);
                        }

                        CompetitorIcon competitorIcon = new CompetitorIcon();
                        // Each answer entry is read as [flag, time], and a flag of exactly 1
                        // counts as correct.
                        competitorIcon.isCorrect = competitor.ans[nowBattle][j][0] == 1;
                        competitorIcon.time = competitor.ans[nowBattle][j][1];
                        competitorIcon.captain = competitor.captain;

                        icons[j].Add(competitorIcon);
                    }
                }
            }

            for (int i = 0; i < icons.Count; i++)
            {
                // Orders each question's icons fastest first, so index i (the icon's slot) follows
                // answer speed; List.Sort is not stable, so tied times may come out in any order.
                icons[i].Sort(delegate(CompetitorIcon x, CompetitorIcon y) {
                    if (x.time < y.time)
                    {
                        return -1;
                    }
                    else if (x.time == y.time)
                    {
                        return 0;
                    }
                    return 1;
                });
            }

            if (icons.Count > nowQuestion)
            {
                // Starts at zero, so isLeaveAnimationComplete reports true until
                // InitCompetitorObject sets the real count.
                iconShowCount = 0;

                for (int i = 0; i < icons[nowQuestion].Count; i++)
                {
                    // Icons are created once here; InitCompetitorObject later reuses them by
                    // index, so it needs iconObjectList to hold at least as many entries as the
                    // current question's list.
                    CompetitorIconController competitorIconController = NGUITools.AddChild(competitorParent, competitorIconPrefab).GetComponent<CompetitorIconController>();
                    competitorIconController.Init(icons[nowQuestion][i].captain, icons[nowQuestion][i].isCorrect, i, icons[nowQuestion][i].time, LeaveAnimationComplete);
                    iconObjectList.Add(competitorIconController);
                }
            }
        }
        else
        {
            this.gameObject.SetActive(false);
        }
    }

    void Update()
    {
        // Any touch or a left click closes the clear panel while it is showing.
        if (Input.touchCount > 0 || Input.GetMouseButtonDown(0))
        {
            if (competitorClearPanel.activeSelf)
            {
                competitorClearPanel.SetActive(false);
            }
        }
    }

    // for battle controller
    private void InitCompetitorObject()
    {
        int nowQuestion = GlobalObjects.battleRelatedData.nowQuestionIndex;
        if (icons != null && icons.Count > nowQuestion)
        {
            // Every icon re-initialised here must call LeaveAnimationComplete once before the
            // count reaches zero.
            iconShowCount = icons[nowQuestion].Count;

            for (int i = 0; i < icons[nowQuestion].Count; i++)
            {
                iconObjectList[i].Init(icons[nowQuestion][i].captain, icons[nowQuestion][i].isCorrect, i, icons[nowQuestion][i].time, LeaveAnimationComplete);
            }
        }
    }

    // for battle controller
    private void CompetitorLeave()
    {
        if (iconObjectList != null)
        {
            for (int i = 0; i < iconObjectList.Count; i++)
            {
                // Each icon calls LeaveAnimationComplete, either after sliding out or right away
                // if it never entered.
                iconObjectList[i].Leave();
            }
        }
    }

    private void LeaveAnimationComplete()
    {
        // The guard keeps the count at zero instead of going negative when extra callbacks arrive.
        if (iconShowCount > 0)
        {
            iconShowCount--;
        }
    }

    public bool isLeaveAnimationComplete()
    {
        return iconShowCount == 0;
    }

    private class CompetitorIcon
    {
        public bool isCorrect;
        public float time;
        public int captain;
    }

    private void InitCompetitorClearObject()
    {
        if (competitorClearItem != null)
        {
            List<Competitor> list = new List<Competitor>();
            int nowQuestion = GlobalObjects.battleRelatedData.nowQuestionIndex;
            for (int i = 0; i < competitors.Count; i++)
            {
                // Keeps competitors who answered exactly nowQuestion questions in this battle;
                // with nowQuestion 3, a competitor holding three answers is listed and one holding
                // four is not.
                if (competitors[i].id != GlobalObjects.GetPlayer().user_id &&
                    competitors[i].ans.Count > GlobalObjects.battleRelatedData.nowBattleIndex &&
                    competitors[i].ans[GlobalObjects.battleRelatedData.nowBattleIndex].Count == nowQuestion)
                {
                    list.Add(competitors[i]);
                }
            }

            if (list.Count > 0)
            {
                competitorClearPanel.SetActive(true);
                // The panel opens through its TweenHeight; OnClearListAnimationComplete plays the
                // same tween in reverse.
                competitorClearPanel.GetComponent<TweenHeight>().PlayForward();
                competitorClearItem.Init(list, OnClearListAnimationComplete);
            }
        }
    }

    private void OnClearListAnimationComplete()
    {
        competitorClearPanel.GetComponent<TweenHeight>().PlayReverse();
        StartCoroutine(DisableCompetitorPanel());
    }

    private IEnumerator DisableCompetitorPanel()
    {
        // Waits the tween's full duration so the reverse animation finishes before the panel is
        // deactivated.
        yield return new WaitForSeconds(competitorClearPanel.GetComponent<TweenHeight>().duration);
        competitorClearPanel.SetActive(false);
    }
}

/*
 * Builds a scrollable ranking list with one row per competitor in list order, so index i is shown
 * as rank i + 1. It highlights the player's row, scrolls to bring that row into view, and at the
 * End page lights an effect when the player is in the top three. While the view is being dragged,
 * Update maps the scroll view's y position onto the scroll bar.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class RankingListController : MonoBehaviour 
{
    public enum RankingType
    {
        Start,
        Middle,
        End
    }

    public GameObject rankPanelPrefab;
    public GameObject rankPanelPrefab_middle;
    public UIScrollView scrollView;
    public UIScrollBar scrollBar;
    public UIGrid table;
    public GameObject rank1effect;
    public GameObject rank2effect;
    public GameObject rank3effect;
    /// <summary>
    /// Total scrollable distance, the rows beyond the visible seven times 116 units.
    /// </summary>
    private float denominator;
    private int allLine = 15;

    /// <summary>
    /// Number of rows visible at once.
    /// </summary>
    private int showLine = 7;

    private bool isMoving;

    public void PrefabInstantiate(List<Competitor> competitorList, RankingType type)
    {
        float allLineCount = (float)competitorList.Count;

        // With 20 competitors the bar size is 7/20 = 0.35 and the denominator is (20 - 7) * 116 =
        // 1508.
        scrollBar.barSize = showLine / allLineCount;

        denominator = (allLineCount - showLine) * 116.0f;

        // Each call adds another pair of handlers to the scroll view's events.
        scrollView.onDragStarted += OnMovingStart;
        scrollView.onStoppedMoving += OnMovingEnd;

        for (int i = 0; i < competitorList.Count; i++)
        {
            GameObject newObject;
            if (type == RankingType.Start)
            {
                newObject = NGUITools.AddChild(table.gameObject, rankPanelPrefab);
            }
            else
            {
                newObject = NGUITools.AddChild(table.gameObject, rankPanelPrefab_middle);
            }

            // Zero-padded to three digits, e.g. index 6 gives "Rank007".
            newObject.name = "Rank" + (i + 1).ToString("D3");

            RankPanelController rankPanelController = newObject.GetComponent<RankPanelController>();

            if (competitorList[i].id == GlobalObjects.GetPlayer().user_id)
            {
                rankPanelController.ShowHighLight(true);

                if (type == RankingType.End)
                {
                    ShowRankEffect(i + 1);
                }
            }

            // Player rows from index 3 up to Count - 4 scroll by (i - 2) * 128; at i = 5 that is
            // 384. Rows in the last three scroll by (Count - 4) * 128, and rows in the top three
            // do not scroll.
            if (competitorList[i].id == GlobalObjects.GetPlayer().user_id && i > 2 && i < competitorList.Count - 3)
            {
                scrollView.MoveRelative(new Vector3(0, (i - 2) * 128, 0));
            }
            else if (competitorList[i].id == GlobalObjects.GetPlayer().user_id && i >= competitorList.Count - 3)
            {
                scrollView.MoveRelative(new Vector3(0, (competitorList.Count - 4) * 128, 0));
            }
 
            rankPanelController.Init(competitorList[i], type, i + 1);
        }

        StartCoroutine(TableReposition());
        LogUtil.Info("reset pos");
    }

    IEnumerator TableReposition()
    {
        // Asks the grid to reposition after a 0.01 s wait instead of within the same call that
        // added the rows.
        yield return new WaitForSeconds(0.01f);
        table.repositionNow = true;
    }

    private void ShowRankEffect(int rankIndex)
    {
        switch (rankIndex)
        {
            case 1:
                rank1effect.SetActive(true);
                break;
            case 2:
                rank2effect.SetActive(true);
                break;
            case 3:
                rank3effect.SetActive(true);
                break;
        }
    }

    private void OnMovingStart()
    {
        isMoving = true;
    }

    private void OnMovingEnd()
    {
        isMoving = false;
    }

    private void OnMoving()
    {
        // do when update
        if (scrollView.transform.localPosition.y >= denominator)
        {
            scrollBar.value = 1.0f;
        }
        else if (denominator <= 0)
        {
            scrollBar.value = 0f;
        }
        else
        {
            scrollBar.value = scrollView.transform.localPosition.y / denominator;
        }
    }

    void Update()
    {
        if (isMoving)
        {
            OnMoving();
        }
    }
}

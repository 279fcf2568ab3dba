/*
 * Fills one ranking row for a competitor with name, avatar and a frame chosen by the captain
 * card's element. On pages other than Start it also shows time, turns, previous rank, current
 * place and an up or down arrow. It then writes the current rank into competitor.prev_rank, so the
 * next Init for that competitor compares against this page's rank.
 */
using UnityEngine;
using System.Collections.Generic;

public class RankPanelController : MonoBehaviour
{
    public UILabel nameLabel;
    public UILabel lvLabel;
    public UI2DSprite spiriteSprite;
    public UISprite frameSprite;

    public UILabel prevRankLabel;
    public UILabel timeLabel;
    public UILabel turnLabel;
    public UILabel placeLabel;
    public UISprite upDownSprite;

    public UISprite heightlight;

    public void ShowHighLight(bool isShow)
    {
        // Rows whose prefab has no highlight sprite ignore the call.
        if (heightlight == null)
        {
            return;
        }
        heightlight.gameObject.SetActive(isShow);
    }

    public void Init(Competitor competitor, RankingListController.RankingType type, int rank)
    {
        //use type to check page type
        if (type != RankingListController.RankingType.Start)
        {
            float allTime = 0;
            int allTurn = 0;

            // Mathf.Min stops the loop at the competitor's own answer count when it has fewer
            // battles than nowBattleIndex.
            for (int i = 0; i < Mathf.Min(GlobalObjects.battleRelatedData.nowBattleIndex, competitor.ans.Count); i++)
            {
                if (competitor.ans[i] != null)
                {
                    allTurn += competitor.ans[i].Count;
                    foreach (List<float> ans in competitor.ans[i])
                    {
                        if (ans != null)
                        {
                            allTime += ans[1];
                        }
                    }
                }
            }

            // Reads the entry for the previous battle (nowBattleIndex - 1), so these pages need
            // nowBattleIndex of at least 1; F2 shows two decimals, e.g. 12.345 becomes 12.35.
            timeLabel.text = "消耗時間:" + competitor.ans_time[GlobalObjects.battleRelatedData.nowBattleIndex - 1].ToString("F2") + "秒";
            turnLabel.text = competitor.ans_turns[GlobalObjects.battleRelatedData.nowBattleIndex - 1].ToString();

            // A previous rank of 0 means none yet and shows a dash.
            if (competitor.prev_rank == 0)
            {
                prevRankLabel.text = "之前排名:第-名";
            }
            else
            {
                prevRankLabel.text = "之前排名:第" + competitor.prev_rank + "名";
            }

            placeLabel.text = rank.ToString();

            // A larger rank number means the competitor dropped: previous 2 and now 5 gets
            // tournament_icon_04, a smaller number gets tournament_icon_03, and an equal rank or
            // no previous rank hides the arrow.
            if (rank > competitor.prev_rank && competitor.prev_rank != 0)
            {
                upDownSprite.spriteName = "tournament_icon_04";
                upDownSprite.gameObject.SetActive(true);
            }
            else if (rank < competitor.prev_rank && competitor.prev_rank != 0)
            {
                upDownSprite.spriteName = "tournament_icon_03";
                upDownSprite.gameObject.SetActive(true);
            }
            else
            {
                upDownSprite.gameObject.SetActive(false);
            }

            // Overwrites the stored rank, so a second Init on the same competitor during one page
            // would find equal ranks and hide the arrow.
            competitor.prev_rank = rank;
        }

        nameLabel.text = competitor.name;
        lvLabel.text = string.Empty;

        DownloadFileComponent downloadFileComponent = new DownloadFileComponent();
        downloadFileComponent.DownloadMASprite(null, competitor.captain, Spirit.SpriteType.Small,
            (r) =>
            {
                spiriteSprite.sprite2D = r;
            }, null);

        MySpirit mySpirit = GlobalObjects.allCardData.Find(m => m.id == competitor.captain);
        // Elements other than these three leave the frame sprite as the prefab set it.
        switch (mySpirit.type)
        {
            case Spirit.Type.Fire:
                frameSprite.spriteName = "general_frame_02";
                break;
            case Spirit.Type.Thunder:
                frameSprite.spriteName = "general_frame_03";
                break;
            case Spirit.Type.Water:
                frameSprite.spriteName = "general_frame_04";
                break;
        }
    }
}

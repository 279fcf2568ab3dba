/*
 * Copies one tournament record's time, name, rank and points into four labels, with fixed captions
 * before rank and points.
 */
using UnityEngine;

public class RecordPanelController : MonoBehaviour 
{
    public UILabel timeLabel;
    public UILabel nameLabel;
    public UILabel rankLabel;
    public UILabel pointLabel;

    public void Init(TourRecord record)
    {
        timeLabel.text = record.tourTime;
        nameLabel.text = record.tourName;
        rankLabel.text = "擂台紀錄：" + record.rank;
        pointLabel.text = "擂台積分：" + record.point;
    }
}

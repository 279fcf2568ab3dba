/// <summary>
/// Plain holder for one tournament result: id, name, time, rank and points.
/// </summary>
public class TourRecord
{
    public TourRecord() { }
    public int id;

    public string tourName;

    public string tourTime;

    public int rank;

    public int point;
}

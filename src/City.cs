/*
 * Groups a city's stages and finds stages and missions by ID or order. Each lookup returns the
 * first match, or null when none is found.
 */
using SimpleJSON;
using System.Collections.Generic;

public class City
{
	public int id;

	public string name;

	public List<Stage> stages;

	private bool isEnable;

	public City()
	{
        stages = new List<Stage>();
        isEnable = false;
    }

    public Stage FindStage(int stageID)
    {
		return stages.Find(s=>s.id == stageID);
    }
	
    public Stage FindStageByOrder(int order)
    {
        return stages.Find(s=>s.order == order);
    }

    public Mission FindMission(int missionID)
    {
        for (int i = 0; i < stages.Count; i++)
        {
            Stage stage = stages[i];
            Mission mission = stage.FindMission(missionID);
            if (mission != null)
            {
                return mission;
            }
        }

        return null;
    }

	/// <summary>
	/// Passing true sets only this city's flag. Passing false leaves the flag unchanged and
	/// deactivates every stage, and each stage then deactivates its missions.
	/// </summary>
	public void SetActive(bool isActive)
	{
		if(isActive)
		{
			isEnable = true;
		}
		else
		{
			stages.ForEach(s=>s.SetActive(false));
		}
    }

    public bool IsActive()
    {
        return isEnable;
    }
}

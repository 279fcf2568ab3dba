/*
 * Holds one mission's settings with its enabled and cleared flags; SetActive and IsActive use the
 * same isEnable field as the public member.
 */
using SimpleJSON;

public class Mission
{
	public int id;

	public int city;

	public int stage;

	public int order;

	public string name;
	
	public int mp_cost;

	public int rank_limit;

	public int direct_pass_crystal;

	public bool isEnable;

    public bool isClear;

    public Mission()
    {
        isEnable = false;
        isClear = false;
	}

	public void SetActive(bool isActive)
	{
		isEnable = isActive;
    }

    public bool IsActive()
    {
        return isEnable;
    }
}

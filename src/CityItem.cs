using UnityEngine;

/// <summary>
/// A city on the world map; id matches City.id, and its signboard is shown while the city is open.
/// </summary>
public class CityItem : MonoBehaviour {
	public int id;
	public GameObject kanban;

	public void SetKanbanOn(bool isOn) {
		kanban.SetActive(isOn);
	}
}

using UnityEngine;

/// <summary>
/// DailyPoke scene controller: the scene comes after login or account creation and goes on to Main.
/// </summary>
public class DailyPokeControl : MonoBehaviour {
	void Start () {
		CommonObjectsController.LoadScene("Main");
	}
}

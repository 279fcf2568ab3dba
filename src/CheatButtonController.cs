/*
 * A click calls UpdateSpeCD on every NewBattleSpiritItem in the scene.
 */
using UnityEngine;

public class CheatButtonController : MonoBehaviour {

	private void OnClick () {
		NewBattleSpiritItem[] items = GameObject.FindObjectsOfType<NewBattleSpiritItem> ();
		foreach (NewBattleSpiritItem nbi in items) {
			nbi.UpdateSpeCD();
		}
	}
}

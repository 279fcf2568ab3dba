/*
 * At Start, an object with no parent is moved under the scene object "UI Root", given unit scale
 * and placed at spawnPoint.
 */
using UnityEngine;

public class UIPanelReparent : MonoBehaviour {

	public Vector3 spawnPoint = Vector3.zero;

	// Use this for initialization
	void Start () {
		if (this.transform.parent == null)
		{
			this.transform.parent = GameObject.Find("UI Root").transform;
			this.transform.localScale = new Vector3(1,1,1);
			// The position is set after reparenting, so spawnPoint is relative to UI Root.
			this.transform.localPosition = spawnPoint;
		}
	}
}

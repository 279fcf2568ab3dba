/*
 * Loads the Logo scene as soon as this object starts.
 */
using UnityEngine;

public class LoadTitleScene : MonoBehaviour {
	public Vector2 CanvasSize;

	void Awake () {
	}

	void Start () {
		Application.LoadLevel("Logo");
	}
}

/*
 * Destroys its GameObject time seconds after Start, or immediately through DestroyMyself.
 */
using UnityEngine;

public class UIAnimationDestroyController : MonoBehaviour {

	// Use this for initialization
	void Start () {
		Destroy(this.gameObject, time);
	}

	public void DestroyMyself() {
		Destroy (this.gameObject);
	}

	public float time = 999f; 
}

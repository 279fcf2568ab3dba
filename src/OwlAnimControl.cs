/*
 * An empty component whose type OwlDialogControl uses to fetch the owl instance.
 */
using UnityEngine;

public class OwlAnimControl : MonoBehaviour {
	void Start () {
	}
	
	void Update () {
	
	}
}

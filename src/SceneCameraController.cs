/*
 * Keeps the camera's Animator in a static field so any code can fire a named trigger through
 * PlayAnimation.
 */
using UnityEngine;

public class SceneCameraController : MonoBehaviour {
	private static Animator myAnimator;
	
	// Use this for initialization
	void Start () {
		myAnimator = GetComponent<Animator> ();
	}

	public static bool PlayAnimation(string sceneName){
		// Returns false without firing if no camera has started yet or layer 0 is mid-transition,
		// so the caller knows the trigger was not sent.
		if (myAnimator != null){
			if (!myAnimator.IsInTransition (0)) {
				myAnimator.SetTrigger(sceneName);
				return true;
			}else{
				return false;
			}
		}
		return false;
	}

	public static Animator GetAnimator(){
		return myAnimator;
	}
}

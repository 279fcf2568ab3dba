/*
 * Shakes the camera by firing an animator trigger named after the spirit element: Fire, Water or
 * Thunder.
 */
using UnityEngine;

public class CameraShakeController : Singleton <CameraShakeController> {
	// Animator
	public Animator animator;
	
	public void ShakeCamera(Spirit.Type effectType){
		// Shakes do not stack: a request is ignored unless layer 0 is in Idle. Other element types
		// do nothing.
		if (!animator.GetCurrentAnimatorStateInfo (0).IsName ("Idle"))
						return;
		
		// Spirit effect: Fire, Water, Thunder
		switch (effectType) {
		case Spirit.Type.Fire:
			animator.SetTrigger ("Fire");
			break;
		case Spirit.Type.Water:
			animator.SetTrigger ("Water");
			break;
		case Spirit.Type.Thunder:
			animator.SetTrigger ("Thunder");
			break;
		}
	}
}

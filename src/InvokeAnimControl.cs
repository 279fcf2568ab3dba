/*
 * Activates the animator and scene object and fires Play; each fixed step, once layer 0 reaches
 * the End state, hides both and fires End.
 */
using UnityEngine;

public class InvokeAnimControl : MonoBehaviour {

	public Animator animObj;
	public GameObject sceneObj;
	public GameObject cardObj;
	public void AnimPlay()
	{
		animObj.gameObject.SetActive(true);
		sceneObj.gameObject.SetActive(true);
		animObj.SetTrigger("Play");

	}

	void FixedUpdate()  {


		if (animObj.GetCurrentAnimatorStateInfo (0).IsName ("End")) {
			animObj.gameObject.SetActive(false);
			sceneObj.gameObject.SetActive(false);
			animObj.SetTrigger("End");
		}
			
	}
}

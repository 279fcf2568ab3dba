/*
 * Enables the animator on the first physics step and adds up time, logging an error on each step
 * after ten seconds. LogNowTime logs the running total.
 */
using UnityEngine;

public class TestTime : MonoBehaviour {

	public float timeCount = 0;
	bool isOpen = false;
	
	public Animator animator;
	
	void FixedUpdate () {
		if (isOpen == false) {
			isOpen = true;
			animator.enabled = true;
		}
		
		
		timeCount += Time.deltaTime;;
		
		if (timeCount > 10) {
			Debug.LogError("Stop");
		}
	}
	
	public void LogNowTime() {
		Debug.LogError("Animation Stop Time: " + timeCount);
	}
}

/*
 * Battle test harness. A left click sets isWalking and logs; a right click logs and toggles the
 * answer panel. Walk waits 2.7 seconds, clears isWalking and shows the incremented count as Battle
 * N.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class TestCore : MonoBehaviour {
	public NewBattleCameraController cameraController;
	public NewAnsPanelController ansPanelController;

	public UILabel battleCountLabel;
	private int battleCount = 0;

	private bool isWalking = false;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if(Input.GetMouseButtonDown(0)){
			if(!isWalking){
				isWalking = true;
			}
            LogUtil.Info ("Left Button Down");
		}

		if(Input.GetMouseButtonDown(1)){
            LogUtil.Info ("Right Button Down");
			ansPanelController.Switch();
		}
	}

	IEnumerator Walk(){
		yield return new WaitForSeconds(2.7f);
		isWalking = false;
		battleCount++;
		battleCountLabel.text = "Battle " + battleCount.ToString();
	}
}

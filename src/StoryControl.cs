/*
 * Plays the opening story. It loads timed text lines from the StoryTextChart resource and shows
 * each one for its time. It then runs the end transition and loads the Nickname scene, either
 * after the last line or when skip is pressed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class StoryControl : MonoBehaviour {
	public GameObject skipBtn;
	public UILabel storyLabel;

	// story顯示用
	private List<string> storyStringList = new List<string>();
	private List<float> storyStringTimerList = new List<float>();
	private int storyStringPos = 0;
	private bool isStoryEnd = false;

	private NewAudioController audioController;

	void Start () {
		TransitionMaskController.TransitionEnd();
		audioController = GetComponent<MAComponent>().GetNewAudioController();
		audioController.PlayMyBGM(NewAudioController.BGM.Story, true, true);
		
		ButtonControl.AddEventListenerComponent(skipBtn, OnSkipClick);
		
		// Each JSON array entry supplies a display time in seconds and a text line, stored in two
		// lists at matching indices. The chart is assumed to hold at least one entry.
		JSONNode json = JSON.Parse((Resources.Load("StoryTextChart") as TextAsset).text);
		for (int i = 0; i < json.Count; i++) {
			storyStringTimerList.Add(json[i]["time"].AsFloat);
			storyStringList.Add(json[i]["text"]);
		}
		
		StartCoroutine(NextStoryText());
	}

	IEnumerator NextStoryText() {
		storyLabel.text = storyStringList[storyStringPos];
		float time = storyStringTimerList[storyStringPos];
		
		yield return new WaitForSeconds(time);
		storyStringPos++;

		if(storyStringPos >= storyStringList.Count){
			// isStoryEnd makes the end transition start only once, whether it is reached here or
			// by the skip button first.
			if(!isStoryEnd){
				isStoryEnd = true;
				StartCoroutine(EndAnimation());
			}
		}else{
			StartCoroutine(NextStoryText());
		}
	}

	void OnSkipClick(GameObject button){
		if(!isStoryEnd){
			isStoryEnd = true;
			StartCoroutine(EndAnimation());
		}
	}

	IEnumerator EndAnimation () {
		yield return new WaitForSeconds(TransitionMaskController.TransitionStart(false));
		NextScene();
	}

	void NextScene() {
		audioController.StopCurrentBGM(true);
		Application.LoadLevel("Nickname");
	}
}

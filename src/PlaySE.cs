/*
 * Plays a chosen sound effect through NewAudioController when its GameObject starts, is clicked or
 * is destroyed, depending on trigger, with delayTime passed on to PlayMySE.
 */
using UnityEngine;

public class PlaySE : MonoBehaviour {
	public NewAudioController.SE se;//enum SE
	public Trigger trigger = Trigger.OnStart;//Enum Trigger
	public float delayTime;
	
	public enum Trigger {
		OnStart = 0,
		OnClick,
		OnDestroy,
	}
	
	NewAudioController audioController;
	
	void Start () {
		// Without an MAComponent, audioController stays null, so the OnClick and OnDestroy
		// handlers also do nothing.
		if (GetComponent<MAComponent>() == null) {
			LogUtil.Error(gameObject.name + "MA Not Found");
			return;
		}
		audioController = GetComponent<MAComponent>().GetNewAudioController();
		if (trigger == Trigger.OnStart) {
			audioController.PlayMySE(se, delayTime);
		}
	}

	void OnClick() {
		if (audioController == null) {
			return;
		}
		if (trigger == Trigger.OnClick) {
			audioController.PlayMySE(se, delayTime);
		}
	}

	void OnDestroy() {
		if (audioController == null) {
			return;
		}
		if (trigger == Trigger.OnDestroy) {
			audioController.PlayMySE(se, delayTime);
		}
	}
}

/*
 * Sets up one quiz question in battle: it shows its category frame, gives it a color type from its
 * percent value and later hands the question, color and a shuffled answer order to the battle
 * systems. Init must run first, since it fills the FSM, question and ball parent that the other
 * methods use. The color can be changed later by SpeChangeQuestionColor, which flies a colored
 * ball to the question and then redraws its icon through UpdateQuestionColor. Icon and category
 * names reach the display only through FSM string variables, and UpdateQuestionColor signals the
 * FSM with TypeUpdateFinished.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class NewBattleQuestionItem : MonoBehaviour {

	public Material ball_mt_f;
	public Material ball_mt_t;
	public Material ball_mt_w;

	public GameObject changeColorBall;
	public GameObject changeColorEffect;

	private Question question;
	private PlayMakerFSM fsm;
	private Spirit.Type type;
	private GameObject parent_ball;

	public void Init(){
		fsm = GetComponent<PlayMakerFSM>();
		question = GlobalObjects.GetQuestion ();
		parent_ball = GameObject.Find ("Balls");

		// Each category maps to its own frame sprite name; a category not listed leaves the FSM
		// value as it was.
		switch (question.cat) {
		case Catogary.ACG:
			fsm.FsmVariables.GetFsmString ("cat").Value = "battle_frame_24";
			break;
		case Catogary.History:
			fsm.FsmVariables.GetFsmString ("cat").Value = "battle_frame_26";
			break;
		case Catogary.Science:
			fsm.FsmVariables.GetFsmString ("cat").Value = "battle_frame_28";
			break;
		case Catogary.LifeStyle:
			fsm.FsmVariables.GetFsmString ("cat").Value = "battle_frame_27";
			break;
		case Catogary.Sports:
			fsm.FsmVariables.GetFsmString ("cat").Value = "battle_frame_29";
			break;
		case Catogary.Entertain:
			fsm.FsmVariables.GetFsmString ("cat").Value = "battle_frame_25";
			break;
		case Catogary.EventQ:
			fsm.FsmVariables.GetFsmString ("cat").Value = "battle_frame_48";
			break;
		}

		// The int overload excludes the upper bound, so tempType is 1, 2 or 3.
		int tempType = UnityEngine.Random.Range (1, 4);
		// A percent of 70 or more gives one color, 41 to 69 a pair of colors, and 40 or less all
		// three.
		if (question.percent >= 70) {
			if (tempType == 1) {
				type = Spirit.Type.Water;
			} else if (tempType == 2) {
				type = Spirit.Type.Thunder;
			} else {
				type = Spirit.Type.Fire;
			}
		} else if (question.percent > 40) {
			if (tempType == 1) {
				type = Spirit.Type.Water | Spirit.Type.Fire;
			} else if (tempType == 2) {
				type = Spirit.Type.Fire | Spirit.Type.Thunder;
			} else {
				type = Spirit.Type.Thunder | Spirit.Type.Water;
			}
		} else {
			type = Spirit.Type.Water | Spirit.Type.Thunder | Spirit.Type.Fire;
		}

		UpdateQuestionColor (type);
	}

	public void PlayEnterSound(){
		GetComponent<MAComponent> ().GetNewAudioController ().PlayMySE (NewAudioController.SE.QuizShow);
	}

	/// <summary>
	/// The ball's material follows effectType, with anything but Fire or Thunder shown as water,
	/// while type is the new color the question takes.
	/// </summary>
	public IEnumerator SpeChangeQuestionColor(Spirit.Type type, Spirit.Type effectType){
		GameObject tmpBall = (GameObject)Instantiate (changeColorBall);
		tmpBall.name = "ball";
		tmpBall.transform.parent = parent_ball.transform;
		tmpBall.transform.localPosition = new Vector3 (0, 700, 0);

		if (effectType == Spirit.Type.Fire) {
			tmpBall.GetComponent<Renderer> ().material = ball_mt_f;
		} else if (effectType == Spirit.Type.Thunder) {
			tmpBall.GetComponent<Renderer> ().material = ball_mt_t;
		} else {
			tmpBall.GetComponent<Renderer> ().material = ball_mt_w;
		}

		// The ball flies for 0.2 s to 60 units left of the question, then its particles shrink
		// over 0.4 s; the wait below matches the flight so the recolor happens on arrival.
		StartCoroutine(Partical_Move (tmpBall.transform.localPosition, this.transform.localPosition + new Vector3 (-60, 0, 0), tmpBall, 0.2f, 0.4f));
		yield return new WaitForSeconds (0.2f);

		changeColorEffect.SetActive (true);
		this.type = type;
		UpdateQuestionColor (type);
		yield return new WaitForSeconds (2.0f);
		changeColorEffect.SetActive (false);
	}

	public void UpdateQuestionColor(Spirit.Type type){
		string spriteName = string.Empty;

		// Self is swapped for a random value from 0 to 7, so the question ends up with some mix of
		// the three color flags.
		if (type == Spirit.Type.Self) {
			type = (Spirit.Type)UnityEngine.Random.Range (0, 8);
		}

		if ((type & Spirit.Type.Water) == Spirit.Type.Water) {
			spriteName += "w";
		}
		if ((type & Spirit.Type.Thunder) == Spirit.Type.Thunder) {
			spriteName += "t";
		}
		if ((type & Spirit.Type.Fire) == Spirit.Type.Fire) {
			spriteName += "f";
		}

		// For the seven listed color mixes the icon name replaces the letter string built above;
		// any other value keeps the letters.
		switch(type){
		case Spirit.Type.Fire:
			spriteName = "battle_icon_02";
			break;
		case Spirit.Type.Water:
			spriteName = "battle_icon_04";
			break;
		case Spirit.Type.Thunder:
			spriteName = "battle_icon_03";
			break;
		case Spirit.Type.Water | Spirit.Type.Fire:
			spriteName = "battle_icon_06";
			break;
		case Spirit.Type.Water | Spirit.Type.Thunder:
			spriteName = "battle_icon_07";
			break;
		case Spirit.Type.Thunder | Spirit.Type.Fire:
			spriteName = "battle_icon_05";
			break;
		case Spirit.Type.Water | Spirit.Type.Thunder | Spirit.Type.Fire:
			spriteName = "battle_icon_08";
			break;
		}

		fsm.FsmVariables.GetFsmString ("type").Value = spriteName;
		fsm.Fsm.Event ("TypeUpdateFinished");
	}

	/// <summary>
	/// Publishes the question and its color to MissionCore, shuffles the four answers and advances
	/// to the next question.
	/// </summary>
	private void SetQuestion(){
		
		MissionCore.SetNowQuestion (question);
		MissionCore.SetNowQuestionType (type);

		List<int> tempAnsIndex = new List<int> ();
		string ansOrderString = string.Empty;
		int ansMask = 0;

		for (int i = 0; i < 4; i++) {
			tempAnsIndex.Add(i);
		}

		// Draws the four indexes without repeats; e.g. draws giving "2031" put original answer 0
		// in slot 2, so ansMask becomes 2.
		for (int i = 0; i < 4; i++) {
			int randomIndex = UnityEngine.Random.Range(0, tempAnsIndex.Count);
			ansOrderString += tempAnsIndex[randomIndex];
			if (tempAnsIndex[randomIndex] == 0) {
				ansMask = i + 1;
			}
			tempAnsIndex.RemoveAt(randomIndex);
		}

		MissionLogController.AddLog("選擇題目顏色：" + (int)type + "\n", true);
		MissionLogController.AddLog("選擇題目ID：" + question.id + "\n", true);
		MissionLogController.AddLog("正確答案：" + ansMask + "\n", true);

		fsm.FsmVariables.GetFsmString ("ansOrderString").Value = ansOrderString;
		// The question index moves forward before CheckNeedMoreQuestion runs, so that check sees
		// the updated position.
		GlobalObjects.battleRelatedData.nowQuestionIndex++;
		GlobalObjects.CheckNeedMoreQuestion ();
	}

	/// <summary>
	/// Moves the ball, then builds a legacy clip that shrinks the emitter's min and max particle
	/// size to 1 percent over time2 seconds, waits for it and destroys the ball.
	/// </summary>
	private IEnumerator Partical_Move(Vector3 start, Vector3 end,GameObject obj, float time, float time2){
		if (obj != null) {
			yield return StartCoroutine(AnimationControl.Move(start, end, obj, time));
			AnimationCurve curve_x = new AnimationCurve(new Keyframe(0, obj.GetComponent<ParticleEmitter>().minSize), new Keyframe(time2, obj.GetComponent<ParticleEmitter>().minSize * 0.01f));
			AnimationCurve curve_y = new AnimationCurve(new Keyframe(0, obj.GetComponent<ParticleEmitter>().maxSize), new Keyframe(time2, obj.GetComponent<ParticleEmitter>().maxSize * 0.01f));

			AnimationClip clip = new AnimationClip();
			clip.legacy = true;
			clip.SetCurve("", typeof(ParticleEmitter), "minSize", curve_x);
			clip.SetCurve("", typeof(ParticleEmitter), "maxSize", curve_y);

			// The clip needs an Animation component, which a fresh ball may not have.
			if (obj.GetComponent<Animation> () == null) {
				obj.AddComponent<Animation> ();
			}
			Common.AniPlay (obj, clip, "clip_ps");
		}
		while (obj.GetComponent<Animation>().IsPlaying("clip_ps")) {
			yield return null;
		}
		if (obj != null) {
			// The temporary clip is removed before the object is destroyed.
			obj.GetComponent<Animation>().RemoveClip("clip_ps");
			Destroy(obj);
		}
	}
}

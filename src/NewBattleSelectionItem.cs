/*
 * A selectable answer button for a battle quiz. SetAnswer loads the current question's answer text
 * into the object's PlayMaker FSM and marks index 0 as the right answer. UpdateButtonColor tints
 * the disabled button and pops up a right or wrong sprite, which shrinks away after 1.5 seconds.
 * Kill removes a wrong answer once: it spawns a particle ball under the "Balls" object, flies it
 * to the button, shrinks and destroys it, and sends "AnswerKill" to the FSM. The fsm field is
 * cached only in SetAnswer, so SetAnswer has to run before IsRightAns or Kill.
 */
using UnityEngine;
using System.Collections;

public class NewBattleSelectionItem : MonoBehaviour {
	
	public UISprite oxSprite;
	public GameObject killBall;
	public Material ball_mt_white;

	private GameObject parent_ball;
	private PlayMakerFSM fsm;

	/// <summary>
	/// Starts true, but SetAnswer sets it false for index 0, so the right answer can't be killed;
	/// Kill clears it, so each wrong answer is killed at most once.
	/// </summary>
	private bool isKillAble = true;

	// Use this for initialization
	void Start () {
		parent_ball = GameObject.Find("Balls");
	}
	
	private void SetAnswer(int ansOrder){
		this.oxSprite.gameObject.SetActive(false);
		if (this.fsm == null){
			this.fsm = base.GetComponent<PlayMakerFSM>();
		}
		Question nowQuestion = MissionCore.GetNowQuestion();
		// Index 0 of the question's answers is treated as correct; for example, ansOrder 2 gives
		// isRightAns false and ansText a[2].
		this.fsm.FsmVariables.GetFsmBool("isRightAns").Value = (ansOrder == 0);
		this.fsm.FsmVariables.GetFsmString("ansText").Value = nowQuestion.a[ansOrder];
		this.isKillAble = (ansOrder != 0);
		if (ansOrder == 0)
		{
			LogUtil.Info(base.name);
		}
	}
	
	private void UpdateButtonColor(bool isRightAns){
		if (isRightAns){
			base.gameObject.GetComponent<UIButton>().disabledColor = new Color(1f, 1f, 1f, 1f);
		}else{
			// Wrong answers get a half-grey disabled color, and UpdateColor(true) applies it at
			// once.
			base.gameObject.GetComponent<UIButton>().disabledColor = new Color(0.5f, 0.5f, 0.5f, 1f);
		}
		base.gameObject.GetComponent<UIButton>().UpdateColor(true);
		ShowOXSprite(isRightAns);
	}
	
	private void ShowOXSprite(bool isRightAns)
	{
		if(isRightAns)
		{
			this.oxSprite.spriteName = "battle_frame_18";
		}
		else
		{
			this.oxSprite.spriteName = "battle_frame_19";
		}
		// Starting near zero lets the TweenScale grow the sprite from almost nothing.
		this.oxSprite.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
		this.oxSprite.gameObject.SetActive(true);
		this.oxSprite.GetComponent<TweenScale>().PlayForward();
		base.StartCoroutine(DisableOXSprite());
	}
	
	private IEnumerator DisableOXSprite() {
		yield return new WaitForSeconds(1.5f);
		this.oxSprite.GetComponent<TweenScale>().PlayReverse();
		// Waits for the tween's own duration, so the sprite hides only after the reverse scale
		// ends.
		yield return new WaitForSeconds(this.oxSprite.GetComponent<TweenScale>().duration);
		this.oxSprite.gameObject.SetActive(false);
	}
	
	public void PlaySelectSound() {
		base.GetComponent<MAComponent>().GetNewAudioController().PlayMySE(NewAudioController.SE.MagicCharge, 0f, false);
	}
	
	public bool IsRightAns(){
		return this.fsm.FsmVariables.GetFsmBool("isRightAns").Value;
	}
	
	public bool Kill()
	{
		if (this.isKillAble){
			this.isKillAble = false;
			StartCoroutine(KillAnimation());
			return true;
		}
		return false;
	}
	
	private IEnumerator KillAnimation()
	{
		GameObject tmpBall = Instantiate(killBall) as GameObject;
		tmpBall.name = "ball";
		tmpBall.transform.parent = parent_ball.transform;
		// The ball starts 700 units above the Balls parent's origin and flies to this button's
		// local position offset by (-233, 60, 0).
		tmpBall.transform.localPosition = new Vector3(0,700,0);
		tmpBall.GetComponent<Renderer>().material = ball_mt_white;
		
		base.StartCoroutine(Partical_Move(tmpBall.transform.localPosition,base.transform.localPosition + new Vector3(-233,60,0),tmpBall,0.2f,0.4f));
		
		// The wait matches the ball's 0.2 s move, so the event fires on arrival while the shrink
		// keeps running.
		yield return new WaitForSeconds(0.2f);
		fsm.Fsm.Event("AnswerKill");
	}
	
	private IEnumerator Partical_Move(Vector3 start, Vector3 end, GameObject obj,float time,float time2) {
						AnimationCurve curve_x;
						AnimationCurve curve_y;

						AnimationClip clip_mt;
						
						if (obj != null){
							yield return StartCoroutine(AnimationControl.Move(start, end, obj, time));

							// After the move, the particle min and max sizes shrink to 1% over
							// time2 seconds; for example, minSize 2 reaches 0.02 after 0.4 s.
							curve_x = new AnimationCurve(
									new Keyframe(0,obj.GetComponent<ParticleEmitter>().minSize),
									new Keyframe(time2,obj.GetComponent<ParticleEmitter>().minSize*0.01f));
							curve_y = new AnimationCurve(
									new Keyframe(0,obj.GetComponent<ParticleEmitter>().maxSize),
									new Keyframe(time2,obj.GetComponent<ParticleEmitter>().maxSize*0.01f));

							clip_mt = new AnimationClip ();
							clip_mt.legacy = true;
							clip_mt.SetCurve ("", typeof(ParticleEmitter), "minSize", curve_x);
							clip_mt.SetCurve ("", typeof(ParticleEmitter), "maxSize", curve_y);
							// The legacy clip can only play on an Animation component, so one is
							// added when absent.
							if (obj.GetComponent<Animation>() == null){
									obj.AddComponent<Animation>();
							}
							Common.AniPlay(obj,clip_mt,"clip_ps");
						}

							// Polls once per frame until the clip stops, then removes the clip and
							// destroys the ball.
							while (obj.GetComponent<Animation>().IsPlaying("clip_ps")) {
									yield return null;
							}
							if (obj != null)
							{
									obj.GetComponent<Animation>().RemoveClip("clip_ps");
									Destroy(obj);
							}
	}

}

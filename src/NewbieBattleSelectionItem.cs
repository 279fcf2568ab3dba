/*
 * One answer button in a newbie battle quiz. SetAnswer loads the current question's answer text
 * into the PlayMaker FSM and marks it right or wrong. Kill removes a wrong answer: a white ball
 * flies onto the button, its particles shrink, the ball is destroyed and the FSM gets
 * "AnswerKill". UpdateButtonColor tints the disabled button and briefly pops an O/X mark. Start
 * must run before Kill, and SetAnswer before IsRightAns or Kill.
 */
using UnityEngine;
using System.Collections;

public class NewbieBattleSelectionItem : MonoBehaviour {

	public UISprite oxSprite;
	
    //kill 相關
    public GameObject killBall;
	public Material ball_mt_white;
	/// <summary>
	/// Kill balls are parented under this object, which Start finds by the name "Balls".
	/// </summary>
	GameObject parent_ball;
	/// <summary>
	/// Fetched lazily in SetAnswer; IsRightAns and KillAnimation read it without a null check.
	/// </summary>
	PlayMakerFSM fsm;
	
	/// <summary>
	/// Cleared by Kill and by SetAnswer for index 0, so the right answer and an already killed
	/// button are never killed.
	/// </summary>
	bool isKillAble = true;

	// Use this for initialization
	void Start () 
	{
        parent_ball = GameObject.Find("Balls");
    }
	
	/// <summary>
	/// ansOrder indexes the answers in a, and index 0 is the right one. For example, 2 gives a
	/// wrong, killable button showing a[2].
	/// </summary>
	void SetAnswer(int ansOrder)
	{
		// Hides any O/X mark left over from a previous question.
		oxSprite.gameObject.SetActive(false);
		if(fsm==null)
		{
			fsm = GetComponent<PlayMakerFSM>();
		}
		Question newbieQuestion = NewbieMissionCore.GetNowQuestion();
		
		fsm.FsmVariables.GetFsmBool("isRightAns").Value = (ansOrder == 0);
		fsm.FsmVariables.GetFsmString("ansText").Value = newbieQuestion.a[ansOrder];
		isKillAble = (ansOrder != 0);
		
		if(ansOrder == 0)
		{
			LogUtil.Info(name);
		}	
	}
	
	void UpdateButtonColor(bool isRightAns)
	{
		if(isRightAns)
		{
			gameObject.GetComponent<UIButton>().disabledColor = new Color(1f, 1f, 1f, 1f);
		}
		else
		{
			gameObject.GetComponent<UIButton>().disabledColor = new Color(0.5f, 0.5f, 0.5f, 1f);
		}
	
		gameObject.GetComponent<UIButton>().UpdateColor(true);	
		
		ShowOXSprite(isRightAns);
	}
	
	void ShowOXSprite(bool isRightAns)
	{
		if(isRightAns)
		{
			oxSprite.spriteName = "battle_frame_18";
		}
		else
		{
			oxSprite.spriteName = "battle_frame_19";
		}
		oxSprite.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
		oxSprite.gameObject.SetActive(true);
		oxSprite.GetComponent<TweenScale>().PlayForward();
		
		
		StartCoroutine(DisableOXSprite());
	}

	IEnumerator DisableOXSprite()
	{
		// The mark stays 1.5 seconds, then the tween plays in reverse, and the mark is hidden once
		// that tween's duration has passed.
		yield return new WaitForSeconds(1.5f);
		
		oxSprite.GetComponent<TweenScale>().PlayReverse();
		
		yield return new WaitForSeconds(oxSprite.GetComponent<TweenScale>().duration);
		
		oxSprite.gameObject.SetActive(false);
	}
	
	public void PlaySelectSound()
	{
		GetComponent<MAComponent>().GetNewAudioController().PlayMySE(NewAudioController.SE.MagicCharge, 0.0f, false);
	}
	
	public bool IsRightAns()
	{
		return fsm.FsmVariables.GetFsmBool("isRightAns").Value;
	}
	
	/// <summary>
	/// Returns true only on the first call for a wrong answer; any other call returns false and
	/// does nothing.
	/// </summary>
	public bool Kill()
	{
		if(isKillAble)
		{
			isKillAble = false;
			StartCoroutine(KillAnimation());
			return true;
		}
		return false;
	}
	
	IEnumerator KillAnimation()
	{
		GameObject tmpBall = Instantiate(killBall) as GameObject;
		tmpBall.name = "ball";
		tmpBall.transform.parent = parent_ball.transform;
		// The ball starts 700 units above the container and moves to (-233, 60) from this button's
		// position over 0.2 seconds.
		tmpBall.transform.localPosition = new Vector3(0,700f,0);
		tmpBall.GetComponent<Renderer>().material = ball_mt_white;
		
		StartCoroutine(Partical_Move(tmpBall.transform.localPosition, transform.localPosition+new Vector3(-233, 60, 0),tmpBall,0.2f,0.4f));
		
		// Matches the 0.2-second move, so the FSM event fires as the ball arrives.
		yield return new WaitForSeconds(0.2f);
		
		fsm.Fsm.Event("AnswerKill");
	}
	IEnumerator Partical_Move(Vector3 start,Vector3 end,GameObject obj,float time,float time2)
		{
			if(obj!=null)
			{
				yield return StartCoroutine(AnimationControl.Move(start,end,obj,time));
				// Shrinks the particle min and max sizes to 1% over time2 seconds (0.4 here) with
				// a legacy clip.
				AnimationCurve curve_x = new AnimationCurve (new Keyframe (0, obj.GetComponent<ParticleEmitter> ().minSize), new Keyframe (time2, obj.GetComponent<ParticleEmitter> ().minSize*0.01f));
				AnimationCurve curve_y = new AnimationCurve (new Keyframe (0, obj.GetComponent<ParticleEmitter> ().maxSize), new Keyframe (time2, obj.GetComponent<ParticleEmitter> ().maxSize*0.01f));
				AnimationClip clip = new AnimationClip ();
				clip.legacy = true;
				clip.SetCurve (string.Empty, typeof(ParticleEmitter), "minSize", curve_x);
				clip.SetCurve (string.Empty, typeof(ParticleEmitter), "maxSize", curve_y);
		
				if (obj.GetComponent<Animation> () == null) {
					obj.AddComponent<Animation> ();
				}
		
		
				Common.AniPlay (obj, clip, "clip_ps");	

			}
			// Waits for clip_ps to end before removing it and destroying the ball.
			while(obj.GetComponent<Animation>().IsPlaying("clip_ps"))
			{
				yield return null;
			}
				
		
			if(obj!=null)
			{
				obj.GetComponent<Animation>().RemoveClip("clip_ps");
				Destroy(obj);
			}

		}

}

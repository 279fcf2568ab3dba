/*
 * Plays the new-card reveal for a list of spirit IDs, one card at a time. LoadNextData starts two
 * texture downloads per card and advances pos. Progress waits for both to reach 100, then shows
 * the object, fires the card and effect animator triggers, and starts the rank effect and the
 * fade-in. Update polls the animators and moves on once the card reaches AnimEnd with the effect
 * idle. After the last card, the object is hidden, isAnimationComplete is set and the callback
 * runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NewCardSceneController : MonoBehaviour
{
	public delegate void CallbackFunction();

	private List<int> spiritIDList;

	private int pos;

	private NewCardSceneController.CallbackFunction callbackFunction;

	public GameObject cardRender;

	public GameObject cardBackRender;

	public GameObject cardBigRender;

	public GameObject cardAnim;

	public GameObject cardEffectAnim;

	private int downloadFlag;

	private bool isAnimationComplete;

	private RankInfoObjectController rankInfoObjectController;

	private NewAudioController audioController;

	public void Init(List<int> spiritIDList, NewCardSceneController.CallbackFunction cb, RankInfoObjectController rankInfoObjectController = null)
	{
		this.spiritIDList = spiritIDList;
		this.callbackFunction = cb;
		this.rankInfoObjectController = rankInfoObjectController;
		// Init restarts the sequence from the first ID each time it is called.
		this.pos = 0;
		this.LoadNextData();
	}

	private void Awake()
	{
		if (this.audioController == null)
		{
			this.audioController = GameObject.Find("NewAudioController").GetComponent<NewAudioController>();
		}
	}

	private void Update()
	{
		// Update only runs while the object is active, and Progress switches it on only after both
		// textures have loaded.
		Animator component = this.cardAnim.GetComponent<Animator>();
		if (component.GetCurrentAnimatorStateInfo(0).IsName("AnimEnd"))
		{
			Animator component2 = this.cardEffectAnim.GetComponent<Animator>();
			if (component2.GetCurrentAnimatorStateInfo(0).IsName("card_effect_anim_idle"))
			{
				component.SetTrigger("NextCard");
				if (this.rankInfoObjectController)
				{
					this.rankInfoObjectController.Clear();
				}
				this.LoadNextData();
			}
		}
	}

	private IEnumerator ShowRank()
	{
		if (this.rankInfoObjectController)
		{
			yield return new WaitForSeconds(0.5f);
			// pos was already advanced in LoadNextData, so pos - 1 is the card being shown. For
			// example, the first card runs with pos 1 and reads index 0.
			MySpirit spirit = new MySpirit(GlobalObjects.allCardData.Find((MySpirit c) => c.id == this.spiritIDList[this.pos - 1]));
			switch (spirit.rank)
			{
			case Spirit.Rank.S:
				this.rankInfoObjectController.ShowEffect(RankInfoObjectController.EffectType.EffectS, spirit.descr);
				break;
			case Spirit.Rank.Ap:
				this.rankInfoObjectController.ShowEffect(RankInfoObjectController.EffectType.EffectAp, spirit.descr);
				break;
			case Spirit.Rank.A:
				this.rankInfoObjectController.ShowEffect(RankInfoObjectController.EffectType.EffectA, spirit.descr);
				break;
			case Spirit.Rank.Bp:
				this.rankInfoObjectController.ShowEffect(RankInfoObjectController.EffectType.EffectBp, spirit.descr);
				break;
			case Spirit.Rank.B:
				this.rankInfoObjectController.ShowEffect(RankInfoObjectController.EffectType.EffectB, spirit.descr);
				break;
			case Spirit.Rank.Cp:
				this.rankInfoObjectController.ShowEffect(RankInfoObjectController.EffectType.EffectCp, spirit.descr);
				break;
			case Spirit.Rank.C:
				this.rankInfoObjectController.ShowEffect(RankInfoObjectController.EffectType.EffectC, spirit.descr);
				break;
			}
			this.audioController.PlayMySE(NewAudioController.SE.NewCardGet, 0f, false);
		}
	}

	private void LoadNextData()
	{
		if (this.pos < this.spiritIDList.Count)
		{
			// One for each of the Middle and Big textures; Progress waits for both.
			this.downloadFlag = 2;
			LogUtil.Info("pos" + this.pos);
			LogUtil.Info("spiritList[pos].id=" + this.spiritIDList[this.pos]);
			DownloadFileComponent downloadFileComponent = new DownloadFileComponent();
			downloadFileComponent.DownloadMATexture2D(null, this.spiritIDList[this.pos], Spirit.SpriteType.Middle, delegate(Texture2D r)
			{
				this.cardRender.GetComponent<Renderer>().material.mainTexture = r;
			}, new UIEventListener.FloatDelegate(this.Progress));
			downloadFileComponent.DownloadMATexture2D(null, this.spiritIDList[this.pos], Spirit.SpriteType.Big, delegate(Texture2D r)
			{
				this.cardBigRender.GetComponent<Renderer>().material.mainTexture = r;
			}, new UIEventListener.FloatDelegate(this.Progress));
			// The fade-out only starts while the object is active. The first card may load while
			// the object is still inactive.
			if (base.gameObject.activeSelf)
			{
				base.StartCoroutine(this.FadeOut());
			}
			this.pos++;
		}
		else
		{
			LogUtil.Info("NewCardAnimEnd!");
			base.gameObject.SetActive(false);
			this.isAnimationComplete = true;
			if (this.callbackFunction != null)
			{
				this.callbackFunction();
			}
		}
	}

	private void Progress(GameObject go, float progress)
	{
		if ((int)progress == 100)
		{
			this.downloadFlag--;
			if (this.downloadFlag == 0)
			{
				base.gameObject.SetActive(true);
				this.cardAnim.GetComponent<Animator>().SetTrigger("ShowCard");
				this.cardEffectAnim.GetComponent<Animator>().SetTrigger("Play");
				base.StartCoroutine(this.ShowRank());
				base.StartCoroutine(this.FadeIn());
			}
		}
	}

	/// <summary>
	/// Clears the flag on entry, so this must start before the last card finishes or it waits
	/// forever.
	/// </summary>
	public IEnumerator PlayAnimation()
	{
		this.isAnimationComplete = false;
		while (!this.isAnimationComplete)
		{
			yield return new WaitForEndOfFrame();
		}
	}

	private IEnumerator FadeOut()
	{
		yield return new WaitForSeconds(TransitionMaskController.TransitionStart(0.25f, false));
	}

	private IEnumerator FadeIn()
	{
		yield return new WaitForSeconds(TransitionMaskController.TransitionEnd(0.25f));
	}
}

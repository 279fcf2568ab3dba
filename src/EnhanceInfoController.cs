/*
 * Plays the enhancement result. Init sets the spirit back to its old level to show the old HP and
 * attack. The Play coroutine then counts the exp up in steps and raises the level at each
 * threshold with a sound and effect. Once the count finishes, the new stats appear. A first tap on
 * the mask skips the waits and effects, and a tap after that hides the panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EnhanceInfoController : MonoBehaviour {

	public UILabel hpBefore;
	public UILabel attackBefore;
	public UILabel hpAfter;
	public UILabel attackAfter;
	public UILabel nextLevelLabel;
	public UILabel lvLabel;
	public UILabel expLabel;
	public UI2DSprite cardSprite;
	public GameObject maskButton;
	public GameObject effectLevelUp;
	public GameObject effectLevelMax;
	public UISlider expBar;
	public GameObject arrows;

	MySpirit spirit;

	int oldLv;
	int newLv;
	int oldExp;
	int addExp;
	/// <summary>
	/// Set by the first mask tap; it makes Play run the remaining steps without waiting or playing
	/// effects.
	/// </summary>
	bool isBreak;
	NewAudioController audioController;

	void Awake() {
		if(audioController == null) {
			audioController = GameObject.Find("NewAudioController").GetComponent<NewAudioController>();
		}
	}

	void OnEnable() {
		ButtonControl.AddEventListenerComponent (maskButton, OnMaskButtonClick);
	}

	/// <summary>
	/// Stores the values Play reads. SetLv(oldLv) changes the spirit object that was passed in, and
	/// UpdateHpAndAtk later sets it to the reached level.
	/// </summary>
	public void Init(MySpirit spirit, int oldLv, int oldExp, int addExp) {
		this.spirit = spirit;
		this.oldLv = oldLv;
		this.oldExp = oldExp;
		this.addExp = addExp;

		spirit.SetLv (oldLv);
		hpBefore.text = spirit.hp_now.ToString ();
		attackBefore.text = spirit.atk_now.ToString ();

		DownloadFileComponent downFileComponent = new DownloadFileComponent();
		downFileComponent.DownloadMASprite(null, spirit.id, Spirit.SpriteType.Middle,
		                                 (Sprite r) => 
		                                 { 
			cardSprite.sprite2D = r; 
		});

		cardSprite.sprite2D = null;


		arrows.SetActive (false);
		effectLevelMax.SetActive (false);
		effectLevelUp.SetActive (false);
		nextLevelLabel.gameObject.SetActive (false);

		this.gameObject.SetActive (true);
		maskButton.SetActive (true);
		StartCoroutine(Play());
	}

	public void OnMaskButtonClick(GameObject go) {
		if (!isBreak) {
			isBreak = true;
		} else {
			this.gameObject.SetActive(false);
		}
	}

	IEnumerator Play() {
		int nowLv = oldLv;
		int nowExp = oldExp;
		int finalExp = nowExp + addExp;
		int exp = 0;
		isBreak = false;

		hpAfter.text = string.Empty;
		attackAfter.text = string.Empty;

		// The bar shows progress between the previous level's threshold and the current one.
		int expA = GlobalObjects.GetSpiritLvUpExp (nowLv - 1);
		int expB = GlobalObjects.GetSpiritLvUpExp (nowLv);
		expBar.value = (float)(nowExp - expA) / (float)(expB - expA);

		while (addExp > 0 && nowLv < (int)spirit.rank * 10) {
			// The step is a thirtieth of the current level's span when that span exceeds 30, so a
			// span of 300 fills in steps of 10. It drops to 1 when less exp remains or less is
			// needed than one step, so nowExp lands exactly on the threshold; for example, 7
			// needed with a step of 10 goes up one at a time.
			int unit = 1;
			int expDesc = GlobalObjects.GetSpiritLvUpExp (nowLv) - GlobalObjects.GetSpiritLvUpExp (nowLv-1);
			if ( expDesc > 30) {
				unit = Mathf.Max(expDesc / 30, 1);
			}

			int needExp = GlobalObjects.GetSpiritLvUpExp (nowLv) - nowExp;
			if(addExp < unit || needExp < unit)
			{
				unit = 1;
			}
			addExp -= unit;
			nowExp += unit;
			exp += unit;

			bool isLevelup = false;

			int newNeedExp = GlobalObjects.GetSpiritLvUpExp (nowLv) - nowExp;
			// The level rises only on an exact hit of the threshold, which the step clamp above
			// makes reachable.
			if (newNeedExp == 0) {
				nowLv ++;
				isLevelup = true;
			}

			lvLabel.text = nowLv.ToString();
			expLabel.text = nowExp.ToString();
			if (newNeedExp == 0) {
				nextLevelLabel.text = "NEXT LEVEL : MAX";
			} else {
				nextLevelLabel.text = "NEXT LEVEL : " + newNeedExp.ToString();
			}

			if (!isBreak) {
				yield return new WaitForSeconds(0.0001f);
			}

			expA = GlobalObjects.GetSpiritLvUpExp (nowLv - 1);
			expB = GlobalObjects.GetSpiritLvUpExp (nowLv);
			expBar.value = (float)(nowExp - expA) / (float)(expB - expA);

			// Reaching the cap plays the max effect instead; switching the effect off and on
			// restarts it.
			if (!isBreak && isLevelup) {
				if (nowLv < (int)spirit.rank * 10) {
					//Play Level Up SE
					audioController.PlayMySE(NewAudioController.SE.LevelUp, 0, false);
					effectLevelUp.SetActive(false);
					effectLevelUp.SetActive(true);
					yield return new WaitForSeconds(0.36f);
				} else {
					//Play Level Max SE
					audioController.PlayMySE(NewAudioController.SE.LevelMax, 0, false);
					effectLevelMax.SetActive(false);
					effectLevelMax.SetActive(true);
					yield return new WaitForSeconds(0.4f);
				}
			}
		}
		// The loop stops when the exp is used up or the cap is reached, and the bar is set full at
		// the cap.
		newLv = nowLv;
		if (nowLv >= (int)spirit.rank * 10) {
			expBar.value = 1;
		}

		UpdateHpAndAtk ();
	}

	void UpdateHpAndAtk() {
		nextLevelLabel.gameObject.SetActive (true);
		spirit.SetLv (newLv);

		hpAfter.text = spirit.hp_now.ToString ();
		attackAfter.text = spirit.atk_now.ToString ();

		arrows.SetActive (true);
	}
}

/*
 * Keeps the answer combo count in the shared battle data and shows it as up to three digit
 * sprites, with the display hidden below 2. UpdateCombo changes the count and the top record, and
 * both it and Init redraw through UpdateSprite.
 */
using UnityEngine;

public class NewbieComboPanelController : MonoBehaviour {
	public GameObject comboObject;
	public UISprite sprite1;
	public UISprite sprite10;
	public UISprite sprite100;

	private void Init(){
		UpdateSprite (GlobalObjects.battleRelatedData.nowAnsCombo);
	}

	/// <summary>
	/// A correct answer extends the streak and raises topAnsCombo when the old record is beaten; a
	/// wrong answer resets the streak to 0.
	/// </summary>
	private void UpdateCombo(bool isCorrect){
		if (isCorrect) {
			GlobalObjects.battleRelatedData.nowAnsCombo++;
			if (GlobalObjects.battleRelatedData.nowAnsCombo > GlobalObjects.battleRelatedData.topAnsCombo) {
				GlobalObjects.battleRelatedData.topAnsCombo = GlobalObjects.battleRelatedData.nowAnsCombo;
			}
		} else {
			GlobalObjects.battleRelatedData.nowAnsCombo = 0;
		}

		UpdateSprite (GlobalObjects.battleRelatedData.nowAnsCombo);
	}


	/// <summary>
	/// Each digit's sprite name is the fixed prefix plus that digit. For 127, the ones digit is 7,
	/// the tens digit is 127/10%10 = 2, and the hundreds digit is 1. Counts of 0 and 1 hide the
	/// panel.
	/// </summary>
	private void UpdateSprite(int nowCombo){
		if (nowCombo < 2) {
			comboObject.SetActive (false);
		} else if (nowCombo < 10) {
			sprite1.spriteName = "ui_ft_02" + nowCombo;
			sprite1.gameObject.SetActive (true);
			sprite10.gameObject.SetActive (false);
			sprite100.gameObject.SetActive (false);

			comboObject.SetActive (true);
		} else if (nowCombo < 100) {
			sprite1.spriteName = "ui_ft_02" + nowCombo % 10;
			sprite10.spriteName = "ui_ft_02" + nowCombo / 10;
			sprite1.gameObject.SetActive (true);
			sprite10.gameObject.SetActive (true);
			sprite100.gameObject.SetActive (false);

			comboObject.SetActive (true);
		} else {
			sprite1.spriteName = "ui_ft_02" + nowCombo % 10;
			sprite10.spriteName = "ui_ft_02" + (nowCombo / 10 % 10);
			sprite100.spriteName = "ui_ft_02" + nowCombo / 100;
			sprite1.gameObject.SetActive (true);
			sprite10.gameObject.SetActive (true);
			sprite100.gameObject.SetActive (true);

			comboObject.SetActive (true);
		}


	}
}

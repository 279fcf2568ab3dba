/*
 * Tracks the streak of correct answers in the shared battle data, keeps the best streak so far,
 * and draws the current streak with up to three digit sprites.
 */
using UnityEngine;

public class ComboPanelController : MonoBehaviour {
	public GameObject comboObject;
	
	public UISprite sprite1;
	public UISprite sprite10;
	public UISprite sprite100;
	
	//Initialize the sprite count
	private void Init(){
		UpdateSprite(GlobalObjects.battleRelatedData.nowAnsCombo);
	}
	
	/// <summary>
	/// A correct answer adds one and raises topAnsCombo once it is passed. Any wrong answer resets
	/// the streak to 0.
	/// </summary>
	private void UpdateCombo(bool isCorrect){
		if (isCorrect) {
			GlobalObjects.battleRelatedData.nowAnsCombo += 1;
			if(GlobalObjects.battleRelatedData.nowAnsCombo > GlobalObjects.battleRelatedData.topAnsCombo){
				GlobalObjects.battleRelatedData.topAnsCombo = GlobalObjects.battleRelatedData.nowAnsCombo;
			}
		} else {
			GlobalObjects.battleRelatedData.nowAnsCombo = 0;
		}
		
		UpdateSprite (GlobalObjects.battleRelatedData.nowAnsCombo);
	}
	
	private void UpdateSprite(int nowCombo){
		// Streaks below 2 hide the display. Each digit is appended to a sprite prefix: 47 gives
		// ones 7 and tens 4, and 305 gives 5, 0 and 3.
		if (nowCombo < 2) { //不顯示combo
			comboObject.SetActive(false);
		} else if (nowCombo < 10) {	//一位數
			sprite1.spriteName = "ui_ft_02"+nowCombo;
			sprite1.gameObject.SetActive(true);
			sprite10.gameObject.SetActive (false);
			sprite100.gameObject.SetActive (false);
			comboObject.SetActive(true);
		} else if(nowCombo < 100) {	//兩位數
			sprite1.spriteName = "ui_ft_02"+nowCombo % 10;
			sprite10.spriteName = "ui_ft_02"+nowCombo / 10;
			sprite1.gameObject.SetActive(true);
			sprite10.gameObject.SetActive(true);
			sprite100.gameObject.SetActive (false);
			comboObject.SetActive(true);
		} else {	//三位數
			sprite1.spriteName = "ui_ft_02"+nowCombo%10;
			sprite10.spriteName = "ui_ft_02"+(nowCombo/10%10);
			sprite100.spriteName = "ui_ft_02"+nowCombo/100;
			sprite1.gameObject.SetActive(true);
			sprite10.gameObject.SetActive(true);
			sprite100.gameObject.SetActive(true);
			comboObject.SetActive(true);
		} 


	}
}

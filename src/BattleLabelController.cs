/*
 * Shows the current wave number and the total wave count as sprites, taken from PlayMaker global
 * variables. It then plays the wave sound and picks music: missions use PlayBattleBGM, other types
 * use the tournament battle track.
 */
using UnityEngine;

public class BattleLabelController : MonoBehaviour {

	public UISprite nowBattleSprite;
	public UISprite battleCountSprite;
	private NewAudioController audioController;

	// Use this for initialization
	void Start () {
		int nowBattleCount = PlayMakerGlobals.Instance.Variables.GetFsmInt ("nowBattleCount").Value;
		int battleCount = PlayMakerGlobals.Instance.Variables.GetFsmInt ("battleCount").Value;

		// The count is appended to a fixed prefix, so a count of 3 gives the sprite name
		// battle_type_63.
		nowBattleSprite.spriteName = "battle_type_6"+nowBattleCount;
		battleCountSprite.spriteName = "battle_type_6"+battleCount;

		audioController = gameObject.GetComponent<MAComponent> ().GetNewAudioController();
		audioController.StopCurrentBGM(false);
		audioController.PlayMySE (NewAudioController.SE.BattleNumber);
		if(GlobalObjects.battleRelatedData.battleType == BattleRelatedData.BattleType.Mission){
			PlayBattleBGM();
		}else{
			audioController.PlayMyBGM(NewAudioController.BGM.Tbattle);
		}
	}

	public void PlayBattleBGM(){
		// Boss music plays when the current count equals the total, for example wave 3 of 3.
		if (PlayMakerGlobals.Instance.Variables.GetFsmInt ("nowBattleCount").Value == 
		    PlayMakerGlobals.Instance.Variables.GetFsmInt ("battleCount").Value) {
			audioController.PlayMyBGM(NewAudioController.BGM.BossBattle);
		} else {
			audioController.PlayMyBGM(NewAudioController.BGM.Battle);
		}
	}
}

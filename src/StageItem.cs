/*
 * Controls one stage marker: Init finds its normal and "now" sprites and shows the marker only for
 * an active stage, and a click opens the stage panel for that stage.
 */
using UnityEngine;

public class StageItem : MonoBehaviour
{	
		public StagePanelController stagePanelController;
		private Stage stage;
	
		private GameObject stageSprite;
		private GameObject stageNowSprite;

		public void Init (Stage stage)
		{	
				Transform trans = null;
				trans = gameObject.transform.FindChild ("Sprite");
				if (trans != null) {
						stageSprite = trans.gameObject;
				}
				trans = gameObject.transform.FindChild ("SpriteNow");
				if (trans != null) {
						stageNowSprite = trans.gameObject;
				}
				if (stage != null) {
						this.stage = stage;
						// A null stage hides the marker and leaves the field unset, so a later
						// OnClick opens the event panel instead.
						gameObject.SetActive(stage.IsActive());
						SetStageNow (false);
				} else {
						gameObject.SetActive(false);
				}	
		}

		public void SetStageNow (bool isStageNow)
		{
				// Does nothing unless both child sprites were found by Init.
				if (stageSprite == null || stageNowSprite == null) {
						return;
				}
				stageSprite.SetActive (!isStageNow);
				stageNowSprite.SetActive (isStageNow);
		}

		public void OnClick ()
		{				
				stagePanelController.gameObject.SetActive (true);
				if (stage != null) {
						stagePanelController.Init (stage);
				} else {
						stagePanelController.EventInit ();
				}
		}
}

/*
 * Fills a player status panel from an OtherPlayer: the leader spirit's picture, frame and stats,
 * the player's level and name, and an FB friend picture when the player is of the FB type.
 * Per-category answer rates are placed into a six-value list, reordered through
 * Common.AnswerRateMapingToClientIndex, for the hexagon chart. Every category tied for the highest
 * non-zero rate gets a star. originPanel is only stored and handed back to callers.
 */
using UnityEngine;
using System.Collections.Generic;


[RequireComponent (typeof(MAComponent))]
public class StatusPanelController : MonoBehaviour {

	public UILabel lvLabel;
	public UILabel nameLabel;
	public UILabel atkLabel;
	public UILabel hpLabel;
	public UILabel spiritLvLabel;
	public UI2DSprite spiritSprite;
	public UISprite spiritFrameSprite;
	public UISprite friendFrameSprite;
	public UI2DSprite friendFBPic;

	public List<GameObject> starsList;
	public PolygonMeshConstructor hexagon;

	OtherPlayer user;
	GameObject originPanel;

	public void SetOriginPanel (GameObject originPanel) {
		this.originPanel = originPanel;
	}

	public GameObject GetOriginPanel () {
		return this.originPanel;
	}

	public void Init (OtherPlayer user) {
		this.user = user;

		friendFBPic.sprite2D = null;

		DownloadFileComponent downloadF = new DownloadFileComponent();
		downloadF.DownloadMASprite(this.gameObject, user.leader.id, Spirit.SpriteType.Small, delegate (Sprite r) {
			spiritSprite.sprite2D = r;
		}, null);
		if (user.playerType == OtherPlayer.PlayerType.FB) {
			friendFrameSprite.spriteName = "general_frame_05";
			if (user.fbUser.picture != null) {
				downloadF.DownloadFBSprite(this.gameObject, user.fbUser.id, user.fbUser.picture, delegate (Sprite r) {
					friendFBPic.sprite2D = r;
				}, null);
			}
		} else {
			friendFrameSprite.spriteName = "general_frame_06";
		}

		// The leader is shown as "Max" when its level equals its rank times 10, for example rank 3
		// at level 30.
		if (user.leader.lv == (int)user.leader.rank * 10) {
			this.spiritLvLabel.text = "Max";
		} else {
			this.spiritLvLabel.text = "Lv." + user.leader.lv;
			this.spiritLvLabel.text = user.leader.lv.ToString ();
		}
		this.atkLabel.text = user.leader.atk_now.ToString ();
		this.hpLabel.text = user.leader.hp_now.ToString ();
		if (user.leader.type == Spirit.Type.Fire) {
			this.spiritFrameSprite.spriteName = "general_frame_02";
		} else if (user.leader.type == Spirit.Type.Thunder) {
			this.spiritFrameSprite.spriteName = "general_frame_03";
		} else {
			this.spiritFrameSprite.spriteName = "general_frame_04";
		}
		this.lvLabel.text = user.lv.ToString ();
		this.nameLabel.text = user.name;

		// Each rate is right divided by total, or 0 when total is 0; 3 right out of 4 gives 0.75.
		// max tracks the highest rate across all categories.
		float[] rateList = new float[6];
		float max = 0;
		for (int i = 0; i < user.answerRateList.Count; i++) {
			float rate = 0;
			if (user.answerRateList [i].total > 0) {
				rate = (float)user.answerRateList [i].right / (float)user.answerRateList [i].total;
			}
			rateList [Common.AnswerRateMapingToClientIndex (i)] = rate;
			if (rate >= max) {
				max = rate;
			}
		}
		// This second pass lights a star for every category equal to max, so ties get several
		// stars and all-zero rates light none.
		for (int i = 0; i < user.answerRateList.Count; i++) {
			float rate = 0;
			if (user.answerRateList [i].total > 0) {
				rate = (float)user.answerRateList [i].right / (float)user.answerRateList [i].total;
			}
			if (rate == max && rate != 0) {
				starsList [Common.AnswerRateMapingToClientIndex (i)].SetActive (true);
			} else {
				starsList [Common.AnswerRateMapingToClientIndex (i)].SetActive (false);
			}
		}
		hexagon.Init (new List<float> (rateList));
	}
}

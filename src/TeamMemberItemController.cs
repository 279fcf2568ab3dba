/*
 * Shows one spirit card in a team lineup. Init fills in the frame, rank icon, stats and a
 * downloaded card image. A click plays a sound and passes the pool id to the remove callback.
 * Holding the press for over a second opens the spirit info panel once.
 */
using UnityEngine;

public class TeamMemberItemController : MonoBehaviour {
	public UI2DSprite cardSprite;
	public UISprite frameSprite;
	public UILabel costLabel;
	public UILabel hpLabel;
	public UILabel atkLabel;
	public UISprite rankSprite;
	
	private MySpirit spiritData;
	private NewAudioController audioController;
	
	private SpiritItemController.RemoveSpiritDelegate removeSpiritDelegate;
	
	private SpiritInforPanelController spiritInforPanelController;

	private bool isPress;
	private float pressStartTime;
	private float holdingTime = 1f;
	
	public void Init(MySpirit spiritData, SpiritItemController.RemoveSpiritDelegate removeSpiritDelegate = null, SpiritInforPanelController spiritInforPanelController = null){
		this.spiritData = spiritData;
		this.removeSpiritDelegate = removeSpiritDelegate;
		
		// A null panel leaves the previously stored one in place, so hold-to-inspect keeps working
		// across re-inits.
		if(spiritInforPanelController != null) {
			this.spiritInforPanelController = spiritInforPanelController;
		}
		
		// Types with no case here keep whatever frame sprite was already set; the rank switch
		// below behaves the same way.
		switch (spiritData.type) {
		case Spirit.Type.Fire:
			frameSprite.spriteName = "spirits_frame_04";
			break;
		case Spirit.Type.Thunder:
			frameSprite.spriteName = "spirits_frame_05";
			break;
		case Spirit.Type.Water:
			frameSprite.spriteName = "spirits_frame_06";
			break;
		}
		
		switch (spiritData.rank) {
		case Spirit.Rank.A:
			rankSprite.spriteName = "spirits_icon_20";
			break;
		case Spirit.Rank.Ap:
			rankSprite.spriteName = "spirits_icon_21";
			break;
		case Spirit.Rank.B:
			rankSprite.spriteName = "spirits_icon_18";
			break;
		case Spirit.Rank.Bp:
			rankSprite.spriteName = "spirits_icon_19";
			break;
		case Spirit.Rank.C:
			rankSprite.spriteName = "spirits_icon_16";
			break;
		case Spirit.Rank.Cp:
			rankSprite.spriteName = "spirits_icon_17";
			break;
		case Spirit.Rank.S:
			rankSprite.spriteName = "spirits_icon_22";
			break;
		}
		
		atkLabel.text = spiritData.atk_now.ToString ();
		hpLabel.text = spiritData.hp_now.ToString ();
		costLabel.text = spiritData.deck_cost.ToString ();
		
		DownloadFileComponent downloadFileComponent = new DownloadFileComponent();
		// The card image is assigned when the download callback runs, so it can appear after Init
		// returns.
		downloadFileComponent.DownloadMASprite(null,spiritData.id, Spirit.SpriteType.Deck, delegate(Sprite dSprite) { 
			cardSprite.sprite2D = dSprite; 		
		}, null);  
	}
	
	public MySpirit GetSpiritData(){
		return spiritData;
	}
	
	void OnClick(){
		if(audioController == null){
			audioController = GameObject.Find("NewAudioController").GetComponent<NewAudioController>();
		}
		audioController.PlayMySE(NewAudioController.SE.TakeOffCard);
		
		if(removeSpiritDelegate != null){
			removeSpiritDelegate(spiritData.pool_id);
		}
	}

	/// <summary>
	/// Leaders show at full scale, all others at 0.8.
	/// </summary>
	public void ResetSize(bool isLeader){
		if(!isLeader){
            transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
        }else{
			transform.localScale = Vector3.one;
		}
	}

	
	void OnPress(bool isPress) {
		// The start time is reset on both press and release. Release also clears isPress, which
		// cancels a pending hold.
		pressStartTime = Time.time;
		this.isPress = isPress;
	}
	
	void Update() {
		// For example, a press at 3.0 s opens the panel on the first frame after 4.0 s. isPress is
		// then cleared, so the panel opens once per press.
		if (isPress && Time.time - pressStartTime > holdingTime) {
			if (spiritInforPanelController != null) {
				spiritInforPanelController.Init(spiritData, true, true, true);
			}
			isPress = false;
		}
	}
		
}

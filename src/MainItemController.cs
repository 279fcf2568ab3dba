/*
 * Shows one selected spirit with its middle-size artwork; a tap hands its pool id to the remove
 * delegate, and holding longer than holdingTime opens the info panel once for that press.
 */
using UnityEngine;

public class MainItemController : MonoBehaviour {
	public UI2DSprite cardSprite;

	private MySpirit spiritData;
	private SpiritItemController.RemoveSpiritDelegate removeSpiritDelegate;
	private SpiritInforPanelController spiritInforPanelController;

	private bool isPress;
	private float pressStartTime;

	private float holdingTime = 1f;

	/// <summary>
	/// A null panel keeps any panel set by an earlier Init.
	/// </summary>
	public void Init(MySpirit spiritData, SpiritItemController.RemoveSpiritDelegate removeSpiritDelegate, SpiritInforPanelController spiritInforPanelController = null) {
		this.spiritData = spiritData;
		this.removeSpiritDelegate = removeSpiritDelegate;

		if (spiritInforPanelController != null) {
			this.spiritInforPanelController = spiritInforPanelController;
		}

		DownloadFileComponent download = new DownloadFileComponent ();
		download.DownloadMASprite (null, spiritData.id, Spirit.SpriteType.Middle, delegate(Sprite resultSprite) {
			cardSprite.sprite2D = resultSprite;
		});
	}

	public MySpirit GetSpiritData() {
		return spiritData;
	}

	private void OnClick() {
		if(removeSpiritDelegate != null) {
			removeSpiritDelegate(spiritData.pool_id);
		}
	}

	/// <summary>
	/// Each press or release restarts the timer, and a release clears isPress so Update stops
	/// waiting.
	/// </summary>
	private void OnPress(bool isPress) {
		pressStartTime = Time.time;
		this.isPress = isPress;
	}

	/// <summary>
	/// Fires at most once per press, because isPress is cleared after the panel opens.
	/// </summary>
	private void Update() {
		if(isPress && Time.time - pressStartTime > holdingTime) {
			spiritInforPanelController.Init(spiritData, true, true, true);
			isPress = false;
		}
	}
}

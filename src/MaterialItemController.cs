/*
 * Shows one material spirit in the evolution grid. Init sets a frame by element, loads the small
 * artwork and shows favourite and lock badges; EvolveController adds the disable mask and status
 * text afterwards. A press held past holdingTime opens either the info panel or, for a locked
 * spirit, the seal unlock UI.
 */
using UnityEngine;

public class MaterialItemController : MonoBehaviour {
	public UI2DSprite cardSprite;
	public UISprite frameSprite;
	public GameObject disableSprite;
	public UILabel statusLabel;
	public GameObject favSprite;
	public GameObject sealLock;
	public UISprite friendCompleteMask;

	private MySpirit spiritData;
	private SpiritItemController.RemoveSpiritDelegate removeSpiritDelegate;
	private SpiritInforPanelController spiritInforPanelController;

	private bool isPress;
	private float pressStartTime;

	private float holdingTime = 1f;

	/// <summary>
	/// Null arguments keep the delegate or panel from an earlier Init. The status label is cleared
	/// here, so ShowStatusLabel must be called after Init.
	/// </summary>
	public void Init(MySpirit spiritData, SpiritItemController.RemoveSpiritDelegate removeSpiritDelegate = null, 
					SpiritInforPanelController spiritInforPanelController = null) {
		this.spiritData = spiritData;

		if(removeSpiritDelegate != null) {
			this.removeSpiritDelegate = removeSpiritDelegate;
		}

		if (spiritInforPanelController != null) {
			this.spiritInforPanelController = spiritInforPanelController;
		}

		// Types other than these three keep the prefab's frame.
		switch (spiritData.type) {
		case Spirit.Type.Fire:
			frameSprite.spriteName = "spirits_frame_07";
			break;

		case Spirit.Type.Thunder:
			frameSprite.spriteName = "spirits_frame_08";
			break;

		case Spirit.Type.Water:
			frameSprite.spriteName = "spirits_frame_09";
			break;
		}

		DownloadFileComponent download = new DownloadFileComponent ();
		download.DownloadMASprite (null, spiritData.id, Spirit.SpriteType.Small, delegate(Sprite resultSprite) {
			cardSprite.sprite2D = resultSprite;
		});

		statusLabel.text = string.Empty;

		favSprite.SetActive (spiritData.is_fav);
		sealLock.SetActive (spiritData.is_lock);
	}

	public MySpirit GetSpiritData() {
		return spiritData;
	}

	/// <summary>
	/// EvolveController passes a null delegate, so taps do nothing there.
	/// </summary>
	private void OnClick() {
		if(removeSpiritDelegate != null) {
			removeSpiritDelegate(spiritData.pool_id);
		}
	}

	public void ShowDisableMask(bool isShow) {
		disableSprite.SetActive(isShow);
	}

	public void ShowStatusLabel(string content) {
		statusLabel.text = content;
	}

	/// <summary>
	/// Each press or release restarts the timer; a release clears isPress.
	/// </summary>
	private void OnPress(bool isPress) {
		pressStartTime = Time.time;
		this.isPress = isPress;
	}

	/// <summary>
	/// Both branches fire once per press and need spiritInforPanelController: the unlocked branch
	/// opens the info panel, and the locked one creates the seal unlock UI under the panel's
	/// parent.
	/// </summary>
	private void Update() {
		if (!spiritData.is_lock && isPress && Time.time - pressStartTime > holdingTime) {
			spiritInforPanelController.Init (spiritData, false, true, true);
			isPress = false;
		} else if (spiritData.is_lock && isPress && Time.time - pressStartTime > holdingTime) {
			LogUtil.Info ("UnLock Seal Page");
			isPress = false;

			SealUnLockUIController sealController = Singleton<ResourceLoadManager>.Instance.GetInst<SealUnLockUIController> (
				spiritInforPanelController.transform.parent.gameObject, ResourcePreb.SealUnlock);

			sealController.Init (spiritData, -1);
		}
	}
}

using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One recycled row of the helper list: shows the helper at the row's current order, slides in and out like
/// MissionItem, and opens the helper's leader card in the info panel on a long press.
/// </summary>
public class HelperItemController : MonoBehaviour
{
	public UILabel nameLabel;
	public UILabel lvLabel;
	public UI2DSprite spiritSprite;

	private List<OtherPlayer> helpers;
	private ScrollViewItemAdjust adjust;
	private GameObject initParent;
	private SpiritInforPanelController spiritInforPanelController;
	private bool isPress;
	private float pressStartTime;
	private float holdingTime = 1f;

	/// <summary>
	/// Rows start 800 units off to the right of their slot; Enter slides them in.
	/// </summary>
	public void Init(List<OtherPlayer> helpers)
	{
		this.helpers = helpers;
		initParent = transform.parent.gameObject;
		adjust = GetComponent<ScrollViewItemAdjust>();
		adjust.updateDelegate = ShowHelper;
		ShowHelper();
		transform.localPosition = new Vector3(800, SlotY(), 0);
	}

	private void ShowHelper()
	{
		int order = adjust.NowOrder;
		OtherPlayer helper = helpers[order];
		nameLabel.text = helper.name;
		lvLabel.text = "LV" + helper.lv.ToString();
		spiritSprite.sprite2D = null;
		// A row recycled to another helper before the picture arrives drops it.
		new DownloadFileComponent().DownloadMASprite(null, helper.leader.id, Spirit.SpriteType.Small, (Sprite r) => {
			if (adjust.NowOrder == order)
				spiritSprite.sprite2D = r;
		});
	}

	private float SlotY()
	{
		return -adjust.NowOrder * adjust.GridDistance;
	}

	public OtherPlayer GetHelper()
	{
		return helpers[adjust.NowOrder];
	}

	public void SetSpiritInforPanelController(SpiritInforPanelController spiritInforPanelController)
	{
		this.spiritInforPanelController = spiritInforPanelController;
	}

	public void ResetPos()
	{
		transform.localPosition = new Vector3(0, SlotY(), 0);
	}

	public void EnableHelperButton(bool isEnable)
	{
		GetComponent<UIButton>().isEnabled = isEnable;
	}

	public void Enter()
	{
		transform.parent = initParent.transform;
		transform.localPosition = new Vector3(800, SlotY(), 0);
		StartCoroutine(AnimationControl.Move(transform.localPosition, transform.localPosition - new Vector3(800, 0, 0), gameObject, 0.3f));
	}

	public void Enter2()
	{
		transform.parent = initParent.transform;
		transform.localPosition = new Vector3(-800, SlotY(), 0);
		StartCoroutine(AnimationControl.Move(transform.localPosition, transform.localPosition + new Vector3(800, 0, 0), gameObject, 0.3f));
	}

	public void Leave()
	{
		StartCoroutine(AnimationControl.Move(transform.localPosition, transform.localPosition + new Vector3(-800, 0, 0), gameObject, 0.3f));
	}

	/// <summary>
	/// Unlike MissionItem's, the row is kept: the helper list is built once per stage and entered again.
	/// </summary>
	public void Leave2()
	{
		StartCoroutine(AnimationControl.Move(transform.localPosition, transform.localPosition + new Vector3(800, 0, 0), gameObject, 0.3f));
	}

	/// <summary>
	/// Lifts the chosen helper to the top and stops it taking clicks until GoDown.
	/// </summary>
	public void GoUp()
	{
		GetComponent<Collider>().enabled = false;
		StartCoroutine(AnimationControl.Move(transform.localPosition, new Vector3(0, 360, 0), gameObject, 0.6f));
	}

	public void GoDown()
	{
		StartCoroutine(GoDownAnimation());
	}

	private IEnumerator GoDownAnimation()
	{
		transform.parent = initParent.transform;
		yield return StartCoroutine(AnimationControl.Move(transform.localPosition, new Vector3(0, SlotY(), 0), gameObject, 0.6f));
		GetComponent<Collider>().enabled = true;
	}

	void OnPress(bool isPress)
	{
		pressStartTime = Time.time;
		this.isPress = isPress;
	}

	void Update()
	{
		if (isPress && spiritInforPanelController != null && Time.time - pressStartTime > holdingTime)
		{
			spiritInforPanelController.Init(GetHelper().leader, false, false, false);
			isPress = false;
		}
	}
}

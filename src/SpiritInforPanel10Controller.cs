/*
 * Result panel for a ten-spirit draw. It downloads a sprite for each spirit into the matching
 * slot, shows itself once every download reports 100, and offers close or draw-again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SpiritInforPanel10Controller : MonoBehaviour
{
	public GameObject escButton;

	public GameObject invokeAgainButton;

	public System.Collections.Generic.List<UI2DSprite> spiritSprites;

	private InvokeObject invoke;

	public InvokeCore invokeCore;

	private int downloadFlag;

	public void Start()
	{
		ButtonControl.AddEventListenerComponent(this.escButton, new UIEventListener.VoidDelegate(this.OnEscButtonClick));
		ButtonControl.AddEventListenerComponent(this.invokeAgainButton, new UIEventListener.VoidDelegate(this.OnInvokeAgainButtonClick));
	}

	/// <summary>
	/// spiritSprites needs at least as many slots as there are spirits. Each sprite goes to the
	/// slot with its spirit's index.
	/// </summary>
	public void Init(InvokeObject invoke, System.Collections.Generic.List<MySpirit> spirits)
	{
		this.invoke = invoke;
		DownloadFileComponent downloadFileComponent = new DownloadFileComponent();
		this.downloadFlag = spirits.Count;
		for (int i = 0; i < spirits.Count; i++)
		{
			int index = i;
			downloadFileComponent.DownloadMASprite(null, spirits[i].id, Spirit.SpriteType.Middle, delegate(Sprite r)
			{
				this.spiritSprites[index].sprite2D = r;
			}, new UIEventListener.FloatDelegate(this.Progress));
		}
	}

	private void Progress(GameObject go, float progress)
	{
		if ((int)progress == 100)
		{
			this.downloadFlag--;
			if (this.downloadFlag == 0)
			{
				base.gameObject.SetActive(true);
			}
		}
	}

	private void OnEscButtonClick(GameObject go)
	{
		base.gameObject.SetActive(false);
	}

	private void OnInvokeAgainButtonClick(GameObject go)
	{
		base.gameObject.SetActive(false);
		// Hides the panel before asking InvokeCore to repeat the ten-draw with this entry's type
		// and id.
		this.invokeCore.MegaInvokeAgain(this.invoke.type, this.invoke.id);
	}
}

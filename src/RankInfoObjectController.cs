/*
 * Shows one rank badge at a time, plus an optional short description label, for the new-card
 * reveal.
 */
using UnityEngine;

public class RankInfoObjectController : MonoBehaviour
{
	public enum EffectType
	{
		EffectS,
		EffectAp,
		EffectA,
		EffectBp,
		EffectB,
		EffectCp,
		EffectC
	}

	public GameObject effectS;

	public GameObject effectAp;

	public GameObject effectA;

	public GameObject effectBp;

	public GameObject effectB;

	public GameObject effectCp;

	public GameObject effectC;

	public UILabel descLabel;

	public void Clear()
	{
		this.effectS.SetActive(false);
		this.effectAp.SetActive(false);
		this.effectA.SetActive(false);
		this.effectBp.SetActive(false);
		this.effectB.SetActive(false);
		this.effectCp.SetActive(false);
		this.effectC.SetActive(false);
		this.descLabel.gameObject.SetActive(false);
	}

	/// <summary>
	/// Hides everything first, so at most one badge is visible. The label takes characters 4 to 6
	/// of desc, so a non-empty desc needs at least seven characters. The label stays hidden when
	/// those characters match the one phrase compared against, or when desc is empty.
	/// </summary>
	public void ShowEffect(RankInfoObjectController.EffectType type, string desc = "")
	{
		this.Clear();
		switch (type)
		{
		case RankInfoObjectController.EffectType.EffectS:
			this.effectS.SetActive(true);
			break;
		case RankInfoObjectController.EffectType.EffectAp:
			this.effectAp.SetActive(true);
			break;
		case RankInfoObjectController.EffectType.EffectA:
			this.effectA.SetActive(true);
			break;
		case RankInfoObjectController.EffectType.EffectBp:
			this.effectBp.SetActive(true);
			break;
		case RankInfoObjectController.EffectType.EffectB:
			this.effectB.SetActive(true);
			break;
		case RankInfoObjectController.EffectType.EffectCp:
			this.effectCp.SetActive(true);
			break;
		case RankInfoObjectController.EffectType.EffectC:
			this.effectC.SetActive(true);
			break;
		}
		if (desc != string.Empty)
		{
			this.descLabel.text = desc.Substring(4, 3);
			if (this.descLabel.text != "難成材")
			{
				this.descLabel.gameObject.SetActive(true);
			}
		}
	}
}

/*
 * Fires IsBlow on both animators at once, so the two animations start together.
 */
using UnityEngine;

public class BrainStoneController : MonoBehaviour {

	public Animator m_crackerAni;
	public Animator m_stoneAni;

	public void ShowBlow () {
		m_crackerAni.SetTrigger ("IsBlow");
		m_stoneAni.SetTrigger ("IsBlow");
	}
}

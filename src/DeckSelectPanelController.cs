using UnityEngine;
using System.Collections;

/// <summary>
/// The deck step of the stage panel: slides in from the right when a helper is chosen and back out on return.
/// </summary>
public class DeckSelectPanelController : MonoBehaviour {

	public void Enter() {
		gameObject.SetActive(true);
		transform.localPosition = new Vector3(800, transform.localPosition.y, 0);
		StartCoroutine(AnimationControl.Move(transform.localPosition, new Vector3(0, transform.localPosition.y, 0), gameObject, 0.4f));
	}

	public void Leave() {
		StartCoroutine(LeaveAnimation());
	}

	private IEnumerator LeaveAnimation() {
		yield return StartCoroutine(AnimationControl.Move(transform.localPosition, new Vector3(800, transform.localPosition.y, 0), gameObject, 0.4f));
		gameObject.SetActive(false);
	}
}

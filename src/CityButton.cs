using UnityEngine;
using System.Collections;

/// <summary>
/// A city on the world map: a click (or a direct OnClick call) opens that city's scene.
/// </summary>
public class CityButton : MonoBehaviour {
	public int id;

	public void OnClick() {
		GlobalObjects.nowCityId = id;
		StartCoroutine(EnterCityAnimation());
	}

	private IEnumerator EnterCityAnimation() {
		yield return new WaitForSeconds(TransitionMaskController.TransitionStart(false));
		CommonObjectsController.LoadScene("QuestsCity");
	}
}

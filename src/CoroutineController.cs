/*
 * Lazily creates one GameObject that carries this component and survives scene loads, so plain C#
 * classes can start coroutines on it.
 */
using UnityEngine;
using System.Collections;

public class CoroutineController : MonoBehaviour
{
	/// <summary>
	/// Holds the host object, not the component, so GetInstance looks the component up on every
	/// call.
	/// </summary>
	private static GameObject coroutineController = null;
	public static CoroutineController GetInstance()
	{
		if(coroutineController == null)
		{
			coroutineController = new GameObject("CoroutineController");
			coroutineController.AddComponent<CoroutineController>();
			GameObject.DontDestroyOnLoad(coroutineController);
			return coroutineController.GetComponent<CoroutineController>();
		}
		return coroutineController.GetComponent<CoroutineController>();
	}

	public void MAStartCoroutine(IEnumerator coroutine)
	{
		StartCoroutine(coroutine);
	}
}

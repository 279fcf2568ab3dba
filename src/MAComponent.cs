/*
 * Hands out shared audio controllers and forwards dialog requests to the dialog manager. Both
 * audio controllers are cached in static fields, so every component instance returns the same
 * objects, created lazily from the prefabs and kept across scene loads.
 */
using UnityEngine;

public class MAComponent : MonoBehaviour {
	
	public GameObject dialogPrefab;
	public GameObject audioControllerPrefab;
	public GameObject newAudioControllerPrefab;
	/// <summary>
	/// Static, so one controller is shared by all instances; Unity's null check also makes it be
	/// recreated after its object is destroyed.
	/// </summary>
	private static AudioController audioController;
	private static NewAudioController newAudioController;

	public AudioController GetAudioController ()
	{
		if (audioController == null)
		{
			// Requires the prefab to carry an AudioController component.
			audioController = ((GameObject) Instantiate(audioControllerPrefab)).GetComponent <AudioController>();
			audioController.gameObject.name = audioControllerPrefab.name;
			DontDestroyOnLoad (audioController.gameObject);
		}
		return audioController;
	}

	public NewAudioController GetNewAudioController ()
	{
		if(newAudioController == null)
		{
			// An existing object tagged Audio is reused before any prefab is instantiated.
			GameObject audioControllerObj = GameObject.FindGameObjectWithTag("Audio");
			if(audioControllerObj != null)
			{
				newAudioController = audioControllerObj.GetComponent<NewAudioController>();
			}
		}
		if (newAudioController == null)
		{
			newAudioController = ((GameObject) Instantiate(newAudioControllerPrefab)).GetComponent <NewAudioController> ();
			newAudioController.gameObject.name = newAudioControllerPrefab.name;
			DontDestroyOnLoad (newAudioController.gameObject);
		}
		return newAudioController;
	}
	
	public void ShowAlertDialog(string title, string message, string positiveMessage, DialogControl.DialogDelegate positiveCallback = null)
	{
		DialogManager.Instance.ShowAlertDialog (title, message, positiveMessage, positiveCallback);
	}

	public void ShowConfirmDialog(string title, string message, string positiveMessage, string negativeMessage, DialogControl.DialogDelegate positiveCallback = null, DialogControl.DialogDelegate negativeCallback = null)
	{
		DialogManager.Instance.ShowConfirmDialog (title, message, positiveMessage, negativeMessage, positiveCallback, negativeCallback, false);
	}
}

/*
 * Opens a Flurry session at start, ends it on pause and reopens it on resume.
 */
using UnityEngine;

public class FlurryController : MonoBehaviour {
	public static FlurryController instance;

	private readonly string FLURRY_API =  "YOUR_FLURRY_API_KEY";
	
	void Awake () 
	{
		// Any later copy is destroyed at once, so sessions are driven only by the first instance.
		if(instance)
		{
			DestroyImmediate (gameObject);
		}
		else
		{
			DontDestroyOnLoad(gameObject);
			instance = this;
		}
	}
	
	// Use this for initialization
	void Start () 
	{
		FlurryAgent.Instance.onStartSession (FLURRY_API);
	}

	void OnApplicationPause (bool pauseStatus)
	{
		if(pauseStatus)
		{
			FlurryAgent.Instance.onEndSession ();
		}
		else
		{
			FlurryAgent.Instance.onStartSession (FLURRY_API);
		}
	}
}

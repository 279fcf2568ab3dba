/*
 * Sends analytics events and user profile updates to Mixpanel over HTTP. Each call builds a JSON
 * payload, Base64-encodes its UTF-8 text into a form field named data, and starts SendData as a
 * coroutine on the shared coroutine controller. A hidden persistent object is created on first use
 * only to satisfy the instance check.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using SimpleJSON;

public class MixpanelController : MonoBehaviour {
	
	private static bool isDispose;
	
	private static string TOKEN = "YOUR_MIXPANEL_TOKEN";
	private static MixpanelController mixpanelInstance;

	private static MixpanelController MixpanelInstance
	{
		get
		{
			if (mixpanelInstance == null)
			{
				GameObject go = new GameObject ("Mixpanel");
				
				if (go != null)
				{
					mixpanelInstance = go.AddComponent<MixpanelController>();
					
					if (mixpanelInstance != null)
					{
						DontDestroyOnLoad (go);
					}
				}
			}
			return mixpanelInstance;
		}
	}

	public static void TrackEvent(string eventName, EventProperties properties)
	{
		if (MixpanelInstance != null)
		{
			UTF8Encoding encoding = new UTF8Encoding();
			string query = "http://api.mixpanel.com/track/";

			string distinctID = string.Empty;
			// A stored user ID above zero becomes the distinct ID; otherwise the saved uuid is
			// used, so userID 0 falls back to uuid.
			int userID = PlayerPrefs.GetInt ("userID", 0);
			if (userID > 0)
			{
				distinctID = userID.ToString ();
			}
			else
			{
				distinctID = PlayerPrefs.GetString ("uuid", string.Empty);
			}
			
			JSONClass eventInfo = new JSONClass ();
			eventInfo ["event"] = eventName;
			eventInfo ["properties"] ["token"] = TOKEN;
			eventInfo ["properties"] ["distinct_id"] = distinctID;

			// Caller properties are written after token and distinct_id, so a key named token or
			// distinct_id overwrites them.
			foreach (KeyValuePair<string, string> pair in properties.GetProperties())
			{
				eventInfo ["properties"] [pair.Key] = pair.Value;
			}

			WWWForm wwwForm = new WWWForm ();
			LogUtil.Info ("TrackEvent: " + eventInfo.ToString ());
			wwwForm.AddField ("data", System.Convert.ToBase64String(encoding.GetBytes (eventInfo.ToString ())));
			
			CoroutineController.GetInstance ().StartCoroutine (SendData (query, wwwForm));
		}
	}
	
	public static void StoreUserProfiles(string distinctID, MixpanelOperation operation = null)
	{
		if (MixpanelInstance != null)
		{
			UTF8Encoding encoding = new UTF8Encoding();
			string query = "http://api.mixpanel.com/engage/";

			JSONClass profileInfo = new JSONClass ();
			profileInfo ["$token"] = TOKEN;

			profileInfo ["$distinct_id"] = distinctID;
			
			if(operation != null)
			{
				// The operation key, such as $set, holds the operation data as a sibling of $token
				// and $distinct_id.
				profileInfo [operation.GetOperationKey ()] = operation.GetOperationData();
			}

			WWWForm wwwForm = new WWWForm ();
			LogUtil.Info ("StoreUserProfiles: " + profileInfo.ToString ());
			wwwForm.AddField ("data", System.Convert.ToBase64String (encoding.GetBytes (profileInfo.ToString ())));
			
			CoroutineController.GetInstance ().StartCoroutine (SendData (query, wwwForm));
		}
	}

	
	private static IEnumerator SendData(string url, WWWForm wwwForm)
	{
		WWW www = new WWW (url, wwwForm);
		yield return www;
		
		// Logging is skipped when isDispose is set; the response or error is only logged, never
		// returned.
		if(!isDispose)
		{
			if(www.error == null)
			{
				LogUtil.Info (www.text);
			}
			else
			{
				LogUtil.Info (www.error);
			}
		}
	}
}

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The Analytics Manager
/// </summary>
/// <Description>
/// The AnalyticsManager is responsible for calling the appropriate functions to send analytic data.
/// This allows us to abstract the implementation away making for easier switching and better control moving forward.
/// </Description>
public class AnalyticsManager : MonoBehaviour {
	//General
	private static AnalyticsManager analyticsManagerInstance;
	
	//boolean flags
	private static bool isGAEnable = true;
	private static bool isFlurryEnable = true;
	private static bool isAWSEnable = true;
	/// <summary>
	/// These two are public, so other code can switch them at run time. The others are fixed here.
	/// </summary>
	public static bool isAppsFlyerEnable = true;
	public static bool isMixpanelEnable = true; // Because active feature is not enough, so we just TrackEvent but not StoreUserProfiles for now. Besides, if user is bad-mode, character data may be overlap incorrectly, we don't sure boss character or good mode character cover original which character data.
	
	/// <summary>
	/// Creates its own persistent GameObject on first use, so TrackEvent works without placing the
	/// component in a scene.
	/// </summary>
	private static AnalyticsManager AnalyticsManagerInstance
	{
		get
		{
			if (analyticsManagerInstance == null)
			{
				GameObject go = new GameObject ("AnalyticsManager");
				
				if (go != null)
				{
					analyticsManagerInstance = go.AddComponent<AnalyticsManager>();
					
					if (analyticsManagerInstance != null)
					{
						DontDestroyOnLoad (go);
					}
				}
			}
			return analyticsManagerInstance;
		}
	}
	
	/// <summary>
	/// Tracks an event name and the relevant properties to all services
	/// </summary>
	/// <param name="eventName">
	/// A <see cref="System.String"/>
	/// </param>
	/// <param name="properties">
	/// A <see cref="EventProperties"/>
	/// </param>
	public static void TrackEvent(string eventName, EventProperties properties)
	{
		//make sure the AnalyticsManager is instantiated
		if (AnalyticsManagerInstance != null)
		{
			//make sure gaInstance most defined and we are set to enabled
			if (isGAEnable)
			{
				// properties must not be null, since every enabled branch reads it. Google
				// Analytics gets one event per property, so an event with no properties sends
				// nothing there.
				if (GoogleAnalytics.instance != null)
				{
					foreach (KeyValuePair<string, string> pair in properties.GetProperties())
					{
						GoogleAnalytics.instance.LogEvent (eventName, pair.Key, pair.Value, -9999999);
					}
				}
			}
			
		//make sure FlurryAgent is defined and we are set to enabled
		if (isFlurryEnable)
		{
			if (FlurryAgent.Instance != null)
			{
                    // Flurry and AppsFlyer receive the caller's dictionary object itself.
                    FlurryAgent.Instance.logEvent(eventName, properties.GetProperties());
                }
            }
		
		// Until AWSAnalyticsController has started, the event is built but RecordEvent drops it.
		if(isAWSEnable)
		{					
			Amazon.MobileAnalytics.MobileAnalyticsManager.CustomEvent customEvent = new Amazon.MobileAnalytics.MobileAnalyticsManager.CustomEvent(eventName);
			
			foreach (KeyValuePair<string, string> pair in properties.GetProperties())
			{
				customEvent.AddAttribute(pair.Key, pair.Value);
			}
			
			AWSAnalyticsController.RecordEvent(customEvent);
		}

		// need to add USER_NEW event attribute, we don't to know whether new user or old user is login in the analytic of AppsFlyer,
		// but we need to know which UUID is user register 
		// Because to distinct user login in analytic of AppsFlyer, can't just AddShiftToDevice, but need
		// to chang USER_NEW event to TrackEvent with UUID attribute. Then we can compile loyalty user
		if (isAppsFlyerEnable) 
		{
			AppsFlyer.trackRichEvent(eventName, properties.GetProperties());
		}

		if (isMixpanelEnable)
		{
			// track into Mixpanel without store UUID profiles
			MixpanelController.TrackEvent(eventName, properties);
		}
		}
	}
}

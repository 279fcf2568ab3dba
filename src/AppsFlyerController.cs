using UnityEngine;

public class AppsFlyerController : MonoBehaviour {

	// Use this for initialization
	void Start () 
	{
		LogUtil.Info ("setAppsFlyerKey");
		AppsFlyer.setAppsFlyerKey("YOUR_APPSFLYER_DEV_KEY");
		AppsFlyer.setAppID ("YOUR_APP_ID");
		// Currency code for revenue values reported through AppsFlyer.
		AppsFlyer.setCurrencyCode ("TWD");
		
		LogUtil.Info ("loadConversionData");
		//This peace also needed for iOS Deferred Deep linking, do not remove!
		AppsFlyer.loadConversionData("AppsFlyerTrackerCallbacks", "didReceiveConversionData");

		// Launch is tracked only after the key, app ID and conversion callback are set.
		AppsFlyer.trackAppLaunch();
	}
}

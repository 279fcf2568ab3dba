// Stand-in for the AppsFlyer Unity plugin (install and event attribution): records what it is given.
using System.Collections.Generic;

public class AppsFlyer
{
	// Recorded settings ("key", "appId", "currency", "customerUserId", "conversionData" -> value) and events.
	public static readonly Dictionary<string, string> Settings = new Dictionary<string, string>();
	public static readonly List<KeyValuePair<string, Dictionary<string, string>>> Events = new List<KeyValuePair<string, Dictionary<string, string>>>();
	public static int AppLaunches;

	public static void setAppsFlyerKey(string key) { Settings["key"] = key; }
	public static void setAppID(string appleAppId) { Settings["appId"] = appleAppId; }
	public static void setCurrencyCode(string currencyCode) { Settings["currency"] = currencyCode; }
	public static void setCustomerUserID(string customerUserID) { Settings["customerUserId"] = customerUserID; }
	public static void loadConversionData(string callbackObject, string callbackMethod) { Settings["conversionData"] = callbackObject + "." + callbackMethod; }
	/// <summary>
	/// This stub only counts the calls, whereas the AppsFlyer plugin reports the launch to its
	/// service.
	/// </summary>
	public static void trackAppLaunch() { AppLaunches++; }
	public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
	{
		Events.Add(new KeyValuePair<string, Dictionary<string, string>>(eventName, new Dictionary<string, string>(eventValues ?? new Dictionary<string, string>())));
	}
}

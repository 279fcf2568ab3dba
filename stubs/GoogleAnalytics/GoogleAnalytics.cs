// Stand-in for the Google Analytics plugin (GAv3-style LogEvent on a GoogleAnalytics instance): records the events.
// The instance is never null, as callers such as MissionEndAPI use it without a check.
using System.Collections.Generic;

public class GoogleAnalytics
{
	public static GoogleAnalytics instance = new GoogleAnalytics();
	// Each event as "category|action|label|value".
	public static readonly List<string> Events = new List<string>();

	public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
	{
		Events.Add(eventCategory + "|" + eventAction + "|" + eventLabel + "|" + value);
	}
}

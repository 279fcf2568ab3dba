// Stand-in for the Flurry Analytics Android wrapper (FlurryAgent): records sessions and events instead of sending.
using System.Collections.Generic;

public class FlurryAgent
{
	public static readonly FlurryAgent Instance = new FlurryAgent();
	// Recorded: "start <apiKey>" / "end", and each event with a copy of its parameters.
	public static readonly List<string> Sessions = new List<string>();
	public static readonly List<KeyValuePair<string, Dictionary<string, string>>> Events = new List<KeyValuePair<string, Dictionary<string, string>>>();

	public void onStartSession(string apiKey) { Sessions.Add("start " + apiKey); }
	public void onEndSession() { Sessions.Add("end"); }
	public void logEvent(string eventId, Dictionary<string, string> parameters)
	{
		Events.Add(new KeyValuePair<string, Dictionary<string, string>>(eventId, new Dictionary<string, string>(parameters ?? new Dictionary<string, string>())));
	}
}

// Stand-in for the Everyplay SDK (gameplay video recording, 1.x): no video is made; the recording flag, the
// metadata and the sharing requests are kept so a test can look at them.
using System.Collections.Generic;

public static class Everyplay
{
	public static readonly Dictionary<string, object> Metadata = new Dictionary<string, object>();
	public static int SharingModalShown;
	static bool recording;

	public static bool IsRecordingSupported() { return true; }
	public static bool IsRecording() { return recording; }
	public static void StartRecording() { recording = true; }
	public static void StopRecording() { recording = false; }
	public static void SetMetadata(string key, object val) { Metadata[key] = val; }
	public static void ShowSharingModal() { SharingModalShown++; }

	public static EveryplayLegacy SharedInstance { get { return new EveryplayLegacy(); } }
}

public class EveryplayLegacy
{
	public bool IsRecording() { return Everyplay.IsRecording(); }
	public void StopRecording() { Everyplay.StopRecording(); }
}

/// <summary>
/// The app's bundle version, shown as "版本" and sent on login and with feedback.
/// </summary>
public static class CurrentBundleVersion
{
	public static readonly string version = "1.0.0";
}

// Stand-in for the KKPushNotification push plugin (device registration with the push service): Register records
// the sender id and, as a device would, reports success at once with a token made from the sender id.
using System;
using System.Collections.Generic;

namespace KKPushNotification
{
	public static class PushNotification
	{
		public static readonly List<string> Registered = new List<string>();

		public static void Register(string senderId)
		{
			Registered.Add(senderId);
			KKPushNotificationEventManager.RegisterSucceeded("push-token-" + senderId);
		}
	}
}

public class KKPushNotificationEventManager
{
	public static event Action<string> registerSuccessEvent;
	public static event Action<string> registerFailedEvent;

	internal static void RegisterSucceeded(string token) { if (registerSuccessEvent != null) registerSuccessEvent(token); }
}

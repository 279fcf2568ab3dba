// Stand-in for the KKPushNotification push plugin (device registration with the push service): Register records
// the sender id and, as a device would, reports success a frame later (a message to the plugin's event manager object)
// with a token made from the sender id.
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
			new UnityEngine.GameObject("KKPushNotificationEventManager").AddComponent<KKPushNotificationEventManager>().token = "push-token-" + senderId;
		}
	}
}

public class KKPushNotificationEventManager : UnityEngine.MonoBehaviour
{
	public static event Action<string> registerSuccessEvent;
	public static event Action<string> registerFailedEvent;

	internal string token;

	void Start()
	{
		if (registerSuccessEvent != null) registerSuccessEvent(token);
		Destroy(gameObject);
	}
}

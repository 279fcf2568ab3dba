// Stand-in for the AWS Mobile SDK for Unity 2.x (Core, Cognito credentials, Mobile Analytics, SNS): nothing is sent
// anywhere. Analytics events and session calls are recorded; the SNS client keeps endpoints and subscriptions in
// memory and, as the service answers over the network, calls its callback on a later frame.
using System;
using System.Collections.Generic;
using Amazon.Runtime;
using Amazon.SimpleNotificationService.Model;

namespace Amazon
{
	public class RegionEndpoint { public static readonly RegionEndpoint USEast1 = new RegionEndpoint(); }
}

namespace Amazon.Runtime
{
	public abstract class AWSCredentials { }
	public class AsyncOptions { }

	public class AmazonServiceResult<TRequest, TResponse>
	{
		public AmazonServiceResult(TResponse response, Exception exception) { Response = response; Exception = exception; }
		public TResponse Response { get; private set; }
		public Exception Exception { get; private set; }
	}

	public delegate void AmazonServiceCallback<TRequest, TResponse>(AmazonServiceResult<TRequest, TResponse> responseObject);
}

namespace Amazon.CognitoIdentity
{
	/// <summary>
	/// The pool id and region are ignored here, so no credentials are ever fetched, whereas the
	/// SDK's Cognito credentials obtain an identity and keys from Cognito.
	/// </summary>
	public class CognitoAWSCredentials : AWSCredentials { public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region) { } }
}

namespace Amazon.MobileAnalytics.MobileAnalyticsManager
{
	public class CustomEvent
	{
		public CustomEvent(string eventType) { EventType = eventType; }
		public string EventType { get; private set; }
		public readonly Dictionary<string, string> Attributes = new Dictionary<string, string>();
		public void AddAttribute(string attributeName, string attributeValue) { Attributes[attributeName] = attributeValue; }
	}

	public class MobileAnalyticsManager
	{
		// Recorded for tests: every event, and the session calls ("Pause", "Resume") in order.
		public static readonly List<CustomEvent> RecordedEvents = new List<CustomEvent>();
		public static readonly List<string> SessionCalls = new List<string>();
		static readonly Dictionary<string, MobileAnalyticsManager> instances = new Dictionary<string, MobileAnalyticsManager>();

		public static MobileAnalyticsManager GetOrCreateInstance(AWSCredentials credential, RegionEndpoint regionEndpoint, string appId)
		{
			MobileAnalyticsManager m;
			if (!instances.TryGetValue(appId, out m)) instances[appId] = m = new MobileAnalyticsManager();
			return m;
		}

		/// <summary>
		/// Events are only added to RecordedEvents; the SDK queues them and submits them to Mobile
		/// Analytics.
		/// </summary>
		public void RecordEvent(CustomEvent customEvent) { RecordedEvents.Add(customEvent); }
		public void PauseSession() { SessionCalls.Add("Pause"); }
		public void ResumeSession() { SessionCalls.Add("Resume"); }
	}
}

namespace Amazon.SimpleNotificationService.Model
{
	public class CreatePlatformEndpointRequest
	{
		public string CustomUserData { get; set; }
		public string PlatformApplicationArn { get; set; }
		public string Token { get; set; }
	}
	public class CreatePlatformEndpointResponse { public string EndpointArn { get; set; } }
	public class GetEndpointAttributesRequest { public string EndpointArn { get; set; } }
	public class GetEndpointAttributesResponse { public Dictionary<string, string> Attributes { get; set; } }
	public class SetEndpointAttributesRequest
	{
		public string EndpointArn { get; set; }
		public Dictionary<string, string> Attributes { get; set; }
	}
	public class SetEndpointAttributesResponse { }
	public class SubscribeRequest
	{
		public string Endpoint { get; set; }
		public string Protocol { get; set; }
		public string TopicArn { get; set; }
	}
	public class SubscribeResponse { }
}

namespace Amazon.SimpleNotificationService
{
	public interface IAmazonSimpleNotificationService
	{
		void CreatePlatformEndpointAsync(CreatePlatformEndpointRequest request, AmazonServiceCallback<CreatePlatformEndpointRequest, CreatePlatformEndpointResponse> callback, AsyncOptions options = null);
		void GetEndpointAttributesAsync(GetEndpointAttributesRequest request, AmazonServiceCallback<GetEndpointAttributesRequest, GetEndpointAttributesResponse> callback, AsyncOptions options = null);
		void SetEndpointAttributesAsync(SetEndpointAttributesRequest request, AmazonServiceCallback<SetEndpointAttributesRequest, SetEndpointAttributesResponse> callback, AsyncOptions options = null);
		void SubscribeAsync(SubscribeRequest request, AmazonServiceCallback<SubscribeRequest, SubscribeResponse> callback, AsyncOptions options = null);
	}

	public class AmazonSimpleNotificationServiceClient : IAmazonSimpleNotificationService
	{
		// Shared by all clients, as the service would be: endpoint attributes by ARN, and subscriptions as "topicArn endpointArn".
		static readonly Dictionary<string, Dictionary<string, string>> Endpoints = new Dictionary<string, Dictionary<string, string>>();
		public static readonly List<string> Subscriptions = new List<string>();

		public AmazonSimpleNotificationServiceClient(AWSCredentials credentials, RegionEndpoint region) { }

		static void Answer<TReq, TResp>(AmazonServiceCallback<TReq, TResp> callback, Func<TResp> work)
		{
			var answer = new UnityEngine.GameObject("AmazonSNSAnswer").AddComponent<AmazonSNSAnswer>();
			UnityEngine.Object.DontDestroyOnLoad(answer.gameObject);
			answer.answer = () =>
			{
				TResp response = default(TResp);
				Exception error = null;
				try { response = work(); }
				catch (Exception e) { error = e; }
				if (callback != null) callback(new AmazonServiceResult<TReq, TResp>(response, error));
			};
		}

		static Dictionary<string, string> Endpoint(string arn)
		{
			Dictionary<string, string> attributes;
			// A missing endpoint fails with an InvalidOperationException carrying the NotFound
			// message, where the SDK raises its NotFoundException.
			if (arn == null || !Endpoints.TryGetValue(arn, out attributes)) throw new InvalidOperationException("NotFound: Endpoint does not exist");
			return attributes;
		}

		// The endpoint ARN is made from the application ARN and the device token.
		public void CreatePlatformEndpointAsync(CreatePlatformEndpointRequest request, AmazonServiceCallback<CreatePlatformEndpointRequest, CreatePlatformEndpointResponse> callback, AsyncOptions options = null)
		{
			Answer(callback, () =>
			{
				if (string.IsNullOrEmpty(request.Token)) throw new ArgumentException("InvalidParameter: Token is required");
				// Example: app ARN "…:app/GCM/x" with token "t" gives "…:endpoint/GCM/x/t". SNS
				// gives each endpoint a generated id instead, and here a repeat call simply
				// overwrites the attributes.
				string arn = request.PlatformApplicationArn.Replace(":app/", ":endpoint/") + "/" + request.Token;
				var attributes = new Dictionary<string, string> { { "Enabled", "true" }, { "Token", request.Token } };
				if (request.CustomUserData != null) attributes["CustomUserData"] = request.CustomUserData;
				Endpoints[arn] = attributes;
				return new CreatePlatformEndpointResponse { EndpointArn = arn };
			});
		}

		public void GetEndpointAttributesAsync(GetEndpointAttributesRequest request, AmazonServiceCallback<GetEndpointAttributesRequest, GetEndpointAttributesResponse> callback, AsyncOptions options = null)
		{
			Answer(callback, () => new GetEndpointAttributesResponse { Attributes = new Dictionary<string, string>(Endpoint(request.EndpointArn)) });
		}

		public void SetEndpointAttributesAsync(SetEndpointAttributesRequest request, AmazonServiceCallback<SetEndpointAttributesRequest, SetEndpointAttributesResponse> callback, AsyncOptions options = null)
		{
			Answer(callback, () =>
			{
				Dictionary<string, string> attributes = Endpoint(request.EndpointArn);
				foreach (KeyValuePair<string, string> pair in request.Attributes) attributes[pair.Key] = pair.Value;
				return new SetEndpointAttributesResponse();
			});
		}

		public void SubscribeAsync(SubscribeRequest request, AmazonServiceCallback<SubscribeRequest, SubscribeResponse> callback, AsyncOptions options = null)
		{
			Answer(callback, () =>
			{
				// The protocol is ignored and the topic is not checked. A repeat subscription adds
				// a second entry, whereas SNS returns the existing subscription.
				Endpoint(request.Endpoint);
				Subscriptions.Add(request.TopicArn + " " + request.Endpoint);
				return new SubscribeResponse();
			});
		}
	}
}

// The service's answer: delivered when the next frame starts this behaviour.
public class AmazonSNSAnswer : UnityEngine.MonoBehaviour
{
	internal Action answer;

	void Start()
	{
		answer();
		Destroy(gameObject);
	}
}

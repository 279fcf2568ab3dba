using UnityEngine;
using Amazon;
using Amazon.Runtime;
using Amazon.CognitoIdentity;
using Amazon.MobileAnalytics;
using Amazon.MobileAnalytics.MobileAnalyticsManager;
using System.Collections.Generic;
using Amazon.SimpleNotificationService;
using Amazon.SimpleNotificationService.Model;
using SimpleJSON;
using System.Collections;

/// <summary>
/// Persistent singleton that owns the Cognito credentials, the SNS client and the Mobile Analytics
/// session. All state is static, so the static helpers work without a reference to the component.
/// </summary>
public class AWSAnalyticsController : MonoBehaviour {

	// interface object
	private static MobileAnalyticsManager analyticsManager;
	private static CognitoAWSCredentials cognitoProvider;
	
	// Cognito
	private static string identityPoolId = "us-east-1:00000000-0000-0000-0000-000000000000";
	
	//in real-life app, these should be fetched from a server call but are hardcoded here for simplicity
	private static string AndroidPlatformApplicationArn = "arn:aws:sns:us-east-1:000000000000:app/GCM/qs-android";
	private static string iOSPlatformApplicationArn = "arn:aws:sns:us-east-1:000000000000:app/APNS/qs-ios";

	// SNS
	private static string AndroidTopicArn = "arn:aws:sns:us-east-1:000000000000:qs-android-all";
	private static string iOSTopicArn = "arn:aws:sns:us-east-1:000000000000:qs-ios-all";
	
	private static string GoogleConsoleProjectId = "YOUR_GOOGLE_PROJECT_ID";

	// Your App ID of AWS Mobile Analytics
	private static string MobileAnalyticsAppID = "YOUR_MOBILE_ANALYTICS_APP_ID";

	// member variable
	private static string _endpointArn;
	private static RegionEndpoint _cognitoRegion = RegionEndpoint.USEast1;
	private static RegionEndpoint _snsRegion = RegionEndpoint.USEast1;
	private static AWSCredentials _credentials;
	
	/// <summary>
	/// Created on first access and then reused, so every SNS call in this class shares one
	/// credentials object.
	/// </summary>
	private static AWSCredentials Credentials
	{
		get
		{
			if(_credentials == null)
			{
				_credentials = new CognitoAWSCredentials(identityPoolId, _cognitoRegion);
			}
			
			return _credentials;
		}
	}
	
	private static IAmazonSimpleNotificationService _snsClient;
	
	/// <summary>
	/// Built lazily from Credentials in _snsRegion, so the first SNS call creates both.
	/// </summary>
	private static IAmazonSimpleNotificationService SnsClient
	{
		get
		{
			if (_snsClient == null)
			{
				_snsClient = new AmazonSimpleNotificationServiceClient(Credentials, _snsRegion);
			}
			
			return _snsClient;
		}
	}

	private static AWSAnalyticsController instance = null;

	/// <summary> 
	/// Awake is called when the script instance is being loaded.
	/// </summary>
	void Awake() 
	{
		// A second copy, such as one from a reloaded scene, removes its whole GameObject. Only the
		// first instance keeps running and gets focus events.
		if(instance)
		{
			DestroyImmediate(this.gameObject);
		}
		else
		{
			// name the GameObject
			gameObject.name = this.GetType().ToString();
			
			// don't destroy on load
			DontDestroyOnLoad(this.gameObject);
			
			// this is instance
			instance = this;
		}
	}
	
	/// <summary>
	/// Start is called just before any of the Update methods is called the first time.
	/// </summary>
	void Start()
	{
		// AWS Cognito authentication
		cognitoProvider = new CognitoAWSCredentials(identityPoolId, RegionEndpoint.USEast1);
		
		// Create MobileAnalyticsManager instance
		analyticsManager = MobileAnalyticsManager.GetOrCreateInstance(cognitoProvider, RegionEndpoint.USEast1, MobileAnalyticsAppID);
	}
	
	/// <summary>
	/// Ons the application focus.
	/// </summary>
	/// <param name="focus">If set to <c>true</c> focus.</param>
	void OnApplicationFocus(bool focus) 
	{
		// Focus events can arrive before Start has created the manager; until then they are
		// ignored.
		if(analyticsManager != null)
		{
			if(focus)
			{
				// Resume on focus gain and pause on focus loss, so the session follows whether the
				// app is in front.
				analyticsManager.ResumeSession();
			}
			else
			{
				analyticsManager.PauseSession();
			}
		}
	}

	/// <summary>
	/// Register the device with SNS and save the endpoint to PlayerPreference
	/// </summary>
	public static void RegisterDevice() 
	{
	    LogUtil.Info("in RegisterDevice");
		string uuid = PlayerPrefs.GetString ("uuid", string.Empty);
		int userID = PlayerPrefs.GetInt ("userID", -1);
		// With no project id set, registration is skipped entirely.
		if(string.IsNullOrEmpty (GoogleConsoleProjectId))
		{
			return;
		}

		// device just created EndpointArn and don't have this value
		_endpointArn = PlayerPrefs.GetString("endpointArn", null);

		bool updateNeeded = false;
		bool createNeeded = string.IsNullOrEmpty(_endpointArn);
				
		LogUtil.Info("createNeeded: " + createNeeded.ToString());
		LogUtil.Info("endpointArn: " + _endpointArn);

		// CustomUserData is only the inner object, e.g. {"uuid":"...","user_id":"-1"} for a player
		// with no saved userID, since the default is -1.
		JSONClass userData = new JSONClass ();
		userData["userData"]["uuid"] = uuid;
		userData["userData"]["user_id"] = userID.ToString ();

		if(createNeeded) 
		{
			// The callback runs after the request completes. It saves the ARN to PlayerPrefs so
			// later launches take the attribute-check path instead.
			SnsClient.CreatePlatformEndpointAsync(new CreatePlatformEndpointRequest() 
                                                     	{ 
				                                            CustomUserData = userData["userData"].ToString (),
															Token = GlobalObjects.psnToken,
															PlatformApplicationArn = AndroidPlatformApplicationArn
				                                        },
                                                     delegate(AmazonServiceResult<CreatePlatformEndpointRequest, CreatePlatformEndpointResponse> createResultObject) {
				
															// The attribute check below still runs from this
															// callback whether or not creation succeeded.
															if(createResultObject.Exception == null) {
																CreatePlatformEndpointResponse response = createResultObject.Response;
																_endpointArn = response.EndpointArn;
																PlayerPrefs.SetString("endpointArn", _endpointArn);
																LogUtil.Info("create endpoint arn: " + _endpointArn);
																
																// register to Web Server (psnToken)
																
																CoroutineController.GetInstance ().StartCoroutine (UserRegPsn (_endpointArn)); 
															}
															
															// After created and create topic and subscribe
															GetEndpointAttributesAsync (createNeeded, updateNeeded);
				
														return;
			                                         }, null);
			
				// This runs after the request is issued. The callback captures the variable
				// itself, so when it runs later it passes false.
				createNeeded = false;
		}
		else 
		{
			// An endpoint is already stored, so its attributes are verified instead of creating a
			// new one.
			GetEndpointAttributesAsync (createNeeded, updateNeeded);
		}
	}

	/// <summary>
	/// Sets the endpoint attributes async.
	/// </summary>
	private static void SetEndpointAttributesAsync()
	{
		string uuid = PlayerPrefs.GetString ("uuid", string.Empty);
		int userID = PlayerPrefs.GetInt ("userID", -1);
		
		JSONClass userData = new JSONClass ();
		userData["userData"]["uuid"] = uuid;
		userData["userData"]["user_id"] = userID.ToString ();
		
		// Always sends the current push token, Enabled=true and the user data, replacing what SNS
		// holds.
		var request = new SetEndpointAttributesRequest();
		Dictionary<string,string> attr = new Dictionary<string, string>();
		attr["Token"] = GlobalObjects.psnToken;
		attr["Enabled"] = "true";
		attr["CustomUserData"] = userData["userData"].ToString();
		request.EndpointArn = _endpointArn;
		request.Attributes = attr;
		
		// Subscribing happens from this callback, so it follows the attributes request whatever
		// that request's result.
		SnsClient.SetEndpointAttributesAsync(request, (result) => {
			LogUtil.Info("SetEndpointAttributes complete");
			// after set endpoint attribute the register process is finish
			// subscribe to Topic, means push knows every devices which one is ios or android type
			// like subscribing a magzine
			SubscribeTopic();
		}, null);
	}
	
	/// <summary>
	/// Gets the endpoint attributes async.
	/// </summary>
	private static void GetEndpointAttributesAsync(bool createNeeded, bool updateNeeded)
	{
		string uuid = PlayerPrefs.GetString ("uuid", string.Empty);
		int userID = PlayerPrefs.GetInt ("userID", -1);

		var endpointRequest = new GetEndpointAttributesRequest();
		endpointRequest.EndpointArn = _endpointArn;
		
		SnsClient.GetEndpointAttributesAsync(endpointRequest, 
		                                  delegate(AmazonServiceResult<GetEndpointAttributesRequest, GetEndpointAttributesResponse> endpointResultObject) {
				if(endpointResultObject.Exception == null) {
					GetEndpointAttributesResponse response = endpointResultObject.Response;
					// All three attributes must be present; if any is missing, the endpoint is
					// marked for update.
					if (response.Attributes.ContainsKey("Token") && response.Attributes.ContainsKey("Enabled") && response.Attributes.ContainsKey("CustomUserData")) {
						// An update is needed when the stored token differs from the current one
						// or Enabled is not "true" in any letter case.
						updateNeeded = !response.Attributes["Token"].Equals(GlobalObjects.psnToken) || !response.Attributes["Enabled"].ToLower().Equals("true");
						string customUserData = response.Attributes["CustomUserData"];
						try 
						{
							// A parse failure lands in the catch and also marks an update.
							JSONNode json = JSON.Parse (customUserData);
							// A missing or empty uuid or user_id forces an update. Otherwise a
							// mismatch with the locally saved values does. user_id is compared as
							// text, e.g. "42" against userID 42.
							if (json ["uuid"] == null || json ["uuid"] == string.Empty)
							{
								updateNeeded = true;
							}
							else
							{
								updateNeeded = updateNeeded || !(json ["uuid"] == uuid);
							}
							if (json ["user_id"] == null || json ["user_id"] == string.Empty)
							{
								updateNeeded = true;
							}
							else
							{
								updateNeeded = updateNeeded || !(json ["user_id"] == userID.ToString ());
							}
						}
						catch (System.Exception e)
						{
							updateNeeded = true;
							LogUtil.Info ("parse json exception: " + e.Message);
						}
					} 
					else 
					{
						updateNeeded = true;
					}
				} 
				else 
				{
					LogUtil.Info("exception: " + endpointResultObject.Exception.Message);
					// Any failure to read the endpoint makes a new one be created.
					createNeeded = true;
				}
			
				if(createNeeded) 
				{
					// This request carries no CustomUserData; SetEndpointAttributesAsync supplies
					// it.
					SnsClient.CreatePlatformEndpointAsync(new CreatePlatformEndpointRequest() 
			                                                     	{ 
																		Token = GlobalObjects.psnToken,
																		PlatformApplicationArn = AndroidPlatformApplicationArn
			                                                        },
			                                                     delegate(AmazonServiceResult<CreatePlatformEndpointRequest, CreatePlatformEndpointResponse> reCreateResultObject) {
						if(reCreateResultObject.Exception == null) {
							CreatePlatformEndpointResponse response = reCreateResultObject.Response;
							
							_endpointArn = response.EndpointArn;
							
							PlayerPrefs.SetString("endpointArn", _endpointArn);
							LogUtil.Info("create new endpoint arn: " + _endpointArn);
							
							// register to Web Server (psnToken)
							CoroutineController.GetInstance ().StartCoroutine (UserRegPsn (_endpointArn));
							SetEndpointAttributesAsync();
						}
						return;
			                                         }, null);
				}
				else
				{
					// Called right away when the stored endpoint is kept.
					SetEndpointAttributesAsync();
				}
				return;
			}, null);
	}
	
	/// <summary>
	/// Subscribes the endpoint to the Android topic.
	/// </summary>
	private static void SubscribeTopic() 
	{
		// Only the Android topic is used here.
		SnsClient.SubscribeAsync (new SubscribeRequest () 
		                          {
			Endpoint = _endpointArn,
			Protocol = "application",
			TopicArn = AndroidTopicArn
		}, delegate(AmazonServiceResult<SubscribeRequest, SubscribeResponse> subscribeResultObject) {
			if (subscribeResultObject.Exception == null) {
				SubscribeResponse subscribeResponse = subscribeResultObject.Response;
				
				LogUtil.Info("subscribe success");
			}
			return;
		}, null);
	}

	/// <summary>
	/// Register token of GCM and UUID to Web Server
	/// </summary>
	/// <param name="token">GCM token</param>
	static IEnumerator UserRegPsn(string token)
	{
		// The hash is the MD5 of the form body as built so far. It must be added last, and the
		// order of the fields above changes its value.
		WWWForm wwwForm = new WWWForm ();
		wwwForm.AddField ("session_key", GlobalObjects.GetSessionKey());
		wwwForm.AddField ("platform", (int)GlobalObjects.platform);
		wwwForm.AddField ("token", token);
		wwwForm.AddField ("uuid", PlayerPrefs.GetString ("uuid", string.Empty));
		
		string strPost = System.Text.Encoding.UTF8.GetString (wwwForm.data);
		wwwForm.AddField ("hash", Common.Md5Sum (strPost));
		
		WWW www = new WWW (APIBase.apiURL + "user_regpsn.php", wwwForm);
		yield return www;
		
		if (www.error != null)
		{
			LogUtil.Info ("UserRegPsn error: " + www.error);
		}
		else
		{
			LogUtil.Info ("UserRegPsn: success");
		}
	}

	/// <summary>
	/// Record the event with the proinput properties
	/// </summary>
	/// <param name="customEvent"> Anlytics SDK event with properties </param>
	public static void RecordEvent(CustomEvent customEvent)
	{
	   // Events recorded before Start has created the manager are dropped.
	   if (analyticsManager != null)
	   {
            analyticsManager.RecordEvent (customEvent);
      }
   }
}

/*
 * Base for every server call: a subclass builds a WWWForm and runs the Start coroutine, which adds
 * a "hash" field, posts the form to apiURL plus an endpoint path, and waits under a timeout. The
 * reply goes through Parse, which checks the session key, lets the subclass's ParseData fill its
 * result fields, and then picks onAPIComplete or onAPIError by the "status" value. Callbacks must
 * be set with SetCallBack before the reply arrives. Transport errors and timeouts show an alert
 * whose confirm action restores Time.timeScale and calls Common.BackToTitleScene.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Text;
using SimpleJSON;

public class APIBase
{
	/// <summary>
	/// Negative values the server puts in "status"; Parse treats zero as success. Only
	/// InvalidSessionKey is checked here, and the client-side codes -1001 to -1003 passed to
	/// onAPIError are not part of this enum.
	/// </summary>
	public enum ErrorCode
	{
		InvalidUUID = -1,
		InvalidFacebookToken = -2,
		InvalidGoogleToken = -3,
		InvalidSessionKey = -4,
		InvalidInviteCode = -5,
		InvalidUserName = -6,
		InvalidUserID = -7,
		InvalidFirstCardID = -8,
		UserIsBanned = -9,
		CrystalNotEnough = -11,
		CoinNotEnough = -12,
		FriendPointNotEnough = -13,
		
		InvalidShopID = -81,
		InvalidPurchase = -82,
		PurchaseFail = -84,
		PurchaseCancelled = -85,
		DeveloperPayloadUnmatched = -86,
		
		InvalidRequest = -92,
		InvalidMission = -93,
		InvalidTourament = -94,
				
		ClientForceUpdate = -97,
		FormatError = -98,
		ServerIsDownForMaintainence = -99,
		UnknownUserError = -100,
		UserCardPoolIsFull = -101,
		
		YouAreNotInAnyMission = -110,
		UserMPNotEnough = -111,
		UserRankNotEnough = -112,
		
		InvalidSerial = -171,
		SerialExpired = -172,
		SerialHasBeenUsed = -173,
		SerialEventUsed = -174,
		
		InvalidGiftID = -181,
		
		UserFollowingIsFull = -191,
		UserFollowerIsFull = -192,
		UserIsAlreadyInTheFollowingList = -193,
		YouShouldNotAddYourselfAsFriend = -194,
		
		UnknownCardError = -200,
		InsufficientFriendshipInvoke = -201,
		InsufficientCrystalInvoke = -202,
		InvalidInvoke = -203,
		
		InvalidcardEvolution = -210,
		TargetCardNotAtMaxLevel = -211,
		
		NoSuchCardInUserPool = -221
	}
	
	public enum APIType
	{
		DevAPI,
		TestingAPI,
		StableAPI,
		ProductionAPI
	}
	
	private int status;
	private string message;
	
	public static APIType apiType = APIType.ProductionAPI;
	public static string apiURL = String.Empty;
	private float timeOutTime = 30f;
			
	/// <summary>
	/// Rewrites the static apiURL on every construction, so a change to apiType takes effect at the
	/// next new instance and then applies to all requests.
	/// </summary>
	public APIBase ()
	{
		if (apiType == APIType.DevAPI)
		{
			apiURL = "http://203.0.113.48/quizrpg/api/";
		}
		else if (apiType == APIType.TestingAPI)
		{
			apiURL = "http://testing-api.ma.gameserver.example/";
		}
		else if (apiType == APIType.StableAPI)
		{
			apiURL = "https://api-staging.qs.gameserver.example/";
		}
		else if (apiType == APIType.ProductionAPI)
		{
			apiURL = "https://api.qs.gameserver.example/";
		}
	}
	
	public int GetStatus ()
	{
		return status;
	}
	
	public string GetMessage ()
	{
		return message;
	}

	//
	//API Connection
	//
	APIDelegate.APICompleteDelegate onAPIComplete;
	APIDelegate.APIErrorDelegate onAPIError;
	
	private WWW www;
	/// <summary>
	/// Set when the timeout fires and never cleared, so after a timeout this instance ignores any
	/// reply and fires no callback.
	/// </summary>
	private bool isDispose;
	
	public virtual IEnumerator Start (string url, WWWForm wwwForm)
	{
		LoadingAPIMaskController.GetInstance();
		TimeOutManager.TimeSwitchUnit unit = TimeOutManager.Instance.ProduceUnit(timeOutTime,APITImeOut);
		// The hash is computed over the encoded body before the "hash" field is added, so it
		// covers every other field but not itself.
		string data = Encoding.UTF8.GetString(wwwForm.data);
		wwwForm.AddField("hash",Common.Md5Sum(data));
		www = new WWW(apiURL + url, wwwForm);
		
		yield return www;

		LoadingAPIMaskController.Hide();
		if (!isDispose)
		{
			TimeOutManager.Instance.RestTimeUnit(unit);
			if (www.error == null)
			{
				LogUtil.Info(www.text);
				// Exceptions from JSON parsing, from ParseData and from either callback are all
				// caught here and reported as code -1001.
				try
				{
					JSONNode json = JSON.Parse(www.text);
					Parse(json);
				}
				catch (Exception e)
				{
					if (onAPIError != null)
					{
						onAPIError(this, -1001, e.Message);
					}		
				}				
			}
			else
			{
				LogUtil.Info (www.error);
				if (onAPIError != null)
				{
					onAPIError(this, -1002, www.error);
				}
				ShowInternetEror();
			}
		}
	}

	/// <summary>
	/// Called by TimeOutManager when the unit is not reset within timeOutTime seconds; Start checks
	/// isDispose after its yield and skips result handling.
	/// </summary>
	private void APITImeOut()
	{
		www.Dispose();
		isDispose = true;
		ShowInternetEror();
	}
	
	private void ShowInternetEror()
	{
		DialogManager.Instance.ShowAlertDialog(string.Empty, "連線已中斷，請檢查網路連線狀態。 ", "確定", delegate () {
			ChangeScene();
		});
	}
	
	private void ChangeScene()
	{
		Time.timeScale = 1f;
		Common.BackToTitleScene();	
	}
	
	private bool IsCheckSessionKeyFail ()
	{
		if (status == (int)ErrorCode.InvalidSessionKey)
		{
			Common.ShowCommonError();
			return true;
		}
		else
		{
			return false;
		}
	}
		
	/// <summary>
	/// The session check runs before ParseData, so a subclass never parses a reply for an invalid
	/// session; ParseData then runs even when status is nonzero. A false return reports -1003
	/// whatever the status; status -12 with a message yields onAPIError(this, -12, message), and
	/// status 0 yields onAPIComplete.
	/// </summary>
	private bool Parse (JSONNode json)
	{
		status = json["status"].AsInt;
		if(IsCheckSessionKeyFail())
		{
			if (onAPIError != null)
			{
                onAPIError(this, GetStatus(), "InvalidSessionKey");
			}
			return false;
		}
		
		bool isSuccess = ParseData(json);
		if(isSuccess)
		{
			if (status != 0)
			{
				if (json["message"] != null)
				{
					message = json["message"].ToString();
				}
				else
				{
					message = string.Empty;
				}
				
				if (onAPIError != null)
				{
					onAPIError(this, GetStatus(), GetMessage());
				}
				return false;
			}
			else
			{
				if (onAPIComplete != null)
				{
					onAPIComplete(this);
				}
				
				return true;
			}
		}
		else
		{
			if (onAPIError != null)
			{
                onAPIError(this, -1003, "JsonFormatError");
			}
			return false;
		}
	}

    protected virtual bool ParseData(JSONNode json)
	{
		return true;
	}
	
	/// <summary>
	/// Both callbacks default to null, and a null callback is skipped, so a caller passing none
	/// gets no notification.
	/// </summary>
	public void SetCallBack (APIDelegate.APICompleteDelegate apiCompleteCallback = null, APIDelegate.APIErrorDelegate apiErrorCallBack = null)
	{
		this.onAPIComplete = apiCompleteCallback;
		this.onAPIError = apiErrorCallBack;
	}	
}

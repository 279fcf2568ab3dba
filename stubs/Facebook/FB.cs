// Stand-in for the Facebook SDK for Unity (6.x, FBResult era): the stand-in accounts 100000000000001 to
// 100000000000009 are all friends of each other; FB.Login signs in the one that GAME_FB_ACCOUNT names (default
// 100000000000001) and FB.API answers from it (me with its picture, friends and invitable friends as default
// avatars). App requests and posts are recorded. Callbacks are called at once.
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;

namespace Facebook
{
	public enum HttpMethod { GET, POST }
}

public delegate void InitDelegate();
public delegate void HideUnityDelegate(bool isUnityShown);
public delegate void FacebookDelegate(FBResult result);

public class FBResult
{
	public FBResult(string text, string error = null) { Text = text; Error = error; }
	public string Text { get; private set; }
	public string Error { get; private set; }
}

public static class FB
{
	// The stand-in account; a test may change it before logging in.
	public static string AccountId = Environment.GetEnvironmentVariable("GAME_FB_ACCOUNT") ?? "100000000000001";
	public static string AccountName = "Stand-in Player";
	public static List<string> FriendIds = Enumerable.Range(1, 9).Select(i => "10000000000000" + i).Where(id => id != AccountId).ToList();
	public static List<string> InvitableIds = new List<string> { "invitable-token-1", "invitable-token-2", "invitable-token-3" };
	// Test-only: when set, the next FB.Login is cancelled by the player (no error, not logged in); it then clears.
	public static bool TestCancelNextLogin;
	// What the game sent: app requests ({"message", "to"}), in order.
	public static readonly List<JSONNode> AppRequests = new List<JSONNode>();
	static int requestCount;

	public static bool IsInitialized { get; private set; }
	public static bool IsLoggedIn { get; private set; }
	public static string UserId { get; private set; } = "";
	public static string AccessToken { get; private set; } = "";

	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
	{
		IsInitialized = true;
		if (onInitComplete != null) onInitComplete();
	}

	public static void Login(string scope = "", FacebookDelegate callback = null)
	{
		var json = new JSONClass();
		if (TestCancelNextLogin)
		{
			TestCancelNextLogin = false;
			json["is_logged_in"].AsBool = false;
			json["cancelled"].AsBool = true;
		}
		else
		{
			IsLoggedIn = true;
			UserId = AccountId;
			// The server stand-in reads the account id back from the token, as the real server asks Facebook.
			AccessToken = "token-" + AccountId;
			json["is_logged_in"].AsBool = true;
			json["user_id"] = UserId;
			json["access_token"] = AccessToken;
		}
		if (callback != null) callback(new FBResult(json.ToString()));
	}

	public static void Logout() { IsLoggedIn = false; UserId = ""; AccessToken = ""; }

	public static void API(string query, Facebook.HttpMethod method, FacebookDelegate callback = null, Dictionary<string, string> formData = null)
	{
		if (callback != null) callback(Answer(query));
	}

	public static void API(string query, Facebook.HttpMethod method, FacebookDelegate callback, WWWForm formData) { API(query, method, callback); }

	public static void AppRequest(string message, string[] to = null, List<object> filters = null, string[] excludeIds = null,
		int? maxRecipients = null, string data = "", string title = "", FacebookDelegate callback = null)
	{
		var json = new JSONClass();
		json["request"] = (++requestCount + 900000000000000).ToString();
		foreach (string id in to ?? InvitableIds.ToArray()) json["to"][-1] = id;
		JSONNode record = JSON.Parse(json.ToString());
		record["message"] = message;
		AppRequests.Add(record);
		if (callback != null) callback(new FBResult(json.ToString()));
	}

	// Graph paths look like "/v2.3/me/friends?fields=..."; the version prefix and query string are dropped.
	static FBResult Answer(string query)
	{
		if (!IsLoggedIn) return new FBResult("", "not logged in");
		string path = query.Split('?')[0].Trim('/');
		if (path.StartsWith("v2.")) path = path.Substring(path.IndexOf('/') + 1);
		switch (path)
		{
			case "me": return new FBResult(User(AccountId, AccountName).ToString());
			case "me/friends": return new FBResult(List(FriendIds, "Friend ").ToString());
			case "me/invitable_friends": return new FBResult(List(InvitableIds, "Invitable ").ToString());
			case "me/photos": return new FBResult("{\"id\":\"" + (++requestCount) + "\"}");
		}
		if (path.EndsWith("/picture")) return new FBResult("");
		return new FBResult("", "unknown query " + path);
	}

	static JSONNode List(List<string> ids, string namePrefix)
	{
		var json = new JSONClass();
		json["data"] = new JSONArray();
		for (int i = 0; i < ids.Count; i++) json["data"][-1] = User(ids[i], namePrefix + (i + 1));
		return json;
	}

	// The friends' pictures are default avatars (is_silhouette), so nothing is downloaded for them.
	static JSONNode User(string id, string name)
	{
		var json = new JSONClass();
		json["id"] = id;
		json["name"] = name;
		json["picture"]["data"]["url"] = "https://graph.facebook.com/" + id + "/picture";
		json["picture"]["data"]["is_silhouette"].AsBool = id != AccountId;
		return json;
	}
}

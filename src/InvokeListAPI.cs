/*
 * Fetches the draw list from invoke_list.php: an optional banner kept as JSON text, the friend
 * point total, and one InvokeObject per element of the invoke array. Each part is read only when
 * it is present and has the expected shape. On a new instance, absent parts leave banner and the
 * list null and the points at 0.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class InvokeListAPI: APIBase {
	
	private string session_key;
	private string banner;
	private int friendpoint;
	private List<InvokeObject> invokeList;
	
	public InvokeListAPI(string session_key)
	{
		this.session_key = session_key;
	}
	
	public void Start()
	{
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", this.session_key);
		
		CoroutineController.GetInstance().MAStartCoroutine(Start("invoke_list.php", wwwForm));
	}
	
	protected override bool ParseData(JSONNode json)
	{

		// The whole reply is skipped unless result is a JSON object.
		if ( null != json["result"] && null != json["result"].AsObject)
		{
			// The banner is taken only when it is a JSON object, and the object is then stored as
			// its JSON text.
			if( null != json["result"]["banner"] && null != json["result"]["banner"].AsObject )
			{
				this.banner = json["result"]["banner"].ToString();
			}

			// The total comes from friend_points, plural, unlike the friend_point key read by
			// InvokeGetAPI.
			if ( null != json["result"]["friend_points"] )
			{
				this.friendpoint = json["result"]["friend_points"].AsInt;
			}

			// The list is created only when invoke is an array; each entry fills itself through
			// SetJsonData.
			if( null != json["result"]["invoke"] && null != json["result"]["invoke"].AsArray )
			{
				invokeList = new List<InvokeObject>();

				for ( int i = 0; i < json["result"]["invoke"].Count; i++ )
				{
					InvokeObject invoke = new InvokeObject();
					invoke.SetJsonData(json["result"]["invoke"][i]);

					invokeList.Add(invoke);
				}

			}
		}

		
		return true;
	}

	public List<InvokeObject> GetInvokeList()
	{
		return invokeList;
	}
	
	public int GetFriendPoint()
	{
		return friendpoint;
	}

	public string GetBanner()
	{
		return banner;
	}
	
}

/*
 * Fetches three counters from info_list.php, namely gift_count, request_count and mpbuy_count
 * under result, and exposes each through its own getter.
 */
using SimpleJSON;
using UnityEngine;

public class InfoListAPI: APIBase {

	private string session_key;
	private int giftCount;
	private int requestCount;
	private int mpbuyCount;

	public InfoListAPI(string session_key)
	{
		this.session_key = session_key;
	}

	public void Start()
	{
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", this.session_key);

		CoroutineController.GetInstance().MAStartCoroutine(Start("info_list.php", wwwForm));
	}

	protected override bool ParseData(JSONNode json)
	{
		// A key missing from result leaves its counter untouched, so the counter reads 0 unless an
		// earlier parse on this instance set it.
		if ( null != json["result"]["gift_count"] )
		{
			giftCount = json["result"]["gift_count"].AsInt;
		}

		if ( null != json["result"]["request_count"] )
		{
			requestCount = json["result"]["request_count"].AsInt;
		}

		if ( null != json["result"]["mpbuy_count"] )
		{
			mpbuyCount = json["result"]["mpbuy_count"].AsInt;
		}

		return true;
	}

	public int GetGiftCount()
	{
		return this.giftCount;
	}

	public int GetRequestCount()
	{
		return this.requestCount;
	}

	public int GetMPBuyCount()
	{
		return this.mpbuyCount;
	}
}

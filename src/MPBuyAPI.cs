/*
 * Buys MP through mp_buy.php and keeps the crystal balance, current MP and purchase count from the
 * reply for the getters.
 */
using SimpleJSON;
using UnityEngine;

public class MPBuyAPI : APIBase {

	private string session_key;
	private int crystal;
	private int mp_now;
	private int mpbuy_count;

	public MPBuyAPI(string session_key)
	{
		this.session_key = session_key;
	}

	public void Start()
	{
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", this.session_key);
		
		CoroutineController.GetInstance().MAStartCoroutine(Start("mp_buy.php", wwwForm));
	}

	protected override bool ParseData(JSONNode json)
	{
		// Each value is copied only when its key exists, so a reply that leaves one out keeps that
		// getter at its earlier value.
		if ( null != json["result"]["crystal"] )
		{
			crystal = json["result"]["crystal"].AsInt;
		}
		if ( null != json["result"]["mp_now"] )
		{
			mp_now = json["result"]["mp_now"].AsInt;
		}
		if ( null != json["result"]["mpbuy_count"] )
		{
			mpbuy_count = json["result"]["mpbuy_count"].AsInt;
		}
		return true;
	}
	
	public int GetCrystal()
	{
		return crystal;
	}

	public int GetMPNow()
	{
		return mp_now;
	}
	
	public int GetMPBuyCount()
	{
		return mpbuy_count;
	}
}

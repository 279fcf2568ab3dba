/*
 * Claims the gifts with the given ids through gift_take.php and keeps the coin, crystal and friend
 * point totals returned in result for the getters.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class GiftTakeAPI : APIBase {

	private string session_key;
	private List<int> ids;
	private int coin_now;
	private int crystal_now;
	private int fp_now;

	public GiftTakeAPI(string session_key, List<int> ids)
	{
		this.session_key = session_key;
		this.ids = ids;
	}

	public void Start()
	{
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", this.session_key);
		// The ids are packed into a JSON array because assigning AsInt on index -1 of a SimpleJSON
		// array appends; ids 4 and 9 become a two-element array, sent as text under ids, and an
		// empty list sends an empty array.
		var unit = JSON.Parse("{\"ids\":[]}");
		for(int i = 0;i < this.ids.Count;i++)
		{
			var ints = unit["ids"];
			ints[-1].AsInt = this.ids[i];
		}

		wwwForm.AddField("ids", unit["ids"].AsArray.ToString());

		CoroutineController.GetInstance().MAStartCoroutine(Start("gift_take.php", wwwForm));
	}

	protected override bool ParseData(JSONNode json)
	{
		// Each total is copied only when present, so an absent one keeps its previous value, which
		// is 0 on a new instance.
		if ( null != json["result"]["coin_now"] )
		{
			coin_now = json["result"]["coin_now"].AsInt;
		}

		if ( null != json["result"]["crystal_now"] )
		{
			crystal_now = json["result"]["crystal_now"].AsInt;
		}

		if ( null != json["result"]["fp_now"] )
		{
			fp_now = json["result"]["fp_now"].AsInt;
		}

		return true;
	}

	public int GetCoinNow()
	{
		return coin_now;
	}

	public int GetCrystalNow()
	{
		return crystal_now;
	}

	public int GetFPNow()
	{
		return fp_now;
	}

}

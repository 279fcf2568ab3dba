/*
 * Buys extra pool space through pool_buy.php and keeps the new crystal balance and pool limit for
 * the getters.
 */
using SimpleJSON;
using UnityEngine;

public class PoolBuyAPI : APIBase {

	private string session_key;

	private int crystal;
	private int pool_limit;

	public PoolBuyAPI(string session_key)
	{
		this.session_key = session_key;
	}

	public void Start()
	{
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", this.session_key);
		
		CoroutineController.GetInstance().MAStartCoroutine(Start("pool_buy.php", wwwForm));
	}
	

	protected override bool ParseData(JSONNode json)
	{
		// Read without presence checks, unlike MPBuyAPI; with SimpleJSON a missing key gives 0
		// from AsInt.
		crystal = json["result"]["crystal"].AsInt;
		pool_limit = json["result"]["pool_limit"].AsInt;

		return true;
	}


	public int GetCrystal()
	{
		return crystal;
	}
	
	public int GetPoolLimit()
	{
		return pool_limit;
	}
}

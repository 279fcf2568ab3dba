/*
 * Posts the session key to first_invoke.php through APIBase and keeps the crystal count from the
 * reply for GetCrystal.
 */
using SimpleJSON;
using UnityEngine;

public class FirstInvokeAPI : APIBase {

	private string session_key;
	private int crystal;

	public FirstInvokeAPI(string session_key)
	{
		this.session_key = session_key;
	}

	public void Start()
	{
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", this.session_key);

        CoroutineController.GetInstance().MAStartCoroutine(Start("first_invoke.php", wwwForm));
	}

	protected override bool ParseData(JSONNode json)
	{
        // When result has no crystal key, crystal keeps its previous value, which is 0 on a new
        // instance.
        if ( null != json["result"]["crystal"])
        {
            this.crystal = json["result"]["crystal"].AsInt;
        }
        return true;
	}

    public int GetCrystal()
    {
        return this.crystal;
    }
}

/*
 * Posts a card id and a crystal amount to card_unlock.php; with no ParseData override, the reply's
 * status alone decides success.
 */
using UnityEngine;

		
public class CardUnLockAPI : APIBase 
{
	string session_key;
	int id;
	int crystal;
	
	public CardUnLockAPI (string session_key, int id, int crystal)
	{
		this.session_key = session_key;
		this.id = id;
		this.crystal = crystal;
	}
	
	public void Start ()
	{		
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", session_key);
		wwwForm.AddField("id", id);
		wwwForm.AddField("crystal", crystal);
		
		CoroutineController.GetInstance().MAStartCoroutine(Start("card_unlock.php", wwwForm));
	}	
}

/*
 * Sends a list of card ids and one fav flag to card_fav.php; with no ParseData override, the
 * reply's status alone decides success and nothing is stored.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class CardFavAPI : APIBase 
{
	string session_key;
	List<int>ids;
	int isFavorite;
	
	public CardFavAPI (string session_key, List<int> ids, int isFavorite)
	{
		this.session_key = session_key;
		this.ids = ids;
		this.isFavorite = isFavorite;
	}
	
	public void Start ()
	{		
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", session_key);
		JSONClass data = new JSONClass();
		for (int i=0;i<ids.Count;i++)
		{
			data["data"][-1].AsInt = ids[i];
		}
		wwwForm.AddField("ids", data["data"].AsArray.ToString());
		wwwForm.AddField("fav", isFavorite);
		
		CoroutineController.GetInstance().MAStartCoroutine(Start("card_fav.php", wwwForm));
	}
}

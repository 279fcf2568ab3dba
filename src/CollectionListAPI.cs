/*
 * Asks collection_list.php for the player's collection and keeps it as a list of ints.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class CollectionListAPI : APIBase 
{
	string session_key;
	
	List<int> collectionList;
	
	public CollectionListAPI (string session_key)
	{
		this.session_key = session_key;
	}
	
	public void Start ()
	{		
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", session_key);
		
		CoroutineController.GetInstance().MAStartCoroutine(Start("collection_list.php", wwwForm));
	}
	
	protected override bool ParseData(JSONNode json)
	{
		collectionList = new List<int>();
		// Here "result" is itself a flat array rather than an object; for example [1,4,7] becomes
		// {1, 4, 7}.
		for (int i = 0;i < json["result"].Count;i++)
		{
			collectionList.Add(json["result"][i].AsInt);
		}
		return true;
	}

    public List<int> GetCollectionList()
    {
        return this.collectionList;
    }
}

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Friend list page: a fixed pool of FriendPanelController rows over the players the user follows;
/// row i holds entries i, i+15, i+30 and so on, as in InvitableListController.
/// </summary>
public class FriendListController : MonoBehaviour {

	public GameObject itemParent;
	public GameObject itemPrefab;
	public StatusPanelController statusPanelController;
	private int allLine = 15;

	void Start () {
		List<OtherPlayer> friends = GlobalObjects.GetPlayer().followingList;
		for(int i=0;i < Mathf.Min(friends.Count, allLine);i++){
			var currentList = new List<OtherPlayer>();
			var indexList = new List<int>();
			for(int j = i;j < friends.Count;j+=allLine){
				currentList.Add(friends[j]);
				indexList.Add(j);
			}
			FriendPanelController item = NGUITools.AddChild(itemParent, itemPrefab).GetComponent<FriendPanelController>();
			item.Init(currentList, indexList, FriendPanelController.FriendPanelType.Delete, friends.Count, statusPanelController);
		}
	}
}

/*
 * Holds a friend entry read from a JSON user object with id, name and picture, and formats it as
 * text.
 */
using System;

using SimpleJSON;

using UnityEngine;

[System.Serializable]
public class FBUser
{
	public enum UserType
	{
		Friend,
		InvitableFriend
	}

	public string id;
	public string name;
	public string picture;

	public UserType type;

	public FBUser(JSONNode json)
	{
		SetJsonData(json);
	}

	public void SetJsonData(JSONNode json)
	{
		if(json["id"] != null)
		{
			id = json["id"];
		}

		if(json["name"] != null)
		{
			name = json["name"];
		}

		// The picture is set only when picture.data.url exists and is_silhouette is not true.
		// Otherwise the field keeps its earlier value.
		if( json["picture"] != null && json["picture"]["data"] != null && json["picture"]["data"]["url"] != null && !json["picture"]["data"]["is_silhouette"].AsBool)
		{
			picture = json["picture"]["data"]["url"];
		}
	}

	public override string ToString ()
	{
		return "ID: " + id + "\nName: " + name + "\nType: " + type + "\nPic: " + picture;

	}
}

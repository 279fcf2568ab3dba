/*
 * Represents one friend request message read from JSON: its id, request kind (three MP, all MP,
 * unlock), value, timestamps and the friend shown with it. The constructor records whether it is a
 * request, a grant or a point message. SetJsonData uses that kind to choose which user id to look
 * up in the current player's fbFriendList. The static helpers classify a
 * RequestListController.RequestMessage by pairing its request's message_type with its
 * request_type.
 */
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RequestObject
{
    public int request_id;

    public OtherPlayer showUser;

    public MessageType message_type;

    public RequestType request_type;

    public string request_value;

    public long create_time;

    public long grant_time;

    public List<string> nameList;

    public int point;

    public RequestObject(JSONNode json, MessageType type)
    {
        message_type = type;
        SetJsonData(json, type);
    }

    /// <summary>
    /// Each of these helpers reads only message.request and is true when both the message type and
    /// the request type match.
    /// </summary>
    public static bool IsMP_Request(RequestListController.RequestMessage message)
    {
        bool isRequest = message.request.message_type == RequestObject.MessageType.REQUEST;
        bool isAdd3MP = message.request.request_type == RequestObject.RequestType.ADD_3_MP;
        return isRequest && isAdd3MP;
    }

    public static bool IsMP_Grant(RequestListController.RequestMessage message)
    {
        bool isGranted = message.request.message_type == RequestObject.MessageType.GRANTED;
        bool isAdd3MP = message.request.request_type == RequestObject.RequestType.ADD_3_MP;
        return isGranted && isAdd3MP;
    }

    public static bool IsMPAll_Request(RequestListController.RequestMessage message)
    {
        bool isRequest = message.request.message_type == RequestObject.MessageType.REQUEST;
        bool isAddAllMP = message.request.request_type == RequestObject.RequestType.ADD_ALL_MP;
        return isRequest && isAddAllMP;
    }

    public static bool IsMPAll_Grant(RequestListController.RequestMessage message)
    {
        bool isGranted = message.request.message_type == RequestObject.MessageType.GRANTED;
        bool isAddAllMP = message.request.request_type == RequestObject.RequestType.ADD_ALL_MP;
        return isGranted && isAddAllMP;
    }

    public static bool IsUnlock_Request(RequestListController.RequestMessage message)
    {
        bool isRequest = message.request.message_type == RequestObject.MessageType.REQUEST;
        bool isUnlock = message.request.request_type == RequestObject.RequestType.UNLOCK;
        return isRequest && isUnlock;
    }

    public static bool IsUnlock_Grant(RequestListController.RequestMessage message)
    {
        bool isGranted = message.request.message_type == RequestObject.MessageType.GRANTED;
        bool isUnlock = message.request.request_type == RequestObject.RequestType.UNLOCK;
        return isGranted && isUnlock;
    }

    public void SetJsonData(JSONNode json, MessageType type)
    {
        if (json["Id"] != null)
        {
            request_id = (int)json["Id"].AsInt;
        }
        // The kind is matched by enum name text. For REQUEST the shown user is the sender, and for
        // GRANTED it is the receiver. GET_POINT matches neither branch, so showUser stays null;
        // List.Find also gives null when no friend has the id.
        if (json["FromUserId"] != null && type.ToString().Contains("REQUEST"))
        {
            showUser = GlobalObjects.GetPlayer().fbFriendList.Find(x => x.user_id == json["FromUserId"].AsInt);
        }
        if (json["ToUserId"] != null && type.ToString().Contains("GRANTED"))
        {
            showUser = GlobalObjects.GetPlayer().fbFriendList.Find(x => x.user_id == json["ToUserId"].AsInt);
        }
        if (json["RequestType"] != null)
        {
            // The number maps to RequestType by value: 0 NONE, 1 ADD_3_MP, 2 ADD_ALL_MP, 3 UNLOCK.
            request_type = (RequestType)json["RequestType"].AsInt;
        }
        if (json["RequestValue"] != null)
        {
            request_value = (string)json["RequestValue"];
        }
        if (json["CreateTime"] != null)
        {
            // The time is read through AsInt and then widened, so only values in the int range
            // come through.
            create_time = (long)json["CreateTime"].AsInt;
        }
        if (json["GrantTime"] != null)
        {
            grant_time = (long)json["GrantTime"].AsInt;
        }
    }

    /// <summary>
    /// SetJsonData tests these member names as text, so renaming REQUEST or GRANTED changes which
    /// user gets looked up.
    /// </summary>
    public enum MessageType
    {
        REQUEST,
        GRANTED,
        GET_POINT
    }

    /// <summary>
    /// Values count from 0 in declaration order and are cast directly from the integer in the JSON.
    /// </summary>
    public enum RequestType
    {
        NONE,
        ADD_3_MP,
        ADD_ALL_MP,
        UNLOCK
    }
}

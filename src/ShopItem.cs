/*
 * Describes one shop entry: purchase and payload ids, display texts and picture, a price string,
 * numeric item and price values, a one-time flag and an end time. SetJsonData fills it from JSON
 * and skips keys that are absent.
 */
using SimpleJSON;
using UnityEngine;

public class ShopItem
{
    public int id;

    public string iap_id;

    public string payload;

    public string name;

    /// <summary>
    /// Price as text; the numeric amount is kept separately in price_value.
    /// </summary>
    public string price;

    public int item_value;

    public int price_value;

    public string descr;

    public string detail_url;

    public string pic;

    public bool is_once;

    public int end_time;

    public ShopItem()
    {
    }

    public void SetJsonData(JSONNode json)
    {
        // Numeric fields are taken only when positive, and is_once only when true. A zero,
        // negative or false value leaves the previous value in place: an item loaded with end_time
        // 500 and then with 0 keeps 500.
        if (json["id"] != null && json["id"].AsInt > 0)
        {
            this.id = json["id"].AsInt;
        }

        if (json["iap_id"] != null)
        {
            this.iap_id = (string)json["iap_id"];
        }

        if (json["payload"] != null)
        {
            this.payload = (string)json["payload"];
        }

        if (json["name"] != null)
        {
            this.name = (string)json["name"];
        }

        if (json["price"] != null)
        {
            this.price = (string)json["price"];
        }

        if (json["item_value"] != null && json["item_value"].AsInt > 0)
        {
            this.item_value = json["item_value"].AsInt;
        }

        if (json["price_value"] != null && json["price_value"].AsInt > 0)
        {
            this.price_value = json["price_value"].AsInt;
        }

        if (json["descr"] != null)
        {
            this.descr = (string)json["descr"];
        }

        if (json["detail_url"] != null)
        {
            this.detail_url = (string)json["detail_url"];
        }

        if (json["pic"] != null)
        {
            this.pic = (string)json["pic"];
        }

        if (json["is_once"] != null && json["is_once"].AsBool)
        {
            this.is_once = (bool)json["is_once"].AsBool;
        }

        if (json["end_time"] != null && json["end_time"].AsInt > 0)
        {
            this.end_time = json["end_time"].AsInt;
        }
    }
}

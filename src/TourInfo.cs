/*
 * Holds a tournament's display and progress data parsed from a SimpleJSON node, and writes most of
 * it back with GetJsonClass; keys absent from the input leave fields at their defaults.
 */
using System;
using SimpleJSON;
using System.Collections.Generic;

[Serializable]
public class TourInfo
{
    public string banner;
    public string rule_url;
    public string special_name;
    public int special_end_time;
    public int special_rank_now;
    /// <summary>
    /// Stays -1 when the input has no special_pt_now key.
    /// </summary>
    public int special_pt_now = -1;
    public List<int> rewardList;
    public int mp_cost;
    public int tour_id;

    /// <summary>
    /// Leaves rewardList null; only the JSON constructor creates it.
    /// </summary>
    public TourInfo() 
    { }

    public TourInfo(JSONNode json)
    {
        rewardList = new List<int>();
        if (json["banner"] != null)
        {
            banner = json["banner"];
        }
        if (json["rule_url"] != null)
        {
            rule_url = json["rule_url"];
        }
        // An empty special_name is treated like a missing one, so the field stays null and
        // GetJsonClass then omits the key.
        if (json["special_name"] != null && json["special_name"].Value != string.Empty)
        {
            special_name = json["special_name"];
        }
        if (json["special_end_time"] != null)
        {
            special_end_time = json["special_end_time"].AsInt;
        }
        if (json["special_rank_now"] != null)
        {
            special_rank_now = json["special_rank_now"].AsInt;
        }
        if (json["special_pt_now"] != null)
        {
            special_pt_now = json["special_pt_now"].AsInt;
        }
        if (json["reward"] != null)
        {
            for (int i = 0; i < json["reward"].Count; ++i)
            {
                rewardList.Add(json["reward"][i].AsInt);
            }
        }
        if (json["mp_cost"] != null)
        {
            mp_cost = json["mp_cost"].AsInt;
        }
        if (json["tour_id"] != null)
        {
            tour_id = json["tour_id"].AsInt;
        }
    }

    public JSONClass GetJsonClass()
    {
        JSONClass root = new JSONClass();

        // String keys are written only when set, while the int fields are always written, so an
        // unset special_pt_now goes out as -1.
        if (banner != null)
        {
            root["banner"] = banner;
        }
        if (special_name != null)
        {
            root["special_name"] = special_name;
        }
        root["special_end_time"].AsInt = special_end_time;
        root["special_rank_now"].AsInt = special_rank_now;
        root["special_pt_now"].AsInt = special_pt_now;
        if (rewardList != null)
        {
            for (int i = 0; i < rewardList.Count; i++)
            {
                // An empty rewardList appends nothing, so no reward key is written.
                root["reward"][-1].AsInt = rewardList[i];
            }
        }
        root["mp_cost"].AsInt = mp_cost;
        root["tour_id"].AsInt = tour_id;
        return root;
    }
}

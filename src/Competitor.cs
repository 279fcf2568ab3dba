/*
 * Holds one competitor's profile and recorded answers, read from a SimpleJSON node and written
 * back by GetJsonClass in a shape the JSON constructor reads again. The answers form nested rounds
 * of entries of floats. When they are present, the constructor also derives running time and turn
 * totals per round, and stored ans_time and ans_turns arrays then override those totals. ToString
 * renders the identity fields and the answer tree as indented text.
 */
using System;
using SimpleJSON;
using System.Collections.Generic;

[Serializable]
public class Competitor
{
    public int id;
    public string fb_id = string.Empty;
    public int captain;
    public string name = string.Empty;
    public int lv;
    public string comment = string.Empty;
    /// <summary>
    /// Indexed as ans[round][entry][value]; within an entry, index 1 is read as the time that feeds
    /// ans_time.
    /// </summary>
    public List<List<List<float>>> ans;
    public int prev_rank;
    /// <summary>
    /// Running totals, one per round: entry i is the summed time of rounds 0 through i, not of
    /// round i alone.
    /// </summary>
    public List<float> ans_time;
    /// <summary>
    /// Running totals of entry counts, one per round, built the same way as ans_time.
    /// </summary>
    public List<int> ans_turns;

    /// <summary>
    /// Lists start empty rather than null, so ToString and callers can iterate them without null
    /// checks.
    /// </summary>
    public Competitor()
    {
        ans = new List<List<List<float>>>();
        ans_time = new List<float>();
        ans_turns = new List<int>();
    }
    public Competitor(JSONNode json)
    {
        ans = new List<List<List<float>>>();
        ans_time = new List<float>();
        ans_turns = new List<int>();
        // Each key is read only when present; an absent key leaves the field at its initializer.
        if (json["id"] != null)
        {
            id = json["id"].AsInt;
        }
        if (json["fb_id"] != null)
        {
            fb_id = json["fb_id"];
        }

        if (json["captain"] != null)
        {
            captain = json["captain"].AsInt;
        }

        if (json["name"] != null)
        {
            name = json["name"];
        }

        if (json["lv"] != null)
        {
            lv = json["lv"].AsInt;
        }

        if (json["comment"] != null)
        {
            comment = json["comment"];
        }

        if (json["ans"] != null)
        {
            for (int i = 0; i < json["ans"].Count; ++i)
            {
                List<List<float>> trun = new List<List<float>>();
                for (int j = 0; j < json["ans"][i].Count; ++j)
                {
                    List<float> action = new List<float>();
                    for (int k = 0; k < json["ans"][i][j].Count; ++k)
                    {
                        action.Add(json["ans"][i][j][k].AsFloat);
                    }
                    trun.Add(action);
                }
                ans.Add(trun);
            }


            // time_sum and turns_sum are never reset between rounds, so both lists accumulate.
            // Example: ans [[[x,2.5],[y,1]],[[z,3]]] gives ans_time [3.5, 6.5] and ans_turns [2,
            // 3].
            float time_sum = 0;
            int turns_sum = 0;
            for (int i = 0; i < ans.Count; ++i)
            {
                for (int j = 0; j < ans[i].Count; ++j)
                {
                    // Every entry must hold at least two values, or this index throws.
                    time_sum += ans[i][j][1];
                }
                ans_time.Add(time_sum);
                turns_sum += ans[i].Count;
                ans_turns.Add(turns_sum);
            }
        }

        // Stored ans_time and ans_turns values replace any derived from ans, so JSON written by
        // GetJsonClass reads back with each list holding one entry per round.
        if (json["ans_time"] != null)
        {
            ans_time.Clear();
            for (int i = 0; i < json["ans_time"].Count; ++i)
            {
                ans_time.Add(json["ans_time"][i].AsFloat);
            }
        }

        if (json["ans_turns"] != null)
        {
            ans_turns.Clear();
            for (int i = 0; i < json["ans_turns"].Count; ++i)
            {
                ans_turns.Add(json["ans_turns"][i].AsInt);
            }
        }

        if (json["prev_rank"] != null)
        {
            prev_rank = json["prev_rank"].AsInt;
        }
    }

    /// <summary>
    /// Nested arrays are built with SimpleJSON's [-1] index, which appends a new element. An empty
    /// ans, ans_time or ans_turns list writes no key at all, and the constructor reads that back as
    /// an empty list.
    /// </summary>
    public JSONClass GetJsonClass()
    {
        JSONClass root = new JSONClass();
        root["id"].AsInt = id;
        root["fb_id"] = fb_id;
        root["captain"].AsInt = captain;
        root["name"] = name;
        root["lv"].AsInt = lv;
        root["comment"] = comment;

        if (ans != null)
        {
            for (int i = 0; i < ans.Count; ++i)
            {
                JSONClass action = new JSONClass();
                for (int j = 0; j < ans[i].Count; ++j)
                {
                    JSONClass trun = new JSONClass();
                    for (int k = 0; k < ans[i][j].Count; ++k)
                    {
                        // trun["data"] is only a scratch array: values are appended to it, then
                        // the whole array is appended to action["data"], which in turn becomes one
                        // round under root["ans"].
                        trun["data"][-1].AsFloat = ans[i][j][k];
                    }
                    action["data"][-1] = trun["data"];
                }
                root["ans"][-1] = action["data"];
            }
        }

        root["prev_rank"].AsInt = prev_rank;

        if (ans_time != null)
        {
            for (int i = 0; i < ans_time.Count; ++i)
            {
                root["ans_time"][-1].AsFloat = ans_time[i];
            }
        }
        if (ans_turns != null)
        {
            for (int i = 0; i < ans_turns.Count; ++i)
            {
                root["ans_turns"][-1].AsInt = ans_turns[i];
            }
        }
        return root;
    }

    /// <summary>
    /// Only the identity fields and ans are printed; comment, prev_rank and the derived lists are
    /// left out.
    /// </summary>
    public override string ToString()
    {
        string str = string.Format("id: {0}\nfb_id: {1}\ncaptain: {2}\nname: {3}\nlv: {4}",
                                   id, fb_id, captain, name, lv);
        str += "\nans: {\n";
        for (int i = 0; i < ans.Count; ++i)
        {
            str += "\t[\n";
            for (int j = 0; j < ans[i].Count; ++j)
            {
                str += "\t\t[\n";
                for (int k = 0; k < ans[i][j].Count; ++k)
                {
                    str += string.Format("\t\t\t{0}\n", ans[i][j][k]);
                }
                str += "\t\t]\n";
            }
            str += "\t]\n";
        }
        str += "}";
        return str;
    }
}

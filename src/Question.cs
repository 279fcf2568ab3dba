/*
 * Holds one quiz question: id, category, question text, a list of answer texts and a percent
 * value. It can be built empty, copied, or read from JSON, and GetJsonClass writes it back under
 * the same keys. ToString formats it as multi-line text.
 */
using UnityEngine;
using SimpleJSON;


[System.Serializable]
public class Question
{
    public int id;

    public Catogary cat;

    public string q = string.Empty;

    public System.Collections.Generic.List<string> a;

    public int percent;

    public Question()
    {
        this.a = new System.Collections.Generic.List<string>();
    }

    public Question(Question myQ)
    {
        this.id = myQ.id;
        this.cat = myQ.cat;
        this.q = myQ.q;
        // The answer list is shared with the source, not duplicated.
        this.a = myQ.a;
        this.percent = myQ.percent;
    }

    public Question(JSONNode json)
    {
        this.a = new System.Collections.Generic.List<string>();
        if (json["id"] != null)
            this.id = json["id"].AsInt;
        if (json["cat"] != null)
            this.cat = (Catogary)json["cat"].AsInt;
        if (json["q"] != null)
            this.q = (string)json["q"];
        if (json["a"] != null)
        {
            for (int i = 0; i < json["a"].Count; i++)
            {
                this.a.Add((string)json["a"][i]);
            }
        }
        if (json["percent"] != null)
            this.percent = json["percent"].AsInt;
    }

    public JSONClass GetJsonClass()
    {
        JSONClass jso = new JSONClass();

        jso["id"].AsInt = this.id;
        jso["cat"].AsInt = (int)this.cat;
        if(this.q != null)
            jso["q"] = (JSONData)this.q;
        if(this.a != null)
        {
            for(int i=0 ; i<this.a.Count ; i++)
            {
                // Appends each answer as the next array element; an empty list writes no "a" key.
                jso["a"][-1] = (JSONData)this.a[i];
            }
        }
        jso["percent"].AsInt = this.percent;

        return jso;
    }

    public override string ToString()
    {
        // Reads a[0] through a[3] directly, so the list must hold at least four answers; with
        // fewer, the indexer throws ArgumentOutOfRangeException.
        return string.Format("id: {0}\ncat: {1}\nq: {2}\n" +
                             "a: [\n1.{3}\n2.{4}\n3.{5}\n4.{6}\n]\npercent: {7}",
                             id, cat, q,
                             a[0], a[1], a[2], a[3],
                             percent);
    }
}

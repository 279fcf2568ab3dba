/*
 * Holds one battle of a mission or tournament as parsed from server JSON: its position, kind,
 * question, enemy line-up and optional drop. GetJsonClass writes the same keys back out. The JSON
 * constructor resolves each enemy by finding its card id in GlobalObjects.allCardData, so that
 * card table must be loaded before any battle JSON is parsed. DropItem follows the same pattern,
 * where a missing key leaves the field at its default.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

[System.Serializable]
public class BattleData
{
    public enum Type
    {
        RegularBattle = 1,
        Ordering = 2,
    }

    public int pos;
    public Type type;
    public Question question;
    public List<EnemySpirit> enemy;
    public DropItem drop;

    public BattleData()
    {
        enemy = new List<EnemySpirit>();
    }

    public BattleData(JSONNode json)
    {
        enemy = new List<EnemySpirit>();

        if (json["pos"] != null)
        {
            pos = json["pos"].AsInt;
        }

        if (json["type"] != null)
        {
            // A number other than 1 or 2 is cast as is and gives a Type value with no named
            // member.
            type = (Type)json["type"].AsInt;
        }

        if (json["question"] != null)
        {
            question = new Question(json["question"]);
        }
        else
        {
            // A missing question still yields a non-null Question, so a battle built from JSON
            // writes a question key when serialized.
            question = new Question();
        }

        if (json["enemy"] != null)
        {
            for (int i = 0; i < json["enemy"].Count; i++)
            {
                // Find yields null when no loaded card has the id. The level call passes true
                // here, while deck cards in MissionData pass false.
                MySpirit myspirit = new MySpirit(GlobalObjects.allCardData.Find((MySpirit c) => { return c.id == json["enemy"][i]["card_id"].AsInt; }));
                myspirit.SetLv(json["enemy"][i]["lv"].AsInt, true);
                EnemySpirit enemy = new EnemySpirit(myspirit);
                this.enemy.Add(enemy);
            }
        }

        if (json["drop"] != null)
        {
            drop = new DropItem(json["drop"]);
        }
    }

    public JSONClass GetJsonClass()
    {
        JSONClass json = new JSONClass();

        json["pos"].AsInt = pos;
        json["type"].AsInt = (int)type;

        if (question != null)
        {
            json["question"] = question.GetJsonClass();
        }

        if (enemy != null)
        {
            for (int i = 0; i < enemy.Count; i++)
            {
                // Indexing a SimpleJSON node with -1 appends to an array, so enemies serialize as
                // a JSON array in list order. An empty list never touches the key and writes no
                // enemy entry, which the constructor reads back as an empty list.
                json["enemy"][-1] = enemy[i].GetJsonClass();
            }
        }

        if (drop != null)
        {
            json["drop"] = drop.GetJsonClass();
        }

        return json;
    }
}

[System.Serializable]
public class DropItem
{
    public enum Type
    {
        Spirit = 1,
        Gold = 2
    }

    public DropItem.Type type;
    public int value;

    public DropItem()
    {
    }

    public DropItem(JSONNode json)
    {
        // Missing keys leave type at 0, which is not a named DropItem.Type, and value at 0.
        if (json["type"] != null)
        {
            type = (Type)json["type"].AsInt;
        }

        if (json["value"] != null)
        {
            value = json["value"].AsInt;
        }
    }

    public JSONClass GetJsonClass()
    {
        JSONClass json = new JSONClass();

        json["type"].AsInt = (int)type;
        json["value"].AsInt = value;

        return json;
    }
}

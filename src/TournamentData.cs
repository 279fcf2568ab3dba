/**
 * Tournament Data
 */
using System;
using System.Collections.Generic;
using SimpleJSON;

[Serializable]
public class TournamentData
{
    public MissionSetting setting;
    public List<MySpirit> deck;
    public List<BattleData> battle;
    public List<Competitor> competitor;
    public List<Question> question;
    /// <summary>
    /// Filled only through AddRankData; neither constructor reads it from JSON, and GetJsonClass
    /// leaves it out.
    /// </summary>
    public JSONClass competitorRank;

	/// <summary>
	/// Initializes a new instance of the <see cref="TournamentData"/> class.
	/// </summary>
	/// <param name="json">Json.</param>
	public TournamentData(JSONNode json)
	{
        // Every list starts empty, so missing keys still yield collections that can be iterated.
        // The parameterless constructor leaves them null, which GetJsonClass guards against.
        deck = new List<MySpirit>();
        battle = new List<BattleData>();
        competitor = new List<Competitor>();
        question = new List<Question>();
        competitorRank = new JSONClass();
        if (json["setting"] != null)
        {
            setting = new MissionSetting(json["setting"]);
        }
        else
        {
            // A missing setting key gets a default MissionSetting rather than null.
            setting = new MissionSetting();
        }

        if(json["deck"] != null)
        {
            for (int i = 0; i < json["deck"].Count; i++)
            {
                // Each deck entry is looked up in GlobalObjects.allCardData by card_id, and
                // List.Find returns null when no card matches; the level from the same entry is
                // applied next.
                MySpirit card = new MySpirit(GlobalObjects.allCardData.Find(c => c.id == json["deck"][i]["card_id"].AsInt));
                card.SetLv(json["deck"][i]["lv"].AsInt, false);
                deck.Add(card);
            }
        }

        if (json["battle"] != null)
        {
            //build battle
            for(int i = 0; i < json["battle"].Count; ++i)
            {     
                BattleData battleData = new BattleData(json["battle"][i]);

                battle.Add(battleData);
            }
        }

        if (json["competitor"] != null)
        {
            for (int i = 0; i < json["competitor"].Count; ++i)
            {
                // The local variable shadows the field, so the field is reached through
                // this.competitor.
                Competitor competitor = new Competitor(json["competitor"][i]);
                this.competitor.Add(competitor);
            }
        }

        if(json["question"] != null)
        {
            for (int i = 0; i < json["question"].Count; ++i)
            {
                var instance = new Question(json["question"][i]);
                question.Add(instance);
            }
        }
	}


    public TournamentData()
    {
        competitorRank = new JSONClass();
    }

    public JSONClass GetJsonClass()
    {

        JSONClass root = new JSONClass();

        if (setting != null)
        {
            root["setting"] = setting.GetJsonClass();
        }

        if (deck != null)
        {
            for (int i = 0; i < deck.Count; i++)
            {
                root["deck"][-1] = deck[i].GetJsonClass();
            }
        }

        if (battle != null)
        {
            for (int i = 0; i < battle.Count; i++)
            {
                root["battle"][-1] = battle[i].GetJsonClass();
            }
        }

        if (competitor != null)
        {
            for (int i = 0; i < competitor.Count; i++)
            {
                root["competitor"][-1] = competitor[i].GetJsonClass();
            }
        }

        if (question != null)
        {
            for (int i = 0; i < question.Count; i++)
            {
                root["question"][-1] = question[i].GetJsonClass();
            }
        }

        return root;
    }

    public void AddRankData(JSONNode json)
    {
        // Each call appends json to the array under data, so entries keep arrival order;
        // duplicates are not checked.
        competitorRank["data"][-1] = json;
    }

    public JSONClass GetRankJSON()
    {
        // Returns the same object this instance holds, so edits by the caller change its rank
        // data.
        return competitorRank;
    }
}

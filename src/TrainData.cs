/*
 * Holds a training session's competitor and questions parsed from a SimpleJSON node.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;

[Serializable]
public class TrainData
{
    public List<Question> question;
    public Competitor competitor;
    public MissionLog log;

    public TrainData(JSONNode json)
    {
        // AsObject and AsArray return null unless the key holds that kind of node, so a missing or
        // wrongly shaped value leaves competitor or question null.
        if (json["competitor"].AsObject != null)
        {
            competitor = new Competitor(json["competitor"]);
        }

        if (json["question"].AsArray != null)
        {
            question = new List<Question>();
            for (int i = 0; i < json["question"].Count; ++i)
            {
                var instance = new Question(json["question"][i]);
                question.Add(instance);
            }
        }
    }
}

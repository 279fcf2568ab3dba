/*
 * Marks a Spirit as an enemy without adding fields. It can be built from another enemy, from a
 * player's MySpirit or from JSON, and its JSON form is exactly the base Spirit's.
 */
using UnityEngine;
using SimpleJSON;

/// <summary>
/// 怪物類別，attribute=> 靈力、水火雷
/// </summary>
[System.Serializable]
public class EnemySpirit : Spirit
{
    public EnemySpirit(EnemySpirit spirit) : base(spirit)
    {
        // copy base class
        this.enemy_cd = spirit.enemy_cd;
        this.enemy_skill = spirit.enemy_skill;
        this.enemy_skill_cd = spirit.enemy_skill_cd;
    }

    /// <summary>
    /// Only the base Spirit fields are copied; MySpirit's skills, formulas and other player data
    /// are dropped.
    /// </summary>
    public EnemySpirit(MySpirit spirit) : base(spirit)
    {
    }

    public EnemySpirit() : base()
    {
    }

    public EnemySpirit(JSONNode json)
    {
        SetJsonData(json);
    }

    public override JSONClass GetJsonClass()
    {
        JSONClass jso = base.GetJsonClass();

        return jso;
    }

    public override void SetJsonData(JSONNode json)
    {
        base.SetJsonData(json);
    }
}

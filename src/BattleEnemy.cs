/*
 * Wraps an enemy spirit with the state a battle changes: remaining HP, the turns left before it
 * attacks, and a list of active buff effects. It can be built from an EnemySpirit when a fight
 * starts, or restored from JSON. GetJsonClass and SetJsonData save and load that state on top of
 * the base fields.
 */
using UnityEngine;
using SimpleJSON;

/// <summary>
/// 怪物類別，attribute=> 靈力、水火雷
/// </summary>
public class BattleEnemy : EnemySpirit
{
    public int current_hp;

    public int current_atk_cd;

    public System.Collections.Generic.List<SkillEffect> buffSkills;

    public BattleEnemy(EnemySpirit enemySpirit) : base(enemySpirit)
    {
        this.current_hp = enemySpirit.hp_now;
        // Random.Range with int arguments excludes its upper bound, so this picks a value from 1
        // to enemy_cd inclusive. With enemy_cd 3, the first attack comes after 1, 2 or 3 turns.
        this.current_atk_cd = UnityEngine.Random.Range(1, this.enemy_cd + 1);
    }

    public BattleEnemy()
    {
        this.buffSkills = new System.Collections.Generic.List<SkillEffect>();
    }

    public BattleEnemy(JSONNode json)
    {
        SetJsonData(json);
    }

    public override JSONClass GetJsonClass()
    {
        JSONClass jso = base.GetJsonClass();

        jso["current_hp"].AsInt = this.current_hp;
        jso["current_atk_cd"].AsInt = this.current_atk_cd;

        if (this.buffSkills != null)
        {
            for (int i = 0; i < this.buffSkills.Count; i++)
            {
                SkillEffect skillEffect = this.buffSkills[i];
                // In SimpleJSON, index -1 appends to an array, so each effect becomes the next
                // element of "buffSkills". An empty list writes no key.
                jso["buffSkills"][-1] = (JSONNode)skillEffect.GetJsonClass();
            }
        }

        return jso;
    }

    public override void SetJsonData(JSONNode json)
    {
        // Runs first so that hp_now and enemy_cd from the same JSON are set before they serve as
        // fallbacks below.
        base.SetJsonData(json);
        if (json["current_hp"] != null)
        {
            this.current_hp = json["current_hp"].AsInt;
        }
        else
        {
            this.current_hp = this.hp_now;
        }
        
        if (json["current_atk_cd"] != null)
        {
            this.current_atk_cd = json["current_atk_cd"].AsInt;
        }
        else
        {
            this.current_atk_cd = this.enemy_cd;
        }
        
        // The list is replaced only when the key is present; otherwise it keeps whatever the
        // constructor left.
        if (json["buffSkills"] != null)
        {
            buffSkills = new System.Collections.Generic.List<SkillEffect>();
            for (int i = 0; i < json["buffSkills"].Count; i++)
            {
                SkillEffect skillEffect = new SkillEffect(json["buffSkills"][i]);
                buffSkills.Add(skillEffect);
            }
        }
    }
}

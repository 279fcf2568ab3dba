/*
 * Holds a player spirit's in-battle state on top of MySpirit: remaining HP, the countdown until
 * its special skill, and active buff effects. A battle copy starts at full hp_now with the special
 * countdown set to spe_cd. These fields are written to and read back from JSON after the base
 * class's data.
 */
using UnityEngine;
using SimpleJSON;

/// <summary>
/// 怪物類別，attribute=> 靈力、水火雷
/// </summary>
public class BattleSpirit : MySpirit
{
    public int current_hp;

    public int current_spe_cd;

    public System.Collections.Generic.List<SkillEffect> buffSkills;

    public BattleSpirit(MySpirit mySpirit) : base(mySpirit)
    {
        this.current_hp = mySpirit.hp_now;
        // The special skill starts on its full cooldown, unlike BattleEnemy, which draws a random
        // first attack delay.
        this.current_spe_cd = mySpirit.spe_cd;
        this.buffSkills = new System.Collections.Generic.List<SkillEffect>();
    }

    public BattleSpirit()
    {
        this.buffSkills = new System.Collections.Generic.List<SkillEffect>();
    }

    public BattleSpirit(JSONNode json)
    {
        SetJsonData(json);
    }

    public override JSONClass GetJsonClass()
    {
        JSONClass jso = base.GetJsonClass();

        jso["current_hp"].AsInt = this.current_hp;
        jso["current_spe_cd"].AsInt = this.current_spe_cd;

        if (this.buffSkills != null)
        {
            for (int i = 0; i < this.buffSkills.Count; i++)
            {
                SkillEffect skillEffect = this.buffSkills[i];
                // Appends each effect as the next element of the "buffSkills" array; nothing is
                // written for an empty list.
                jso["buffSkills"][-1] = (JSONNode)skillEffect.GetJsonClass();
            }
        }

        return jso;
    }

    public override void SetJsonData(JSONNode json)
    {
        // Must run first: MySpirit.SetJsonData recomputes hp_now from lv and hp_formula, and that
        // value is the fallback for current_hp when the JSON has none.
        base.SetJsonData(json);
        if (json["current_hp"] != null)
        {
            this.current_hp = json["current_hp"].AsInt;
        }
        else
        {
            this.current_hp = this.hp_now;
        }

        if (json["current_spe_cd"] != null)
        {
            this.current_spe_cd = json["current_spe_cd"].AsInt;
        }
        else
        {
            // A missing countdown is treated as a full cooldown, not as ready.
            this.current_spe_cd = this.spe_cd;
        }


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

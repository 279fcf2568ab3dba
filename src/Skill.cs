using UnityEngine;
using SimpleJSON;
using System;

/// <summary>
/// Skill with a trigger condition and effects; its JSON uses capitalised keys.
/// </summary>
[System.Serializable]
public class Skill
{

    public int id;

    /// <summary>
    /// Skill conditional type
    /// </summary>
    public Skill.SkillCondition skillCond;

    /// <summary>
    /// Value of conditional, should be per type's setting
    /// </summary>
    public int skillCondVal = 0;

    /// <summary>
    /// Name of skill will be in PlayerSelectedSpirit class currently
    /// </summary>
    public string name;

    /// <summary>
    /// Description of skill will be in PlayerSelectedSpirit class currently
    /// </summary>
    public string descr;

    public System.Collections.Generic.List<SkillEffect> skillEffects;

    /// <summary>
    /// Animation ID will be converted to real Animation class in SpiritSkillSelectAuto class
    /// </summary>
    public int animation_id = 0;

    public SkillType skillType = SkillType.AnswerSkill;

    /// <summary>
    /// SkillCondition
    /// </summary>
    public enum SkillCondition
    {
        None                = 1,    // 無需觸發限制
        Combo               = 2,    // 連擊數
        RemainHPAbove       = 3,    // 剩餘血量大於, 以% HP
        RemainHPBelow       = 4,    // 剩餘血量小於, 以% HP
        MemberDead          = 5,    // 小隊陣亡數
        MemberType          = 6,    // 相同屬性表心數量
        QuestionTypeNumber  = 7,    // 不同類型問題數量
    }

    public enum SkillType
    {
        AnswerSkill = 0,            // Answer skill
        SpecialSkill = 1,           // Special skill
    }

    public Skill()
    {
    }

    public Skill(JSONNode json)
    {
        this.skillEffects = new System.Collections.Generic.List<SkillEffect>();
        if (json["Id"] != null)
        {
            this.id = json["Id"].AsInt;
        }

        if (json["AnimationId"] != null)
        {
            this.animation_id = json["AnimationId"].AsInt;
        }
        
        // A SkillCond of 0 is skipped; the field then keeps its default of 0, which is not a
        // defined SkillCondition.
        if (json["SkillCond"] != null && json["SkillCond"].AsInt != 0)
        {
            this.skillCond = (SkillCondition)json["SkillCond"].AsInt;
        }

        if (json["SkillCondVal"] != null)
        {
            this.skillCondVal = json["SkillCondVal"].AsInt;
        }

        if (json["SkillEffect"] != null && json["SkillEffect"].Count > 0)
        {
            for(int i=0 ; i<json["SkillEffect"].Count ; i++)
            {
                // Each effect is stored as a JSON string and parsed again here; GetJsonClass
                // writes it back the same way.
                SkillEffect skillEffect = new SkillEffect(JSON.Parse((string)json["SkillEffect"][i]));
                this.skillEffects.Add(skillEffect);
            }
        }

        if (json["SkillType"] != null)
        {
            this.skillType = (SkillType)json["SkillType"].AsInt;
        }
    }

    public JSONClass GetJsonClass()
    {
        JSONClass jso = new JSONClass();

        jso["Id"].AsInt = this.id;
        jso["SkillCond"].AsInt = (int)this.skillCond;
        jso["SkillCondVal"].AsInt = this.skillCondVal;
        
        // The name and description are written as Name and Descr, but the JSON constructor never
        // reads them back.
        if (this.name != null)
            jso["Name"] = (JSONData)this.name;
        if (this.descr !=  null)
        jso["Descr"] = (JSONData)this.descr;
        jso["AnimationId"].AsInt = this.animation_id;
        if (this.skillEffects != null)
        {
            for (int i = 0; i < this.skillEffects.Count; i++)
            {
                jso["SkillEffect"][-1] = (JSONData)this.skillEffects[i].GetJsonClass().ToString();
            }
        }

        jso["SkillType"].AsInt = (int)this.skillType;

        return jso;
    }
}

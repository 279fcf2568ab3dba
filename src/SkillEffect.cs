/// <summary>
/// Skill effect.。
/// </summary>
using System;
using SimpleJSON;

/// <summary>
/// Skill effect.
/// </summary>
[Serializable]
public class SkillEffect
{
	/// <summary>
	/// The type.
	/// </summary>
	public enum Type
	{
        /// <summary>
        /// The atk A buffs.
        /// </summary>
        AtkBuffByValue = 1,

        /// <summary>
        /// The damage 2 buf.
        /// </summary>
        AtkBuffByPercent = 2,

        /// <summary>
        /// The type of the recover HP by value.
        /// </summary>
		RecoverHPByValue = 3,

        /// <summary>
        /// The type of the recover HP by %.
        /// </summary>
		RecoverHPByPercent = 4,

        /// <summary>
        /// The type of the reduce damage by value.
        /// </summary>
		ReduceDamageByValue = 5,

        /// <summary>
        /// The type of the reduce damage by precent.
        /// </summary>
		ReduceDamageByPercent = 6,

        /// <summary>
        /// The type of the atk instans by value.
        /// </summary>
		AtkInstantByValue = 7,

        /// <summary>
        /// The type of the atk instans by not buf or debuf 
        /// </summary>
		AtkInstantByPercent = 8,

        /// <summary>
        /// The type of the rebirth
        /// </summary>
		Revival = 9,

        /// <summary>
        /// Value 10 sits between Revival and AnswerKill; effect ids are stored as plain ints in
        /// JSON, so no existing number may be reused or reordered.
        /// </summary>
        ChangeType = 10,

        /// <summary>
        /// Answer then kill please
        /// </summary>
        AnswerKill = 11,
       
        /// <summary>
        /// delay turn
        /// </summary>
        DelayTurn = 12,
        
        /// <summary>
        /// death by poison
        /// </summary>
        Poison = 13,
        
        /// <summary>
        /// over time
        /// </summary>
        OT = 14,
        
        /// <summary>
        /// lock certian skill
        /// </summary>
        LockSkill = 15,
        
        /// <summary>
        /// disable spell
        /// </summary>
        LockAction = 16,
        
        /// <summary>
        /// attack by myslef
        /// </summary>
        ReflectAttack = 17,
        
        /// <summary>
        /// absorb attack
        /// </summary>
        Absorb = 18,
        
        /// <summary>
        /// explode
        /// </summary>
        Explode = 19,
        
        /// <summary>
        /// combo
        /// </summary>
        ComboAttack = 20,
        
        /// <summary>
        /// atk up by enemy number
        /// </summary>
        AtkUpDivideByEnemyNum = 21,
        
        /// <summary>
        /// fixed dmg to enemy (current health)
        /// </summary>
        DamageByFixedPercent = 22,
        
        /// <summary>
        /// red 2 type of dmg (debuff)
        /// </summary>
        ReduceDamageByMoon = 23,
        
        /// <summary>
        /// red 2 type of dmg (debuff)
        /// </summary>
        ReduceDamageByStar = 24,
        
        /// <summary>
        /// red 2 type of dmg (debuff)
        /// </summary>
        ReduceDamageByMoonAndStar = 25,
        
        /// <summary>
        /// red 2 type of dmg (debuff)
        /// </summary>
        ReduceDamageBySun = 26,
        
        /// <summary>
        /// red 2 type of dmg (debuff)
        /// </summary>
        ReduceDamageBySunAndMoon = 27,
        
        /// <summary>
        /// red 2 type of dmg (debuff)
        /// </summary>
        ReduceDamageBySunAndStar = 28,

        AtkAll = 29,

        HPBuff = 30,
    }

    /// <summary>
    /// Only AtkInstantByPercent and DamageByFixedPercent get a level other than the default None,
    /// which is used to pick the skill animation.
    /// </summary>
    public enum EffectLevel
    {
        None = 0,
        Small = 1,
        Med = 2,
        Huge = 3
    }

    #region Property


    /// <summary>
    /// The type.
    /// </summary>
    public Type id;

    /// <summary>
    /// The value.
    /// </summary>
    public int value;

    /// <summary>
    /// The target.
    /// </summary>
    public Spirit.Type target = Spirit.Type.Self;

    /// <summary>
    /// skill effect round
    /// </summary>
    public int round;

    /// <summary>
    /// effect level, for play good skill animation setting
    /// </summary>
    public EffectLevel effectLevel;


    #endregion

    #region Function

    /// <summary>
    /// Initializes a new instance of the <see cref="SkillEffect"/> class.
    /// </summary>
	public SkillEffect()
	{
		
	}


    /// <summary>
    /// Initializes a new instance of the <see cref="SkillEffect"/> class.
    /// </summary>
    /// <param name="effect">Effect.</param>
    public SkillEffect(SkillEffect effect)
    {
        // The copy does not take effectLevel; it is derived again from id, target and value so it
        // always matches them.
        id = effect.id;
        
        value = effect.value;

        target = effect.target;

        round = effect.round;

        UpdateEffectLevel();
    }

    /// <summary>
    /// init Skill effect from json data
    /// </summary>
    /// <param name="json">Json.</param>
    public SkillEffect(JSONNode json)
    {
        // An id of 0 or a missing id leaves the default enum value 0, which has no named member.
        if (json["id"] != null && json["id"].AsInt != 0)
        {
            id = (Type)(json["id"].AsInt);
        }

        if (json["value"] != null)
        {
            value = json["value"].AsInt;
        }

        if (json["target"] != null)
        {
            // Target is cast without a range check, so an unknown number gives an unnamed
            // Spirit.Type rather than an error.
            target = (Spirit.Type)json["target"].AsInt;
        }

        if (json["round"] != null)
        {
            round = json["round"].AsInt;
        }

        // Must run after id, value and target are read, because the level is derived from all
        // three.
        UpdateEffectLevel();
    }
    
    /// <summary>
    /// Stores in json class .
    /// </summary>
    /// <returns>The in json class.</returns>
    public JSONClass GetJsonClass()
    {
        // effectLevel is not written; readers rebuild it from the stored fields.
        JSONClass effectJson = new JSONClass();

        effectJson["id"].AsInt = (int)id;
        effectJson["value"].AsInt = value;
        effectJson["target"].AsInt = (int)target;

        effectJson["round"].AsInt = round;

        return effectJson;
    }

    /// <summary>
    /// update value of effect level
    /// </summary>
    public void UpdateEffectLevel()
    {
        // Thresholds are inclusive at the low end: 30 gives Small, 31 to 99 Med, 100 Huge for a
        // non single target; for a single enemy 75 gives Med, 76 gives Huge.
        if(id == Type.AtkInstantByPercent)
        {
            if(target == Spirit.Type.EnemySingle) // big skill
            {
                if(value <= 75)
                {
                    effectLevel = EffectLevel.Med;
                }
                else
                {
                    effectLevel = EffectLevel.Huge;
                }
            }
            else //  normal skill
            {
                if(value <= 30)
                {
                    effectLevel = EffectLevel.Small;
                }
                else if(value < 100)
                {
                    effectLevel = EffectLevel.Med;
                }
                else
                {
                    effectLevel = EffectLevel.Huge;
                }
            }
        }
        else if (id == Type.DamageByFixedPercent)
        {
            // Example: 10 gives Small, 15 gives Med, 20 and above give Huge.
            if(value <= 10)
            {
                effectLevel = EffectLevel.Small;
            }
            else if(value < 20)
            {
                effectLevel = EffectLevel.Med;
            }
            else
            {
                effectLevel = EffectLevel.Huge;
            }
        }
    }
    #endregion
}

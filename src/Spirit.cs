/*
 * Base data for every spirit, whether player-owned or enemy: identity, element type, rank, level,
 * current stats, texts, and enemy-only cooldowns, skills, formulas and appear list. Derived
 * classes call its copy constructor and extend GetJsonClass and SetJsonData, which handle the base
 * keys first. SpiritTypeCompare picks the winner between two elements from the power-of-two values
 * of Water, Thunder and Fire.
 */
using UnityEngine;
using SimpleJSON;

/// <summary>
/// 怪物類別，attribute=> 靈力、水火雷
/// </summary>
[System.Serializable]
public class Spirit
{
    /// <summary>
    /// Values rise step by step from C at 1 to Sp at 8, and are stored in JSON as that number.
    /// </summary>
    public enum Rank
    {
        C  = 1,
        Cp = 2,
        B  = 3,
        Bp = 4,
        A  = 5,
        Ap = 6,
        S  = 7,
        Sp = 8
    }
    /// <summary>
    /// 以1, 4, 2 表示水, 火, 雷
    /// 需要注意剋制關係時可依此做 Mod
    /// </summary>
    public enum Type
    {
        /// <summary>
        /// Water 1, Thunder 2 and Fire 4 are single bits, so the combined members are bitwise ORs:
        /// WaterThunder 3, ThunderFire 6, FireWater 5, All 7. SpiritTypeCompare's log-based rule
        /// only gives whole numbers for the single-bit values.
        /// </summary>
        Self   = 8,
        Water  = 1,
        Thunder= 2,
        Fire   = 4,
        EnemySingle = 9,
        EnemyAll = 10,
        WaterThunder = Water | Thunder,
        ThunderFire = Thunder | Fire,
        FireWater = Fire | Water,
        All = Water | Thunder | Fire
    }

    public enum SpriteType
    {
        Big  = 0,
        Middle = 1,
        Small = 2,
        Deck = 3
    }

    public int id = 0;
    public int no = 0;

    /// <summary>
    /// Type of Spirt, there are 3 types - water, thunder, fire
    /// </summary>
    public Spirit.Type type;
    public int species;

    /// <summary>
    /// Rank of Spirt, from C -> S
    /// </summary>
    public Spirit.Rank rank;

    /// <summary>
    /// Level of Spirt
    /// </summary>
    public int lv = 0;

    /// <summary>
    /// Current ATK of Spirt
    /// </summary>
    public int atk_now = 0;

    /// <summary>
    /// Current HP of Spirt
    /// </summary>
    public int hp_now = 0;

    public int def_now = 0;

    public string name = string.Empty;
    public string descr = string.Empty;

    /// <summary>
    /// 原始圖(2~4合1張 / 部分排除)
    /// </summary>
    public int pic_detail = 0;

    /// <summary>
    /// Enemy-only settings; BattleEnemy draws its first attack delay from enemy_cd.
    /// </summary>
    public int enemy_cd;
    public int enemy_skill = 0;
    public int enemy_skill_cd;
    public Skill enemy_ans_skill;
    public Skill enemy_spe_skill;

    /// <summary>
    /// Used by MySpirit.SetLv when isEnemy is true.
    /// </summary>
    public string enemy_hp_formula;
    public string enemy_atk_formula;

    /// <summary>
    /// Written under the key "appear". It stays null when the JSON array is missing or empty.
    /// </summary>
    public System.Collections.Generic.List<int> appearList;

    public Spirit()
    {
    }
    
    /// <summary>
    /// Copies field by field; the skills and appearList are shared references, not duplicates.
    /// </summary>
    public Spirit(Spirit spirit)
    {
        this.id = spirit.id;
        this.no = spirit.no;
        this.type = spirit.type;
        this.species = spirit.species;
        this.lv = spirit.lv; 
        this.atk_now = spirit.atk_now;
        this.hp_now = spirit.hp_now;
        this.def_now = spirit.def_now;
        this.rank = spirit.rank;
        this.pic_detail = spirit.pic_detail;
        this.name = spirit.name;
        this.descr = spirit.descr;

        this.enemy_cd = spirit.enemy_cd;
        this.enemy_skill = spirit.enemy_skill;
        this.enemy_skill_cd = spirit.enemy_skill_cd;
        this.enemy_hp_formula = spirit.enemy_hp_formula;
        this.enemy_atk_formula = spirit.enemy_atk_formula;
        this.enemy_ans_skill = spirit.enemy_ans_skill;
        this.enemy_spe_skill = spirit.enemy_spe_skill;
        this.appearList = spirit.appearList;
    }

    public Spirit(JSONNode json)
    {
        SetJsonData(json);
    }


    public virtual JSONClass GetJsonClass()
    {
        JSONClass jso = new JSONClass();

        // The id is stored under "card_id", not "id", and SetJsonData reads it back from the same
        // key.
        jso["card_id"].AsInt = this.id;
        jso["no"].AsInt = this.no;
        jso["name"] = (JSONData)this.name;
        jso["descr"] = (JSONData)this.descr;

        jso["type"].AsInt = (int)this.type;
        jso["species"].AsInt = (int)this.species;

        jso["rank"].AsInt = (int)this.rank;
        jso["lv"].AsInt = this.lv;
        jso["atk_now"].AsInt = this.atk_now;
        jso["hp_now"].AsInt = this.hp_now;
        jso["def_now"].AsInt = this.def_now;
        jso["pic_detail"].AsInt = this.pic_detail;

        jso["enemy_cd"].AsInt = this.enemy_cd;
        jso["enemy_skill"].AsInt = this.enemy_skill;
        jso["enemy_skill_cd"].AsInt = this.enemy_skill_cd;
        if (this.enemy_hp_formula != null)
            jso["enemy_hp_formula"] = (JSONData)this.enemy_hp_formula;
        if (this.enemy_atk_formula != null)
            jso["enemy_atk_formula"] = (JSONData)this.enemy_atk_formula;

        // Each entry is appended; a null or empty list writes no "appear" key.
        if (this.appearList != null)
        {
            for (int i = 0; i < appearList.Count; i++)
            {
                jso["appear"][-1].AsInt = appearList[i];
            }
        }

        if (this.enemy_ans_skill != null)
        {
            jso["enemy_ans_skill"] = (JSONNode)this.enemy_ans_skill.GetJsonClass();
        }

        if (this.enemy_spe_skill != null)
        {
            jso["enemy_spe_skill"] = (JSONNode)this.enemy_spe_skill.GetJsonClass();
        }

        return jso;
    }

    public virtual void SetJsonData(JSONNode json)
    {
        // Every field is set only when its key is present, so partial JSON updates only those
        // fields. Derived classes call this first and then read their own keys.
        if (json["card_id"] != null)
            this.id = json["card_id"].AsInt;
        
        if (json["no"] != null)
            this.no = json["no"].AsInt;

        if (json["type"] != null)
            this.type = (Type)json["type"].AsInt;

        if (json["species"] != null)
            this.species = json["species"].AsInt;

        if (json["lv"] != null)
            this.lv = json["lv"].AsInt;

        if (json["atk_now"] != null)
            this.atk_now = json["atk_now"].AsInt;

        if (json["hp_now"] != null)
            this.hp_now = json["hp_now"].AsInt;

        if (json["def_now"] != null)
            this.def_now = json["def_now"].AsInt;

        if (json["rank"] != null)
            this.rank = (Rank)json["rank"].AsInt;

        if (json["pic_detail"] != null)
            this.pic_detail = json["pic_detail"].AsInt;

        if (json["name"] != null)
        {
            this.name = (string)json["name"];
        }

        if (json["descr"] != null)
        {
            this.descr = (string)json["descr"];
        }

        if (json["enemy_cd"] != null)
            this.enemy_cd = json["enemy_cd"].AsInt;

        if (json["enemy_skill"] != null)
            this.enemy_skill = json["enemy_skill"].AsInt;

        if (json["enemy_skill_cd"] != null)
            this.enemy_skill_cd = json["enemy_skill_cd"].AsInt;

        if (json["enemy_hp_formula"] != null)
            this.enemy_hp_formula = (string)json["enemy_hp_formula"];

        if (json["enemy_atk_formula"] != null)
            this.enemy_atk_formula = (string)json["enemy_atk_formula"];

        // SimpleJSON's AsObject is null for non-object values, so those are ignored and the
        // current skill is kept.
        if (json["enemy_ans_skill"] != null && json["enemy_ans_skill"].AsObject != null)
        {
            this.enemy_ans_skill = new Skill(json["enemy_ans_skill"]);
        }
        
        if (json["enemy_spe_skill"] != null && json["enemy_spe_skill"].AsObject != null)
        {
            this.enemy_spe_skill = new Skill(json["enemy_spe_skill"]);
        }

        // An empty array is treated like a missing key and leaves appearList unchanged.
        if (json["appear"] != null && json["appear"].Count > 0)
        {
            this.appearList = new System.Collections.Generic.List<int>();
            for (int i = 0; i < json["appear"].Count; i++)
            {
                appearList.Add(json["appear"][i].AsInt);
            }
        }
    }

    /// <summary>
    /// 比較怪物元素相剋關係，後者是否剋制前者
    /// 若相同，回傳前者
    /// </summary>
    /// <param name="typeA">前者怪物類型</param>
    /// <param name="typeB">後者怪物類型</param>
    public static Spirit.Type SpiritTypeCompare(Spirit.Type typeA, Spirit.Type typeB)
    {
        // A tie returns the shared type, the same result a win by typeA gives.
        if (typeA == typeB)
            return typeA;

        // Log base 2 turns Water, Thunder and Fire into 0, 1 and 2, and typeA wins when it is one
        // step ahead modulo 3. Thunder against Water gives (1 - 0 + 3) % 3 = 1, so Thunder. Water
        // against Thunder gives 2, so Thunder again. The cycle is Thunder over Water, Water over
        // Fire, Fire over Thunder, and the winner is returned in either argument order.
        if ((Mathf.Log((int)typeA, 2) - Mathf.Log((int)typeB, 2) + 3) % 3 == 1)
            return typeA;

        return typeB;
    }
}

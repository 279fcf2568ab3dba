/*
 * Models a spirit the player owns. On top of the shared Spirit data it carries answer and special
 * skills, a special cooldown, deck and shop costs, feeding and evolution data, stat formulas,
 * experience and flags. The copy and JSON paths both end by recomputing hp_now and atk_now from lv
 * through CardPropCalculator, so these stats follow the formulas rather than any saved value.
 * SetLv does the same after a level change, and can use the enemy formulas inherited from Spirit
 * instead. GetJsonClass and SetJsonData share the same keys, so a spirit can be saved and read
 * back.
 */
using UnityEngine;
using SimpleJSON;

/// <summary>
/// 怪物類別，attribute=> 靈力、水火雷
/// </summary>
[System.Serializable]
public class MySpirit : Spirit
{
    /// <summary>
    /// Answer skill
    /// 回答此類別隊員的問題，可以增加的精靈improving effect
    /// </summary>
    public Skill ans_skill;

    /// <summary>
    /// Special skill of Spirt
    /// </summary>
    public Skill spe_skill;

    /// <summary>
    /// CD of Spirt's special skill
    /// </summary>
    public int spe_cd;
    public int deck_cost = 0;
    public int pool_id = 0;
    public int price = 0;
    public int lock_price;
    public int unlock_crystal = 0;

    /// <summary>
    /// Exp added of Spirt after feed
    /// </summary>
    public int feed_exp = 0;
    public int feed_exp_diff = 0;

    public int evo_max = 0;
    public int evo_now = 0;
    public int evo_next = 0;
    public int evo_price = 0;


    /// <summary>
    /// Saved as a JSON array of ints under "evo_material".
    /// </summary>
    public System.Collections.Generic.List<int> evo_material;

    /// <summary>
    /// 靈力計算公式
    /// 使用函式 - Calculate.static public float Get(int x, string s)
    /// 皆以x = level帶入
    /// </summary>
    public string hp_formula;

    /// <summary>
    /// 攻擊計算公式
    /// 使用函式 - Calculate.static public float Get(int x, string s)
    /// 皆以x = level帶入
    /// </summary>
    public string atk_formula;

    public string def_formula;

    /// <summary>
    /// 現有經驗值
    /// </summary>
    public int exp = 0;

    public bool is_evo = false;
    public bool is_fav = false;
    public bool is_lock = false;
    /// <summary>
    /// Initialized at declaration, so it is non-null after every constructor; SetJsonData replaces
    /// it when the key is present.
    /// </summary>
    public System.Collections.Generic.List<int> unlock_friends = new System.Collections.Generic.List<int>();

    public int created;

    public MySpirit() : base()
    {
        // Only this constructor and the Spirit-based one create an empty evo_material; the JSON
        // constructor leaves it null until SetJsonData finds the key.
        this.evo_material = new System.Collections.Generic.List<int>();
    }

    public MySpirit(MySpirit spirit) : base(spirit)
    {
        this.evo_material = new System.Collections.Generic.List<int>();
        
        this.ans_skill = spirit.ans_skill;
        this.spe_skill = spirit.spe_skill;
        this.spe_cd = spirit.spe_cd;
        this.pool_id = spirit.pool_id;
        this.deck_cost = spirit.deck_cost;
        this.price = spirit.price;
        this.lock_price = spirit.lock_price;
        this.unlock_crystal = spirit.unlock_crystal;
        this.feed_exp = spirit.feed_exp;
        this.feed_exp_diff = spirit.feed_exp_diff;

        this.evo_max = spirit.evo_max;
        this.evo_now = spirit.evo_now;
        this.evo_next = spirit.evo_next;
        // Lists and skills are assigned by reference, so the copy shares these instances with the
        // source. This also replaces the empty list created above.
        this.evo_material = spirit.evo_material;
        this.hp_formula = spirit.hp_formula;
        this.atk_formula = spirit.atk_formula;
        this.def_formula = spirit.def_formula;

        this.evo_price = spirit.evo_price;
        this.exp = spirit.exp;
        this.is_evo = spirit.is_evo;
        this.is_fav = spirit.is_fav;
        this.is_lock = spirit.is_lock;
        this.unlock_friends = spirit.unlock_friends;

        this.created = spirit.created;

        // hp_now and atk_now are recomputed from lv and the player formulas, overwriting the
        // values copied by the base constructor.
        this.hp_now = CardPropCalculator.Calculate(this.lv, this.hp_formula);
        this.atk_now = CardPropCalculator.Calculate(this.lv, this.atk_formula);
    }

    /// <summary>
    /// Copies only the base Spirit fields. Player data stays at its defaults, and hp_now and
    /// atk_now keep the source's values because no recalculation runs.
    /// </summary>
    public MySpirit(Spirit spirit)
        : base(spirit)
    {
        this.evo_material = new System.Collections.Generic.List<int>();
    }

    /// <summary>
    /// Chains to the parameterless Spirit constructor, not to MySpirit(), so evo_material stays
    /// null unless the JSON carries it.
    /// </summary>
    public MySpirit(JSONNode json) : base()
    {
        SetJsonData(json);
    }

    public override JSONClass GetJsonClass()
    {
        JSONClass jso = base.GetJsonClass();

        // The skill's name and description are written under separate flat keys beside the nested
        // skill object. The Skill constructor does not read Name or Descr, so SetJsonData restores
        // them from these keys.
        if (this.ans_skill != null)
        {
            jso["ans_skill"] = (JSONNode)this.ans_skill.GetJsonClass();
            jso["ans_skill_name"] = (JSONData)this.ans_skill.name;
            jso["ans_skill_descr"] = (JSONData)this.ans_skill.descr;
        }

        if (this.spe_skill != null)
        {
            jso["spe_skill"] = (JSONNode)this.spe_skill.GetJsonClass();
            jso["spe_skill_name"] = (JSONData)this.spe_skill.name;
            jso["spe_skill_descr"] = (JSONData)this.spe_skill.descr;
        }

        jso["spe_cd"].AsInt = this.spe_cd;
        jso["deck_cost"].AsInt = this.deck_cost;
        jso["pool_id"].AsInt = this.pool_id;
        jso["price"].AsInt = this.price;
        jso["lock_price"].AsInt = this.lock_price;
        jso["unlock_crystal"].AsInt = this.unlock_crystal;

        jso["feed_exp"].AsInt = this.feed_exp;
        jso["feed_exp_diff"].AsInt = this.feed_exp_diff;

        jso["evo_max"].AsInt = this.evo_max;
        jso["evo_now"].AsInt = this.evo_now;
        jso["evo_next"].AsInt = this.evo_next;
        jso["evo_price"].AsInt = this.evo_price;

        if (this.evo_material != null)
        {
            for (int i = 0; i < this.evo_material.Count; i++)
            {
                // Index -1 appends each material id as the next array element.
                jso["evo_material"][-1].AsInt = this.evo_material[i];
            }
        }

        // Null formulas are left out of the JSON, so reading it back keeps the reader's current
        // formula.
        if (this.hp_formula != null)
            jso["hp_formula"] = (JSONData)this.hp_formula;

        if (this.atk_formula != null)
            jso["atk_formula"] = (JSONData)this.atk_formula;

        if (this.def_formula != null)
            jso["def_formula"] = (JSONData)this.def_formula;

        jso["exp"].AsInt = this.exp;

        jso["is_evo"].AsBool = this.is_evo;
        jso["is_fav"].AsBool = this.is_fav;

        jso["created"].AsInt = this.created;

        jso["is_lock"].AsBool = this.is_lock;

        if (this.unlock_friends != null)
        {
            for (int i = 0; i < this.unlock_friends.Count; i++)
            {
                jso["unlock_friends"][-1].AsInt = this.unlock_friends[i];
            }
        }

        return jso;
    }

    /// <summary>
    /// Sets the level and recomputes hp_now and atk_now. isEnemy true uses enemy_hp_formula and
    /// enemy_atk_formula from Spirit; false uses the player formulas. def_now is not touched.
    /// </summary>
    public void SetLv(int lv, bool isEnemy = false)
    {
        this.lv = lv;
        
        if (isEnemy)
        {
            this.hp_now = CardPropCalculator.Calculate(this.lv, this.enemy_hp_formula);
            this.atk_now = CardPropCalculator.Calculate(this.lv, this.enemy_atk_formula);
        }
        else
        {
            this.hp_now = CardPropCalculator.Calculate(this.lv, this.hp_formula);
            this.atk_now = CardPropCalculator.Calculate(this.lv, this.atk_formula);
        }

    }

    public override void SetJsonData(JSONNode json)
    {
        base.SetJsonData(json);

        // SimpleJSON's AsObject is null when the value is not an object, so such a value is
        // skipped and the current skill stays.
        if (json["ans_skill"] != null && json["ans_skill"].AsObject != null)
        {
            this.ans_skill = new Skill(json["ans_skill"]);
            // Name and description come from the flat keys that GetJsonClass writes, because the
            // nested skill JSON is not read for them.
            this.ans_skill.name = (string)json["ans_skill_name"];
            this.ans_skill.descr = (string)json["ans_skill_descr"];
        }
                
        if (json["spe_skill"] != null && json["spe_skill"].AsObject != null)
        {
            this.spe_skill = new Skill(json["spe_skill"]);
            this.spe_skill.name = (string)json["spe_skill_name"];
            this.spe_skill.descr = (string)json["spe_skill_descr"];
        }
        
        // Each scalar below is assigned only when its key is present, so a missing key keeps the
        // current or default value.
        if (json["spe_cd"] != null)
            this.spe_cd = json["spe_cd"].AsInt;

        if (json["pool_id"] != null)
            this.pool_id = json["pool_id"].AsInt;

        if (json["deck_cost"] != null)
            this.deck_cost = json["deck_cost"].AsInt;

        if (json["price"] != null)
            this.price = json["price"].AsInt;

        if (json["lock_price"] != null)
            this.lock_price = json["lock_price"].AsInt;

        if (json["unlock_crystal"] != null)
            this.unlock_crystal = json["unlock_crystal"].AsInt;


        if (json["feed_exp"] != null)
            this.feed_exp = json["feed_exp"].AsInt;

        if (json["feed_exp_diff"] != null)
            this.feed_exp_diff = json["feed_exp_diff"].AsInt;

        if (json["evo_max"] != null)
            this.evo_max = json["evo_max"].AsInt;

        if (json["evo_now"] != null)
            this.evo_now = json["evo_now"].AsInt;

        if (json["evo_next"] != null)
            this.evo_next = json["evo_next"].AsInt;

        // Entries are appended to any list already held rather than replacing it, unlike
        // unlock_friends below, which is rebuilt.
        if (json["evo_material"] != null)
        {
            if (this.evo_material == null)
                this.evo_material = new System.Collections.Generic.List<int>();
            for (int i = 0; i < json["evo_material"].Count; i++)
            {
                this.evo_material.Add(json["evo_material"][i].AsInt);
            }
        }
        
        if (json["hp_formula"] != null)
            this.hp_formula = (string)json["hp_formula"];

        if (json["atk_formula"] != null)
            this.atk_formula = (string)json["atk_formula"];

        if (json["def_formula"] != null)
            this.def_formula = (string)json["def_formula"];

        if (json["evo_price"] != null)
            this.evo_price = json["evo_price"].AsInt;

        if (json["exp"] != null)
            this.exp = json["exp"].AsInt;

        if (json["is_evo"] != null)
            this.is_evo = json["is_evo"].AsBool;
        
        if (json["is_fav"] != null)
            this.is_fav = json["is_fav"].AsBool;

        if (json["created"] != null)
        {
            this.created = json["created"].AsInt;
        }

        if (json["is_lock"] != null)
            this.is_lock = json["is_lock"].AsBool;

        if (json["unlock_friends"] != null)
        {
            unlock_friends = new System.Collections.Generic.List<int>();
            for (int i = 0; i < json["unlock_friends"].Count; i++)
            {
                int key = json["unlock_friends"][i].AsInt;
                unlock_friends.Add(key);
            }
        }
        
        // Runs last so it uses lv from the base call and the formulas read above. Any hp_now or
        // atk_now stored in the JSON is overwritten here.
        this.hp_now = CardPropCalculator.Calculate(this.lv, this.hp_formula);
        this.atk_now = CardPropCalculator.Calculate(this.lv, this.atk_formula);
	}
}

/*
 * Drives one enemy in the newbie battle. It binds to per-enemy data and a PlayMaker FSM, shows the
 * enemy, attacks player spirits, takes damage, counts down its attack turns and applies buffs.
 * Real HP in enemyData.current_hp drops at once in Damaged, but hp_show, the HP bar and the death
 * sequence change only when ShowDamaged or ShowSpeSkillDamaged play the hit, so the two can differ
 * during an animation. Init must run before ShowUp, and ShowUp must run before any attack, damage
 * or turn call, because those all read enemyData. The FSM's enemyCount is raised by ShowUp for a
 * living enemy and lowered once by Damaged when HP reaches 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class NewbieBattleEnemyItem : MonoBehaviour
{
    /// <summary>
    /// Length of the be-attacked shake. BeAttackedEffect measures it by adding Time.fixedDeltaTime
    /// once per frame, not by real elapsed time.
    /// </summary>
    private const float beAttakedTweenSec = 0.25f;

    public SpriteRenderer sprite;
    public GameObject prefab_atkedHp_Enemy;
    public GameObject prefab_explosion;
    public GameObject prefab_chest;
    public GameObject prefab_aim;
    public GameObject prefab_spawn;
    public GameObject prefab_atkBall_w;
    public GameObject prefab_atkBall_t;
    public GameObject prefab_atkBall_f;
    public GameObject prefab_atkEffect_w;
    public GameObject prefab_atkEffect_t;
    public GameObject prefab_atkEffect_f;
    public Animator beAttackedAni;
    public UISprite turnsSprite;
    public UISprite hpBar;
    public int hp_bar_mScaleX;

    /// <summary>
    /// Spirit data from the mission's battle list; ShowUp uses its type to pick the spawn effect.
    /// </summary>
    private EnemySpirit enemySpirit;
    private GameObject speAtkEffectPool;
    private GameObject speAtkEffect_w;
    private GameObject speAtkEffect_t;
    private GameObject speAtkEffect_f;

    private int battleID;
    private int id;

    /// <summary>
    /// Live enemy stats loaded in ShowUp. current_hp, current_atk_cd and buffSkills are changed in
    /// place on this object.
    /// </summary>
    private BattleEnemy enemyData;
    private PlayMakerFSM fsm;
    private NewAudioController audioController;

    /// <summary>
    /// True when this enemy's id equals GlobalObjects.GetDropItem(); Dead spawns a chest only in
    /// that case.
    /// </summary>
    private bool isDrop;
    /// <summary>
    /// Displayed HP, lowered only when a hit is shown. It drives the HP bar and the death check.
    /// </summary>
    private int hp_show;
    /// <summary>
    /// Guards Dead so it starts at most once.
    /// </summary>
    private bool isDead;

    /// <summary>
    /// Buff results rebuilt by UpdateAllBuffCoef: an attack multiplier, a flat attack bonus, and
    /// damage-taken multipliers for sun, moon and star. GetReduceDamageCoef maps these to Fire,
    /// Water and Thunder.
    /// </summary>
    private float skillAtkCoef = 1f;
    private int skillAtkBonus = 0;
    private float reduceSunDamageCoef = 1f;
    private float reduceMoonDamageCoef = 1f;
    private float reduceStarDamageCoef = 1f;
    /// <summary>
    /// Static, so every enemy shares it. It remembers the last living target for the case where no
    /// spirit is alive.
    /// </summary>
    private static int lastAtkTargetIndex = 0;

    /// <summary>
    /// The lock effect. 被鎖住時顯示的特效。
    /// </summary>
    private GameObject lockEffect;

    public int GetBattleID()
    {
        return battleID;
    }

    public int GetEnemyID()
    {
        return id;
    }

    /// <summary>
    /// Looks up the spirit data and the scene object "Enemy{id}Effect", then caches that object's
    /// effects 1, 2 and 3 in speAtkEffect_w, _t and _f. For example, id 1 looks for "Enemy1Effect".
    /// It also passes the status panel and the id into the FSM.
    /// </summary>
    public void Init(int id, int battleID)
    {
        this.enemySpirit = GlobalObjects.battleRelatedData.missionData.battle[battleID].enemy[id];
        this.fsm = GetComponent<PlayMakerFSM>();
        this.audioController = GetComponent<MAComponent>().GetNewAudioController();
        this.fsm.FsmVariables.GetFsmGameObject("statusPanel").Value = transform.Find("Sprite").Find("StatusPanel").gameObject;
        fsm.FsmVariables.GetFsmInt("id").Value = id;
        this.id = id;
        this.battleID = battleID;

        LogUtil.Info("find: Enemy" + id + "Effect");
        speAtkEffectPool = GameObject.Find("Enemy" + id + "Effect");
        if (speAtkEffectPool != null)
        {
            LogUtil.Info("find Object");
        }
        else
        {
            LogUtil.Info("Object not found");
        }
        speAtkEffect_w = speAtkEffectPool.GetComponent<NewbieEnemyEffectPoolController>().GetEffect(1);
        speAtkEffect_t = speAtkEffectPool.GetComponent<NewbieEnemyEffectPoolController>().GetEffect(2);
        speAtkEffect_f = speAtkEffectPool.GetComponent<NewbieEnemyEffectPoolController>().GetEffect(3);

        LogUtil.Info("Enemy " + this.battleID + "-" + this.id + " Init!");
    }

    public void SetSprite(Sprite enemySprite)
    {
        sprite.sprite = enemySprite;
        LogUtil.Info("Enemy " + this.battleID + "-" + this.id + " SetSprite!");
    }

    /// <summary>
    /// Reads this enemy's live data, logs its stats and aligns the effect pool with this enemy. It
    /// counts the enemy in enemyCount if alive and, for non-bosses, plays a spawn effect at ground
    /// height (y 0). An enemy that appears with 0 HP is not counted and starts Dead right away.
    /// </summary>
    public void ShowUp(bool isBoss)
    {
        float dropProbability = isBoss ? 0.7f : 0.5f;
        this.enemyData = GlobalObjects.GetEnemyData()[id];
        this.isDrop = GlobalObjects.GetDropItem() == id;

        NewbieMissionLogController.AddLog("敵人" + (id + 1) + "：" + this.enemyData.name + "\n", false);
        NewbieMissionLogController.AddLog("ID：" + this.enemyData.id + "\n", false);
        NewbieMissionLogController.AddLog("血量：" + this.enemyData.current_hp + "\n", false);
        NewbieMissionLogController.AddLog("攻擊力：" + this.enemyData.atk_now + "\n", false);
        NewbieMissionLogController.AddLog("攻擊回合數：" + this.enemyData.current_atk_cd + "/" + this.enemyData.enemy_cd + "\n", false);
        NewbieMissionLogController.AddLog("---\n", false);

        // Only x is copied, so the pool keeps its own y and z.
        speAtkEffectPool.transform.localPosition = new Vector3(this.transform.localPosition.x, speAtkEffectPool.transform.localPosition.y, speAtkEffectPool.transform.localPosition.z);

        this.hp_show = this.enemyData.current_hp;
        if (this.enemyData.current_hp > 0)
        {
            fsm.FsmVariables.GetFsmInt("enemyCount").Value++;
        }

        if (!isBoss)
        {
            GameObject enemySpawnEffect = EffectControl.Instance.ShowEnemyEffect(this.enemySpirit.type, this.gameObject);
            enemySpawnEffect.transform.position = new Vector3(this.transform.position.x, 0f, this.transform.position.z);
        }

        this.gameObject.SetActive(true);
        this.UpdateHpBar();
        this.UpdateTurnSprite();
        this.UpdateAllBuffCoef();

        if (this.hp_show <= 0 && !this.isDead)
        {
            this.isDead = true;
            StartCoroutine(this.Dead());
        }
    }

    /// <summary>
    /// A dead enemy skips the animation but still raises AttackFinished, so the FSM receives the
    /// event either way.
    /// </summary>
    private void Attack()
    {
        if (!this.isDead)
        {
            StartCoroutine(this.AttackAnimation());
        }
        else
        {
            this.fsm.Fsm.Event("AttackFinished");
        }
    }

    /// <summary>
    /// Picks a random living spirit, computes and applies the damage at once, then fires the ball.
    /// The 0.8 s wait matches the ball's 0.8 s flight before AttackFinished is sent.
    /// </summary>
    private IEnumerator AttackAnimation()
    {
        LogUtil.Info("EnemyAttack!");
        bool isAtkAll = false;
        NewbieBattleSpiritItem[] spiritList = FindObjectsOfType(typeof(NewbieBattleSpiritItem)) as NewbieBattleSpiritItem[];

        // These are indices into spiritList, not spirit ids; spirits with 0 HP are left out.
        List<int> allAliveSpiritIndex = new List<int>();
        for (int i = 0; i < spiritList.Length; i++)
        {
            if (spiritList[i].GetNowHP() > 0)
            {
                allAliveSpiritIndex.Add(i);
            }
        }
        if (isAtkAll)
        {
            for (int i = 0; i < allAliveSpiritIndex.Count; i++)
            {
                int damage = this.CalculateDamage(spiritList[i]);
                spiritList[i].Damaged(damage);
                this.StartCoroutine(ShootTheAtkBall(spiritList[i], damage));
            }
        }
        else
        {
            int targetIndex = 0;
            if (allAliveSpiritIndex.Count > 0)
            {
                // Integer Random.Range excludes the max, so each living index is equally likely.
                // For example, alive [0, 2] picks 0 or 2.
                targetIndex = allAliveSpiritIndex[UnityEngine.Random.Range(0, allAliveSpiritIndex.Count)];
                lastAtkTargetIndex = targetIndex;
            }
            else
            {
                // With no spirit alive, the previous target (shared by all enemies) is hit again.
                // It is 0 if no target was chosen yet.
                targetIndex = lastAtkTargetIndex;
            }

            int damage = this.CalculateDamage(spiritList[targetIndex]);
            LogUtil.Info("AttackTargetID : " + spiritList[targetIndex].name + ", Damage : " + damage + ", HP : " + spiritList[targetIndex].GetNowHP());
            spiritList[targetIndex].Damaged(damage);
            this.StartCoroutine(ShootTheAtkBall(spiritList[targetIndex], damage));
        }

        yield return new WaitForSeconds(0.8f);
        this.fsm.Fsm.Event("AttackFinished");
    }

    /// <summary>
    /// Spawns the ball matching this enemy's type under CameraRoot at the enemy's position and
    /// flies it to the target. It then shows the hit and resets the attack countdown to enemy_cd.
    /// </summary>
    private IEnumerator ShootTheAtkBall(NewbieBattleSpiritItem target, int damage)
    {
        GameObject tmpAtkBall = null;
        switch (this.enemyData.type)
        {
            case Spirit.Type.Fire:
                tmpAtkBall = Instantiate(prefab_atkBall_f) as GameObject;
                break;
            case Spirit.Type.Thunder:
                tmpAtkBall = Instantiate(prefab_atkBall_t ) as GameObject;
                break;
            case Spirit.Type.Water:
                tmpAtkBall = Instantiate(prefab_atkBall_w ) as GameObject;
                break;
        }
        tmpAtkBall.AddComponent<Animation>();
        tmpAtkBall.transform.parent = GameObject.Find("CameraRoot").transform;
        tmpAtkBall.transform.position = this.transform.position;
        this.audioController.PlayMySE(NewAudioController.SE.EnemyAttack); //攻擊音
        // Target x is scaled by 0.28/233.333, so a spirit at local x 233.333 is aimed at x 0.28. y
        // 1.1 and z 0.5 are fixed.
        yield return (StartCoroutine(Partical_Move(tmpAtkBall.transform.localPosition,
                                                   new Vector3((target.transform.localPosition.x) * 0.28f / 233.333f, 1.1f, 0.5f),
                                                   tmpAtkBall, 0.8f, 0f)));
        // HP was already lowered by Damaged in AttackAnimation; this call only plays the visible
        // hit.
        target.ShowDamaged(damage);

        // The countdown restarts only after the ball lands. For example, enemy_cd 3 shows 3 again.
        this.enemyData.current_atk_cd = this.enemyData.enemy_cd;
        this.UpdateTurnSprite();
    }

    /// <summary>
    /// Changes only the real HP and the FSM count, with no visuals. The hit is shown separately by
    /// ShowDamaged or ShowSpeSkillDamaged.
    /// </summary>
    public void Damaged(int damage)
    {
        // Clamped at 0, so more hits on a dead enemy do not lower enemyCount twice. Only the hit
        // that brings HP to 0 lowers it.
        int hpBefore = this.enemyData.current_hp;
        this.enemyData.current_hp = Mathf.Max(0, this.enemyData.current_hp - damage);
        if (hpBefore > 0 && this.enemyData.current_hp <= 0)
        {
            fsm.FsmVariables.GetFsmInt("enemyCount").Value--;
        }
    }

    /// <summary>
    /// Shows the damaged.
    /// </summary>
    /// <param name="damage">Damage.</param>
    /// <param name="effectType">特效色</param>
    public void ShowDamaged(int damage, Spirit.Type effectType = Spirit.Type.Fire)
    {
        // Fire, and any type not listed, keep the red hit sound.
        NewAudioController.SE seToPlay = NewAudioController.SE.HitRed;
        switch (effectType)
        {
            case Spirit.Type.Fire:
                seToPlay = NewAudioController.SE.HitRed;
                break;
            case Spirit.Type.Water:
                seToPlay = NewAudioController.SE.HitBlue;
                break;
            case Spirit.Type.Thunder:
                seToPlay = NewAudioController.SE.HitYellow;
                break;
            default:
                break;
        }
        this.audioController.PlayMySE(seToPlay);
        // PlayQueued waits for any clip already running on Sprite, so quick hits queue instead of
        // cutting each other off.
        this.transform.FindChild("Sprite").GetComponent<Animation>().PlayQueued("Atked_Enemy");

        // The clamp keeps the shown HP, and with it the bar, at 0 for overkill hits.
        this.hp_show = Mathf.Max(0, this.hp_show - damage);

        // The floating damage number sits under UI Root for 0.5 s. Its x spaces enemies 170 apart
        // around 0: with 3 enemies, ids 0, 1 and 2 get -170, 0 and 170, plus up to ±10 jitter. y
        // is 207.
        var tmpHpNumLabel = Instantiate(this.prefab_atkedHp_Enemy) as GameObject;
        tmpHpNumLabel.transform.parent = GameObject.Find("UI Root").transform;
        tmpHpNumLabel.transform.localScale = this.prefab_atkedHp_Enemy.transform.localScale;
        //set position
        tmpHpNumLabel.transform.localPosition = new Vector3(-(GlobalObjects.battleRelatedData.battleEnemys.Count - 1.0f) * 0.5f * 170.0f + this.id * 170.0f, 207.0f, 0.0f) +
            new Vector3(UnityEngine.Random.Range(-10f, 10f), UnityEngine.Random.Range(-10f, 10f), 0f);

        UILabel damageNumUILabel = tmpHpNumLabel.transform.FindChild("HPLabel_Enemy").GetComponent<UILabel>();
        damageNumUILabel.text = damage.ToString();

        tmpHpNumLabel.SetActive(true);
        Destroy(tmpHpNumLabel, 0.5f);
        EffectControl.Instance.AtkEnemyEffect(effectType, this.gameObject);

        this.StartCoroutine(this.BeAttackedEffect());

        this.UpdateHpBar();

        // Death follows the shown HP, so the enemy vanishes only after the hit that empties the
        // bar has played.
        if (this.hp_show <= 0 && !this.isDead)
        {
            this.isDead = true;
            StartCoroutine(this.Dead());
        }
    }

    /// <summary>
    /// effectAnimationID 1, 2 and 3 select the water, thunder and fire skill effects at
    /// effectLevel. Any other value plays only the red hit sound, with no effect. The damage number
    /// follows 0.2 s later.
    /// </summary>
    public void ShowSpeSkillDamaged(int damage, SkillEffect.EffectLevel effectLevel, int effectAnimationID = 0)
    {
        NewAudioController.SE seToPlay = NewAudioController.SE.HitRed;
        switch (effectAnimationID)
        {
            case 1:
                seToPlay = NewAudioController.SE.HitBlue;
                EffectControl.Instance.SkillAtakEnemyEffect(Spirit.Type.Water, effectLevel, this.gameObject);
                break;
            case 2:
                seToPlay = NewAudioController.SE.HitYellow;
                EffectControl.Instance.SkillAtakEnemyEffect(Spirit.Type.Thunder, effectLevel, this.gameObject);
                break;
            case 3:
                seToPlay = NewAudioController.SE.HitRed;
                EffectControl.Instance.SkillAtakEnemyEffect(Spirit.Type.Fire, effectLevel, this.gameObject);
                break;
            default:
                break;
        }
        this.audioController.PlayMySE(seToPlay);
        this.StartCoroutine(this.SpeSkillDamagedAnimation(damage));
    }

    /// <summary>
    /// Runs beAttackedAni for about 0.25 s, then disables it and restores the saved position to
    /// undo its offset. Because time is summed from fixedDeltaTime per frame, the real length
    /// depends on frame rate: at fixedDeltaTime 0.02 it lasts 13 frames.
    /// </summary>
    private IEnumerator BeAttackedEffect()
    {
        float timeSum = 0f;
        Vector3 savePos = this.transform.localPosition;
        this.beAttackedAni.enabled = true;

        while (timeSum < beAttakedTweenSec)
        {
            timeSum += Time.fixedDeltaTime;
            yield return new WaitForEndOfFrame();
        }

        this.beAttackedAni.enabled = false;
        this.transform.localPosition = savePos;
    }

    /// <summary>
    /// The same visual hit as ShowDamaged, minus the sound and type effect. The 0.2 s delay lets
    /// ShowSpeSkillDamaged's skill effect show first.
    /// </summary>
    private IEnumerator SpeSkillDamagedAnimation(int damage)
    {
        yield return new WaitForSeconds(0.2f);
        this.transform.FindChild("Sprite").GetComponent<Animation>().PlayQueued("Atked_Enemy");
        this.hp_show = Mathf.Max(0, this.hp_show - damage);

        var tmpHpNumLabel = Instantiate(this.prefab_atkedHp_Enemy) as GameObject;
        tmpHpNumLabel.transform.parent = GameObject.Find("UI Root").transform;
        tmpHpNumLabel.transform.localScale = this.prefab_atkedHp_Enemy.transform.localScale;
        //set position
        tmpHpNumLabel.transform.localPosition = new Vector3(-(GlobalObjects.battleRelatedData.battleEnemys.Count - 1.0f) * 0.5f * 170.0f + this.id * 170.0f, 207.0f, 0.0f) +
            new Vector3(UnityEngine.Random.Range(-10f, 10f), UnityEngine.Random.Range(-10f, 10f), 0f);

        UILabel damageNumUILabel = tmpHpNumLabel.transform.FindChild("HPLabel_Enemy").GetComponent<UILabel>();
        damageNumUILabel.text = damage.ToString();

        tmpHpNumLabel.SetActive(true);
        Destroy(tmpHpNumLabel, 0.5f);

        this.StartCoroutine(this.BeAttackedEffect());

        this.UpdateHpBar();

        if (this.hp_show <= 0 && !this.isDead)
        {
            this.isDead = true;
            StartCoroutine(this.Dead());
        }
    }

    /// <summary>
    /// Sets go active or inactive after time seconds.
    /// </summary>
    private IEnumerator SetActiveByTime(GameObject go, bool isActive, float time)
    {
        yield return new WaitForSeconds(time);
        go.SetActive(isActive);
    }

    /// <summary>
    /// Fill is hp_show / hp_now clamped to 0..1. For example, 45 of 60 gives 0.75, and values above
    /// max show full.
    /// </summary>
    private void UpdateHpBar()
    {
        if (((float)this.hp_show / this.enemyData.hp_now) >= 1f)
        {
            this.hpBar.fillAmount = 1f;
        }
        else if (((float)this.hp_show / this.enemyData.hp_now) > 0f)
        {
            this.hpBar.fillAmount = (float)this.hp_show / this.enemyData.hp_now;
        }
        else
        {
            this.hpBar.fillAmount = 0f;
        }
    }

    /// <summary>
    /// isAttack becomes true only when the countdown lands exactly on 0, e.g. 1 → 0.
    /// </summary>
    private void DecreaseTurn()
    {
        this.enemyData.current_atk_cd--;
        this.UpdateTurnSprite();

        this.fsm.FsmVariables.GetFsmBool("isAttack").Value = (this.enemyData.current_atk_cd == 0);
    }

    /// <summary>
    /// Adds the turn.
    /// </summary>
    /// <param name="turns">要增加的回合數, default 1</param>
    public void AddTurn(int turns = 1)
    {
        // Pushes the next attack back and clears isAttack even if the new count is 0 or less. The
        // turn sprite is refreshed 0.8 s later, not at once.
        this.enemyData.current_atk_cd += turns;

        this.fsm.FsmVariables.GetFsmBool("isAttack").Value = false;
        StartCoroutine(this.AddTurnAnimation());
    }

    private IEnumerator AddTurnAnimation()
    {
        yield return new WaitForSeconds(0.8f);
        this.UpdateTurnSprite();
    }

    /// <summary>
    /// Skipped once real HP is 0, so a dead enemy keeps its last icon. The sprite name is
    /// "ui_ft_02" followed by the count, e.g. count 3 gives "ui_ft_023".
    /// </summary>
    private void UpdateTurnSprite()
    {
        if (this.enemyData.current_hp > 0)
        {
            if (this.enemyData.current_atk_cd == 0)
            {
                this.turnsSprite.spriteName = "ui_ft_020";
            }
            else
            {
                this.turnsSprite.spriteName = "ui_ft_02" + this.enemyData.current_atk_cd;
            }
        }
    }

    /// <summary>
    /// Real HP, which can be lower than the displayed hp_show while a hit animation is still
    /// pending.
    /// </summary>
    public int GetNowHP()
    {
        return this.enemyData.current_hp;
    }

    public int GetMaxHP()
    {
        return this.enemyData.hp_now;
    }

    public int GetNowDef()
    {
        return this.enemyData.def_now;
    }

    public Spirit.Type GetEnemyType()
    {
        return this.enemyData.type;
    }

    /// <summary>
    /// Hides the sprite and status panel after 0.3 s. After another 0.3 s, and only if isDrop, it
    /// moves ChestContainer under this enemy's x, places a card chest for this enemy's id in it and
    /// plays the EnemyDown sound.
    /// </summary>
    private IEnumerator Dead()
    {
        yield return new WaitForSeconds(0.3f);
        // Sprite全部消失
        this.transform.FindChild("Sprite").GetComponent<Renderer>().enabled = false;
        this.transform.FindChild("Sprite").FindChild("StatusPanel").gameObject.SetActive(false);

        yield return new WaitForSeconds(0.3f);
        // 掉落寶箱
        if (this.isDrop)
        {
            ChestController chestController = Instantiate(prefab_chest).GetComponent<ChestController>();
            GameObject chestContainer = GameObject.Find("ChestContainer").gameObject;
            chestContainer.transform.localPosition = new Vector3(this.transform.localPosition.x, 0f, 5f);
            chestController.transform.parent = chestContainer.transform;
            chestController.gameObject.SetActive(true);
            chestController.Init(false, ChestController.Type.Card, this.enemyData.id, false);
            this.audioController.PlayMySE(NewAudioController.SE.EnemyDown);     //敵人才垮音
        }
    }

    /// <summary>
    /// Moves obj from start to end over time seconds, then destroys it. A null obj does nothing.
    /// </summary>
    private IEnumerator Partical_Move(Vector3 start, Vector3 end, GameObject obj, float time, float time2)
    {
        if (obj != null)
        {
            yield return (StartCoroutine(AnimationControl.Move(start, end, obj, time)));
            Destroy(obj);
        }
    }

    /// <summary>
    /// damage = round((atk_now + skillAtkBonus) × random 0.9–1.1 × type coef × skillAtkCoef × the
    /// spirit's reduce coef), with halves rounded away from zero and a minimum of 1. Type coef is 1
    /// for the same type, 1.5 if SpiritTypeCompare returns this enemy's type, otherwise 0.5.
    /// Example: atk 100, bonus 20, random 1.0, coef 1.5 and reduce 0.8 give 144.
    /// </summary>
    private int CalculateDamage(NewbieBattleSpiritItem spirit)
    {

        Spirit.Type type = spirit.GetSpiritType();
        float coefByAtkType = 1f;
        float reduceAtkCoef = spirit.GetReduceDamageCoef(enemyData.type);

        if (type != enemyData.type)
        {
            if (Spirit.SpiritTypeCompare(enemyData.type, type) == enemyData.type)
            {
                coefByAtkType = 1.5f;
            }
            else
            {
                coefByAtkType = 0.5f;
            }
        }
        float random = UnityEngine.Random.Range(0.9f, 1.1f);
        int damage = (int)Math.Round((enemyData.atk_now + this.skillAtkBonus) * random * coefByAtkType * this.skillAtkCoef * reduceAtkCoef, MidpointRounding.AwayFromZero);
        if (damage < 1)
        {
            damage = 1;
        }
        NewbieMissionLogController.AddLog("敵人" + (id + 1) + "攻擊我方卡牌" + (spirit.GetSpiritID() + 1) + "造成((" + enemyData.atk_now + "+" + this.skillAtkBonus + ")*" + random + "*" + coefByAtkType + "*" + this.skillAtkCoef + "*" + reduceAtkCoef + ") = " + damage + "的損傷" + "\n", true);
        return damage;
    }

    /// <summary>
    /// 當玩家接收到回答技的時候，此敵人被瞄準
    /// </summary>
    public void AimedAnimation()
    {
        // Shows the lock effect and keeps it in lockEffect. In battle index 2 it also drives the
        // tutorial: it closes the tip and enables card "Spirit2" with this enemy as customTarget.
        // It then shows the owl dialog, whose end opens the question tip, and logs a
        // "new_targetEnemy" event with the current timestamp.
        this.lockEffect = EffectControl.Instance.LockEnemyEffect(this.gameObject);
        if (GlobalObjects.battleRelatedData.nowBattleIndex == 2)
        {
            //3.選定目標提示 -> 100%
            NewbieBattleTipsController.CloseTips();

            GameObject cardHolder = GameObject.Find("Cards");
            if (cardHolder != null)
            {
                GameObject cardObj = Common.FindChild(cardHolder, "Spirit2");
                if (cardObj != null)
                {
                    cardObj.SetActive(true);
                    cardObj.GetComponent<NewbieBattleSpiritItem>().customTarget = this;
                }
            }

            NewbieBattleTipsController.ShowPrepareToAnswerSkillTip(new OwlDialogControl.OnDialogEnd(()=> {
                NewbieBattleTipsController.CloseOwlDialog(null);
                NewbieBattleTipsController.OpenSelectQuestionToAnswerSkillTip();
            }));

            EventProperties eventProperties = new EventProperties();
            eventProperties.AddProperty("time", DateTimeUtil.GetNowTimestamp().ToString());
            AnalyticsManager.TrackEvent("new_targetEnemy", eventProperties);
        }

    }

    /// <summary>
    /// Stores the effect, creating the list on first use, and folds it into the current
    /// coefficients. Since the coefficients only multiply or add, this matches a full rebuild.
    /// </summary>
    public void Buff(SkillEffect effect)
    {

        if (this.enemyData.buffSkills == null)
        {
            this.enemyData.buffSkills = new List<SkillEffect>();
        }
        this.enemyData.buffSkills.Add(effect);
        this.UpdateBuffCoef(effect);
    }

    /// <summary>
    /// Each effect's round drops by 1 in place, and only those still above 0 are kept, as copies.
    /// For example, rounds 1 and 3 leave one effect with round 2. All coefficients are then rebuilt
    /// from what is left.
    /// </summary>
    private void UpdateBuffRounds()
    {

        if (this.enemyData.buffSkills != null)
        {
            List<SkillEffect> list = new List<SkillEffect>();
            for (int i = 0; i < this.enemyData.buffSkills.Count; i++)
            {
                SkillEffect e = this.enemyData.buffSkills[i];
                e.round--;
                if (e.round > 0)
                {
                    list.Add(new SkillEffect(e));
                }
            }
            this.enemyData.buffSkills = list;
        }
        this.UpdateAllBuffCoef();
    }

    /// <summary>
    /// Resets every coefficient to neutral (×1, +0), then reapplies each stored effect, so expired
    /// buffs stop counting.
    /// </summary>
    private void UpdateAllBuffCoef()
    {
        this.skillAtkCoef = 1f;
        this.skillAtkBonus = 0;
        this.reduceMoonDamageCoef = 1f;
        this.reduceStarDamageCoef = 1f;
        this.reduceSunDamageCoef = 1f;
        if (this.enemyData.buffSkills != null)
        {
            for (int i = 0; i < this.enemyData.buffSkills.Count; i++)
            {
                this.UpdateBuffCoef(this.enemyData.buffSkills[i]);
            }
        }
    }

    /// <summary>
    /// Percent attack buffs multiply skillAtkCoef by value/100 (120 → ×1.2), and flat buffs add
    /// value. Damage reductions multiply the named coefficients by (100 − value)/100 and stack: 30
    /// then 20 gives 0.7 × 0.8 = 0.56. Types not listed change nothing.
    /// </summary>
    private void UpdateBuffCoef(SkillEffect effect)
    {
        switch (effect.id)
        {
            case SkillEffect.Type.AtkBuffByPercent:
                this.skillAtkCoef *= 0.01f * effect.value;
                break;
            case SkillEffect.Type.AtkBuffByValue:
                this.skillAtkBonus += effect.value;
                break;
            case SkillEffect.Type.ReduceDamageByMoon:
                this.reduceMoonDamageCoef *= 0.01f * (100 - effect.value);
                break;
            case SkillEffect.Type.ReduceDamageByMoonAndStar:
                this.reduceMoonDamageCoef *= 0.01f * (100 - effect.value);
                this.reduceStarDamageCoef *= 0.01f * (100 - effect.value);
                break;
            case SkillEffect.Type.ReduceDamageByPercent:
                this.reduceMoonDamageCoef *= 0.01f * (100 - effect.value);
                this.reduceStarDamageCoef *= 0.01f * (100 - effect.value);
                this.reduceSunDamageCoef *= 0.01f * (100 - effect.value);
                break;
            case SkillEffect.Type.ReduceDamageByStar:
                this.reduceStarDamageCoef *= 0.01f * (100 - effect.value);
                break;
            case SkillEffect.Type.ReduceDamageBySun:
                this.reduceSunDamageCoef *= 0.01f * (100 - effect.value);
                break;
            case SkillEffect.Type.ReduceDamageBySunAndMoon:
                this.reduceMoonDamageCoef *= 0.01f * (100 - effect.value);
                this.reduceSunDamageCoef *= 0.01f * (100 - effect.value);
                break;
            case SkillEffect.Type.ReduceDamageBySunAndStar:
                this.reduceStarDamageCoef *= 0.01f * (100 - effect.value);
                this.reduceSunDamageCoef *= 0.01f * (100 - effect.value);
                break;
        }
    }

    /// <summary>
    /// Maps an attacker type to its multiplier: Fire to sun, Thunder to star, Water to moon. Any
    /// other type gives 1.
    /// </summary>
    public float GetReduceDamageCoef(Spirit.Type type)
    {
        switch (type)
        {
            case Spirit.Type.Fire:
                return this.reduceSunDamageCoef;
            case Spirit.Type.Thunder:
                return this.reduceStarDamageCoef;
            case Spirit.Type.Water:
                return this.reduceMoonDamageCoef;
            default:
                return 1f;
        }
    }
}

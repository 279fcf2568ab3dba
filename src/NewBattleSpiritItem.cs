/*
 * Controls one player card in a quiz battle: it styles the card from its BattleSpirit data, lets
 * the player drag the portrait onto an enemy to pick a target, plays attack and special-skill
 * sequences, and applies damage, healing, buffs and revival. A PlayMaker state machine on the same
 * object carries the turn flow; the class reads counts such as spiritCount from it and answers
 * with events such as InitFinished, CheckFinished and AttackFinished. Buffs in
 * spiritData.buffSkills are folded into the multipliers CalculateDamage reads. Init must run
 * first, since it sets the state machine, the data and the per-element effect objects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

public class NewBattleSpiritItem : MonoBehaviour
{
    public UI2DSprite cardSprite;
    public UI2DSprite atkSprite;
    public UISprite frameSprite;
    public UISlider hp_bar;

    /// <summary>
    /// Particle ball that flies down onto this card; it is created under the "Balls" object and
    /// tinted with one of the materials below, fire, thunder or water for a charge and white for
    /// heal, buff and revive.
    /// </summary>
    public GameObject prefab_prepareToAtkBall;
    public Material ball_mt_f;
    public Material ball_mt_t;
    public Material ball_mt_w;
    public Material ball_mt_white;

    /// <summary>
    /// Floating number label cloned for each damage or heal value on this card and destroyed 0.5
    /// seconds after it appears.
    /// </summary>
    public GameObject prefab_atkedHp_Card;

    /// <summary>
    /// Per-element projectile prefabs; AttackBallAnimation clones the one matching spiritData.type
    /// and drives it along a curve toward the target.
    /// </summary>
    public GameObject prefab_atkBall_w;
    public GameObject prefab_atkBall_t;
    public GameObject prefab_atkBall_f;

    /// <summary>
    /// Per-element impact prefabs; ShootTheAtkBall places one at the target when the projectile
    /// lands and removes it after 0.4 seconds.
    /// </summary>
    public GameObject prefab_atkEffect_w;
    public GameObject prefab_atkEffect_t;
    public GameObject prefab_atkEffect_f;

    /// <summary>
    /// Answer-skill badge; Init picks its frame and animated icon from the answer skill's effects,
    /// and the Cast methods switch it on until UpdateBuffRounds hides it.
    /// </summary>
    public GameObject answerSkillEffectObject;
    public UISprite answerSkillEffectSprite;
    public UISprite answerSkillEffectPic;

    /// <summary>
    /// Buff icons that UpdateBuffSprite switches on by category and lines up in slots under the
    /// card.
    /// </summary>
    public GameObject atkBuffSprite;
    public GameObject defBuffSprite;
    public GameObject hpBuffSprite;
    public GameObject otherBuffSprite;

    public GameObject tattooObject;

    public GameObject speSkillActiveEffect;

    /// <summary>
    /// Parent objects holding one child per element; Init keeps the child named by
    /// Common.TypeToColorString in the matching private field below.
    /// </summary>
    public GameObject showAtkEffectGO;
    public GameObject showSpecEffectGO;

    public GameObject bufAtkEffect;
    public GameObject bufDefEffect;
    public GameObject bufHelEffect;

    public GameObject readyEffectGO;
    public GameObject skillEffectGO;
    public GameObject absorbPortraitEffecGO;
    public GameObject ComboAttackPortraitEffecGO;

    /// <summary>
    /// Element-specific children chosen in Init from the parents above; they stay null until Init
    /// runs, so SetSpeSkillActiveEffect and the animations depend on Init having run.
    /// </summary>
    GameObject skillEfect;

    GameObject readyEffect;

    GameObject showAtkEffet;

    GameObject showSpecEffect;

    GameObject tattooEffect;

    /// <summary>
    /// Also cleared on death in UpdateHpBar and on a dead start in Init; Update and OnPress check
    /// it before any dragging or targeting.
    /// </summary>
    bool isAimable = true; //是否缺有可能被打到 如閃避魔王技能觸發時不能被打到
    GameObject parent_ball;
    BattleSpirit spiritData;

    Vector3 initPos;
    bool isReadyToAttack = false;
    PlayMakerFSM fsm;

    /// <summary>
    /// Also sets the card's slot position and start delay in Init; logs show it plus one.
    /// </summary>
    int spiritId = 0; //角色本身INDEX
    /// <summary>
    /// Static, so every card instance shares it; GetAtkTargetEnemyIndex and the attack-all loop
    /// overwrite it, and it is the last fallback when no living enemy is found.
    /// </summary>
    private static int lastAtkTargetIndex = 0;
    /// <summary>
    /// Number of hits in one single-target attack; CastAnswerSkill sets it from a ComboAttack
    /// effect's round count and AttackAnimation puts it back to 1.
    /// </summary>
    int atkTimes = 1;
    /// <summary>
    /// HP as drawn on the bar. Damaged lowers spiritData.current_hp at once, while ShowDamaged
    /// lowers this value only when the hit is shown, and UpdateHpBar decides death from this value,
    /// not from current_hp.
    /// </summary>
    private int hp_show;
    /// <summary>
    /// Enemy picked by releasing a drag on it; GetAtkTargetEnemyIndex prefers it while it is alive
    /// and in the current battle.
    /// </summary>
    private NewBattleEnemyItem customTarget;
    private bool isDead = false;
    private bool isTouched = false;

    /// <summary>
    /// Attack multiplier rebuilt from buffs by UpdateAllBuffCoef; CastAnswerSkill may multiply it
    /// further for the next attack only, since AttackAnimation rebuilds it afterwards.
    /// </summary>
    private float skillAtkCoef = 1.0f;
    private bool isAbleToClick = true;

    /// <summary>
    /// Multipliers on damage this card takes, one per element and returned by GetReduceDamageCoef;
    /// 1.0 means no reduction.
    /// </summary>
    private float reduceSunDamageCoef = 1.0f;
    private float reduceMoonDamageCoef = 1.0f;
    private float reduceStarDamageCoef = 1.0f;
    /// <summary>
    /// Set only around a single CalculateDamage call in SpeSkillAnimation and put back to 1.0
    /// straight after, so normal attacks never see it.
    /// </summary>
    private float speSkillAtkCoef = 1.0f;

    private NewAudioController audioController;

    bool isAnswerSkillCast = false;
    /// <summary>
    /// Attack-mode flags set by CastAnswerSkill and cleared at the end of AttackAnimation.
    /// </summary>
    bool isAtkAll = false;
    int skillAtkBonus = 0;
    bool isDivideByEnemyNum = false;
    bool isAnsSkillAtkType = false;
    /// <summary>
    /// Set in Init when the answer skill has an Absorb effect; with canAbsorb it forms a handshake:
    /// CoroutineAddHp waits until AttackAnimation sets canAbsorb, so the heal comes after the
    /// attack lands.
    /// </summary>
    bool isAnsSkillAbsorb = false;
    bool canAbsorb = false;

    // Use this for initialization
    void Start()
    {
        // Start can run after Init (Init is called from outside), which is why
        // SetSpeSkillActiveEffect fetches the audio controller itself when it is still null.
        this.initPos = transform.localPosition;
        // Found by name; the particle balls are parented here, so a scene without a "Balls" object
        // breaks PrepareToAtk and the Got*Effect coroutines.
        parent_ball = GameObject.Find("Balls");
        audioController = GetComponent<MAComponent>().GetNewAudioController();
    }

    // Update is called once per frame
    void Update()
    {
        // While the finger is down, the portrait follows the pointer: a ray from the object named
        // "Camera" is cast each frame and the portrait is put at the hit point with z forced to 0;
        // nothing moves if the ray hits no collider.
        if (isTouched && isAimable)
        {
            Camera camera = GameObject.Find("Camera").GetComponent<Camera>();
            Ray ray = camera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit))
            {
                cardSprite.transform.position = new Vector3(hit.point.x, hit.point.y, 0f);
            }
        }
        else
        {
            // Not dragging, so the portrait is snapped back to its rest spot every frame, which
            // also returns it after a drop.
            cardSprite.transform.localPosition = new Vector3(0f, 0f, 0f);
        }
    }

    /// <summary>
    /// Handles press and release on the card. A press lifts the portrait, frame, attack sprite and
    /// badge by 10 in depth (3 to 13, 4 to 14, 8 to 18, 7 to 17) so the dragged card draws above
    /// the others, and a release puts them back.
    /// </summary>
    void OnPress(bool isDown)
    {
        // A press with two or more touches fails this test and falls through to the release branch
        // below, so it is handled as a drop.
        if (isDown && isAimable && Input.touchCount < 2)
        {
            isTouched = true;
            cardSprite.depth = 13;
            atkSprite.depth = 18;
            frameSprite.depth = 14;
            answerSkillEffectSprite.depth = 17;

            // Re-plays the aim cue on the current custom target when a new drag starts, but only
            // if that enemy still has HP.
            if (customTarget != null)
            {
                NewBattleEnemyItem enemyItem = customTarget;
                if (enemyItem.GetNowHP() > 0)
                {
                    enemyItem.AimedAnimation();
                }
            }
        }
        else if (isAimable)
        {
            // The drop ray uses "Main Camera", not the camera used while dragging, and reaches 350
            // units on layer mask 1; only a collider carrying NewBattleEnemyItem with HP above 0
            // becomes the new target, otherwise the old target stays.
            Camera camera = GameObject.Find("Main Camera").GetComponent<Camera>();
            Ray ray = camera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, 350, 1))
            {
                NewBattleEnemyItem enemyItem = hit.collider.gameObject.GetComponent<NewBattleEnemyItem>();

                if (enemyItem != null && enemyItem.GetNowHP() > 0)
                { //enemyItem的HP大於0才能是目標
                    customTarget = enemyItem;
                    enemyItem.AimedAnimation();
                }
            }

            isTouched = false;
            cardSprite.depth = 3;
            atkSprite.depth = 8;
            frameSprite.depth = 4;
            answerSkillEffectSprite.depth = 7;
        }
    }

    /// <summary>
    /// A tap opens the special-skill dialogs. Taps are ignored when SetSpeActive has turned clicks
    /// off, with two or more touches, or when this card has no HP.
    /// </summary>
    void OnClick()
    {
        if (isAbleToClick && Input.touchCount < 2 && spiritData.current_hp > 0)
        {
            if (spiritData.spe_skill == null)
            {
                GetComponent<MAComponent>().ShowAlertDialog(string.Empty, "無特殊技能", "確認", null);
            }
            else
            {
                // Cooldown still running: the dialog shows the skill text plus the remaining count
                // from current_spe_cd.
                if (spiritData.current_spe_cd > 0)
                {
                    GetComponent<MAComponent>().ShowAlertDialog(spiritData.spe_skill.name,
                                                             spiritData.spe_skill.descr + "\n\n尚需答對" + spiritData.current_spe_cd + "題才能使用", "確認", null);
                }
                else
                {
                    GetComponent<MAComponent>().ShowConfirmDialog(spiritData.spe_skill.name,
                                                               spiritData.spe_skill.descr, "發動", "取消",
                                                               delegate() {
                        // Which phase the skill may be used in is decided by its first effect
                        // only: an AnswerKill skill needs the WaitForUserSelectAnswer state and
                        // every other skill needs WaitForUserSelectQuestion. An empty effect list
                        // would throw here.
                        if (BattleController.GetNowState() != "WaitForUserSelectAnswer" && spiritData.spe_skill.skillEffects[0].id == SkillEffect.Type.AnswerKill)
                        {
                            GetComponent<MAComponent>().ShowAlertDialog(string.Empty, "此技能只能在答題時使用", "確認", null);
                        }
                        else if (BattleController.GetNowState() != "WaitForUserSelectQuestion" && spiritData.spe_skill.skillEffects[0].id != SkillEffect.Type.AnswerKill)
                        {
                            GetComponent<MAComponent>().ShowAlertDialog(string.Empty, "此技能只能在選擇題目時使用", "確認", null);
                        }
                        else
                        {
                            // The cooldown is reset and the glow turned off before the coroutine
                            // starts, so a second tap during the animation only shows the cooldown
                            // alert.
                            spiritData.current_spe_cd = spiritData.spe_cd;
                            SetSpeSkillActiveEffect(false);
                            StartCoroutine(SpeSkillAnimation());
                        }
                    }, null);
                }
            }
        }
    }

    /// <summary>
    /// Turns the tap handling in OnClick on or off; the class reaches it only by name.
    /// </summary>
    void SetSpeActive(bool isActive)
    {
        isAbleToClick = isActive;
    }

    /// <summary>
    /// Counts the special-skill cooldown down by one and lights the ready glow once it reaches 0.
    /// Example: cooldown 2 becomes 1 with no glow, then 0 with the glow. Later calls keep it at 0
    /// and do not repeat the sound. Dead cards and cards without a skill are skipped entirely.
    /// </summary>
    public void UpdateSpeCD()
    {
        //角色死亡則不用回合減1 與 關閉發光效果
        if (spiritData.current_hp > 0 && spiritData.spe_skill != null && spiritData.spe_skill.skillEffects != null)
        {
            if (spiritData.current_spe_cd > 0)
            {
                spiritData.current_spe_cd--;
            }

            if (spiritData.current_spe_cd == 0)
            {
                SetSpeSkillActiveEffect(true);
            }
        }
    }

    /// <summary>
    /// Shows or hides the ready glow. The sound plays only when the glow goes from off to on, so
    /// repeated calls with true stay silent.
    /// </summary>
    void SetSpeSkillActiveEffect(bool isActive)
    {
        if (audioController == null)
        {
            // Init can call this before Start has cached the controller.
            audioController = GetComponent<MAComponent>().GetNewAudioController();
        }

        if (isActive && !readyEffect.activeSelf)
        {
            audioController.PlayMySE(NewAudioController.SE.SSReady, 0.0f, false);
        }

        readyEffect.SetActive(isActive);
    }

    /// <summary>
    /// Plays the whole special-skill sequence in two passes over the effects: the first only picks
    /// a camera angle, the second applies each effect in list order with waits between, so effects
    /// are staggered. The state machine is told when to move the camera (CastSpeSkill) and when to
    /// return (SpeSkillAnimationFinished).
    /// </summary>
    private IEnumerator SpeSkillAnimation()
    {

        MissionLogController.AddLog("我方卡牌" + (spiritId + 1) + "發動特殊技能：" + spiritData.spe_skill.name + "\n", true);

        TransitionMaskController.TransitionHoldTransparent();

        // Camera type 0 keeps a straight view above the card; it remains 0 only when no effect in
        // the list targets enemies.
        fsm.FsmVariables.GetFsmInt("SpeSkillCameraType").Value = 0;
        fsm.FsmVariables.GetFsmVector3("SpePos").Value = new Vector3(-transform.localPosition.x, 170.0f, 0.0f);

        for (int i = 0; i < spiritData.spe_skill.skillEffects.Count; i++)
        {
            SkillEffect effect = spiritData.spe_skill.skillEffects[i];
            switch (effect.id)
            {
                case SkillEffect.Type.AtkInstantByValue:
                case SkillEffect.Type.AtkInstantByPercent:
                case SkillEffect.Type.DelayTurn:
                case SkillEffect.Type.Poison:
                case SkillEffect.Type.LockSkill:
                case SkillEffect.Type.LockAction:
                case SkillEffect.Type.Absorb:
                case SkillEffect.Type.Explode:
                case SkillEffect.Type.ComboAttack:
                case SkillEffect.Type.AtkUpDivideByEnemyNum:
                case SkillEffect.Type.DamageByFixedPercent:
                case SkillEffect.Type.AtkAll:
                    // Integer Range excludes its maximum, so this is 1 or 2. The side flips with
                    // it: for a card at local x 100, type 1 gives SpePos x 150 - 100 = 50 and type
                    // 2 gives -150 - 100 = -250. If several effects match, the last roll wins.
                    int cameraType = UnityEngine.Random.Range(1, 3);
                    fsm.FsmVariables.GetFsmInt("SpeSkillCameraType").Value = cameraType;
                    fsm.FsmVariables.GetFsmVector3("SpePos").Value = new Vector3(150.0f * (cameraType == 1 ? 1 : -1) - transform.localPosition.x, 130.0f, 0.0f);
                    break;
            }
        }

        fsm.Fsm.Event("CastSpeSkill");

        // Leaves time for the camera move before the portrait appears.
        yield return new WaitForSeconds(0.7f);

        // The big portrait rises to y 210 for the angled cameras and to y 50 for the straight one,
        // matching the framing chosen above.
        float targetPosY = 210.0f;
        if (fsm.FsmVariables.GetFsmInt("SpeSkillCameraType").Value == 0)
        {
            targetPosY = 50.0f;
        }

        // The portrait starts at 1% scale on the card, grows to full size 20 units below its
        // target in 0.1 s, then drifts the last 20 units in 0.4 s.
        atkSprite.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
        atkSprite.transform.localPosition = new Vector3(0f, 30f, -10f);
        showSpecEffectGO.transform.localPosition = new Vector3(0.0f, targetPosY, -10.0f);
        showSpecEffect.gameObject.SetActive(true);

        audioController.PlayMySE(NewAudioController.SE.StepForward, 0.0f, false);
        atkSprite.gameObject.SetActive(true);
        cardSprite.enabled = false;

        yield return StartCoroutine(AnimationControl.ScaleMove(atkSprite.transform.localScale, new Vector3(1f, 1f, 1f), new Vector3(0f, 0f, 0f), new Vector3(0f, targetPosY - 20.0f, -10f), atkSprite.gameObject, 0.1f));
        yield return StartCoroutine(AnimationControl.Move(atkSprite.transform.localPosition, new Vector3(0f, targetPosY, -10f), atkSprite.gameObject, 0.4f));

        for (int i = 0; i < spiritData.spe_skill.skillEffects.Count; i++)
        {
            SkillEffect effect = spiritData.spe_skill.skillEffects[i];
            switch (effect.id)
            {
                case SkillEffect.Type.AtkBuffByValue:
                case SkillEffect.Type.AtkBuffByPercent:
                case SkillEffect.Type.ReduceDamageByValue:
                case SkillEffect.Type.ReduceDamageByPercent:
                case SkillEffect.Type.ReflectAttack:
                case SkillEffect.Type.ReduceDamageByMoon:
                case SkillEffect.Type.ReduceDamageByStar:
                case SkillEffect.Type.ReduceDamageByMoonAndStar:
                case SkillEffect.Type.ReduceDamageBySun:
                case SkillEffect.Type.ReduceDamageBySunAndMoon:
                case SkillEffect.Type.ReduceDamageBySunAndStar:
                case SkillEffect.Type.HPBuff:
                    audioController.PlayMySE(NewAudioController.SE.SSShoot, 0.0f, false);
                    yield return new WaitForSeconds(0.5f);

                    // Self buffs only this card. For other targets, every living card whose type
                    // shares a bit with effect.target gets it, and enemy targets are skipped
                    // because buffs only go to own cards.
                    if (effect.target == Spirit.Type.Self)
                    {
                        // Stored as a new SkillEffect because UpdateBuffRounds decrements round on
                        // the stored instance.
                        Buff(new SkillEffect(effect));
                        UpdateBuffSprite();
                    }
                    else if (effect.target != Spirit.Type.EnemyAll && effect.target != Spirit.Type.EnemySingle)
                    {
                        foreach (NewBattleSpiritItem spirit in FindObjectsOfType<NewBattleSpiritItem>())
                        { //替所有我方單位上Buff
                            if (spirit != null && spirit.GetNowHP() > 0 && (spirit.GetSpiritType() & effect.target) != 0)
                            {
                                // The caster gets no incoming ball (second argument false), while
                                // the other cards show one before the buff lands.
                                StartCoroutine(spirit.GotBuffEffect(effect, spirit != this));
                            }
                        }
                    }
                    break;

                case SkillEffect.Type.RecoverHPByValue:
                case SkillEffect.Type.RecoverHPByPercent:
                    audioController.PlayMySE(NewAudioController.SE.SSCast, 0.0f, false);

                    if (effect.target == Spirit.Type.Self)
                    {
                        Heal(effect.value, effect.id == SkillEffect.Type.RecoverHPByPercent);
                    }
                    else if (effect.target != Spirit.Type.EnemyAll && effect.target != Spirit.Type.EnemySingle)
                    {
                        foreach (NewBattleSpiritItem spirit in FindObjectsOfType<NewBattleSpiritItem>())
                        {
                            if (spirit != null && spirit.GetNowHP() > 0 && (spirit.GetSpiritType() & effect.target) != 0)
                            {
                                StartCoroutine(spirit.GotHealEffect(effect, spirit != this));
                            }
                        }
                    }
                    break;

                // Only cards at 0 HP or less that match the target are revived, each to
                // effect.value percent of its max HP after the white ball lands.
                case SkillEffect.Type.Revival:
                    audioController.PlayMySE(NewAudioController.SE.SSCast, 0.0f, false);
                    if (effect.target == Spirit.Type.Self)
                    {
                    }
                    else if (effect.target != Spirit.Type.EnemyAll && effect.target != Spirit.Type.EnemySingle)
                    {
                        foreach (NewBattleSpiritItem spirit in FindObjectsOfType<NewBattleSpiritItem>())
                        {
                            if (spirit != null && spirit.GetNowHP() <= 0 && (spirit.GetSpiritType() & effect.target) != 0)
                            {
                                StartCoroutine(spirit.GotReviveEffect(effect));
                            }
                        }
                    }
                    break;

                case SkillEffect.Type.AtkInstantByValue:
                case SkillEffect.Type.AtkInstantByPercent:
                case SkillEffect.Type.DamageByFixedPercent:
                    audioController.PlayMySE(NewAudioController.SE.SSShoot, 0.0f, false);
                    int animationID = 0;

                    // Element index passed to ShowSpeSkillDamaged: 1 for water, 2 for thunder, 3
                    // for fire, and 0 for any other type.
                    switch (spiritData.type)
                    {
                        case Spirit.Type.Water:
                            animationID = 1;
                            break;
                        case Spirit.Type.Thunder:
                            animationID = 2;
                            break;
                        case Spirit.Type.Fire:
                            animationID = 3;
                            break;
                    }

                    if (effect.target == Spirit.Type.EnemySingle)
                    {
                        List<NewBattleEnemyItem> enemyList = MissionCore.enemyItemList;
                        NewBattleEnemyItem enemy = enemyList[GetAtkTargetEnemyIndex()];
                        int damage = 1;

                        // The percent case borrows CalculateDamage with the skill percentage as an
                        // extra multiplier, e.g. value 250 gives speSkillAtkCoef 2.5, and resets
                        // it at once; CalculateDamage writes its own log line.
                        if (effect.id == SkillEffect.Type.AtkInstantByPercent)
                        {
                            speSkillAtkCoef = 0.01f * effect.value;
                            damage = CalculateDamage(enemy);
                            speSkillAtkCoef = 1.0f;
                        }
                        else if (effect.id == SkillEffect.Type.AtkInstantByValue)
                        {
                            damage = effect.value;
                            MissionLogController.AddLog("我方卡牌" + (spiritId + 1) + "攻擊敵人" + enemy.GetEnemyID() + "造成" + damage + "的直接傷害\n", true);
                        }
                        else if (effect.id == SkillEffect.Type.DamageByFixedPercent)
                        {
                            // Percentage of the enemy's current HP, truncated: value 30 on 95 HP
                            // gives 28.5 and so 28, and on 3 HP gives 0.9 and so 0.
                            damage = (int)(0.01f * effect.value * enemy.GetNowHP());
                            MissionLogController.AddLog("我方卡牌" + (spiritId + 1) + "攻擊敵人" + enemy.GetEnemyID() + "造成" + damage + "的直接傷害\n", true);
                        }

                        enemy.Damaged(damage);
                        enemy.ShowSpeSkillDamaged(damage, effect.effectLevel, animationID);
                        yield return new WaitForSeconds(0.3f);
                    }
                    else
                    {
                        // Hits every enemy of the current battle index that still has HP, one
                        // after another, 0.3 s apart.
                        for (int j = 0; j < MissionCore.enemyItemList.Count; j++)
                        {
                            NewBattleEnemyItem enemy = MissionCore.enemyItemList[j];
                            if (enemy.GetBattleID() == GlobalObjects.battleRelatedData.nowBattleIndex && enemy.GetNowHP() > 0)
                            {
                                int damage = 1;
                                if (effect.id == SkillEffect.Type.AtkInstantByPercent)
                                {
                                    speSkillAtkCoef = 0.01f * effect.value;
                                    damage = CalculateDamage(enemy);
                                    speSkillAtkCoef = 1.0f;
                                }
                                else if (effect.id == SkillEffect.Type.AtkInstantByValue)
                                {
                                    damage = effect.value;
                                    MissionLogController.AddLog("我方卡牌" + (spiritId + 1) + "攻擊敵人" + enemy.GetEnemyID() + "造成" + damage + "的直接傷害\n", true);
                                }
                                else if (effect.id == SkillEffect.Type.DamageByFixedPercent)
                                {
                                    damage = (int)(0.01f * effect.value * enemy.GetNowHP());
                                    MissionLogController.AddLog("我方卡牌" + (spiritId + 1) + "攻擊敵人" + enemy.GetEnemyID() + "造成" + damage + "的直接傷害\n", true);
                                }

                                enemy.Damaged(damage);
                                enemy.ShowSpeSkillDamaged(damage, effect.effectLevel, animationID);
                                yield return new WaitForSeconds(0.3f);
                            }
                        }
                    }
                    break;

                case SkillEffect.Type.DelayTurn:
                    audioController.PlayMySE(NewAudioController.SE.SSCast, 0.0f, false);
                    if (effect.target == Spirit.Type.EnemySingle)
                    {
                        List<NewBattleEnemyItem> enemyList = MissionCore.enemyItemList;
                        NewBattleEnemyItem enemy = enemyList[GetAtkTargetEnemyIndex()];

                        // Adds effect.value to the enemy's turn counter.
                        enemy.AddTurn(effect.value);
                        enemy.ShowDelayTurnSkillEffect();
                        yield return new WaitForSeconds(0.3f);
                    }
                    else
                    {
                        for (int j = 0; j < MissionCore.enemyItemList.Count; j++)
                        {
                            NewBattleEnemyItem enemy = MissionCore.enemyItemList[j];
                            if (enemy.GetBattleID() == GlobalObjects.battleRelatedData.nowBattleIndex && enemy.GetNowHP() > 0)
                            {

                                enemy.AddTurn(effect.value);
                                enemy.ShowDelayTurnSkillEffect();
                                yield return new WaitForSeconds(0.3f);
                            }
                        }
                    }
                    yield return new WaitForSeconds(0.2f);
                    break;

                case SkillEffect.Type.ChangeType:

                    audioController.PlayMySE(NewAudioController.SE.SSCast, 0.0f, false);

                    NewBattleQuestionItem[] questionItems = FindObjectsOfType<NewBattleQuestionItem>();
                    foreach (var item in questionItems)
                    {
                        // A value below 8 is cast straight to a type; 8 or more picks a random
                        // type value from 1 to 7 for each question item separately, since Range
                        // excludes 8.
                        if (effect.value < 8)
                        {
                            StartCoroutine(item.SpeChangeQuestionColor((Spirit.Type)effect.value, spiritData.type));
                        }
                        else
                        {
                            StartCoroutine(item.SpeChangeQuestionColor((Spirit.Type)UnityEngine.Random.Range(1, 8), spiritData.type));
                        }
                    }

                    break;
                case SkillEffect.Type.AnswerKill:
                    audioController.PlayMySE(NewAudioController.SE.SSCast, 0.0f, false);

                    // Removes wrong answers: the four indices 0 to 3 are shuffled by drawing
                    // without replacement, then Kill is tried on the choices in that order until
                    // effect.value of them report success. Example with value 2 and order 2,0,3,1:
                    // if 2 fails and 0 and 3 succeed, 1 is never tried. Value 0 never reaches 0
                    // after decrementing, so all four are tried. At least four selection items are
                    // needed or the indexing throws.
                    NewBattleSelectionItem[] selections = FindObjectsOfType<NewBattleSelectionItem>();

                    List<int> indexes = new List<int>();
                    List<int> indexesAfterRandom = new List<int>();

                    int killTimes = effect.value;

                    for (int j = 0; j < 4; j++)
                    {
                        indexes.Add(j);
                    }

                    for (int j = 0; j < 4; j++)
                    {
                        int index = UnityEngine.Random.Range(0, indexes.Count);
                        indexesAfterRandom.Add(indexes[index]);
                        indexes.RemoveAt(index);
                    }

                    for (int j = 0; j < 4; j++)
                    {
                        if (selections[indexesAfterRandom[j]].Kill())
                        {
                            killTimes = killTimes - 1;
                            if (killTimes == 0)
                            {
                                break;
                            }
                        }
                    }
                    break;
            }
        }

        // Restores the effect holder to its rest height and hides the portrait before telling the
        // state machine the skill is done.
        yield return new WaitForSeconds(0.5f);
        showSpecEffectGO.transform.localPosition = new Vector3(0.0f, 30.0f, -10.0f);
        atkSprite.gameObject.SetActive(false);
        showSpecEffect.gameObject.SetActive(false);

        fsm.Fsm.Event("SpeSkillAnimationFinished");

        yield return new WaitForSeconds(0.2f);

        atkSprite.gameObject.SetActive(true);
        // The portrait reappears and squashes to 1% width while falling from y 530 to the card,
        // then the small card sprite is shown again.
        yield return StartCoroutine(AnimationControl.ScaleMove(atkSprite.transform.localScale, new Vector3(0.01f, 1f, 1f), new Vector3(0f, 530f, -10f), new Vector3(0f, 30f, -10f), atkSprite.gameObject, 0.3f));
        atkSprite.gameObject.SetActive(false);
        cardSprite.enabled = true;

        TransitionMaskController.DestroyMe();
    }

    /// <summary>
    /// Sets up the card from its data. The slot index decides position, name and start delay,
    /// except that spiritId -1 keeps the current slot and position and only swaps the data.
    /// </summary>
    public void Init(BattleSpirit spiritData, int spiritId)
    {
        fsm = GetComponent<PlayMakerFSM>();

        int spiritCount = fsm.FsmVariables.GetFsmInt("spiritCount").Value;

        // Spaces spiritCount cards 100 units wide evenly over 600 units. Example with 4 cards: dst
        // = (600 - 400) / 5 = 40, so x = 370 + (id + 1) * 40 + 100 * id gives 410, 550, 690 and
        // 830, each 140 apart.
        float dst = (600f - 100f * spiritCount) / (spiritCount + 1);
        this.spiritData = spiritData;

        if (spiritId == -1)
        { //不改變attackorder的情況下初始化角色
            // Helper entry: the state machine plays its enter event, and the new data replaces the
            // entry for the existing slot in the shared battleSpirits list.
            fsm.Fsm.Event("HelperEnter");
            spiritId = this.spiritId;
            GlobalObjects.battleRelatedData.battleSpirits[spiritId] = spiritData;
        }
        else
        {
            transform.localPosition = new Vector3(370f + (spiritId + 1) * dst + 100 * spiritId, 600.7f, 0);
            this.spiritId = spiritId;
            name = "Spirit" + spiritId;
        }

        // Chooses the badge frame and icon from the answer skill; when several effects match, the
        // last one in the list sets the look. Only Absorb changes behaviour, through
        // isAnsSkillAbsorb.
        if (spiritData.ans_skill != null && spiritData.ans_skill.skillEffects != null)
        {
            for (int i = 0; i < spiritData.ans_skill.skillEffects.Count; i++)
            {
                SkillEffect effect = spiritData.ans_skill.skillEffects[i];

                switch (effect.id)
                {
                    case SkillEffect.Type.AtkBuffByValue:
                    case SkillEffect.Type.AtkBuffByPercent:
                        answerSkillEffectSprite.spriteName = "battle_frame_22";
                        answerSkillEffectPic.spriteName = "battle_icon_19";
                        answerSkillEffectPic.GetComponent<UISpriteAnimation>().namePrefix = "battle_icon_19";
                        break;
                    case SkillEffect.Type.AtkUpDivideByEnemyNum:
                    case SkillEffect.Type.AtkAll:
                        answerSkillEffectSprite.spriteName = "battle_frame_23";
                        answerSkillEffectPic.spriteName = "battle_icon_19";
                        answerSkillEffectPic.GetComponent<UISpriteAnimation>().namePrefix = "battle_icon_19";
                        break;
                    case SkillEffect.Type.ComboAttack:
                        answerSkillEffectSprite.spriteName = "battle_frame_32";
                        answerSkillEffectPic.spriteName = "battle_icon_19";
                        answerSkillEffectPic.GetComponent<UISpriteAnimation>().namePrefix = "battle_icon_19";
                        break;
                    case SkillEffect.Type.RecoverHPByValue:
                    case SkillEffect.Type.RecoverHPByPercent:
                        answerSkillEffectSprite.spriteName = "battle_frame_21";
                        answerSkillEffectPic.spriteName = "battle_icon_20";
                        answerSkillEffectPic.GetComponent<UISpriteAnimation>().namePrefix = "battle_icon_20";
                        break;
                    case SkillEffect.Type.Absorb:
                        answerSkillEffectSprite.spriteName = "battle_frame_31";
                        answerSkillEffectPic.spriteName = "battle_icon_22";
                        answerSkillEffectPic.GetComponent<UISpriteAnimation>().namePrefix = "battle_icon_22";
                        isAnsSkillAbsorb = true;
                        break;
                    case SkillEffect.Type.AtkInstantByPercent:
                        if (effect.target == Spirit.Type.EnemyAll)
                        {
                            answerSkillEffectSprite.spriteName = "battle_frame_23";
                            answerSkillEffectPic.spriteName = "battle_icon_19";
                            answerSkillEffectPic.GetComponent<UISpriteAnimation>().namePrefix = "battle_icon_19";
                        }
                        else
                        {
                            answerSkillEffectSprite.spriteName = "battle_frame_22";
                            answerSkillEffectPic.spriteName = "battle_icon_19";
                            answerSkillEffectPic.GetComponent<UISpriteAnimation>().namePrefix = "battle_icon_19";
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        // Staggers the entry animation by 0.2 s per slot, so slot 3 waits 0.6 s.
        fsm.FsmVariables.GetFsmFloat("waitingTime").Value = spiritId * 0.2f;

        DownloadFileComponent dlFileCompnt = new DownloadFileComponent();
        // Both downloads report through Progress, so InitFinished is raised whenever either of
        // them reports 100.
        dlFileCompnt.DownloadMASprite(null, spiritData.id, Spirit.SpriteType.Small, (Sprite r) => { cardSprite.sprite2D = r; }, Progress);
        dlFileCompnt.DownloadMASprite(null, spiritData.id, Spirit.SpriteType.Big, (Sprite r) => { atkSprite.sprite2D = r; }, Progress);

        tattooEffect = Common.DeepFind(tattooObject, Common.TypeToColorString(spiritData.type));
        showAtkEffet = Common.DeepFind(showAtkEffectGO, Common.TypeToColorString(spiritData.type));
        showSpecEffect = Common.DeepFind(showSpecEffectGO, Common.TypeToColorString(spiritData.type));
        skillEfect = Common.DeepFind(skillEffectGO, Common.TypeToColorString(spiritData.type));
        readyEffect = Common.DeepFind(readyEffectGO, Common.TypeToColorString(spiritData.type));

        // Frame, HP bar background and glow material follow the element; any other type keeps the
        // prefab defaults.
        switch (spiritData.type)
        {
            case Spirit.Type.Fire:
                frameSprite.spriteName = "general_frame_02";
                hp_bar.transform.Find("Background").GetComponent<UISprite>().spriteName = "battle_frame_01";
                speSkillActiveEffect.GetComponent<Renderer>().material = ball_mt_f;
                break;
            case Spirit.Type.Thunder:
                frameSprite.spriteName = "general_frame_03";
                hp_bar.transform.Find("Background").GetComponent<UISprite>().spriteName = "battle_frame_02";
                speSkillActiveEffect.GetComponent<Renderer>().material = ball_mt_t;
                break;
            case Spirit.Type.Water:
                frameSprite.spriteName = "general_frame_04";
                hp_bar.transform.Find("Background").GetComponent<UISprite>().spriteName = "battle_frame_03";
                speSkillActiveEffect.GetComponent<Renderer>().material = ball_mt_w;
                break;
        }

        // Only living cards are added to aliveSpiritCount; a card that starts dead is greyed to
        // half brightness and cannot be aimed.
        if (spiritData.current_hp > 0)
        {
            isDead = false;
            isAimable = true;
            fsm.FsmVariables.GetFsmInt("aliveSpiritCount").Value++;
            cardSprite.color = new Color(1, 1, 1, 1);
            frameSprite.color = new Color(1, 1, 1, 1);
        }
        else
        {
            isAimable = false;
            isDead = true;
            cardSprite.color = new Color(0.5f, 0.5f, 0.5f, 1);
            frameSprite.color = new Color(0.5f, 0.5f, 0.5f, 1);
        }

        hp_show = spiritData.current_hp;

        // The glow is on only for a living card whose skill exists, has effects and has no
        // cooldown left.
        SetSpeSkillActiveEffect(spiritData.current_hp > 0 && spiritData.current_spe_cd == 0 && spiritData.spe_skill != null && spiritData.spe_skill.skillEffects != null);
        UpdateHpBar();
        UpdateAllBuffCoef();
    }

    /// <summary>
    /// The cast truncates, so a report of 99.9 does not count as finished.
    /// </summary>
    private void Progress(GameObject go, float progress)
    {
        if ((int)progress == 100)
        {
            fsm.Fsm.Event("InitFinished");
        }
    }

    /// <summary>
    /// Asks whether this card may attack the current question: its type must share a bit with the
    /// question type and it must be alive. The result goes into isAbleToAttack before CheckFinished
    /// is raised.
    /// </summary>
    void CheckIsAbleToAttack()
    {
        Spirit.Type nowQuestionType = MissionCore.GetNowQuestionType();
        fsm.FsmVariables.GetFsmBool("isAbleToAttack").Value = (spiritData.type & (nowQuestionType)) != 0 && spiritData.current_hp > 0; 
        fsm.Fsm.Event("CheckFinished");
    }

    /// <summary>
    /// A white ball drops from y 900 onto the card; after 0.2 s, the same as the flight time, the
    /// card is revived to effect.value percent without resetting its cooldown.
    /// </summary>
    public IEnumerator GotReviveEffect(SkillEffect effect)
    {
        GameObject tmpBall = (GameObject)Instantiate(prefab_prepareToAtkBall);
        tmpBall.name = "ball";
        tmpBall.transform.parent = parent_ball.transform;
        tmpBall.transform.localPosition = new Vector3(0.0f, 900.0f, 0.0f);
        tmpBall.GetComponent<Renderer>().material = ball_mt_white;
        StartCoroutine(Partical_Move(tmpBall.transform.localPosition, transform.localPosition + new Vector3(0, -20, 0), tmpBall, 0.2f, 0.4f));
        yield return new WaitForSeconds(0.2f);
        Revive(effect.value, false);
    }

    /// <summary>
    /// Full revive to 100% that also clears the special-skill cooldown when there is a skill.
    /// </summary>
    void Revive()
    {
        Revive(100, true);
    }

    /// <summary>
    /// Sets HP to the given percent of max HP, truncated (50% of 1234 gives 617), and adds the card
    /// back to aliveSpiritCount, so it is meant for dead cards only. With percent 0 the HP is 0,
    /// and the UpdateHpBar call at the end marks the card dead again and takes the count back.
    /// </summary>
    void Revive(int percent, bool isCrystalRevive)
    {
        spiritData.current_hp = (int)(spiritData.hp_now * (0.01f * percent));
        cardSprite.color = new Color(1, 1, 1, 1);
        frameSprite.color = new Color(1, 1, 1, 1);
        fsm.FsmVariables.GetFsmInt("aliveSpiritCount").Value++;
        hp_show = spiritData.current_hp;
        isDead = false;
        isAimable = true;
        if (isCrystalRevive && spiritData.spe_skill != null && spiritData.spe_skill.skillEffects != null)
        {
            spiritData.current_spe_cd = 0;
        }
        SetSpeSkillActiveEffect(spiritData.current_spe_cd == 0 && spiritData.spe_skill != null && spiritData.spe_skill.skillEffects != null);
        UpdateHpBar();
    }

    /// <summary>
    /// Applies the answer skill before an attack. The attack mode (all enemies, split damage, hit
    /// count) is reset first and then set from the effects, and AttackAnimation clears it again
    /// afterwards.
    /// </summary>
    void CastAnswerSkill()
    {
        LogUtil.Info("CastAnswerSkill : " + spiritData.ans_skill.name);
        MissionLogController.AddLog("我方卡牌" + (spiritId + 1) + "發動快答技能：" + spiritData.ans_skill.name + "\n", true);
        isAtkAll = false;
        atkTimes = 1;
        isDivideByEnemyNum = false;

        for (int i = 0; i < spiritData.ans_skill.skillEffects.Count; i++)
        {
            SkillEffect effect = spiritData.ans_skill.skillEffects[i];
            LogUtil.Info("EffectID : " + effect.id);
            switch (effect.id)
            {
                case SkillEffect.Type.AtkBuffByValue:
                case SkillEffect.Type.AtkBuffByPercent:
                    CastBuffSkill(effect);
                    break;
                case SkillEffect.Type.AtkInstantByValue:
                case SkillEffect.Type.AtkInstantByPercent:
                    CastBuffSkill(effect);
                    if (effect.target == Spirit.Type.EnemyAll || effect.target == Spirit.Type.EnemySingle)
                    {
                        if (effect.target == Spirit.Type.EnemyAll)
                        {
                            isAtkAll = true;
                        }
                        // Adjusts only the next attack: value 150 multiplies skillAtkCoef by 1.5,
                        // and a flat value adds to skillAtkBonus. Both are discarded when
                        // AttackAnimation calls UpdateAllBuffCoef.
                        if (effect.id == SkillEffect.Type.AtkInstantByPercent)
                        {
                            skillAtkCoef *= 0.01f * effect.value;
                        }
                        else
                        {
                            skillAtkBonus += effect.value;
                        }
                    }
                    break;
                case SkillEffect.Type.AtkAll:
                    isAtkAll = true;
                    CastBuffSkill(effect);
                    break;
                case SkillEffect.Type.AtkUpDivideByEnemyNum:
                    isAtkAll = true;
                    isDivideByEnemyNum = true;
                    CastBuffSkill(effect);
                    break;
                case SkillEffect.Type.ComboAttack:
                    // The effect's round field is used here as the hit count; the same effect is
                    // also stored as a buff, where UpdateBuffCoef multiplies attack by value/100
                    // and UpdateBuffRounds always drops it after one turn.
                    atkTimes = effect.round;
                    CastBuffSkill(effect);
                    break;
                case SkillEffect.Type.RecoverHPByValue:
                case SkillEffect.Type.RecoverHPByPercent:
                    CastHealSkill(effect);
                    break;
                case SkillEffect.Type.Absorb:
                    CastAbsorbSkill(effect);
                    break;
            }
            // Set on every loop pass, so any answer skill with at least one effect switches the
            // next attack to the answer-skill shoot sound.
            isAnsSkillAtkType = true;
        }
    }

    /// <summary>
    /// Shows the badge and the portrait effect for the skill, then hands the buff out with the same
    /// target rules as the special skill. For enemy targets nothing is stored, so only the visual
    /// plays.
    /// </summary>
    void CastBuffSkill(SkillEffect effect)
    {
        if (effect.id == SkillEffect.Type.AtkAll || effect.id == SkillEffect.Type.AtkUpDivideByEnemyNum)
        {
            //Atk All
            ShowAnswerSkillEffect(bufAtkEffect.gameObject);
        }
        else if (effect.id == SkillEffect.Type.ComboAttack)
        {
            ShowAnswerSkillEffect(ComboAttackPortraitEffecGO);
        }
        else
        {
            ShowAnswerSkillEffect(bufAtkEffect.gameObject);
        }

        if (effect.target == Spirit.Type.Self)
        {
            Buff(new SkillEffect(effect));
        }
        else if (effect.target != Spirit.Type.EnemyAll && effect.target != Spirit.Type.EnemySingle)
        {
            foreach (NewBattleSpiritItem spirit in FindObjectsOfType<NewBattleSpiritItem>())
            { //Buff到所有自己的角色上
                if (spirit != null && spirit.GetNowHP() > 0 && (spirit.GetSpiritType() & effect.target) != 0)
                {
                    spirit.Buff(new SkillEffect(effect));
                }
            }
        }
    }

    /// <summary>
    /// Shows the badge and starts the heal that waits for the attack to land; canAbsorb is cleared
    /// first so a value left from an earlier turn cannot let the heal through early.
    /// </summary>
    void CastAbsorbSkill(SkillEffect effect)
    {
        canAbsorb = false;
        answerSkillEffectObject.SetActive(true);
        skillEfect.SetActive(true); //Add energy effect
        StartCoroutine(CoroutineAddHp(effect));
    }

    void CastHealSkill(SkillEffect effect)
    {
        // Heals with the same target rules as CastBuffSkill, but at once and without incoming
        // balls.
        ShowAnswerSkillEffect(bufHelEffect.gameObject);

        if (effect.target == Spirit.Type.Self)
        {
            Heal(effect.value, effect.id == SkillEffect.Type.RecoverHPByPercent);
        }
        else if (effect.target != Spirit.Type.EnemyAll && effect.target != Spirit.Type.EnemySingle)
        {
            foreach (NewBattleSpiritItem spirit in FindObjectsOfType<NewBattleSpiritItem>())
            {//治療卡牌
                if (spirit != null && spirit.GetNowHP() > 0 && (spirit.GetSpiritType() & effect.target) != 0)
                {
                    spirit.Heal(effect.value, effect.id == SkillEffect.Type.RecoverHPByPercent);
                }
            }
        }
    }

    /// <summary>
    /// Polls every 0.5 s until AttackAnimation sets canAbsorb, then heals effect.value percent of
    /// max HP. If the answer skill has no Absorb flag, the loop is skipped and the heal happens at
    /// once.
    /// </summary>
    IEnumerator CoroutineAddHp(SkillEffect effect)
    {
        while (isAnsSkillAbsorb == true && canAbsorb == false)
        {
            yield return new WaitForSeconds(0.5f);
        }
        Heal(effect.value, true);
        StartCoroutine(CoroutineAnsSkillEffect(absorbPortraitEffecGO));
        canAbsorb = false;
    }

    void ShowAnswerSkillEffect(GameObject bufEffect)
    {
        answerSkillEffectObject.SetActive(true);
        skillEfect.SetActive(true);
        StartCoroutine(CoroutineAnsSkillEffect(bufEffect));
    }

    /// <summary>
    /// Switching the object off first restarts its animation if it is already showing; it is hidden
    /// again after 2 s.
    /// </summary>
    IEnumerator CoroutineAnsSkillEffect(GameObject go)
    {
        if (go.activeSelf == true)
        {
            go.SetActive(false);
        }
        go.SetActive(true);
        yield return new WaitForSeconds(2);
        go.SetActive(false);
    }

    /// <summary>
    /// Stores the buff and folds it into the current multipliers right away, without rebuilding
    /// them; the icons are not refreshed here.
    /// </summary>
    public void Buff(SkillEffect effect)
    {
        if (spiritData.buffSkills == null)
        {
            spiritData.buffSkills = new List<SkillEffect>();
        }
        spiritData.buffSkills.Add(effect);
        UpdateBuffCoef(effect);
    }

    /// <summary>
    /// Heals by a flat value or by a percent of max HP, truncated, and caps at max HP. Example: max
    /// 800, current 500, 50% gives 400, so HP becomes 800 while the label still shows 400. hp_show
    /// is synced to the real HP, which also drops any damage not yet shown.
    /// </summary>
    public void Heal(int value, bool isByPercent)
    {
        int damage = 0;
        if (isByPercent)
        {
            damage = (int)(spiritData.hp_now * 0.01f * value);
        }
        else
        {
            damage = value;
        }
        MissionLogController.AddLog("我方卡牌" + (spiritId + 1) + "恢復血量" + damage + "\n", true);
        spiritData.current_hp = Mathf.Min(damage + spiritData.current_hp, spiritData.hp_now);
        hp_show = spiritData.current_hp;

        GameObject tmpScore = (GameObject)Instantiate(prefab_atkedHp_Card);
        // The label is parented under Sprite/CardSprite so it moves with the portrait, and it is
        // tinted green to tell it from damage.
        tmpScore.transform.parent = transform.Find("Sprite").Find("CardSprite");
        tmpScore.transform.localScale = prefab_atkedHp_Card.transform.localScale;
        tmpScore.transform.localPosition = prefab_atkedHp_Card.transform.localPosition;
        tmpScore.GetComponent<UILabel>().text = damage.ToString();
        tmpScore.GetComponent<UILabel>().color = Color.green;
        tmpScore.SetActive(true);

        UnityEngine.Object.Destroy(tmpScore, 0.5f);
        UpdateHpBar();
    }

    /// <summary>
    /// Ends a turn for buffs: hides the badge, decrements round on each stored buff and keeps those
    /// still above 0. Example: round 3 becomes 2 and stays, round 1 becomes 0 and is dropped.
    /// ComboAttack buffs are always dropped. The multipliers are then rebuilt from what remains.
    /// </summary>
    void UpdateBuffRounds()
    {
        answerSkillEffectObject.SetActive(false);
        skillEfect.SetActive(false);//Remove energy effect

        if (spiritData.buffSkills != null)
        {
            List<SkillEffect> correctBuffSkills = new List<SkillEffect>();
            for (int i = 0; i < spiritData.buffSkills.Count; i++)
            {
                SkillEffect effect = spiritData.buffSkills[i];
                effect.round--;
                if (effect.round > 0 && effect.id != SkillEffect.Type.ComboAttack)
                {
                    correctBuffSkills.Add(new SkillEffect(effect));
                }
            }
            spiritData.buffSkills = correctBuffSkills;
        }
        UpdateAllBuffCoef();
    }

    /// <summary>
    /// Shows one icon per buff category. The attack icon keeps its own place; each further icon
    /// takes the next slot to the left, starting at x 36 and stepping by 24, with depth 25 minus
    /// the slot. Example with attack and damage-reduction buffs: the reduction icon is at x 12 with
    /// depth 24.
    /// </summary>
    public void UpdateBuffSprite()
    {
        if (spiritData.buffSkills != null)
        {
            bool hasAtkBuff = false;
            bool hasHPBuff = false;
            bool hasReduceDamageBuff = false;
            bool hasOtherBuff = false;

            List<SkillEffect> correctBuffSkills = new List<SkillEffect>();
            for (int i = 0; i < spiritData.buffSkills.Count; i++)
            {
                SkillEffect effect = spiritData.buffSkills[i];

                switch (effect.id)
                {
                    case SkillEffect.Type.AtkBuffByPercent:
                    case SkillEffect.Type.AtkBuffByValue:
                        hasAtkBuff = true;
                        break;
                    case SkillEffect.Type.HPBuff:
                        hasHPBuff = true;
                        break;
                    case SkillEffect.Type.ReduceDamageByValue:
                    case SkillEffect.Type.ReduceDamageByPercent:
                    case SkillEffect.Type.ReduceDamageByMoon:
                    case SkillEffect.Type.ReduceDamageByStar:
                    case SkillEffect.Type.ReduceDamageByMoonAndStar:
                    case SkillEffect.Type.ReduceDamageBySun:
                    case SkillEffect.Type.ReduceDamageBySunAndMoon:
                    case SkillEffect.Type.ReduceDamageBySunAndStar:
                        hasReduceDamageBuff = true;
                        break;
                    case SkillEffect.Type.Poison:
                    case SkillEffect.Type.OT:
                    case SkillEffect.Type.LockSkill:
                    case SkillEffect.Type.LockAction:
                    case SkillEffect.Type.ReflectAttack:
                        hasOtherBuff = true;
                        break;
                }
            }

            int positionCount = 0;
            atkBuffSprite.SetActive(hasAtkBuff);
            bufAtkEffect.SetActive(hasAtkBuff);
            if (hasAtkBuff)
            {
                positionCount++;
            }

            if (hasHPBuff)
            {
                hpBuffSprite.transform.localPosition = new Vector3(36 - 24 * (positionCount), -25, 0);
                hpBuffSprite.GetComponent<UISprite>().depth = 25 - positionCount;
                hpBuffSprite.SetActive(true);
                bufHelEffect.SetActive(true);
                positionCount++;
            }
            else
            {
                hpBuffSprite.SetActive(false);
                bufHelEffect.SetActive(false);
            }

            if (hasReduceDamageBuff)
            {
                defBuffSprite.transform.localPosition = new Vector3(36 - 24 * (positionCount), -25, 0);
                defBuffSprite.GetComponent<UISprite>().depth = 25 - positionCount;
                defBuffSprite.SetActive(true);
                bufDefEffect.SetActive(true);
                positionCount++;
            }
            else
            {
                defBuffSprite.SetActive(false);
                bufDefEffect.SetActive(false);
            }

            if (hasOtherBuff)
            {
                otherBuffSprite.transform.localPosition = new Vector3(36 - 24 * (positionCount), -25, 0);
                otherBuffSprite.GetComponent<UISprite>().depth = 25 - positionCount;
                otherBuffSprite.SetActive(true);
                positionCount++;
            }
            else
            {
                otherBuffSprite.SetActive(false);
            }
        }
        else
        {
            // With no buff list, every icon and glow is hidden.
            bufAtkEffect.SetActive(false);
            bufDefEffect.SetActive(false);
            bufHelEffect.SetActive(false);

            atkBuffSprite.SetActive(false);
            hpBuffSprite.SetActive(false);
            defBuffSprite.SetActive(false);
            otherBuffSprite.SetActive(false);
        }
    }

    void Attack()
    {
        StartCoroutine(AttackAnimation());
    }

    /// <summary>
    /// Runs one attack: charge, rise of the big portrait, shot, damage and return, then raises
    /// AttackFinished. Damage is applied to each enemy's HP at once, while the projectiles and
    /// damage numbers play in parallel.
    /// </summary>
    private IEnumerator AttackAnimation()
    {
        int atkOrder = fsm.FsmVariables.GetFsmInt("atkOrder").Value;
        int spiritCount = fsm.FsmVariables.GetFsmInt("spiritCount").Value; //角色總數量
        int atkCount = fsm.FsmVariables.GetFsmInt("atkSpiritCount").Value; //會進行攻擊的角色 (除了閃避魔王技角色)
        bool isAnswerSkillCast = fsm.FsmVariables.GetFsmBool("isExcellent").Value;
        List<NewBattleEnemyItem> enemyList = MissionCore.enemyItemList;
        // Spacing for the cards that actually attack, using the same formula as the slots in Init.
        float dst = (600 - 100 * atkCount) / (atkCount + 1f);

        //show tattoo
        tattooEffect.SetActive(true);

        audioController.PlayMySE(NewAudioController.SE.ChargeBeforeAttack, 0.0f, false);

        // When only some cards attack, the portrait moves to its place among the attackers,
        // counting from x -250, with its own x subtracted because its parent is moved in local
        // space. Example with 2 attackers, order 1: dst = 400 / 3 ≈ 133.3, so x ≈ -116.7 minus the
        // card's x. When all cards attack, each simply rises to y 60.
        if (atkCount != spiritCount)
            yield return StartCoroutine(AnimationControl.Move(cardSprite.transform.parent.localPosition, new Vector3(-250 + atkOrder * dst + (atkOrder - 1) * 100 - transform.localPosition.x, 100.0f, 0f), cardSprite.transform.parent.gameObject, 0.2f));
        else
            yield return StartCoroutine(AnimationControl.Move(cardSprite.transform.parent.localPosition, new Vector3(0, 60.0f, 0f), cardSprite.transform.parent.gameObject, 0.2f));
        yield return new WaitForSeconds(0.5f);

        atkSprite.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
        atkSprite.transform.localPosition = new Vector3(0f, 30f, -10f);
        showAtkEffectGO.transform.localPosition = new Vector3(0.0f, 210f, -10f);
        showAtkEffet.gameObject.SetActive(true);
        audioController.PlayMySE(NewAudioController.SE.StepForward, 0.0f, false);

        atkSprite.gameObject.SetActive(true);
        cardSprite.enabled = false;

        yield return StartCoroutine(AnimationControl.ScaleMove(atkSprite.transform.localScale, new Vector3(1f, 1f, 1f), atkSprite.transform.localPosition, new Vector3(0f, 190f, -10f), atkSprite.gameObject, 0.1f));
        yield return StartCoroutine(AnimationControl.Move(atkSprite.transform.localPosition, new Vector3(0f, 210f, -10f), atkSprite.gameObject, 0.4f));

        if (isAnsSkillAtkType)
        {
            audioController.PlayMySE(NewAudioController.SE.ASShoot, 0.0f, false);
            isAnsSkillAtkType = false;
        }
        else
        {
            audioController.PlayMySE(NewAudioController.SE.SkillShoot, 0.0f, false);
        }

        // Not awaited: the portrait shrinks away while the projectiles start.
        StartCoroutine(AnimationControl.ScaleMove(atkSprite.transform.localScale, new Vector3(0.01f, 0.01f, 0.01f), atkSprite.transform.localPosition, new Vector3(0f, 240f, -10f), atkSprite.gameObject, 0.2f));

        tattooEffect.SetActive(false); //tattoo press shoot

        // Attack-all hits every living enemy of the current battle once, all launched together,
        // and waits 1 s for them.
        if (isAtkAll)
        {
            for (int i = 0; i < enemyList.Count; i++)
            {
                if (enemyList[i].GetBattleID() == GlobalObjects.battleRelatedData.nowBattleIndex && enemyList[i].GetNowHP() > 0)
                {
                    NewBattleEnemyItem atkTarget = enemyList[i];
                    int damage = CalculateDamage(atkTarget);
                    LogUtil.Info("Target: " + atkTarget.name + ", HP: " + atkTarget.GetNowHP() + ", Damage: " + damage);
                    lastAtkTargetIndex = i;
                    atkTarget.Damaged(damage);
                    StartCoroutine(ShootTheAtkBall(atkTarget, damage));
                }
            }
            yield return new WaitForSeconds(1f);
        }
        else
        {
            // The target is chosen again before each hit, so once a hit drops an enemy's HP to 0,
            // the next hit goes to another living enemy in the current battle.
            for (int i = 0; i < atkTimes; i++)
            {
                NewBattleEnemyItem atkTarget = enemyList[GetAtkTargetEnemyIndex()];
                int damage = CalculateDamage(atkTarget);
                LogUtil.Info("Target: " + atkTarget.name + ", HP: " + atkTarget.GetNowHP() + ", Damage: " + damage);
                atkTarget.Damaged(damage);
                StartCoroutine(ShootTheAtkBall(atkTarget, damage));
                yield return new WaitForSeconds(0.21f);
            }
            yield return new WaitForSeconds(0.8f);
        }        
        atkSprite.transform.localScale = new Vector3(1f, 1f, 1f);
        atkSprite.transform.localPosition = new Vector3(0f, 210f, 0f);
        showAtkEffectGO.transform.localPosition = new Vector3(0.0f, 30.0f, -10.0f);
        atkSprite.gameObject.SetActive(true);

        yield return StartCoroutine(AnimationControl.ScaleMove(atkSprite.transform.localScale, new Vector3(0.01f, 1f, 1f), atkSprite.transform.localPosition, new Vector3(0f, 30f, -10f), atkSprite.gameObject, 0.2f));
        atkSprite.gameObject.SetActive(false);
        cardSprite.enabled = true;
        showAtkEffet.gameObject.SetActive(false);
        isAtkAll = false;
        isDivideByEnemyNum = false;
        atkTimes = 1;
        // Rebuilds the multipliers from stored buffs, which discards the one-off changes
        // CastAnswerSkill made for this attack.
        UpdateAllBuffCoef();
        // Releases the waiting absorb heal and waits 1 s, longer than its 0.5 s poll, so the heal
        // lands before AttackFinished.
        if (isAnsSkillAbsorb)
        {
            canAbsorb = true;
            yield return new WaitForSeconds(1);
        }

        fsm.Fsm.Event("AttackFinished");
    }

    /// <summary>
    /// Flies one projectile to the target, then shows the impact and damage number. The start is
    /// the card's local x plus its Sprite child's offset, scaled by 0.28/233.333. The peak lies 80%
    /// of the way to the target and is pushed 1 unit outward on the card's side: start 0.3 and end
    /// 2 give 1.66, and 2.66 for a card at x ≥ 0.
    /// </summary>
    private IEnumerator ShootTheAtkBall(NewBattleEnemyItem target, int damage)
    {
        //先產生Attack球
        float x_start = (transform.localPosition.x + transform.Find("Sprite").localPosition.x) * 0.28f / 233.333f;
        float x_end = target.transform.position.x;
        float x_middle = x_start * 0.2f + x_end * 0.8f;
        if (transform.localPosition.x >= 0)
        {
            x_middle = x_middle + 1;
        }
        else
        {
            x_middle = x_middle - 1;
        }

        yield return StartCoroutine(AttackBallAnimation(x_start, x_middle, x_end));

        GameObject tmpEffect = null;

        switch (spiritData.type)
        {
            case Spirit.Type.Fire:
                tmpEffect = (GameObject)Instantiate(prefab_atkEffect_f);
                break;
            case Spirit.Type.Thunder:
                tmpEffect = (GameObject)Instantiate(prefab_atkEffect_t);
                break;
            case Spirit.Type.Water:
                tmpEffect = (GameObject)Instantiate(prefab_atkEffect_w);
                break;
        }

        tmpEffect.transform.position = target.transform.position + new Vector3(0f, -1, -1);
        tmpEffect.SetActive(true);
        UnityEngine.Object.Destroy(tmpEffect, 0.4f);

        target.ShowDamaged(damage, spiritData.type);
    }

    /// <summary>
    /// Lowers only the logical HP, never below 0; the bar and death handling wait for ShowDamaged.
    /// </summary>
    public void Damaged(int damage)
    {
        spiritData.current_hp = Mathf.Max(0, spiritData.current_hp - damage);
    }

    /// <summary>
    /// Shows a hit: plays the sound and shake, lowers the shown HP, floats the number and lets
    /// UpdateHpBar handle death.
    /// </summary>
    public void ShowDamaged(int damage)
    {
        audioController.PlayMySE(NewAudioController.SE.BeginHit, 0.0f, false);
        cardSprite.GetComponent<Animation>().PlayQueued("Atked_Card");

        hp_show = Mathf.Max(0, hp_show - damage);

        //生出Damage Score
        GameObject tmpScore = (GameObject)Instantiate(prefab_atkedHp_Card);
        tmpScore.transform.parent = transform;
        tmpScore.transform.localScale = prefab_atkedHp_Card.transform.localScale;
        tmpScore.transform.localPosition = prefab_atkedHp_Card.transform.localPosition;
        tmpScore.GetComponent<UILabel>().text = damage.ToString();
        tmpScore.SetActive(true);

        UnityEngine.Object.Destroy(tmpScore, 0.5f);

        UpdateHpBar();
    }

    /// <summary>
    /// Fills the bar with shown HP over max HP, clamped to 0–1, e.g. 250 of 1000 gives 0.25. The
    /// first time shown HP reaches 0, isDead makes the death step run once: buffs are cleared, the
    /// glow goes off, the alive count drops by one and the card is greyed.
    /// </summary>
    private void UpdateHpBar()
    {
        hp_bar.value = Mathf.Clamp((float)hp_show / spiritData.hp_now, 0f, 1);
        if (hp_show <= 0 && !isDead)
        {
            spiritData.buffSkills = new List<SkillEffect>();
            SetSpeSkillActiveEffect(false);
            UpdateBuffSprite();
            isDead = true;
            fsm.FsmVariables.GetFsmInt("aliveSpiritCount").Value--;
            isAimable = false;
            //替換portrait
            cardSprite.color = new Color(0.5f, 0.5f, 0.5f, 1);
            frameSprite.color = new Color(0.5f, 0.5f, 0.5f, 1);
        }
    }

    /// <summary>
    /// Shows a charge ball moving to the card when it can answer the current question type. Types
    /// other than fire and thunder get the water material.
    /// </summary>
    void PrepareToAtk()
    {
        Spirit.Type nowQuestionType = MissionCore.GetNowQuestionType();

        if (spiritData.current_hp > 0 && (spiritData.type & nowQuestionType) != 0)
        {
            GameObject tmpBall = (GameObject)Instantiate(prefab_prepareToAtkBall);
            tmpBall.name = "ball";
            tmpBall.transform.parent = parent_ball.transform;
            if (spiritData.type == Spirit.Type.Fire)
            {
                tmpBall.GetComponent<Renderer>().material = ball_mt_f;
            }
            else if (spiritData.type == Spirit.Type.Thunder)
            {
                tmpBall.GetComponent<Renderer>().material = ball_mt_t;
            }
            else
            {
                tmpBall.GetComponent<Renderer>().material = ball_mt_w;
            }
                StartCoroutine(Partical_Move(tmpBall.transform.localPosition, transform.localPosition + new Vector3(-35, -20, 0), tmpBall, 0.2f, 0.4f));
        }
    }

    /// <summary>
    /// The heal is delayed 0.2 s, the same as the ball's flight, so the number appears as the ball
    /// arrives. The caster skips the ball.
    /// </summary>
    public IEnumerator GotHealEffect(SkillEffect effect, bool isShowBall)
    {
        if (isShowBall)
        {
            GameObject tmpBall = (GameObject)Instantiate(prefab_prepareToAtkBall);
            tmpBall.name = "ball";
            tmpBall.transform.parent = parent_ball.transform;
            tmpBall.transform.localPosition = new Vector3(0.0f, 900.0f, 0.0f);
            tmpBall.GetComponent<Renderer>().material = ball_mt_white;
            StartCoroutine(Partical_Move(tmpBall.transform.localPosition, transform.localPosition + new Vector3(0, -20, 0), tmpBall, 0.2f, 0.4f));
        }
        yield return new WaitForSeconds(0.2f);
        Heal(effect.value, effect.id == SkillEffect.Type.RecoverHPByPercent);
    }

    public IEnumerator GotBuffEffect(SkillEffect effect, bool isShowBall)
    {
        if (isShowBall)
        {
            GameObject tmpBall = (GameObject)Instantiate(prefab_prepareToAtkBall);
            tmpBall.name = "ball";
            tmpBall.transform.parent = parent_ball.transform;
            tmpBall.transform.localPosition = new Vector3(0.0f, 900.0f, 0.0f);
            tmpBall.GetComponent<Renderer>().material = ball_mt_white;
            StartCoroutine(Partical_Move(tmpBall.transform.localPosition, transform.localPosition + new Vector3(0, -20, 0), tmpBall, 0.2f, 0.4f));
        }
        yield return new WaitForSeconds(0.2f);
        // The icons are refreshed here because Buff itself does not update them.
        Buff(new SkillEffect(effect));
        UpdateBuffSprite();
    }

    /// <summary>
    /// Moves the particle object over time seconds, then shrinks its min and max particle size to
    /// 1% over time2 seconds with a legacy clip, waits for the clip to end, and destroys the
    /// object.
    /// </summary>
    private IEnumerator Partical_Move(Vector3 start, Vector3 end, GameObject obj, float time, float time2)
    {
        if (obj != null)
        {
            yield return StartCoroutine(AnimationControl.Move(start, end, obj, time));
            AnimationCurve curve_x = new AnimationCurve(new Keyframe(0, obj.GetComponent<ParticleEmitter>().minSize), new Keyframe(time2, obj.GetComponent<ParticleEmitter>().minSize * 0.01f));
            AnimationCurve curve_y = new AnimationCurve(new Keyframe(0, obj.GetComponent<ParticleEmitter>().maxSize), new Keyframe(time2, obj.GetComponent<ParticleEmitter>().maxSize * 0.01f));
            AnimationClip clip = new AnimationClip();
            clip.legacy = true;
            clip.SetCurve("", typeof(ParticleEmitter), "minSize", curve_x);
            clip.SetCurve("", typeof(ParticleEmitter), "maxSize", curve_y);
            if (obj.GetComponent<Animation>() == null)
            {
                obj.AddComponent<Animation>();
            }
            Common.AniPlay(obj, clip, "clip_ps");
        }

        while (obj.GetComponent<Animation>().IsPlaying("clip_ps"))
        {
            yield return null;
        }

        if (obj != null)
        {
            obj.GetComponent<Animation>().RemoveClip("clip_ps");
            Destroy(obj);
        }
    }

    /// <summary>
    /// Chooses the enemy to hit, in order: the custom target if it is alive and in the current
    /// battle; else the first living enemy there of another type that this card's type beats; else
    /// the first living enemy there; else the last index stored. Example: living enemies at 0 (not
    /// beaten) and 2 (beaten) give 2.
    /// </summary>
    public int GetAtkTargetEnemyIndex()
    {
        List<NewBattleEnemyItem> enemyList = MissionCore.enemyItemList;

        if (customTarget != null && customTarget.GetBattleID() == GlobalObjects.battleRelatedData.nowBattleIndex && customTarget.GetNowHP() > 0)
        {
            lastAtkTargetIndex = enemyList.IndexOf(customTarget);
            LogUtil.Info("EnemyTargetIndex: " + lastAtkTargetIndex);
            return enemyList.IndexOf(customTarget);
        }

        for (int i = 0; i < enemyList.Count; i++)
        {
            if (enemyList[i].GetBattleID() == GlobalObjects.battleRelatedData.nowBattleIndex && enemyList[i].GetNowHP() > 0
                && spiritData.type != enemyList[i].GetEnemyType() && Spirit.SpiritTypeCompare(spiritData.type, enemyList[i].GetEnemyType()) == spiritData.type)
            {
                lastAtkTargetIndex = i;//Spirit.SpiritTypeCompare(spiritData.type, enemyList[i].GetEnemyType()) == spiritData.type為剋屬性的條件
                LogUtil.Info("EnemyTargetIndex: " + lastAtkTargetIndex);
                return i;
            }
        }

        for (int i = 0; i < enemyList.Count; i++)
        {
            if (enemyList[i].GetBattleID() == GlobalObjects.battleRelatedData.nowBattleIndex && enemyList[i].GetNowHP() > 0)
            {
                lastAtkTargetIndex = i;
                LogUtil.Info("EnemyTargetIndex: " + lastAtkTargetIndex);
                return i;
            }
        }
        LogUtil.Info("EnemyTargetIndex: " + lastAtkTargetIndex);
        return lastAtkTargetIndex;
    }

    /// <summary>
    /// The projectile follows keyed curves over 0.5 s: x from start to the peak at 0.4 s and then
    /// to the target, y up to 3.2 and back to 2.8, and z from 0.5 to 5. SmoothTangents on key 1
    /// rounds the peak. Positions are local to CameraRoot, where the ball is parented.
    /// </summary>
    private IEnumerator AttackBallAnimation(float x_start, float x_middle, float x_end)
    {
        AnimationCurve curve_x = new AnimationCurve(new Keyframe(0.0f, x_start), new Keyframe(0.4f, x_middle), new Keyframe(0.5f, x_end));
        AnimationCurve curve_y = new AnimationCurve(new Keyframe(0.0f, 1.3f), new Keyframe(0.4f, 3.2f), new Keyframe(0.5f, 2.8f));
        AnimationCurve curve_z = new AnimationCurve(new Keyframe(0.0f, 0.5f), new Keyframe(0.4f, 4.0f), new Keyframe(0.5f, 5f));

        curve_x.SmoothTangents(1, 0.0f);
        curve_y.SmoothTangents(1, 0.0f);
        curve_z.SmoothTangents(1, 0.0f);

        AnimationClip clip = new AnimationClip();
        clip.legacy = true;
        clip.SetCurve("", typeof(Transform), "localPosition.x", curve_x);
        clip.SetCurve("", typeof(Transform), "localPosition.y", curve_y);
        clip.SetCurve("", typeof(Transform), "localPosition.z", curve_z);

        GameObject tmpBall = null;

        switch (spiritData.type)
        {
            case Spirit.Type.Fire:
                tmpBall = (GameObject)Instantiate(prefab_atkBall_f);
                break;
            case Spirit.Type.Thunder:
                tmpBall = (GameObject)Instantiate(prefab_atkBall_t);
                break;
            case Spirit.Type.Water:
                tmpBall = (GameObject)Instantiate(prefab_atkBall_w);
                break;
        }
        tmpBall.AddComponent<Animation>();
        tmpBall.transform.parent = GameObject.Find("CameraRoot").transform;

        Common.AniPlay(tmpBall, clip, "clip");
        while (tmpBall.GetComponent<Animation>().isPlaying)
        {
            yield return null;
        }
        // The portrait and element effects are hidden when the projectile lands.
        atkSprite.gameObject.SetActive(false);
        showAtkEffet.gameObject.SetActive(false);
        showSpecEffect.gameObject.SetActive(false);
        UnityEngine.Object.Destroy(tmpBall);
    }

    /// <summary>
    /// Damage = (attack + bonus) / enemy split × random 0.9–1.1 × element × skill × special × combo
    /// × the enemy's reduction, rounded half away from zero and at least 1. Example: attack 1000,
    /// random 1.0, element 1.5, skill 1.2, combo 5 (1.05) and reduction 0.8 give 1512.
    /// </summary>
    private int CalculateDamage(NewBattleEnemyItem enemy)
    {
        Spirit.Type enemyType = enemy.GetEnemyType();
        float typeDamageCoef = 1.0f; //SPIRIT交互傷害倍率
        float reduceDamageCoef = enemy.GetReduceDamageCoef(spiritData.type); //SPIRIT中傷害減少Buff倍率
        int enemyDividePeopleNum = 1;
        float handANDfootCoef = 1.0f;
        // A combo of 5 gives 1.05; a combo of 0 or 1 leaves 1.0 rather than 1.01.
        if (GlobalObjects.battleRelatedData.nowAnsCombo > 1)
        {
            handANDfootCoef = 1.0f + 0.01f * GlobalObjects.battleRelatedData.nowAnsCombo;
        }

        if (isDivideByEnemyNum)
        {
            // Split among the enemy count held by the state machine, treated as at least 1 so the
            // divisor is never 0.
            enemyDividePeopleNum = Mathf.Max(1, fsm.FsmVariables.GetFsmInt("enemyCount").Value);
        }

        // Same type gives 1.0, a type this card beats gives 1.5, and any other gives 0.5.
        if (enemyType != spiritData.type)
        {
            if (Spirit.SpiritTypeCompare(spiritData.type, enemyType) == spiritData.type)
            {
                typeDamageCoef = 1.5f;
            }
            else
            {
                typeDamageCoef = 0.5f;
            }
        }
        float randomCoef = UnityEngine.Random.Range(0.9f, 1.1f);

        int damage = (int)Math.Round((double)((spiritData.atk_now + skillAtkBonus) / enemyDividePeopleNum * randomCoef * typeDamageCoef * skillAtkCoef * speSkillAtkCoef * handANDfootCoef * reduceDamageCoef), MidpointRounding.AwayFromZero);

        if (damage < 1)
        {
            damage = 1;
        }

        MissionLogController.AddLog("我方卡牌" + (spiritId + 1) + "攻擊敵人" + (enemy.GetEnemyID() + 1) + "造成" + "((" + spiritData.atk_now + "+" + skillAtkBonus + ") / " + enemyDividePeopleNum + "*" + randomCoef + "*" + typeDamageCoef + "*" + skillAtkCoef + "*" + speSkillAtkCoef + "*" + handANDfootCoef + "*" + reduceDamageCoef + ") = " + damage + "的損傷\n", true);

        return damage;
    }

    public int GetNowHP()
    {
        return spiritData.current_hp;
    }

    public int GetNowDef()
    {
        return spiritData.def_now;
    }

    public Spirit.Type GetSpiritType()
    {
        return spiritData.type;
    }

    public int GetSpiritID()
    {
        return spiritId;
    }

    /// <summary>
    /// Writes whether the answer skill fires this turn; the member-dead case is true when fewer
    /// cards are alive than were placed.
    /// </summary>
    void CheckAnswerSkill()
    {
        fsm.FsmVariables.GetFsmBool("isAnswerSkillCast").Value =
        CheckReadyToUseAnswerSkill(GlobalObjects.battleRelatedData.nowAnsCombo, MissionCore.GetNowQuestionType(), fsm.FsmVariables.GetFsmInt("aliveSpiritCount").Value < fsm.FsmVariables.GetFsmInt("spiritCount").Value);
        fsm.Fsm.Event("CheckFinished");
    }

    /// <summary>
    /// Tests the answer skill's trigger. The HP conditions compare integer percent of max HP,
    /// truncated: 349 of 1000 gives 34, which passes RemainHPBelow 35 and fails RemainHPAbove 35. A
    /// missing skill or effect list returns false, and max HP must be above 0 for these conditions.
    /// </summary>
    bool CheckReadyToUseAnswerSkill(int combo, Spirit.Type type, bool isMemberDead)
    {
        int hp_percent = spiritData.hp_now;
        if (spiritData.ans_skill == null) return false;
        if (spiritData.ans_skill.skillEffects == null) return false;

        switch (spiritData.ans_skill.skillCond)
        {
            case Skill.SkillCondition.None:
                return true;

            case Skill.SkillCondition.Combo:
                if (combo >= spiritData.ans_skill.skillCondVal)
                {
                    return true;
                }
                break;
            case Skill.SkillCondition.RemainHPAbove:
                if (spiritData.current_hp * 100 / hp_percent >= spiritData.ans_skill.skillCondVal)
                {
                    return true;
                }
                break;

            case Skill.SkillCondition.RemainHPBelow:
                if (spiritData.current_hp * 100 / hp_percent <= spiritData.ans_skill.skillCondVal)
                {
                    return true;
                }
                break;

            case Skill.SkillCondition.MemberDead:
                return isMemberDead;

            case Skill.SkillCondition.QuestionTypeNumber:
                break;
        }

        return false;
    }

    /// <summary>
    /// Resets the attack and reduction multipliers to neutral and applies every stored buff again,
    /// then refreshes the icons; speSkillAtkCoef is not touched here.
    /// </summary>
    void UpdateAllBuffCoef()
    {
        skillAtkCoef = 1.0f;
        skillAtkBonus = 0;
        reduceMoonDamageCoef = 1.0f;
        reduceStarDamageCoef = 1.0f;
        reduceSunDamageCoef = 1.0f;

        if (spiritData.buffSkills != null)
        {
            for (int i = 0; i < spiritData.buffSkills.Count; i++)
            {
                UpdateBuffCoef(spiritData.buffSkills[i]);
            }
        }

        UpdateBuffSprite();
    }

    /// <summary>
    /// Buffs stack by multiplication. A percent value is the whole factor, so 120 multiplies attack
    /// by 1.2; a reduction value is the part removed, so 30 multiplies by 0.7, and two such buffs
    /// give 0.49.
    /// </summary>
    void UpdateBuffCoef(SkillEffect effect)
    {
        switch (effect.id)
        {
            case SkillEffect.Type.ComboAttack:
            case SkillEffect.Type.AtkUpDivideByEnemyNum:
            case SkillEffect.Type.AtkBuffByPercent:
                skillAtkCoef *= 0.01f * effect.value;
                break;
            case SkillEffect.Type.AtkBuffByValue:
                skillAtkBonus += effect.value;
                break;
            case SkillEffect.Type.ReduceDamageByMoon:
                reduceMoonDamageCoef *= 0.01f * (100 - effect.value);
                break;
            case SkillEffect.Type.ReduceDamageByMoonAndStar:
                reduceMoonDamageCoef *= 0.01f * (100 - effect.value);
                reduceStarDamageCoef *= 0.01f * (100 - effect.value);
                break;
            case SkillEffect.Type.ReduceDamageByPercent:
                reduceMoonDamageCoef *= 0.01f * (100 - effect.value);
                reduceStarDamageCoef *= 0.01f * (100 - effect.value);
                reduceSunDamageCoef *= 0.01f * (100 - effect.value);
                break;
            case SkillEffect.Type.ReduceDamageByStar:
                reduceStarDamageCoef *= 0.01f * (100 - effect.value);
                break;
            case SkillEffect.Type.ReduceDamageBySun:
                reduceSunDamageCoef *= 0.01f * (100 - effect.value);
                break;
            case SkillEffect.Type.ReduceDamageBySunAndMoon:
                reduceMoonDamageCoef *= 0.01f * (100 - effect.value);
                reduceSunDamageCoef *= 0.01f * (100 - effect.value);
                break;
            case SkillEffect.Type.ReduceDamageBySunAndStar:
                reduceStarDamageCoef *= 0.01f * (100 - effect.value);
                reduceSunDamageCoef *= 0.01f * (100 - effect.value);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Maps an attacker's element to the reduction it meets: fire uses the sun factor, thunder the
    /// star factor, water the moon factor, and any other type none.
    /// </summary>
    public float GetReduceDamageCoef(Spirit.Type type)
    {
        switch (type)
        {
            case Spirit.Type.Fire:
                return reduceSunDamageCoef;
            case Spirit.Type.Thunder:
                return reduceStarDamageCoef;
            case Spirit.Type.Water:
                return reduceMoonDamageCoef;
            default:
                return 1.0f;
        }
    }
}

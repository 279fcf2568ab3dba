/*
 * Drives one player card in the tutorial battle scene. It covers the card's drag-to-aim targeting,
 * its special-skill cooldown, dialog and animation, its answer-skill buffs and heals, its attack
 * animation with damage rolls, and its HP bar and death state. A PlayMaker FSM on the same object
 * holds the shared counters (spiritCount, aliveSpiritCount, atkOrder, enemyCount and others), and
 * this script raises events such as CheckFinished, AttackFinished and InitFinished back into it.
 * Init must run first: it binds the FSM, the BattleSpirit data and the type-coloured effect
 * children, which nearly every other method uses. Buff lists on the spirit data feed the cached
 * attack and damage-reduction coefficients that CalculateDamage and GetReduceDamageCoef read.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NewbieBattleSpiritItem : MonoBehaviour {
	public UI2DSprite		cardSprite;
	public UI2DSprite		atkSprite;
	public UISprite			frameSprite;
	public UISlider			hp_bar;
	/// <summary>
	/// Particle ball prefab: tinted with the card's type material when the card prepares to attack,
	/// and with ball_mt_white when this card receives a heal, buff or revival from another card.
	/// </summary>
	public GameObject		prefab_prepareToAtkBall;
	public Material			ball_mt_f;
	public Material			ball_mt_t;
	public Material			ball_mt_w;
	public Material         ball_mt_white;
	/// <summary>
	/// Floating-number prefab cloned for both damage (default colour) and heal (green) popups; each
	/// clone copies the prefab's scale and position and is destroyed after 0.5 s.
	/// </summary>
	public GameObject		prefab_atkedHp_Card;
	public GameObject		prefab_atkBall_w;
	public GameObject		prefab_atkBall_t;
	public GameObject		prefab_atkBall_f;
	/// <summary>
	/// Hit-flash prefabs spawned at the target once an attack ball lands; Fire, Thunder and Water
	/// each have their own.
	/// </summary>
	public GameObject       prefab_atkEffect_w;
	public GameObject       prefab_atkEffect_t;
	public GameObject       prefab_atkEffect_f;
	public GameObject       answerSkillEffectObject;
    public UISprite         answerSkillEffectSprite;
    public UISprite         answerSkillEffectPic;
    /// <summary>
    /// Small status icons under the card, shown and laid out right-to-left by UpdateBuffSprite
    /// according to which kinds of buff are currently in spiritData.buffSkills.
    /// </summary>
    public GameObject       atkBuffSprite;
    public GameObject       defBuffSprite;
    public GameObject       hpBuffSprite;
    public GameObject       otherBuffSprite;
    public GameObject       tattooObject;
    public GameObject       speSkillActiveEffect;
    public GameObject       showAtkEffectGO;
    public GameObject       readyEffectGO;
    public GameObject		skillEffectGO;
	public GameObject		showSpecEffectGO;
	public GameObject       bufAtkEffect;
	public GameObject       bufDefEffect;
	public GameObject       bufHelEffect;
	
	/// <summary>
	/// Static, so it is shared by every spirit card: the last enemy index chosen by any card.
	/// GetAtkTargetEnemyIndex falls back to it when no living enemy is found in the current battle.
	/// </summary>
	private static int lastAtkTargetIndex = 0;

    /// <summary>
    /// Type-coloured children found under the matching public GameObjects in Init via
    /// Common.TypeToColorString, so they are null until Init has run.
    /// </summary>
    GameObject skillEfect;
    GameObject readyEffect;
    GameObject showSpecEffect;
    GameObject showAtkEffet;
    GameObject tattooEffect;
    GameObject parent_ball;
	/// <summary>
	/// Shared battle record for this card; its current_hp, current_spe_cd and buffSkills are read
	/// and written in place by this script.
	/// </summary>
	BattleSpirit spiritData;
	Vector3 initPos;

	bool isReadyToAttack = false;
	/// <summary>
	/// False while the card is dead; blocks dragging in Update and OnPress.
	/// </summary>
	bool isAimable = true;
	PlayMakerFSM fsm;
	/// <summary>
	/// Number of single-target hits in the next AttackAnimation; set to effect.round by a
	/// ComboAttack answer skill and reset to 1 after each attack.
	/// </summary>
	int atkTimes = 1;
	int spiritId;
	/// <summary>
	/// HP value the bar shows. It lags current_hp, because Damaged changes the data at once while
	/// ShowDamaged lowers this only when the hit is displayed. The death state is triggered from
	/// this value in UpdateHpBar.
	/// </summary>
	int hp_show;

	/// <summary>
	/// Enemy chosen by dragging this card onto it. GetAtkTargetEnemyIndex prefers it while it is
	/// alive and in the current battle.
	/// </summary>
	public NewbieBattleEnemyItem customTarget;
	bool isDead;
	bool isTouched;
	/// <summary>
	/// Product of all percentage attack buffs, for example 1.2 for one 120% buff. UpdateAllBuffCoef
	/// rebuilds it from 1.0.
	/// </summary>
	private float skillAtkCoef = 1.0f;
	private bool isAbleToClick = true;
	/// <summary>
	/// Multipliers below 1 that shrink incoming damage per element; GetReduceDamageCoef maps Fire
	/// to sun, Thunder to star and Water to moon.
	/// </summary>
	private float reduceSunDamageCoef = 1.0f;
	private float reduceMoonDamageCoef = 1.0f;
	private float reduceStarDamageCoef = 1.0f;
	/// <summary>
	/// Temporary multiplier set only around the CalculateDamage call for AtkInstantByPercent
	/// special skills and put back to 1.0 right after, so normal attacks are not affected.
	/// </summary>
	private float speSkillAtkCoef = 1.0f;
    private NewAudioController audioController;
	private bool isAnswerSkillCast;
	/// <summary>
	/// Set by CastAnswerSkill so that the next AttackAnimation plays the answer-skill shoot sound
	/// instead of the normal one; cleared once used.
	/// </summary>
	private bool isAnsSkillAtkType;
	/// <summary>
	/// Attack-mode flags set by CastAnswerSkill: isAtkAll hits every living enemy, and
	/// isDivideByEnemyNum splits attack by the FSM's enemyCount. Both are cleared at the end of
	/// AttackAnimation.
	/// </summary>
	private bool isAtkAll;
	/// <summary>
	/// Flat attack added before multipliers, summed from AtkBuffByValue buffs.
	/// </summary>
	private int skillAtkBonus;
	private bool isDivideByEnemyNum;
	// Use this for initialization
	void Start () {
		initPos = transform.localPosition;
		parent_ball = GameObject.Find ("Balls");
        audioController = GetComponent<MAComponent>().GetNewAudioController();
	}
	
	// Update is called once per frame
	void Update () {

		// While the card is held and alive, the card sprite follows the point the pointer ray
		// hits, flattened to z = 0. Otherwise it snaps back to its local origin, so releasing
		// always returns the card home.
		if (isTouched && isAimable) {
				Ray ray = GameObject.Find ("Camera").GetComponent<Camera> ().ScreenPointToRay (Input.mousePosition);
				RaycastHit hitInfo;
				if (Physics.Raycast (ray, out hitInfo))
						cardSprite.transform.position = new Vector3 (hitInfo.point.x, hitInfo.point.y, 0);
		} else {				
            cardSprite.transform.localPosition = new Vector3(0, 0, 0);
		}

	}

	/// <summary>
	/// Press starts a drag only with fewer than two touches, and raises the sprite depths so the
	/// card draws over its neighbours. Release casts a ray from the main camera, and if it hits a
	/// living enemy that enemy becomes customTarget and plays its aimed animation. Depths are then
	/// restored to their resting values.
	/// </summary>
	void OnPress(bool isDown){

		if (isDown && isAimable && Input.touchCount < 2) {
			isTouched = true;
			cardSprite.depth = 13;
			atkSprite.depth = 18;
			frameSprite.depth = 14;
			answerSkillEffectSprite.depth = 17;
		} else if(isAimable){
			Ray ray;
			RaycastHit hit;
			ray = GameObject.Find("Main Camera").GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
			if(Physics.Raycast(ray, out hit)){
				NewbieBattleEnemyItem item = hit.collider.gameObject.GetComponent<NewbieBattleEnemyItem>();
				if(item != null && item.GetNowHP() > 0){
					customTarget = item;
					item.AimedAnimation();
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
	/// Tapping a living card shows one of three dialogs: one alert when it has no special skill,
	/// another that shows the remaining answer count when the cooldown is above 0, and otherwise a
	/// confirm dialog. Confirming checks the FSM state of NewbieBattleController. AnswerKill skills
	/// are only allowed in WaitForUserSelectAnswer and all others only in
	/// WaitForUserSelectQuestion. Only then is the cooldown reset to spe_cd, the ready glow hidden
	/// and SpeSkillAnimation started.
	/// </summary>
	void OnClick(){
        if (isAbleToClick && spiritData.current_hp > 0) {
            if (spiritData.spe_skill == null) {
        		GetComponent<MAComponent>().ShowAlertDialog(string.Empty, "無特殊技能", "確認", null);
            }else if(spiritData.current_spe_cd > 0){
        		GetComponent<MAComponent>().ShowAlertDialog(spiritData.spe_skill.name, spiritData.spe_skill.descr + "\n\n尚需答對" + spiritData.current_spe_cd + "題才能使用", "確認", null);
            }else{
        		GetComponent<MAComponent>().ShowConfirmDialog(spiritData.spe_skill.name, spiritData.spe_skill.descr, "發動", "取消", () => {
                    // Only skillEffects[0] decides which battle phase the skill belongs to, so a
                    // skill whose first effect is AnswerKill is treated as answer-phase even if
                    // later effects differ.
                    if(NewbieBattleController.GetNowState() != "WaitForUserSelectAnswer" && spiritData.spe_skill.skillEffects[0].id == SkillEffect.Type.AnswerKill){
		        		GetComponent<MAComponent>().ShowAlertDialog(string.Empty, "此技能只能在答題時使用", "確認", null);
                    }else if(NewbieBattleController.GetNowState() != "WaitForUserSelectQuestion" && spiritData.spe_skill.skillEffects[0].id != SkillEffect.Type.AnswerKill){
		        		GetComponent<MAComponent>().ShowAlertDialog(string.Empty, "此技能只能在選擇題目時使用", "確認", null);
                    }else{
                        spiritData.current_spe_cd = spiritData.spe_cd;
                        SetSpeSkillActiveEffect(false);
                        StartCoroutine(SpeSkillAnimation());
                    }
        		}, null);

                // The tip opens right after the confirm dialog is shown, not after the player
                // confirms.
                NewbieBattleTipsController.OpenConfirmToUseSpecialSkillTip();

                }
        }
	}

	void SetSpeActive(bool isActive){
		isAbleToClick = isActive;
	}

	/// <summary>
	/// Counts the special-skill cooldown down by one per call, never below 0, and lights the ready
	/// effect once it reaches 0. Dead cards and cards without special-skill effects are left
	/// unchanged.
	/// </summary>
	public void UpdateSpeCD(){
        LogUtil.Info("UpdateSpeCD");
		if (spiritData.current_hp > 0 && spiritData.spe_skill != null && spiritData.spe_skill.skillEffects != null) {
			if(spiritData.current_spe_cd > 0){
				spiritData.current_spe_cd--;
			}
			if(spiritData.current_spe_cd == 0){
                SetSpeSkillActiveEffect(true);
			}
            LogUtil.Info("current_spc_cd: " + spiritData.current_spe_cd);
		}
	}

	/// <summary>
	/// Toggles the ready glow. The ready sound plays only on a change from hidden to shown, so
	/// repeated calls with true while already active stay silent.
	/// </summary>
	void SetSpeSkillActiveEffect(bool isActive){
        if(audioController == null){
            audioController = GetComponent<MAComponent>().GetNewAudioController();
        }
        if(isActive && !readyEffect.activeSelf){
            audioController.PlayMySE(NewAudioController.SE.SSReady);
        }
        readyEffect.SetActive(isActive);
	}

	/// <summary>
	/// Plays the special skill as a coroutine. It holds a transparent transition mask and picks an
	/// FSM camera shot, then raises CastSpeSkill, flies the big card art up, and applies each skill
	/// effect in list order with its own sound and delays. Finally it raises
	/// SpeSkillAnimationFinished, shrinks the art back and removes the mask.
	/// </summary>
	IEnumerator SpeSkillAnimation(){
        NewbieMissionLogController.AddLog("我方卡牌"+ (spiritId + 1) + "發動特殊技能：" + spiritData.spe_skill.name + "\n", true);
		TransitionMaskController.TransitionHoldTransparent ();
		
		// Camera type 0 and a centred position are the defaults, used when no offensive effect is
		// present.
		fsm.FsmVariables.GetFsmInt("SpeSkillCameraType").Value = 0;
		fsm.FsmVariables.GetFsmVector3("SpePos").Value = new Vector3 (-transform.localPosition.x, 170, 0);

		for (int i = 0; i < spiritData.spe_skill.skillEffects.Count; i++) {
			SkillEffect effect = spiritData.spe_skill.skillEffects [i];
			
			// Any offensive effect switches to camera type 1 or 2 (Random.Range on ints excludes
			// 3) and sets a side offset. For example, type 1 with localPosition.x = 400 gives
			// SpePos x = 150 - 400 = -250, and type 2 gives -550.
			if(effect.id == SkillEffect.Type.AtkInstantByPercent || effect.id == SkillEffect.Type.AtkInstantByValue || effect.id == SkillEffect.Type.DelayTurn || effect.id == SkillEffect.Type.Poison || effect.id == SkillEffect.Type.LockSkill || effect.id == SkillEffect.Type.LockAction || effect.id == SkillEffect.Type.Absorb || effect.id == SkillEffect.Type.Explode || effect.id == SkillEffect.Type.ComboAttack || effect.id == SkillEffect.Type.AtkUpDivideByEnemyNum || effect.id == SkillEffect.Type.DamageByFixedPercent || effect.id == SkillEffect.Type.AtkAll){
				int cameraType = Random.Range(1,3);
				fsm.FsmVariables.GetFsmInt("SpeSkillCameraType").Value = cameraType;
				LogUtil.Info("cameraType: " + fsm.FsmVariables.GetFsmInt("SpeSkillCameraType").Value);
				fsm.FsmVariables.GetFsmVector3("SpePos").Value = new Vector3 (150 * (cameraType == 1 ? 1 : -1) - transform.localPosition.x, 130, 0);
			}
		}
		
		fsm.Fsm.Event ("CastSpeSkill");
		
		yield return new WaitForSeconds (0.7f);
		// With an offensive camera the art rises to y = 210; the centred camera (type 0) keeps it
		// low at y = 50.
		float targetPosY = 210f;
		if(fsm.FsmVariables.GetFsmInt("SpeSkillCameraType").Value == 0){
			targetPosY = 50;
		}
		atkSprite.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
		atkSprite.transform.localPosition = new Vector3(0, 30 , -10);

        showSpecEffectGO.transform.localPosition = new Vector3(0, targetPosY, -10);
        showSpecEffect.gameObject.SetActive (true);
        audioController.PlayMySE(NewAudioController.SE.StepForward);

		atkSprite.gameObject.SetActive (true);
		cardSprite.enabled = false;
		yield return StartCoroutine(AnimationControl.ScaleMove(atkSprite.transform.localScale, new Vector3(1f,1f,1f), new Vector3(0, 0, 0), new Vector3(0, targetPosY - 20 , -10), atkSprite.gameObject, 0.1f));
		yield return StartCoroutine (AnimationControl.Move (atkSprite.transform.localPosition, new Vector3 (0, targetPosY, -10), atkSprite.gameObject, 0.4f));
		
		for (int i = 0; i < spiritData.spe_skill.skillEffects.Count; i++) {
			SkillEffect effect = spiritData.spe_skill.skillEffects [i];
			LogUtil.Info("exe effect, effect id:" + effect.id);
			switch(effect.id){
			//Atk
			case SkillEffect.Type.AtkInstantByValue:
			case SkillEffect.Type.AtkInstantByPercent:
			case SkillEffect.Type.DamageByFixedPercent:

                audioController.PlayMySE(NewAudioController.SE.SSShoot);

				// Maps the card's element to the enemy's special-hit animation: Water 1, Thunder
				// 2, Fire 3, and 0 for anything else.
				int animationID = 0;
				if(spiritData.type == Spirit.Type.Water)
					animationID = 1;
				else if(spiritData.type == Spirit.Type.Thunder)
					animationID = 2;
				else if(spiritData.type == Spirit.Type.Fire)
					animationID = 3;
        		
        		// A single target uses the usual target choice (custom target, then a type
        		// advantage, then the first living enemy). Any other target value hits every
        		// living enemy in the current battle one after another, 0.3 s apart.
        		if(effect.target == Spirit.Type.EnemySingle){
					
					NewbieBattleEnemyItem enemy = NewbieMissionCore.enemyItemList [this.GetAtkTargetEnemyIndex()];
					int damage = 1;
					if( effect.id == SkillEffect.Type.AtkInstantByPercent)
					{
						// A percentage skill reuses the normal damage formula with an extra
						// multiplier. For example, value 250 gives speSkillAtkCoef 2.5 for that
						// one roll, then it is reset to 1.0.
						speSkillAtkCoef = 0.01f * effect.value;
						damage = CalculateDamage(enemy);
						speSkillAtkCoef = 1.0f;
					}else if(effect.id == SkillEffect.Type.AtkInstantByValue)
					{
						damage = effect.value;
                        NewbieMissionLogController.AddLog("我方卡牌" + (spiritId + 1) + "攻擊敵人" + (enemy.GetEnemyID()) + "造成" + damage + "的直接傷害\n", true);
					}else if(effect.id == SkillEffect.Type.DamageByFixedPercent)
					{
                        // Fixed-percent damage ignores attack and type. For example, value 25
                        // against an enemy at 400 HP deals (int)(0.25 * 400) = 100; an enemy at 3
                        // HP would take 0.
                        damage = (int)(0.01f * effect.value * enemy.GetNowHP());
                        NewbieMissionLogController.AddLog("我方卡牌" + (spiritId + 1) + "攻擊敵人" + (enemy.GetEnemyID()) + "造成" + damage + "的直接傷害\n", true);
					}	

					enemy.Damaged (damage);
					enemy.ShowSpeSkillDamaged(damage, effect.effectLevel, animationID);
					yield return new WaitForSeconds(0.3f);	
				}else{
					for(int j = 0; j < NewbieMissionCore.enemyItemList.Count ; j ++){
						NewbieBattleEnemyItem enemy = NewbieMissionCore.enemyItemList [j];
						if(enemy.GetBattleID() == GlobalObjects.battleRelatedData.nowBattleIndex && enemy.GetNowHP() > 0){
							int damage = 1;
							if( effect.id == SkillEffect.Type.AtkInstantByPercent)
							{
								speSkillAtkCoef = 0.01f * effect.value;
								damage = CalculateDamage(enemy);
								speSkillAtkCoef = 1.0f;
							}else if(effect.id == SkillEffect.Type.AtkInstantByValue)
							{
								damage = effect.value;
                                NewbieMissionLogController.AddLog("我方卡牌" + (spiritId + 1) + "攻擊敵人" + (enemy.GetEnemyID()) + "造成" + damage + "的直接傷害\n", true);
							}else if(effect.id == SkillEffect.Type.DamageByFixedPercent)
							{
                                damage = (int)(0.01f * effect.value * enemy.GetNowHP());
                                NewbieMissionLogController.AddLog("我方卡牌" + (spiritId + 1) + "攻擊敵人" + (enemy.GetEnemyID()) + "造成" + damage + "的直接傷害\n", true);
							}
							
							enemy.Damaged (damage);
							enemy.ShowSpeSkillDamaged(damage, effect.effectLevel, animationID);
							yield return new WaitForSeconds(0.3f);	
						}
						
					}								
				}
				break;
			//Buff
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
                audioController.PlayMySE(NewAudioController.SE.SSShoot);
				yield return new WaitForSeconds(0.5f);	
				// Self buffs apply at once; enemy-targeted buffs are ignored. Any other target is
				// treated as a type mask: every living ally whose type shares a bit with it
				// receives the buff after a 0.2 s delay, with a white ball shown for allies other
				// than this card.
				if(effect.target == Spirit.Type.Self)
				{	
					Buff(new SkillEffect(effect));
					UpdateBuffSprite();
				}	
				else if(effect.target == Spirit.Type.EnemyAll || effect.target == Spirit.Type.EnemySingle){
				}else{
					foreach(NewbieBattleSpiritItem item in FindObjectsOfType<NewbieBattleSpiritItem>()){
						if(item != null && item.GetNowHP() > 0 && (item.GetSpiritType() & effect.target) != 0){
							StartCoroutine(item.GotBuffEffect(effect, item != this));
						}
					}
				}	
				break;
			//Heal
			case SkillEffect.Type.RecoverHPByValue:
			case SkillEffect.Type.RecoverHPByPercent:
                audioController.PlayMySE(NewAudioController.SE.SSCast);
				if(effect.target == Spirit.Type.Self)
				{
					// Heals follow the same target rules as buffs: Self heals at once, enemy
					// targets do nothing, and other targets heal each living ally whose type
					// matches the mask.
					Heal (effect.value, effect.id == SkillEffect.Type.RecoverHPByPercent);
				}	
				else if(effect.target == Spirit.Type.EnemyAll || effect.target == Spirit.Type.EnemySingle){
				}else{
					foreach(NewbieBattleSpiritItem item in FindObjectsOfType<NewbieBattleSpiritItem>()){
						if(item != null && item.GetNowHP() > 0 && (item.GetSpiritType() & effect.target) != 0){
							StartCoroutine(item.GotHealEffect(effect, item != this));
						}
					}

				}
				break;
			//Revive
			case SkillEffect.Type.Revival:
                audioController.PlayMySE(NewAudioController.SE.SSCast);
				// Revival aimed at Self does nothing here. For a type-mask target only allies with
				// HP at or below 0 are revived, each to effect.value percent of hp_now.
				if(effect.target == Spirit.Type.Self)
				{
					
				}	
				else if(effect.target == Spirit.Type.EnemyAll || effect.target == Spirit.Type.EnemySingle){
				}else{
					foreach(NewbieBattleSpiritItem item in FindObjectsOfType<NewbieBattleSpiritItem>()){
						if(item != null && item.GetNowHP() <= 0 && (item.GetSpiritType() & effect.target) != 0){
							StartCoroutine(item.GotReviveEffect(effect));
						}
					}
					
				}
				break;	
			//Delay
			case SkillEffect.Type.DelayTurn:
                audioController.PlayMySE(NewAudioController.SE.SSCast);
				// Delay pushes back the target enemy's turn by effect.value, either the chosen
				// single target or every living enemy in the current battle.
				if(effect.target == Spirit.Type.EnemySingle){
					NewbieBattleEnemyItem enemy = NewbieMissionCore.enemyItemList [this.GetAtkTargetEnemyIndex()];
					enemy.AddTurn(effect.value);
					yield return new WaitForSeconds(0.3f);
				}else{
					for(int j = 0; j < NewbieMissionCore.enemyItemList.Count ; j ++){
						NewbieBattleEnemyItem enemy = NewbieMissionCore.enemyItemList [j];
						if(enemy.GetBattleID() == GlobalObjects.battleRelatedData.nowBattleIndex && enemy.GetNowHP() > 0){
							enemy.AddTurn(effect.value);
							yield return new WaitForSeconds(0.3f);
						}
					}
				}
				yield return new WaitForSeconds(0.2f);
				break;
			//Change type
			case SkillEffect.Type.ChangeType:
                audioController.PlayMySE(NewAudioController.SE.SSCast);
				// Every question item on screen changes colour. A value below 8 is cast directly
				// to a Spirit.Type, and 8 or more picks a random type from 1 to 7 per item.
				foreach(NewbieBattleQuestionItem item in FindObjectsOfType<NewbieBattleQuestionItem>()){
					if(effect.value < 8)
						StartCoroutine(item.SpeChangeQuestionColor((Spirit.Type)effect.value, this.spiritData.type));
					else
						StartCoroutine(item.SpeChangeQuestionColor((Spirit.Type)Random.Range(1,8), this.spiritData.type));
				}
				break;
			//kill
			case SkillEffect.Type.AnswerKill:
                audioController.PlayMySE(NewAudioController.SE.SSCast);
				// Shuffles the indices 0 to 3 by drawing them at random without replacement, then
				// tries Kill on the selection items in that order. It stops once effect.value
				// kills have succeeded; fewer than four selection items would overrun the array.
				NewbieBattleSelectionItem[] items = FindObjectsOfType<NewbieBattleSelectionItem>();

				List<int> indexes = new List<int>();
				List<int> indexesAfterRandom = new List<int>();
				int killTimes = effect.value;
				for(int j = 0; j < 4; j ++){
					indexes.Add(j);
				}
				
				for(int j = 0; j < 4; j ++){
					int index = Random.Range(0, indexes.Count);
					indexesAfterRandom.Add(indexes[index]);
					indexes.Remove(indexes[index]);
				}
				
				for(int j = 0; j < 4; j ++){
					if(items[indexesAfterRandom[j]].Kill()){
						killTimes --;
						if(killTimes == 0){
							break;
						}
					}
				}
				break;	
			}

		}


		// Cleanup must follow the effects: it hides the art and type effect, resets the effect
		// position, and tells the FSM the animation is over before the closing shrink.
		yield return new WaitForSeconds (0.5f);

        atkSprite.gameObject.SetActive (false);
        showSpecEffectGO.transform.localPosition = new Vector3(0, 30, -10);
        showSpecEffect.gameObject.SetActive(false);
        fsm.Fsm.Event ("SpeSkillAnimationFinished");
		yield return new WaitForSeconds (0.2f);

		atkSprite.gameObject.SetActive (true);

		yield return StartCoroutine(AnimationControl.ScaleMove(atkSprite.transform.localScale, new Vector3(0.01f,1f,1f), new Vector3(0, 530, -10), new Vector3(0, 30 , -10), atkSprite.gameObject, 0.3f));
        atkSprite.gameObject.SetActive (false);
		cardSprite.enabled = true;
		
		TransitionMaskController.DestroyMe ();
		
	}
	
	/// <summary>
	/// Sets the card up for battle. It binds the FSM, places the card by its slot (or runs the
	/// helper entrance), picks the answer-skill frame and icon, starts both art downloads, finds
	/// the type-coloured effect children and applies the element frame and material. It then sets
	/// alive or dead visuals, counts the card in aliveSpiritCount if alive, and refreshes the HP
	/// bar, ready glow and buff coefficients.
	/// </summary>
	public void Init(BattleSpirit spiritData, int spiritId){
		fsm = GetComponent<PlayMakerFSM> ();
		int spiritCount = this.fsm.FsmVariables.GetFsmInt ("spiritCount").Value;
		// Spaces the cards evenly across 600 units, each 100 wide. With 5 cards dst = (600 - 500)
		// / 6 ≈ 16.7, so slot 0 sits at x ≈ 386.7 and slot 1 at x ≈ 503.3.
		float dst = (600f - 100f * spiritCount) / (spiritCount + 1);

		this.spiritData = spiritData;

		// spiritId -1 marks the helper card. It keeps the spiritId already stored on this
		// component, raises HelperEnter instead of being positioned here, and writes its data into
		// that slot of battleRelatedData.battleSpirits.
		if (spiritId == -1) {
				this.fsm.Fsm.Event ("HelperEnter");
				spiritId = this.spiritId;
				GlobalObjects.battleRelatedData.battleSpirits[spiritId] = spiritData;
		} else {
				transform.localPosition = new Vector3 (370 + dst * (spiritId + 1) + 100 * spiritId, 600.7f, 0);
				this.spiritId = spiritId;
				name = "Spirit" + spiritId;
		}

        // The answer-skill badge is chosen per effect, and later effects overwrite earlier ones,
        // so the last recognised effect in the list decides the frame and icon.
        if(this.spiritData.ans_skill != null && this.spiritData.ans_skill.skillEffects != null){
            for (int i = 0; i < this.spiritData.ans_skill.skillEffects.Count; i++) {
                SkillEffect effect = this.spiritData.ans_skill.skillEffects[i];
                switch(effect.id){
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
                    break;
                case SkillEffect.Type.AtkInstantByPercent:
                    if(effect.target == Spirit.Type.EnemyAll){
                        answerSkillEffectSprite.spriteName = "battle_frame_23";
                        answerSkillEffectPic.spriteName = "battle_icon_19";
                        answerSkillEffectPic.GetComponent<UISpriteAnimation>().namePrefix = "battle_icon_19";
                    }else{
                        answerSkillEffectSprite.spriteName = "battle_frame_22";
                        answerSkillEffectPic.spriteName = "battle_icon_19";
                        answerSkillEffectPic.GetComponent<UISpriteAnimation>().namePrefix = "battle_icon_19";
                    }
                    break;
                }
            }
        }

		// Staggers each card's FSM wait by 0.2 s per slot, for example 0.6 s for slot 3.
		this.fsm.FsmVariables.GetFsmFloat ("waitingTime").Value = spiritId * 0.2f;

        // Both the small card art and the big attack art are fetched asynchronously into their
        // sprites; Progress raises InitFinished on each one reaching 100.
        DownloadFileComponent downloadComponent = new DownloadFileComponent(); 
        downloadComponent.DownloadMASprite(null, spiritData.id, Spirit.SpriteType.Small, r => cardSprite.sprite2D = r, Progress);
        downloadComponent.DownloadMASprite(null, spiritData.id, Spirit.SpriteType.Big, r => atkSprite.sprite2D = r, Progress);

        skillEfect = Common.DeepFind(skillEffectGO, Common.TypeToColorString(spiritData.type));
        readyEffect = Common.DeepFind(readyEffectGO, Common.TypeToColorString(spiritData.type));
        showAtkEffet = Common.DeepFind(showAtkEffectGO, Common.TypeToColorString(spiritData.type));
        tattooEffect = Common.DeepFind(tattooObject, Common.TypeToColorString(spiritData.type));
        showSpecEffect = Common.DeepFind(showSpecEffectGO, Common.TypeToColorString(spiritData.type));


		// Only Fire, Thunder and Water get their own frame, HP-bar background and ready-ball
		// material; other types keep the prefab defaults.
		switch (spiritData.type) {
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
		
		// Dead cards are greyed to half brightness and cannot be dragged; living ones are counted
		// in the FSM's aliveSpiritCount.
		if (spiritData.current_hp > 0) {
				isDead = false;
				isAimable = true;
				this.fsm.FsmVariables.GetFsmInt ("aliveSpiritCount").Value ++;
				cardSprite.color = new Color (1, 1, 1, 1);
				frameSprite.color = new Color (1, 1, 1, 1);
		} else {
				isAimable = false;
				isDead = true;
				cardSprite.color = new Color(0.5f, 0.5f, 0.5f, 1);
				frameSprite.color = new Color(0.5f, 0.5f, 0.5f, 1);
		}
		hp_show = spiritData.current_hp;
        // The ready glow starts on only if the cooldown is already 0 and the card actually has
        // special-skill effects.
        SetSpeSkillActiveEffect(spiritData.current_spe_cd == 0 && spiritData.spe_skill != null && spiritData.spe_skill.skillEffects != null);
		UpdateHpBar ();
        UpdateAllBuffCoef();
	}

    /// <summary>
    /// Truncates progress to an int, so only a value of 100 or more up to 101 raises InitFinished.
    /// </summary>
    private void Progress(GameObject go, float progress){
		if ((int)progress == 100) {
				fsm.Fsm.Event ("InitFinished");
		}
	}

	/// <summary>
	/// Sets the FSM's isAbleToAttack to true when the card is alive and its type shares a flag bit
	/// with the current question type, then raises CheckFinished.
	/// </summary>
	void CheckIsAbleToAttack(){
		Spirit.Type nowQuestionType = NewbieMissionCore.GetNowQuestionType ();
		
		fsm.FsmVariables.GetFsmBool ("isAbleToAttack").Value = (this.spiritData.type & nowQuestionType) != 0 && this.spiritData.current_hp > 0;
		fsm.Fsm.Event ("CheckFinished");
	}

	/// <summary>
	/// Revival received from another card: a white ball drops from y = 900 onto this card, and 0.2
	/// s later the card revives to effect.value percent of max HP, without resetting its special
	/// cooldown.
	/// </summary>
	public IEnumerator GotReviveEffect(SkillEffect effect){
        GameObject tmpBall = Instantiate(prefab_prepareToAtkBall) as GameObject;
        tmpBall.name = "ball";
        tmpBall.transform.parent = parent_ball.transform;
        tmpBall.transform.localPosition = new Vector3(0, 900, 0);
        tmpBall.GetComponent<Renderer>().material = ball_mt_white;
        StartCoroutine(Partical_Move(tmpBall.transform.localPosition, transform.localPosition + new Vector3(0, -20, 0), tmpBall, 0.2f, 0.4f));
        yield return new WaitForSeconds (0.2f);
        Revive(effect.value, false);
	}

	/// <summary>
	/// Full revive at 100% HP that also resets the special-skill cooldown to 0.
	/// </summary>
	void Revive(){
        Revive(100, true);
	}

    /// <summary>
    /// Brings a dead card back. For example, percent 50 with hp_now 800 sets current_hp to 400. It
    /// restores colours and aimability, increments aliveSpiritCount and syncs hp_show so the bar
    /// shows the new HP. A crystal revive also makes the special skill ready at once.
    /// </summary>
    void Revive(int percent, bool isCrystalRevive){
        spiritData.current_hp = (int)(spiritData.hp_now * (0.01f * percent));
        cardSprite.color = new Color (1, 1, 1, 1);
        frameSprite.color = new Color (1, 1, 1, 1);
        fsm.FsmVariables.GetFsmInt ("aliveSpiritCount").Value++;
        hp_show = spiritData.current_hp;
        isDead = false;
        isAimable = true;
        if(isCrystalRevive && spiritData.spe_skill != null && spiritData.spe_skill.skillEffects != null){
            spiritData.current_spe_cd = 0;
        }
        SetSpeSkillActiveEffect(spiritData.current_spe_cd == 0 && spiritData.spe_skill != null && spiritData.spe_skill.skillEffects != null);
        UpdateHpBar();
    }

    /// <summary>
    /// Applies the answer skill's effects in order. The attack-mode flags are reset first so an
    /// earlier skill's settings do not carry over. AtkAll and AtkUpDivideByEnemyNum turn on hitting
    /// all enemies, ComboAttack sets the hit count from effect.round, and all of them also add
    /// their buff. The attack that follows always uses the answer-skill sound.
    /// </summary>
    void CastAnswerSkill(){
        LogUtil.Info("CastAnswerSkill : " + spiritData.ans_skill.name);
        NewbieMissionLogController.AddLog("我方卡牌" + (spiritId + 1) + "發動快答技能：" + spiritData.ans_skill.name + "\n", true);
        isAtkAll = false;
        atkTimes = 1;
        isDivideByEnemyNum = false;
		for (int i = 0; i < spiritData.ans_skill.skillEffects.Count; i ++) {
			SkillEffect effect = spiritData.ans_skill.skillEffects[i];
            LogUtil.Info("EffectID : " + effect.id);
			switch(effect.id){

			case SkillEffect.Type.AtkBuffByValue:
			case SkillEffect.Type.AtkBuffByPercent:
				CastBuffSkill(effect);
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
				atkTimes = effect.round;
				CastBuffSkill(effect);
				break;
			case SkillEffect.Type.RecoverHPByValue:
			case SkillEffect.Type.RecoverHPByPercent:
				CastHealSkill(effect);
				break;

			}
		}
		isAnsSkillAtkType = true;
	}

	/// <summary>
	/// Plays the badge and buff flash, then adds a copy of the effect to this card (Self) or to
	/// every living ally whose type matches the target mask; enemy targets add nothing.
	/// </summary>
	void CastBuffSkill(SkillEffect effect){
		if(effect.id == SkillEffect.Type.AtkAll || effect.id == SkillEffect.Type.AtkUpDivideByEnemyNum){
			ShowAtkAllEffect();
		}else if(effect.id == SkillEffect.Type.ComboAttack){
			ShowComboAtkEffect();
		}else{
		    ShowAtkUpEffect();
        }
		if(effect.target == Spirit.Type.Self)
		{
			Buff(new SkillEffect(effect));
		}
		else if(effect.target == Spirit.Type.EnemyAll || effect.target == Spirit.Type.EnemySingle){
		}else{
			foreach(NewbieBattleSpiritItem item in FindObjectsOfType<NewbieBattleSpiritItem>()){
				if(item != null && item.GetNowHP() > 0 && (item.GetSpiritType() & effect.target) != 0){
					item.Buff(new SkillEffect(effect));
				}
			}
		}
	}

	/// <summary>
	/// Plays the heal flash, then heals this card (Self) or every living ally whose type matches
	/// the mask; percent heals scale with each card's own hp_now.
	/// </summary>
	void CastHealSkill(SkillEffect effect){
		ShowHealEffect ();
		if(effect.target == Spirit.Type.Self)
		{
			Heal (effect.value, effect.id == SkillEffect.Type.RecoverHPByPercent);
		}
		else if(effect.target == Spirit.Type.EnemyAll || effect.target == Spirit.Type.EnemySingle){
		}else{
			foreach(NewbieBattleSpiritItem item in FindObjectsOfType<NewbieBattleSpiritItem>()){
				if(item != null && item.GetNowHP() > 0 && (item.GetSpiritType() & effect.target) != 0){
					item.Heal(effect.value, effect.id == SkillEffect.Type.RecoverHPByPercent);
				}
			}
			
		}
	}

	/// <summary>
	/// Turning the object off first when it is already active makes a repeat call restart it; it is
	/// hidden again after the duration (2 s by default).
	/// </summary>
	IEnumerator ShowUseAnsSkillEffect(GameObject go, float duration = 2){
        if (go.activeSelf)
        {
            go.SetActive(false);
        }
        go.SetActive(true);
		yield return new WaitForSeconds (duration);
        go.SetActive (false);
	}

	void ShowAtkAllEffect(){
        answerSkillEffectObject.SetActive(true);
        skillEfect.SetActive(true);
		StartCoroutine(ShowUseAnsSkillEffect(bufAtkEffect.gameObject));
	}

	void ShowAtkUpEffect(){
        answerSkillEffectObject.SetActive(true);
        skillEfect.SetActive(true);
		StartCoroutine(ShowUseAnsSkillEffect(bufAtkEffect.gameObject));
	}

    void ShowComboAtkEffect(){
        answerSkillEffectObject.SetActive(true);
        skillEfect.SetActive(true);
        StartCoroutine(ShowUseAnsSkillEffect(bufAtkEffect.gameObject));
    }
	
	void ShowHealEffect(){
        answerSkillEffectObject.SetActive(true);
        skillEfect.SetActive(true);
		StartCoroutine(ShowUseAnsSkillEffect(bufHelEffect.gameObject));
	}
	
	/// <summary>
	/// Adds the effect to the card's buff list, creating the list if needed, and folds it into the
	/// cached coefficients at once without rebuilding them all.
	/// </summary>
	public void Buff(SkillEffect effect){
        if(spiritData.buffSkills == null){
            spiritData.buffSkills = new List<SkillEffect>();
        }
        spiritData.buffSkills.Add(effect);
		UpdateBuffCoef(effect);
	}
	
	/// <summary>
	/// For example, a 20% heal with hp_now 1000 heals 200; at 900 HP the result is capped at 1000.
	/// The popup still shows the full 200, and hp_show jumps straight to the new HP.
	/// </summary>
	public void Heal(int value, bool isByPercent){
		int healValue;
		if (isByPercent) {
            healValue = (int)(spiritData.hp_now * 0.01f * value);
		} else {
			healValue = value;
		}
		NewbieMissionLogController.AddLog("我方卡牌" + (spiritId + 1) + "恢復血量" + healValue + "\n", true);
		spiritData.current_hp = Mathf.Min(healValue + spiritData.current_hp, spiritData.hp_now);
		hp_show = spiritData.current_hp;
		GameObject atkText = Instantiate (prefab_atkedHp_Card) as GameObject;
		atkText.transform.parent = transform.Find("Sprite").Find("CardSprite");
		atkText.transform.localScale = prefab_atkedHp_Card.transform.localScale;
		atkText.transform.localPosition = prefab_atkedHp_Card.transform.localPosition;
		atkText.GetComponent<UILabel>().text = healValue.ToString();
		atkText.GetComponent<UILabel>().color = Color.green;
		atkText.SetActive (true);
		Destroy(atkText, 0.5f);
		UpdateHpBar ();
	}

	/// <summary>
	/// Advances buffs by one round: each entry's round is decremented in place, and only those
	/// still above 0 are copied into a new list. ComboAttack entries are always dropped after one
	/// round. The answer-skill badge is hidden and the coefficients and icons are rebuilt.
	/// </summary>
	void UpdateBuffRounds(){
        answerSkillEffectObject.SetActive(false);
        skillEfect.SetActive(false);
        if(spiritData.buffSkills != null){
    		List<SkillEffect> newEffects = new List<SkillEffect>();
            for (int i = 0; i < spiritData.buffSkills.Count; i++) {
    			SkillEffect effect = spiritData.buffSkills[i];
    			effect.round --;
    			if(effect.round > 0 && effect.id != SkillEffect.Type.ComboAttack)
    				newEffects.Add(new SkillEffect(effect));
    		}
            spiritData.buffSkills = newEffects;
        }
		UpdateAllBuffCoef ();


	}

    /// <summary>
    /// Collects which kinds of buff are present, then lays out the icons from x = 36 leftwards 24
    /// units apart with depth falling by one each. The attack icon keeps its own position but takes
    /// the first slot; for example, attack plus defence puts the defence icon at x = 12, depth 24.
    /// </summary>
    public void UpdateBuffSprite(){
        if(spiritData.buffSkills != null){
            bool isAtkBuff = false;
            bool isHpBuff = false;
            bool isDefBuff = false;
            bool isOtherBuff = false;

            List<SkillEffect> newEffects = new List<SkillEffect>();
            for (int i = 0; i < spiritData.buffSkills.Count; i++) {
                SkillEffect effect = spiritData.buffSkills[i];
                switch(effect.id){
                case SkillEffect.Type.AtkBuffByValue:
                case SkillEffect.Type.AtkBuffByPercent:
                    isAtkBuff = true;
                    break;
                case SkillEffect.Type.HPBuff:
                    isHpBuff = true;
                    break;
                case SkillEffect.Type.ReduceDamageByValue:
                case SkillEffect.Type.ReduceDamageByPercent:
                case SkillEffect.Type.ReduceDamageByMoon:
                case SkillEffect.Type.ReduceDamageByStar:
                case SkillEffect.Type.ReduceDamageByMoonAndStar:
                case SkillEffect.Type.ReduceDamageBySun:
                case SkillEffect.Type.ReduceDamageBySunAndMoon:
                case SkillEffect.Type.ReduceDamageBySunAndStar:
                    isDefBuff = true;
                    break;
                case SkillEffect.Type.Poison:
                case SkillEffect.Type.OT:
                case SkillEffect.Type.LockSkill:
                case SkillEffect.Type.LockAction:
                case SkillEffect.Type.ReflectAttack:
                    isOtherBuff = true;
                    break;
                }
            }

            int n = 0;
            atkBuffSprite.SetActive(isAtkBuff);
            if(isAtkBuff)
                n++;
            if(isHpBuff){
                hpBuffSprite.transform.localPosition = new Vector3(36 - 24 * n, -25, 0);
                hpBuffSprite.GetComponent<UISprite>().depth = 25 - n;
                hpBuffSprite.SetActive(true);
                n++;
            }else{
                hpBuffSprite.SetActive(false);
            }
            if(isDefBuff){
                defBuffSprite.transform.localPosition = new Vector3(36 - 24 * n, -25, 0);
                defBuffSprite.GetComponent<UISprite>().depth = 25 - n;
                defBuffSprite.SetActive(true);
                n++;
            }else{
                defBuffSprite.SetActive(false);
            }
            if(isOtherBuff){
                otherBuffSprite.transform.localPosition = new Vector3(36 - 24 * n, -25, 0);
                otherBuffSprite.GetComponent<UISprite>().depth = 25 - n;
                otherBuffSprite.SetActive(true);
                n++;
            }else{
                otherBuffSprite.SetActive(false);
            }
        }else{
            atkBuffSprite.SetActive(false);
            hpBuffSprite.SetActive(false);
            defBuffSprite.SetActive(false);
            otherBuffSprite.SetActive(false);
        }
    }

	/// <summary>
	/// Runs the attack animation as a coroutine.
	/// </summary>
	void Attack(){
        StartCoroutine(AttackAnimation());

	}

	/// <summary>
	/// Moves the card forward, grows the big art, fires attack balls and raises AttackFinished.
	/// Damage is taken off the enemy at once through Damaged, while each ShootTheAtkBall shows it
	/// only after its ball lands. The art is then shrunk back and the attack-mode flags are reset.
	/// </summary>
	IEnumerator AttackAnimation(){
		int atkOrder = fsm.FsmVariables.GetFsmInt ("atkOrder").Value;
		int spiritCount = fsm.FsmVariables.GetFsmInt ("spiritCount").Value;
		int atkCount = fsm.FsmVariables.GetFsmInt ("atkSpiritCount").Value;
		bool isAnswerSkillCast = fsm.FsmVariables.GetFsmBool ("isExcellent").Value;
		List<NewbieBattleEnemyItem> enemyList = NewbieMissionCore.enemyItemList;
	
		// When only some cards attack, the attackers are spread over 600 units. With 2 attackers
		// dst = (600 - 200) / 3 ≈ 133.3, so order 1 moves to x ≈ -116.7 relative to the card. When
		// all cards attack, each just steps to (0, 60).
		float dst = (600f - 100f * atkCount) / (atkCount + 1f);
        tattooEffect.SetActive(true);

        audioController.PlayMySE(NewAudioController.SE.ChargeBeforeAttack);
		
		if(atkCount != spiritCount)
		{
			yield return StartCoroutine ( AnimationControl.Move (cardSprite.transform.parent.localPosition, new Vector3(-250 + atkOrder * dst + (atkOrder - 1) * 100 - transform.localPosition.x, 100, 0), cardSprite.transform.parent.gameObject, 0.2f));
		
		}else
			yield return StartCoroutine ( AnimationControl.Move (cardSprite.transform.parent.localPosition, new Vector3(0, 60, 0), cardSprite.transform.parent.gameObject, 0.2f));

		yield return new WaitForSeconds (0.5f);

        atkSprite.transform.localScale = new Vector3(0.01f,0.01f,0.01f);
        atkSprite.transform.localPosition = new Vector3(0, 30 , -10);
        showAtkEffectGO.transform.localPosition = new Vector3(0, 210, -10);
        showAtkEffet.gameObject.SetActive(true);

        audioController.PlayMySE(NewAudioController.SE.StepForward);

        atkSprite.gameObject.SetActive (true);
		cardSprite.enabled = false;
        audioController.PlayMySE(NewAudioController.SE.ChargeBeforeAttack);

		yield return StartCoroutine(AnimationControl.ScaleMove(atkSprite.transform.localScale, new Vector3(1f,1f,1f), atkSprite.transform.localPosition, new Vector3(0, 190 , -10) , atkSprite.gameObject, 0.1f));
		yield return StartCoroutine (AnimationControl.Move (atkSprite.transform.localPosition, new Vector3 (0, 210, -10), atkSprite.gameObject, 0.4f));

        if (isAnsSkillAtkType)
        {
            audioController.PlayMySE(NewAudioController.SE.ASShoot);
            isAnsSkillAtkType = false;
        }
        else
        {
            audioController.PlayMySE(NewAudioController.SE.SkillShoot);
        }
        StartCoroutine(AnimationControl.ScaleMove(atkSprite.transform.localScale, new Vector3(0.01f,0.01f,0.01f), atkSprite.transform.localPosition, new Vector3(0, 240 , -10) , atkSprite.gameObject, 0.2f));

        tattooEffect.SetActive(false);
		
		// Hit-all rolls damage separately for every living enemy in the current battle and fires
		// all balls together. It records the last index hit in the shared lastAtkTargetIndex.
		if(isAtkAll){
			for(int i = 0; i<enemyList.Count; i++){
				if(enemyList[i].GetBattleID() == GlobalObjects.battleRelatedData.nowBattleIndex && enemyList[i].GetNowHP() > 0){
					NewbieBattleEnemyItem atkTarget = enemyList[i];
					int damage = CalculateDamage (atkTarget);
				
					LogUtil.Info("Target: " + atkTarget.name + ", HP: " + atkTarget.GetNowHP() + ", Damage: " + damage);
					lastAtkTargetIndex = i;
					atkTarget.Damaged (damage);
					StartCoroutine (ShootTheAtkBall (atkTarget, damage));					
				}
			}
			yield return new WaitForSeconds (1.0f);
		}else{
			// Single-target mode picks the target again for each hit, so a combo moves on after
			// the first target dies; hits are 0.21 s apart.
			for (int i = 0; i < atkTimes; i ++) {
				NewbieBattleEnemyItem atkTarget = enemyList [GetAtkTargetEnemyIndex()];
				int damage = CalculateDamage (atkTarget);
				
				LogUtil.Info("Target: " + atkTarget.name + ", HP: " + atkTarget.GetNowHP() + ", Damage: " + damage);
				
				atkTarget.Damaged (damage);
				StartCoroutine (ShootTheAtkBall (atkTarget, damage));
				yield return new WaitForSeconds(0.21f);
			}
			yield return new WaitForSeconds(0.8f);
		}
		fsm.Fsm.Event ("AttackFinished");

        atkSprite.transform.localScale = new Vector3(1f,1f,1f);
        atkSprite.transform.localPosition = new Vector3(0, 210, 0);
        showAtkEffectGO.transform.localPosition = new Vector3(0, 30, -10);
        atkSprite.gameObject.SetActive (true);
		
		yield return StartCoroutine(AnimationControl.ScaleMove(atkSprite.transform.localScale, new Vector3(0.01f,1f,1f), atkSprite.transform.localPosition, new Vector3(0, 30 , -10), atkSprite.gameObject, 0.2f));
		atkSprite.gameObject.SetActive (false);
		cardSprite.enabled = true;
        showAtkEffet.gameObject.SetActive(false);
		isAtkAll = false;
		isDivideByEnemyNum = false;
		atkTimes = 1;
	}
	
	/// <summary>
	/// Converts the card's UI x into the world space of the ball. For example, 500 UI units give
	/// 500 * 0.28 / 233.333 = 0.6, and with a target at x = 2 the arc peak is 0.6 * 0.2 + 2 * 0.8 =
	/// 1.72, pushed one unit further outward on the card's side. After the flight it spawns the
	/// element hit effect and shows the damage number on the target.
	/// </summary>
	IEnumerator ShootTheAtkBall(NewbieBattleEnemyItem target, int damage){
		float x_start, x_end , x_middle;
		
		x_start = (transform.localPosition.x +  transform.Find("Sprite").localPosition.x) * 0.28f / 233.333f;
		x_end =  target.transform.position.x;
		x_middle =  x_start * 0.2f + x_end * 0.8f;
		if(transform.localPosition.x >= 0){
			x_middle ++;
		}else{
			x_middle --;
		}
		yield return StartCoroutine ( AttackBallAnimation (x_start, x_middle, x_end));

        GameObject tmpEffect = null;
        switch (spiritData.type) {
        case Spirit.Type.Fire:
            tmpEffect = Instantiate(prefab_atkEffect_f) as GameObject;
            break;
        case Spirit.Type.Thunder:
            tmpEffect = Instantiate(prefab_atkEffect_t) as GameObject;
            break;
        case Spirit.Type.Water:
            tmpEffect = Instantiate(prefab_atkEffect_w) as GameObject;
            break;
        }
		tmpEffect.transform.position = target.transform.position + new Vector3(0, -1, -1);
		tmpEffect.SetActive (true);
		Destroy(tmpEffect, 0.4f);
		target.ShowDamaged(damage, spiritData.type);
	}

	/// <summary>
	/// Lowers the stored HP at once, never below 0; the bar and death state change only when
	/// ShowDamaged later lowers hp_show.
	/// </summary>
	public void Damaged(int damage){
		spiritData.current_hp = Mathf.Max (0, spiritData.current_hp - damage);
	}

	/// <summary>
	/// Plays the hit animation and popup and lowers hp_show, which can trigger the death state
	/// through UpdateHpBar.
	/// </summary>
	public void ShowDamaged(int damage){
        audioController.PlayMySE(NewAudioController.SE.BeginHit);
		cardSprite.GetComponent<Animation> ().PlayQueued ("Atked_Card");
        hp_show = Mathf.Max(0, hp_show - damage);
        GameObject atkText = Instantiate (prefab_atkedHp_Card) as GameObject;
        atkText.transform.parent = transform;
        atkText.transform.localScale = prefab_atkedHp_Card.transform.localScale;
        atkText.transform.localPosition = prefab_atkedHp_Card.transform.localPosition;
        atkText.GetComponent<UILabel>().text = damage.ToString();
        atkText.SetActive (true);
        Destroy(atkText, 0.5f);
				UpdateHpBar ();

	}

	/// <summary>
	/// Fills the bar with hp_show / hp_now clamped to 0–1. The first time hp_show drops to 0 or
	/// below it clears buffs, hides the ready glow, decrements aliveSpiritCount once and greys the
	/// card; isDead stops this from repeating.
	/// </summary>
	void UpdateHpBar(){
		hp_bar.value = Mathf.Clamp (hp_show / (float)spiritData.hp_now, 0, 1);

		if (hp_show <= 0 && !isDead) {
				spiritData.buffSkills = new List<SkillEffect>();
                SetSpeSkillActiveEffect(false);
                UpdateBuffSprite();

				isDead = true;
				
				fsm.FsmVariables.GetFsmInt ("aliveSpiritCount").Value --;
				isAimable = false;
				cardSprite.color = new Color (0.5f, 0.5f, 0.5f, 1);
				frameSprite.color = new Color (0.5f, 0.5f, 0.5f, 1);
		}
	}

	/// <summary>
	/// Shows the charge ball only for a living card whose type matches the current question, in the
	/// card's element material (any type besides Fire and Thunder gets the water material).
	/// </summary>
	void PrepareToAtk(){
		Spirit.Type nowQuestionType = NewbieMissionCore.GetNowQuestionType ();
		
		if(spiritData.current_hp > 0 && (this.spiritData.type & nowQuestionType) != 0){
				GameObject tmpBall = Instantiate(prefab_prepareToAtkBall) as GameObject;
				tmpBall.name = "ball";
				tmpBall.transform.parent = parent_ball.transform;
				if(spiritData.type == Spirit.Type.Fire){
						tmpBall.GetComponent<Renderer>().material = ball_mt_f;
				}else if(spiritData.type == Spirit.Type.Thunder){
						tmpBall.GetComponent<Renderer>().material = ball_mt_t;
				}else{
						tmpBall.GetComponent<Renderer>().material = ball_mt_w;
				}
				StartCoroutine(Partical_Move(tmpBall.transform.localPosition, transform.localPosition + new Vector3(-35, -20, 0), tmpBall, 0.2f, 0.4f));
		}
	}

	/// <summary>
	/// Heal received from a card's special skill: shows a white ball from above when the source is
	/// another card, then heals 0.2 s later.
	/// </summary>
	public IEnumerator GotHealEffect(SkillEffect effect, bool isShowBall){
        if(isShowBall){
            GameObject tmpBall = Instantiate(prefab_prepareToAtkBall) as GameObject;
            tmpBall.name = "ball";
            tmpBall.transform.parent = parent_ball.transform;
            tmpBall.transform.localPosition = new Vector3(0, 900, 0);
            tmpBall.GetComponent<Renderer>().material = ball_mt_white;
            StartCoroutine(Partical_Move(tmpBall.transform.localPosition, transform.localPosition + new Vector3(0, -20, 0), tmpBall, 0.2f, 0.4f));
        }
		yield return new WaitForSeconds (0.2f);
		Heal (effect.value, effect.id == SkillEffect.Type.RecoverHPByPercent);
	}
	
	/// <summary>
	/// Buff received from a card's special skill: same ball and delay as GotHealEffect, then adds a
	/// copy of the effect and refreshes the icons.
	/// </summary>
	public IEnumerator GotBuffEffect(SkillEffect effect, bool isShowBall){
        if (isShowBall)
        {
            GameObject tmpBall = Instantiate(prefab_prepareToAtkBall) as GameObject;
            tmpBall.name = "ball";
            tmpBall.transform.parent = parent_ball.transform;
            tmpBall.transform.localPosition = new Vector3(0, 900, 0);
            tmpBall.GetComponent<Renderer>().material = ball_mt_white;
            StartCoroutine(Partical_Move(tmpBall.transform.localPosition, transform.localPosition + new Vector3(0, -20, 0), tmpBall, 0.2f, 0.4f));
        }
		yield return new WaitForSeconds (0.2f);
		Buff (new SkillEffect(effect));
        UpdateBuffSprite();
    }



	
	/// <summary>
	/// Moves the particle ball to the end point, then builds a legacy clip that shrinks the
	/// emitter's min and max size to 1% over time2 seconds. It waits for that clip to finish, then
	/// removes it and destroys the ball.
	/// </summary>
	IEnumerator Partical_Move(Vector3 start, Vector3 end, GameObject obj, float time, float time2){
		if (obj != null) {
				yield return StartCoroutine (AnimationControl.Move (start, end, obj, time));
				
				AnimationCurve curve_x = new AnimationCurve (new Keyframe (0, obj.GetComponent<ParticleEmitter> ().minSize), new Keyframe (time2, obj.GetComponent<ParticleEmitter> ().minSize * 0.01f));
				AnimationCurve curve_y = new AnimationCurve (new Keyframe (0, obj.GetComponent<ParticleEmitter> ().maxSize), new Keyframe (time2, obj.GetComponent<ParticleEmitter> ().maxSize * 0.01f));
				AnimationClip clip = new AnimationClip ();
				clip.legacy = true;
				clip.SetCurve (string.Empty, typeof(ParticleEmitter), "minSize", curve_x);
				clip.SetCurve (string.Empty, typeof(ParticleEmitter), "maxSize", curve_y);
				if (obj.GetComponent<Animation> () == null)
						obj.AddComponent<Animation> ();
				Common.AniPlay (obj, clip, "clip_ps");
		}

		while (obj.GetComponent<Animation>().IsPlaying("clip_ps"))
			yield return null;
		if (obj != null) {
				obj.GetComponent<Animation> ().RemoveClip ("clip_ps");
				Destroy (obj);
		}
	}

	/// <summary>
	/// Chooses the attack target index in priority order: the dragged customTarget if alive in the
	/// current battle, then the first living enemy this card's type beats (SpiritTypeCompare
	/// returns this card's type), then the first living enemy. If none is found it returns the
	/// shared lastAtkTargetIndex, which may point at a dead or old enemy.
	/// </summary>
	public int GetAtkTargetEnemyIndex(){
		List<NewbieBattleEnemyItem> enemyList = NewbieMissionCore.enemyItemList;
		if (customTarget != null && customTarget.GetBattleID() == GlobalObjects.battleRelatedData.nowBattleIndex && customTarget.GetNowHP() > 0) {
            lastAtkTargetIndex = enemyList.IndexOf(customTarget);
            LogUtil.Info("EnemyTargetIndex: " + lastAtkTargetIndex);
            return enemyList.IndexOf(customTarget);
		}

		for (int i = 0; i < enemyList.Count; i ++) {
			if(enemyList[i].GetBattleID() == GlobalObjects.battleRelatedData.nowBattleIndex && enemyList[i].GetNowHP() > 0 && spiritData.type != enemyList[i].GetEnemyType() && Spirit.SpiritTypeCompare(spiritData.type, enemyList[i].GetEnemyType()) == spiritData.type){
                lastAtkTargetIndex = i;
                LogUtil.Info("EnemyTargetIndex: " + lastAtkTargetIndex);
				return i;
			}
		}
		
		for (int i = 0; i < enemyList.Count; i ++) {
			if(enemyList[i].GetBattleID() == GlobalObjects.battleRelatedData.nowBattleIndex && enemyList[i].GetNowHP() > 0){
                lastAtkTargetIndex = i;
                LogUtil.Info("EnemyTargetIndex: " + lastAtkTargetIndex);
				return i;
			}
		}

        LogUtil.Info("EnemyTargetIndex: " + lastAtkTargetIndex);

		return lastAtkTargetIndex;
	}

	/// <summary>
	/// Flies an element ball along a 0.5 s legacy clip: x goes from start through the peak to the
	/// target, and y and z follow fixed arcs (y peaks at 3.2, z ends at 5). SmoothTangents on key 1
	/// rounds the peak. The ball is parented under CameraRoot, and when it finishes the big art and
	/// show effects are hidden and the ball is destroyed.
	/// </summary>
	IEnumerator AttackBallAnimation(float x_start, float x_middle, float x_end){
		AnimationCurve curve_x = new AnimationCurve (new Keyframe (0, x_start), new Keyframe (0.4f, x_middle), new Keyframe (0.5f, x_end));
		AnimationCurve curve_y = new AnimationCurve (new Keyframe (0, 1.3f), new Keyframe (0.4f, 3.2f), new Keyframe (0.5f, 2.8f));
		AnimationCurve curve_z = new AnimationCurve (new Keyframe (0, 0.5f), new Keyframe (0.4f, 4f) , new Keyframe (0.5f, 5f));
		curve_x.SmoothTangents (1, 0);
		curve_y.SmoothTangents (1, 0);
		curve_z.SmoothTangents (1, 0);
		AnimationClip clip = new AnimationClip ();
		clip.legacy = true;
		clip.SetCurve (string.Empty, typeof(Transform), "localPosition.x", curve_x);
		clip.SetCurve (string.Empty, typeof(Transform), "localPosition.y", curve_y);
		clip.SetCurve (string.Empty, typeof(Transform), "localPosition.z", curve_z);
        GameObject tmpBall = null;
        switch (spiritData.type) {
        case Spirit.Type.Fire:
            tmpBall = Instantiate(prefab_atkBall_f) as GameObject;
            break;
        case Spirit.Type.Thunder:
            tmpBall = Instantiate(prefab_atkBall_t) as GameObject;
            break;
        case Spirit.Type.Water:
            tmpBall = Instantiate(prefab_atkBall_w) as GameObject;
            break;
        }
		tmpBall.AddComponent<Animation> ();
		tmpBall.transform.parent = GameObject.Find ("CameraRoot").transform;
		Common.AniPlay (tmpBall, clip, "clip");
		while (tmpBall.GetComponent<Animation>().isPlaying)
			yield return null;
        atkSprite.gameObject.SetActive (false);
        showAtkEffet.gameObject.SetActive(false);
        showSpecEffect.gameObject.SetActive (false);
        Destroy (tmpBall);
	}
	
	/// <summary>
	/// Damage formula: (atk_now + skillAtkBonus) / targets times random 0.9–1.1, type, buff,
	/// special, combo and the enemy's reduction factors, rounded half away from zero with a minimum
	/// of 1. For example, atk 100, advantage 1.5, one 120% buff, combo 3 (1.03) and random 1.0 give
	/// 100 * 1.5 * 1.2 * 1.03 = 185.4, so 185.
	/// </summary>
	int CalculateDamage(NewbieBattleEnemyItem enemy){
		Spirit.Type enemyType = enemy.GetEnemyType ();
		float type_coef = 1.0f;
        float reduceDamageCoef = enemy.GetReduceDamageCoef(spiritData.type);
		int atkTargetNum = 1;
        float comboCoef = 1.0f;

        // The combo bonus starts at 2 correct answers and adds 1% per answer, so combo 5 gives
        // 1.05; combo 0 or 1 leaves 1.0.
        if(GlobalObjects.battleRelatedData.nowAnsCombo > 1){
            comboCoef = 1f + 0.01f * GlobalObjects.battleRelatedData.nowAnsCombo;
        }

		if (isDivideByEnemyNum) {
			atkTargetNum = Mathf.Max(1, fsm.FsmVariables.GetFsmInt("enemyCount").Value);	
		}

		// Same element is neutral (1.0); otherwise SpiritTypeCompare decides advantage (1.5) or
		// disadvantage (0.5).
		if (enemyType != spiritData.type) {
			if (Spirit.SpiritTypeCompare(spiritData.type, enemyType) == spiritData.type)
				type_coef = 1.5f;
			else
				type_coef = 0.5f;
		}
		float random_coef = UnityEngine.Random.Range (0.9f, 1.1f);
		int damage = (int)System.Math.Round((double)((spiritData.atk_now + skillAtkBonus) / atkTargetNum * random_coef * type_coef * skillAtkCoef * speSkillAtkCoef * comboCoef * reduceDamageCoef), System.MidpointRounding.AwayFromZero);
		if (damage < 1) damage = 1;
		NewbieMissionLogController.AddLog("我方卡牌" + (spiritId + 1) + "攻擊敵人" + (enemy.GetEnemyID() + 1) + "造成((" + spiritData.atk_now + "+" + skillAtkBonus + ") / " + atkTargetNum + "*" + random_coef + "*" + type_coef + "*" + skillAtkCoef + "*" + speSkillAtkCoef + "*" + comboCoef + "*" + reduceDamageCoef + ") = " + damage + "的損傷\n", true);
		return damage;
	}
	
	public int GetNowHP(){
		return spiritData.current_hp;
	}
	
	public int GetNowDef(){
		return spiritData.def_now;
	}
	
	public Spirit.Type GetSpiritType(){
		return spiritData.type;
	}
	
	public int GetSpiritID(){
		return spiritId;
	}

	/// <summary>
	/// Writes whether the answer skill may fire into the FSM's isAnswerSkillCast and raises
	/// CheckFinished. A member counts as dead when aliveSpiritCount is below spiritCount.
	/// </summary>
	void CheckAnswerSkill(){
        fsm.FsmVariables.GetFsmBool("isAnswerSkillCast").Value = CheckReadyToUseAnswerSkill(GlobalObjects.battleRelatedData.nowAnsCombo, MissionCore.GetNowQuestionType(), fsm.FsmVariables.GetFsmInt ("aliveSpiritCount").Value < fsm.FsmVariables.GetFsmInt ("spiritCount").Value);
		fsm.Fsm.Event ("CheckFinished");
	}

	/// <summary>
	/// Checks the answer skill's condition. HP conditions use integer percent, so 299 of 1000 HP is
	/// 29 and passes RemainHPBelow 29 or 30. QuestionTypeNumber and any unlisted condition return
	/// false, and so does a missing skill or effect list.
	/// </summary>
	bool CheckReadyToUseAnswerSkill(int combo, Spirit.Type type, bool isMemberDead){
		int maxHP = spiritData.hp_now;
		
		if (spiritData.ans_skill == null)
			return false;
		if (spiritData.ans_skill.skillEffects == null)
			return false;
		switch (spiritData.ans_skill.skillCond) {
		case Skill.SkillCondition.None:
			return true;
		case Skill.SkillCondition.Combo:
			if (combo >= spiritData.ans_skill.skillCondVal) {
				return true;
			}
			return false;
		case Skill.SkillCondition.RemainHPAbove:
			if (spiritData.current_hp * 100 / maxHP >= spiritData.ans_skill.skillCondVal)
				return true;
			return false;
		case Skill.SkillCondition.RemainHPBelow:
			if (spiritData.current_hp * 100 / maxHP <= spiritData.ans_skill.skillCondVal)
				return true;
			return false;
		case Skill.SkillCondition.MemberDead:
            return isMemberDead;
		case Skill.SkillCondition.QuestionTypeNumber:
			break;
		}
		return false;
	}

	/// <summary>
	/// Resets every cached coefficient to neutral, then replays each current buff through
	/// UpdateBuffCoef so that expired buffs drop out, and refreshes the icons.
	/// </summary>
	void UpdateAllBuffCoef(){
		skillAtkCoef = 1.0f;
        skillAtkBonus = 0;
		reduceMoonDamageCoef = 1.0f;
		reduceStarDamageCoef = 1.0f;
        reduceSunDamageCoef = 1.0f;

        if(spiritData.buffSkills != null){
            for (int i = 0; i < spiritData.buffSkills.Count; i++) {
    			UpdateBuffCoef(spiritData.buffSkills[i]);
    		}
        }
        UpdateBuffSprite();
	}

	/// <summary>
	/// Percentage effects multiply, so they stack: two 150% attack buffs give 2.25, and two 30%
	/// reductions give 0.7 * 0.7 = 0.49. AtkBuffByValue adds to the flat bonus instead. Effect
	/// types not listed leave the coefficients unchanged.
	/// </summary>
	void UpdateBuffCoef(SkillEffect effect){
		switch (effect.id) {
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
		}
	}

	/// <summary>
	/// Returns the factor this card applies to incoming damage from an attacker of the given
	/// element; any other type takes full damage (1.0).
	/// </summary>
	public float GetReduceDamageCoef(Spirit.Type type){
		switch (type) {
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

/*
 * Drives one enemy card in battle: it binds to the battle data, shows the enemy, attacks player
 * spirits, takes hits, applies buffs and plays its death and chest drop. Init must run before
 * ShowUp, and ShowUp before anything that reads enemyData, because those two calls fill the FSM,
 * audio, effect pool and enemy data fields. Hits are split in two: Damaged changes the stored HP
 * and the FSM enemy count at once, while ShowDamaged or ShowSpeSkillDamaged lower the displayed
 * hp_show and start Dead when it reaches zero. Buff coefficients are kept as running products that
 * feed the damage formula and GetReduceDamageCoef.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class NewBattleEnemyItem : MonoBehaviour {

	/// <summary>
	/// Target length of the shake animation in BeAttackedEffect, measured with the per-frame step
	/// that coroutine adds.
	/// </summary>
	private const float beAttakedTweenSec = 0.25f;
	private const bool isShowLog = false;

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

	public UISprite turnsSprite;
	public UISprite hpBar;

	public Animator beAttackedAni;

	public int hp_bar_mScaleX;

	/// <summary>
	/// Static definition of this enemy from the mission or tournament battle table, chosen in Init;
	/// enemyData holds the live stats.
	/// </summary>
	private EnemySpirit enemySpirit;

	/// <summary>
	/// The pool object is found by name from the enemy id, and the three effects are taken from it
	/// by index 1, 2 and 3.
	/// </summary>
	private GameObject speAtkEffectPool,
					   speAtkEffect_w,
					   speAtkEffect_t,
					   speAtkEffect_f; 

	/// <summary>
	/// Running product of all percent attack buffs; 1 means no change.
	/// </summary>
	private float skillAtkCoef = 1f;
	private int skillAtkBonus;
	/// <summary>
	/// Damage-reduction products, one per attacker type; GetReduceDamageCoef maps Fire to Sun,
	/// Thunder to Star and Water to Moon.
	/// </summary>
	private float reduceSunDamageCoef = 1f;
	private float reduceMoonDamageCoef = 1f;
	private float reduceStarDamageCoef = 1f;
	private int battleID;
	private BattleEnemy enemyData;
	/// <summary>
	/// HP as drawn on screen; it trails enemyData.current_hp, which Damaged changes first, and only
	/// this value decides when Dead starts.
	/// </summary>
	private int hp_show;
	private int id;
	private bool isDrop;
	private bool isDead;
	private PlayMakerFSM fsm;
	private NewAudioController audioController;
	private GameObject lockEffect;

	/// <summary>
	/// Shared by every enemy instance: the index of the last randomly chosen target, reused when no
	/// spirit is alive.
	/// </summary>
	private static int lastAtkTargetIndex = 0;

	public int GetBattleID(){
		return battleID;
	}

	public int GetEnemyID(){
		return id;
	}

	/// <summary>
	/// The battle table is read as battle[battleID].enemy[id], so both numbers must be valid
	/// indexes for the current battle type.
	/// </summary>
	public void Init(int id, int battleID){
		if (GlobalObjects.battleRelatedData.battleType == BattleRelatedData.BattleType.Mission) {
			enemySpirit = GlobalObjects.battleRelatedData.missionData.battle [battleID].enemy [id];
		} else {
			enemySpirit = GlobalObjects.battleRelatedData.tournamentData.battle [battleID].enemy [id];
		}
		fsm = GetComponent<PlayMakerFSM>();
		audioController = GetComponent<MAComponent>().GetNewAudioController();
		fsm.FsmVariables.GetFsmGameObject("statusPanel").Value = transform.Find ("Sprite").Find("StatusPanel").gameObject;
		fsm.FsmVariables.GetFsmInt("id").Value = id;
		this.id = id;
		this.battleID = battleID;

		//special effect
		speAtkEffectPool = GameObject.Find("Enemy" + id + "Effect");
		speAtkEffect_w = speAtkEffectPool.GetComponent<EnemyEffectPoolController>().GetEffect(1);
		speAtkEffect_t = speAtkEffectPool.GetComponent<EnemyEffectPoolController>().GetEffect(2);
		speAtkEffect_f = speAtkEffectPool.GetComponent<EnemyEffectPoolController>().GetEffect(3);

		LogUtil.Info ("Enemy " + this.battleID + "-" + this.id + " Init!");

	}

	public void SetSprite(Sprite enemySprite){
		sprite.sprite = enemySprite;

		LogUtil.Info ("Enemy " + this.battleID + "-" + this.id + " SetSprite!");
	}

	/// <summary>
	/// Bosses get a slower card reveal, 0.7 s against 0.5 s, and skip the spawn effect.
	/// </summary>
	public void ShowUp(bool isBoss){
		float time = isBoss ? 0.7f : 0.5f;
		fsm.FsmVariables.GetFsmFloat ("ShowCardSpeed").Value = time;
		enemyData = GlobalObjects.GetEnemyData ()[id];
		// The drop is tied to this enemy only when the global drop value equals its id.
		isDrop = GlobalObjects.GetDropItem() == id;
		// Only x is copied, so the effect pool lines up with this enemy while keeping its own y
		// and z.
		speAtkEffectPool.transform.localPosition = new Vector3(transform.localPosition.x, speAtkEffectPool.transform.localPosition.y, speAtkEffectPool.transform.localPosition.z);


		hp_show = enemyData.current_hp;

		if (!isBoss) {
			GameObject effect = EffectControl.Instance.ShowEnemyEffect(enemySpirit.type, this.gameObject);
			effect.transform.position = new Vector3(transform.position.x, 0, transform.position.z);
		}

		audioController.PlayMySE (NewAudioController.SE.EnemyShow);

		gameObject.SetActive(true);

		UpdateHpBar();
		UpdateTurnSprite ();
		UpdateAllBuffCoef ();

		// An enemy loaded with zero HP goes straight to its death effect and is never added to
		// enemyCount, so the count only covers living enemies.
		if(hp_show <= 0 && !isDead){
            isDead = true;
			StartCoroutine (Dead());
		}else{
			fsm.FsmVariables.GetFsmInt ("enemyCount").Value += 1;
		}
   }

	/// <summary>
	/// Writes the enemy's slot number (id + 1), name, ID, HP, attack and current/total attack
	/// countdown to the mission log.
	/// </summary>
	private void EnemyLog(){
		MissionLogController.AddLog("敵人" + (id + 1) + "：" + enemyData.name + "\n");
		MissionLogController.AddLog("ID：" + enemyData.id + "\n");
		MissionLogController.AddLog("血量：" + enemyData.current_hp + "\n");
		MissionLogController.AddLog("攻擊力：" + enemyData.atk_now + "\n");
		MissionLogController.AddLog("攻擊回合數：" + enemyData.current_atk_cd + "/" + enemyData.enemy_cd + "\n");
		MissionLogController.AddLog("---\n");
	}

	private void Attack(){
		if (!isDead) {
			StartCoroutine (AttackAnimation ());
		} else {
			fsm.Fsm.Event("AttackFinished");
		}
	}


	/// <summary>
	/// Damage is applied to the target at once through Damaged, while the visible hit comes later
	/// when the attack ball lands in ShootTheAtkBall; the FSM gets AttackFinished after a fixed 0.8
	/// s.
	/// </summary>
	private IEnumerator AttackAnimation(){
		LogUtil.Info ("EnemyAttack!");

		bool isAtkAll = false;

		// Only the first skill effect decides the mode: a target of EnemyAll hits every living
		// spirit, anything else hits one.
		if (enemySpirit.enemy_ans_skill != null) {
			Skill skill = (Skill)enemySpirit.enemy_ans_skill;
			if (skill.skillEffects [0].target == Spirit.Type.EnemyAll) {
				isAtkAll = true;
			} else {
				isAtkAll = false;
			}
		}

		NewBattleSpiritItem[] spiritList = (NewBattleSpiritItem[])FindObjectsOfType<NewBattleSpiritItem> ();
		List<int> allAliveSpiritIndex = new List<int> ();
		for (int i = 0; i < spiritList.Length; i++) {
			if (spiritList [i].GetNowHP () > 0) {
				allAliveSpiritIndex.Add (i);
			}
		}

		if (isAtkAll) {
			
			for (int i = 0; i < allAliveSpiritIndex.Count; i++) {
				int damage = CalculateDamage (spiritList [allAliveSpiritIndex [i]]);
				spiritList [allAliveSpiritIndex [i]].Damaged (damage);
				StartCoroutine (ShootTheAtkBall (spiritList [allAliveSpiritIndex [i]], damage));
			}
		} else {
			int targetIndex = 0;
			if (allAliveSpiritIndex.Count > 0) {
				// Random.Range with int bounds excludes the upper bound, so any living index can
				// be picked; e.g. three alive gives positions 0 to 2.
				targetIndex = allAliveSpiritIndex [UnityEngine.Random.Range (0, allAliveSpiritIndex.Count)];
				lastAtkTargetIndex = targetIndex;
			} else {
				// With no living spirit, the attack falls back to the target last chosen by any
				// enemy.
				targetIndex = lastAtkTargetIndex;
			}
			int damage = CalculateDamage (spiritList [targetIndex]);
			LogUtil.Info ("AttackTargetID : " + spiritList [targetIndex].name + ", Damage : " + damage + ", HP : " + spiritList [targetIndex].GetNowHP ());
			spiritList [targetIndex].Damaged (damage);
			StartCoroutine (ShootTheAtkBall (spiritList [targetIndex], damage));
		}

		yield return new WaitForSeconds (0.8f);
		fsm.Fsm.Event("AttackFinished");
	}

	/// <summary>
	/// The ball prefab is picked by the enemy's own type, spawned under CameraRoot at this enemy's
	/// position and flown for 0.8 s to a point derived from the target's local x.
	/// </summary>
	private IEnumerator ShootTheAtkBall(NewBattleSpiritItem target, int damage){

		GameObject tmpAtkBall = null;
		switch (enemyData.type) {
		case Spirit.Type.Fire:
			tmpAtkBall = (GameObject)GameObject.Instantiate (prefab_atkBall_f);
			break;
		case Spirit.Type.Thunder:
			tmpAtkBall = (GameObject)GameObject.Instantiate (prefab_atkBall_t);
			break;
		case Spirit.Type.Water:
			tmpAtkBall = (GameObject)GameObject.Instantiate (prefab_atkBall_w);
			break;
		}
		tmpAtkBall.AddComponent<Animation>();
		tmpAtkBall.transform.parent = GameObject.Find ("CameraRoot").transform;
		tmpAtkBall.transform.position = transform.position;
			
		audioController.PlayMySE (NewAudioController.SE.EnemyAttack);
		yield return StartCoroutine(Partical_Move (tmpAtkBall.transform.localPosition, new Vector3 (target.transform.localPosition.x * 0.28f / 233.333f, 1.1f, 0.5f), tmpAtkBall, 0.8f, 0f));

		// After the ball arrives, the target shows the damage and this enemy's countdown restarts
		// from its full enemy_cd.
		target.ShowDamaged (damage);
		enemyData.current_atk_cd = enemyData.enemy_cd;
		UpdateTurnSprite();
	}

	public void Damaged(int damage){
		int hpBefore = enemyData.current_hp;
		// HP is clamped at 0, so overkill damage never makes it negative.
		enemyData.current_hp = Mathf.Max(0, enemyData.current_hp - damage);

		if (hpBefore > 0 && enemyData.current_hp <= 0) {
			// Only the killing hit lowers the count; later hits on a dead enemy do not.
			fsm.FsmVariables.GetFsmInt ("enemyCount").Value -= 1;
		}
	}

	/// <summary>
	/// The effect type only picks the hit sound and hit effect; it does not change the damage,
	/// which is already computed by the caller.
	/// </summary>
	public void ShowDamaged(int damage,Spirit.Type effectType = Spirit.Type.Fire){

		NewAudioController.SE hitSE = NewAudioController.SE.HitRed;
		switch (effectType) {
		case Spirit.Type.Fire:
			hitSE = NewAudioController.SE.HitRed;
			break;
		case Spirit.Type.Water:
			hitSE = NewAudioController.SE.HitBlue;
			break;
		case Spirit.Type.Thunder:
			hitSE = NewAudioController.SE.HitYellow;
			break;
		}
		audioController.PlayMySE (hitSE);

		transform.Find ("Sprite").GetComponent<Animation>().PlayQueued("Atked_Enemy");
		hp_show = Mathf.Max (0, hp_show - damage);

		GameObject tmpHpNumLabel = (GameObject)GameObject.Instantiate (prefab_atkedHp_Enemy);
		tmpHpNumLabel.transform.parent = GameObject.Find ("UI Root").transform;
      	tmpHpNumLabel.transform.localScale = prefab_atkedHp_Enemy.transform.localScale;
		// Labels are centred across the row of enemies with 170 units per slot; with three
		// enemies, id 0, 1 and 2 land at x -170, 0 and 170, plus up to 10 units of random jitter
		// on x and y.
		tmpHpNumLabel.transform.localPosition = new Vector3 (-(GlobalObjects.battleRelatedData.battleEnemys.Count - 1) * 0.5f * 170f + id * 170f, 207f, 0) + new Vector3 (UnityEngine.Random.Range (-10f, 10f), UnityEngine.Random.Range (-10f, 10f), 0f);
		tmpHpNumLabel.transform.Find ("HPLabel_Enemy").GetComponent<UILabel> ().text = damage.ToString ();
		tmpHpNumLabel.SetActive (true);
		// The floating damage label removes itself after 0.5 s.
		Destroy (tmpHpNumLabel, 0.5f);

		EffectControl.Instance.AtkEnemyEffect (effectType,this.gameObject);

		StartCoroutine(BeAttackedEffect());
		UpdateHpBar ();

		// The isDead flag makes sure Dead starts only once even if several hits land after HP
		// reaches zero.
		if (hp_show <= 0 && !isDead) {
            isDead = true;
			StartCoroutine (Dead ());
		}
	}

	public void ShowDelayTurnSkillEffect(){
		EffectControl.Instance.TurnDelayEffect(this.gameObject);
	}

	/// <summary>
	/// Animation id 1, 2 and 3 mean water, thunder and fire; any other value, including the default
	/// 0, plays the red hit sound with no skill effect.
	/// </summary>
	public void ShowSpeSkillDamaged(int damage, SkillEffect.EffectLevel effectLevel, int effectAnimationID = 0){

		NewAudioController.SE hitSE = NewAudioController.SE.HitRed;
		switch (effectAnimationID) {
		case 1:
			hitSE = NewAudioController.SE.HitBlue;
			EffectControl.Instance.SkillAtakEnemyEffect (Spirit.Type.Water, effectLevel, this.gameObject);
			break;
		case 2:
			hitSE = NewAudioController.SE.HitYellow;
			EffectControl.Instance.SkillAtakEnemyEffect (Spirit.Type.Thunder, effectLevel, this.gameObject);
			break;
		case 3:
			hitSE = NewAudioController.SE.HitRed;
			EffectControl.Instance.SkillAtakEnemyEffect (Spirit.Type.Fire, effectLevel, this.gameObject);
			break;
		}
		audioController.PlayMySE (hitSE);
		StartCoroutine (SpeSkillDamagedAnimation (damage));
	}

	/// <summary>
	/// The local position is saved and put back after the shake, so the animator cannot leave the
	/// card offset.
	/// </summary>
	private IEnumerator BeAttackedEffect(){
		float timeSum = 0f;
		Vector3 savePos = transform.localPosition;
		beAttackedAni.enabled = true;
		while(timeSum < beAttakedTweenSec){
			// Each frame adds Time.fixedDeltaTime rather than the real frame time; with a fixed
			// step of 0.02 the loop lasts about 13 frames.
			timeSum += Time.fixedDeltaTime;
			yield return new WaitForEndOfFrame ();
		}
		beAttackedAni.enabled = false;
		transform.localPosition = savePos;
	}

	/// <summary>
	/// Same display steps as ShowDamaged, delayed 0.2 s so they land after the skill effect starts.
	/// </summary>
	private IEnumerator SpeSkillDamagedAnimation(int damage){
		yield return new WaitForSeconds (0.2f);
		transform.Find ("Sprite").GetComponent<Animation>().PlayQueued("Atked_Enemy");
		hp_show = Mathf.Max (0, hp_show - damage);

		GameObject tmpHpNumLabel = (GameObject)GameObject.Instantiate (prefab_atkedHp_Enemy);
		tmpHpNumLabel.transform.parent = GameObject.Find ("UI Root").transform;
		tmpHpNumLabel.transform.localScale = prefab_atkedHp_Enemy.transform.localScale;
		tmpHpNumLabel.transform.localPosition = new Vector3 (-(GlobalObjects.battleRelatedData.battleEnemys.Count - 1) * 0.5f * 170f + id * 170f, 207f, 0) + new Vector3 (UnityEngine.Random.Range (-10f, 10f), UnityEngine.Random.Range (-10f, 10f), 0f);
		tmpHpNumLabel.transform.Find ("HPLabel_Enemy").GetComponent<UILabel> ().text = damage.ToString ();
		tmpHpNumLabel.SetActive (true);
		Destroy (tmpHpNumLabel, 0.5f);

		StartCoroutine(BeAttackedEffect());
		UpdateHpBar ();

		if (hp_show <= 0 && !isDead) {
			isDead = true;
			StartCoroutine (Dead ());
		}
	}

	private IEnumerator SetActiveByTime(GameObject go, bool isActive, float time){
		yield return new WaitForSeconds (time);
		go.SetActive (isActive);
	}

	/// <summary>
	/// Fill is hp_show over hp_now, clamped to 0..1; e.g. 30 of 120 gives 0.25.
	/// </summary>
	private void UpdateHpBar(){
		if ((float)hp_show / (float)enemyData.hp_now >= 1f) {
			hpBar.fillAmount = 1f;
		} else if((float)hp_show / (float)enemyData.hp_now > 0f) {
			hpBar.fillAmount = (float)hp_show / (float)enemyData.hp_now;
		} else {
			hpBar.fillAmount = 0f;
		}
	}

	/// <summary>
	/// The FSM flag isAttack turns true only on the step where the countdown reaches exactly 0.
	/// </summary>
	private void DecreaseTurn(){
		enemyData.current_atk_cd--;
		UpdateTurnSprite();
		fsm.FsmVariables.GetFsmBool ("isAttack").Value = (enemyData.current_atk_cd == 0);
	}

	/// <summary>
	/// Pushing the countdown back always clears isAttack, and the turn icon changes only after 0.8
	/// s so it matches the delay effect.
	/// </summary>
	public void AddTurn(int turns = 1){
        enemyData.current_atk_cd += turns;
        fsm.FsmVariables.GetFsmBool("isAttack").Value = false;
        StartCoroutine(AddTurnAnimation());
	}

    private IEnumerator AddTurnAnimation()
    {
        yield return new WaitForSeconds(0.8f);
        UpdateTurnSprite();
    }

	/// <summary>
	/// The sprite name is "ui_ft_02" followed by the countdown, e.g. 3 gives "ui_ft_023"; the icon
	/// is left unchanged once stored HP is 0.
	/// </summary>
	private void UpdateTurnSprite(){
        if (enemyData.current_hp > 0) {
            if(enemyData.current_atk_cd == 0){
    			turnsSprite.spriteName = "ui_ft_020";
    		}else{
    			turnsSprite.spriteName = "ui_ft_02" + enemyData.current_atk_cd;
    		}
        }
	}

	public int GetNowHP(){
		return enemyData.current_hp;
	}

	public int GetMaxHP(){
		return enemyData.hp_now;
	}

	public int GetNowDef(){
		return enemyData.def_now;
	}

	public Spirit.Type GetEnemyType(){
		return enemyData.type;
	}

	//effect
	private IEnumerator Dead(){
		yield return new WaitForSeconds(0.3f);
		transform.Find ("Sprite").GetComponent<Renderer> ().enabled = false;
		transform.Find ("Sprite").Find ("StatusPanel").gameObject.SetActive (false);

		yield return new WaitForSeconds(0.3f);
		if (isDrop) {

			ChestController chest = ((GameObject)GameObject.Instantiate(prefab_chest)).GetComponent<ChestController> ();
			GameObject chestContainer = GameObject.Find ("ChestContainer").gameObject;
			// The shared ChestContainer is moved under this enemy's x before the chest is parented
			// to it.
			chestContainer.transform.localPosition = new Vector3 (transform.localPosition.x, 0f, 5f);

			chest.transform.parent = chestContainer.transform;
			chest.gameObject.SetActive (true);
			chest.Init (false, ChestController.Type.Card, enemyData.id);

			audioController.PlayMySE (NewAudioController.SE.EnemyDown, 0f);
		}
	}

	private IEnumerator Partical_Move(Vector3 start, Vector3 end,GameObject obj, float time, float time2){
		if (obj != null) {
			yield return StartCoroutine(AnimationControl.Move(start, end, obj, time));
			Destroy(obj);
		}
	}

	/// <summary>
	/// Damage is round((atk + bonus) × random × type × buff × reduction), away from zero, with a
	/// floor of 1; e.g. 100 attack, no bonus, random 1.0, advantage 1.5 and a 0.8 reduction give
	/// 120.
	/// </summary>
	private int CalculateDamage(NewBattleSpiritItem spirit){
		Spirit.Type spiritType = spirit.GetSpiritType ();
		float typeCoef = 1f;
		float reduceDamageCoef = spirit.GetReduceDamageCoef (enemyData.type);

		// Same types give 1; otherwise SpiritTypeCompare picks the stronger type, giving 1.5 when
		// it is the enemy's and 0.5 when it is the spirit's.
		if (spiritType != enemyData.type) {
			Spirit.Type compareType = Spirit.SpiritTypeCompare(enemyData.type, spiritType);
			if (compareType == enemyData.type) {
				typeCoef = 1.5f;
			} else {
				typeCoef = 0.5f;
			}
		}

		float randomCoef = UnityEngine.Random.Range (0.9f, 1.1f);

		int result = (int)Math.Round(((enemyData.atk_now + skillAtkBonus) * randomCoef * typeCoef * skillAtkCoef * reduceDamageCoef), MidpointRounding.AwayFromZero);

		if (result < 1) { result = 1; }

		MissionLogController.AddLog("敵人" + (id + 1) + "攻擊我方卡牌" + (spirit.GetSpiritID() + 1) + "造成((" + enemyData.atk_now + "+" + skillAtkBonus + ")*" + randomCoef + "*" + typeCoef + "*" + skillAtkCoef + "*" + reduceDamageCoef +") = " + result + "的損傷\n", true);
		return result;
	}

	public void AimedAnimation(){
		lockEffect = EffectControl.Instance.LockEnemyEffect (this.gameObject);
	}


	/// <summary>
	/// The new effect is stacked straight onto the current coefficients, which matches what a full
	/// recompute from the list would give.
	/// </summary>
	public void Buff(SkillEffect effect){
		if (enemyData.buffSkills == null) {
			enemyData.buffSkills = new List<SkillEffect> ();
		}
		enemyData.buffSkills.Add (effect);
		UpdateBuffCoef (effect);
	}

	/// <summary>
	/// Each buff loses one round, and only those still above zero are kept as copies, so a buff
	/// with one round left is dropped; the coefficients are then rebuilt from the survivors.
	/// </summary>
	private void UpdateBuffRounds(){
		if (enemyData.buffSkills != null) {
			List<SkillEffect> updatedBuffSkills = new List<SkillEffect> ();
			for (int i = 0; i < enemyData.buffSkills.Count; i++) {
				SkillEffect thisSkillEffect = enemyData.buffSkills [i];
				thisSkillEffect.round--;
				if (thisSkillEffect.round > 0) {
					updatedBuffSkills.Add (new SkillEffect (thisSkillEffect));
				}
			}
			enemyData.buffSkills = updatedBuffSkills;
		}
		UpdateAllBuffCoef ();
	}

	/// <summary>
	/// Resets every coefficient to neutral before replaying the list, so removed buffs leave no
	/// trace.
	/// </summary>
	private void UpdateAllBuffCoef(){
		skillAtkCoef = 1f;
		skillAtkBonus = 0;
		reduceMoonDamageCoef = 1f;
		reduceStarDamageCoef = 1f;
		reduceSunDamageCoef = 1f;

		if (enemyData.buffSkills != null) {
			for (int i = 0; i < enemyData.buffSkills.Count; i++) {
				UpdateBuffCoef (enemyData.buffSkills [i]);
			}
		}
	}

	private void UpdateBuffCoef(SkillEffect effect){
		switch(effect.id)
		{
		case SkillEffect.Type.AtkBuffByValue:
			skillAtkBonus += effect.value;
			break;
		case SkillEffect.Type.AtkBuffByPercent:
			// A value is a percentage of the current attack: 120 makes it 1.2 times, and two such
			// buffs give 1.44.
			skillAtkCoef *= 0.01f * effect.value;
			break;
		case SkillEffect.Type.ReduceDamageBySun:
			// A value of 30 leaves 70 percent of that damage; two such buffs stack to 0.49.
			reduceSunDamageCoef *= 0.01f*(100-effect.value);
			break;
		case SkillEffect.Type.ReduceDamageByStar:
			reduceStarDamageCoef *= 0.01f*(100-effect.value);
			break;
		case SkillEffect.Type.ReduceDamageByMoon:
			reduceMoonDamageCoef *= 0.01f*(100-effect.value);
			break;
		case SkillEffect.Type.ReduceDamageBySunAndStar:
			reduceStarDamageCoef *= 0.01f*(100-effect.value);
			reduceSunDamageCoef *= 0.01f*(100-effect.value);
			break;
		case SkillEffect.Type.ReduceDamageByMoonAndStar:
			reduceMoonDamageCoef *= 0.01f*(100-effect.value);
			reduceStarDamageCoef *= 0.01f*(100-effect.value);
			break;
		case SkillEffect.Type.ReduceDamageBySunAndMoon:
			reduceMoonDamageCoef *= 0.01f*(100-effect.value);
			reduceSunDamageCoef *= 0.01f*(100-effect.value);
			break;
		case SkillEffect.Type.ReduceDamageByPercent:
			reduceMoonDamageCoef *= 0.01f*(100-effect.value);
			reduceStarDamageCoef *= 0.01f*(100-effect.value);
			reduceSunDamageCoef *= 0.01f*(100-effect.value);
			break;
		}
	}

	/// <summary>
	/// Gives the multiplier a spirit of the given type uses against this enemy; types outside the
	/// three take full damage.
	/// </summary>
	public float GetReduceDamageCoef(Spirit.Type type){
		switch (type) {
		case Spirit.Type.Fire:
			return reduceSunDamageCoef;
		case Spirit.Type.Thunder:
			return reduceStarDamageCoef;
		case Spirit.Type.Water:
			return reduceMoonDamageCoef;
		}
		return 1f;
	}
}

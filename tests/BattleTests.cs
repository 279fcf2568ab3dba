// Battle, results and tournament jobs (J24-J33). The battle's PlayMaker graphs are not written: Step calls, in the
// graph's order, the methods that the graph calls on MissionCore, BattleController, the question panel and items.
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public class BattleTests : GameTest
{
	MissionCore core;
	BattleController Battle => core.GetComponent<BattleController>();
	static NewBattleSpiritItem[] Cards => Object.FindObjectsOfType<NewBattleSpiritItem>();
	static NewBattleEnemyItem[] Enemies => MissionCore.enemyItemList.Where(e => e && e.GetBattleID() == GlobalObjects.battleRelatedData.nowBattleIndex && e.GetNowHP() > 0).ToArray();
	static HutongGames.PlayMaker.FsmVariables Vars(Component c) => c.GetComponent<PlayMakerFSM>().FsmVariables;

	static void Step(Component c, string method, object arg = null)
	{
		int from = Log.GetStringBuilder().Length;
		c.gameObject.SendMessage(method, arg);
		string said = Log.ToString().Substring(from);
		Assert.False(said.Contains("Exception"), method + ": " + said);
	}

	static void Await(Component c, string evt) => RunUntil(() => c.GetComponent<PlayMakerFSM>().SentEvents.Remove(evt));

	/// <summary>Logs in with a deck of the three elements, starts a mission as the stage panel does and plays the
	/// battle scene's opening (MissionCore's graph) up to the first enemies.</summary>
	GameServer.User StartMission(int id)
	{
		GameServer.User user = LoginAsGuest();
		foreach (int id0 in new[] { 319, 347, 469 })
			user.Decks[0].Add(Server.State.AddCard(user, id0, 10).PoolId);
		Mission m = GlobalObjects.allCityData.Select(c => c.FindMission(id)).First(x => x != null);
		OtherPlayer helper = GlobalObjects.GetHelperList().First();
		var api = new MissionStartAPI(GlobalObjects.GetSessionKey(), id, GlobalObjects.GetPlayer().deck_id + 1, helper.user_id);
		api.SetCallBack(_ => GlobalObjects.SetMissionData(api.GetMissionData(), m, helper, true), null);
		api.Start();
		RunUntil(() => GlobalObjects.battleRelatedData != null);
		Load("NewBattle");
		Engine.Frame();
		core = Find<MissionCore>();
		foreach (string step in new[] { "FSMInit", "MissionInit", "SceneInit", "SceneInitFinish", "ShowScene", "QuestionCheck", "QuestionCheckFinished",
			"DownloadNeededSprite", "DownloadFinished" })
			if (step.EndsWith("Finish") || step.EndsWith("Finished")) Await(core, step); else Step(core, step);
		// The card prefab holds one effect per element under each effect object, as does the enemy's entry effect
		// (found by Common.DeepFind).
		NewBattleSpiritItem card = core.spiritPrefab.GetComponent<NewBattleSpiritItem>();
		foreach (GameObject g in new[] { card.tattooObject, card.showAtkEffectGO, card.showSpecEffectGO, card.skillEffectGO, card.readyEffectGO, EffectControl.Instance.showEnemyPreb })
			foreach (string color in new[] { "Red", "Blue", "Yellow" })
				g.transform.Find(color);
		Step(core, "InstantiateCards");
		return user;
	}

	void Spawn()
	{
		Step(core, "CheckIsBattle");
		Step(Battle, "EnemyInstatiate");
		Engine.Frames(60);
	}

	/// <summary>One question: tiles, the chosen question in the panel, an answer, the cards' attacks, the enemies' turn.</summary>
	void Round(bool right)
	{
		NewBattleQuestionItem[] tiles = Object.FindObjectsOfType<NewBattleQuestionItem>();
		foreach (var t in tiles) Step(t, "Init");
		Step(tiles[0], "SetQuestion");
		NewQuestionPanelController panel = Find<NewQuestionPanelController>();
		foreach (string step in new[] { "ResetText", "Init", "ShowText" }) Step(panel, step);
		string order = Vars(tiles[0]).GetFsmString("ansOrderString").Value;
		NewBattleSelectionItem[] answers = Object.FindObjectsOfType<NewBattleSelectionItem>().OrderBy(s => s.name).ToArray();
		for (int k = 0; k < 4; k++) Step(answers[k], "SetAnswer", order[k] - '0');
		Vars(panel).GetFsmBool("isTiming").Value = true;
		Engine.Frames(30);
		Vars(panel).GetFsmBool("isTiming").Value = false;
		Vars(panel).GetFsmString("ansOrderString").Value = order;
		Vars(panel).GetFsmInt("selectAnsId").Value = order.IndexOf(right ? '0' : '1');
		foreach (var a in answers) Step(a, "UpdateButtonColor", a.IsRightAns());
		Step(panel, "SetQuestionLog");
		Step(Find<ComboPanelController>(), "UpdateCombo", right);
		foreach (var c in Cards.Where(_ => right))
		{
			c.UpdateSpeCD();
			Step(c, "CheckIsAbleToAttack");
			if (!Vars(c).GetFsmBool("isAbleToAttack").Value) continue;
			Step(c, "PrepareToAtk");
			Step(c, "CheckAnswerSkill");
			if (Vars(c).GetFsmBool("isAnswerSkillCast").Value) Step(c, "CastAnswerSkill");
			Step(c, "Attack");
			Await(c, "AttackFinished");
		}
		Engine.Frames(30);
		foreach (var e in Enemies)
		{
			Step(e, "DecreaseTurn");
			if (!Vars(e).GetFsmBool("isAttack").Value) continue;
			Step(e, "Attack");
			Await(e, "AttackFinished");
		}
	}

	[Fact]
	public void Probe()
	{
		StartMission(111);
		Spawn();
		for (int i = 0; i < 10 && Enemies.Length > 0; i++) Round(true);
		File.WriteAllText("/tmp/battle/log.txt", Log.ToString());
	}
}

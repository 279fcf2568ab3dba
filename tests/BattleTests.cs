// Battle and results jobs (J24-J28). The battle's PlayMaker graphs are not written: Step calls, in the graph's order,
// the methods that the graph calls on MissionCore, BattleController, the question panel and items (BattleGraph, shared).
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>The battle graph's steps, shared by the mission and tournament tests.</summary>
public abstract class BattleGraph : GameTest
{
	protected MissionCore core;
	protected BattleController Battle => core.GetComponent<BattleController>();
	protected static NewBattleSpiritItem[] Cards => Object.FindObjectsOfType<NewBattleSpiritItem>();
	protected static NewBattleEnemyItem[] Enemies => MissionCore.enemyItemList.Where(e => e && e.GetBattleID() == GlobalObjects.battleRelatedData.nowBattleIndex && e.GetNowHP() > 0).ToArray();
	/// <summary>MissionCore's graph from the scene's start up to the cards.</summary>
	protected void Open()
	{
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
	}

	protected void Spawn()
	{
		Step(core, "CheckIsBattle");
		Step(Battle, "EnemyInstatiate");
		Engine.Frames(60);
	}

	/// <summary>One question: tiles, the chosen question in the panel, an answer, the cards' attacks, the enemies' turn.</summary>
	protected void Round(bool right)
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
		foreach (var c in Cards) Step(c, "UpdateBuffRounds");
	}

	/// <summary>Fights the battle in play to its end, answering right; opens a dropped chest; the win (BattleController).</summary>
	protected void Fight()
	{
		Spawn();
		Vars(core).GetFsmInt("battleRound").Value = 0;
		while (Enemies.Length > 0)
		{
			Vars(core).GetFsmInt("battleRound").Value++;
			Round(true);
		}
		Engine.Frames(30);
		foreach (ChestController chest in Object.FindObjectsOfType<ChestController>())
		{
			Step(chest, "OpenChest");
			Engine.Frames(60);
			Step(chest, "DestroyChest");
		}
		Step(Battle, "BattleWin");
		Await(core, "AnimationFinished");
	}

	/// <summary>Waits until a label shows the text, then clicks the button.</summary>
	protected static void Answer(string button, string text = "")
	{
		RunUntil(() => Object.FindObjectsOfType<UILabel>().Any(l => l.text.Contains(text)));
		Engine.Frames(30);
		Click(button);
	}
}

public class BattleTests : BattleGraph
{
	/// <summary>Logs in with a deck of the three elements and the given missions cleared, starts a mission as the stage
	/// panel does and opens the battle scene.</summary>
	GameServer.User StartMission(int id, params int[] cleared)
	{
		GameServer.User user = LoginAsGuest();
		foreach (int card in new[] { 319, 347, 469 })
			user.Decks[0].Add(Server.State.AddCard(user, card, 10).PoolId);
		user.Cleared.UnionWith(cleared);
		Mission m = GlobalObjects.allCityData.Select(c => c.FindMission(id)).First(x => x != null);
		OtherPlayer helper = GlobalObjects.GetHelperList().First();
		var api = new MissionStartAPI(GlobalObjects.GetSessionKey(), id, GlobalObjects.GetPlayer().deck_id + 1, helper.user_id);
		api.SetCallBack(_ => GlobalObjects.SetMissionData(api.GetMissionData(), m, helper, true), null);
		api.Start();
		RunUntil(() => GlobalObjects.battleRelatedData != null);
		Load("NewBattle");
		Open();
		return user;
	}

	/// <summary>An ordering round (OrderQController's graph): the answers picked in the right order or not, the chest.</summary>
	void Ordering(bool right)
	{
		OrderQController q = Find<OrderQController>();
		OrderingQuestionPanelController panel = Find<OrderingQuestionPanelController>();
		Step(q, "Init");
		foreach (string step in new[] { "ResetText", "Init", "ShowText" }) Step(panel, step);
		string order = Vars(q).GetFsmString("ansOrderString").Value;
		OrderingSelectionController[] answers = Object.FindObjectsOfType<OrderingSelectionController>().OrderBy(s => s.name).ToArray();
		for (int k = 0; k < 4; k++) Step(answers[k], "SetAnswer", order[k] - '0');
		for (int n = 1; n <= 4; n++)
			Vars(q).GetFsmInt("orderingAns" + n).Value = Vars(panel).GetFsmInt("orderingAns" + n).Value = right ? n - 1 : 4 - n;
		Step(panel, "SetQuestionLog");
		Step(q, "IsOrderingCorrect");
		Await(q, right ? "True" : "False");
		Step(q, "ChestInstantiate");
		Step(q, right ? "OpenChest" : "DestroyChest");
		Engine.Frames(90);
	}

	/// <summary>The enemies hit hard and at once, so the cards fall (the test's own strong foes).</summary>
	void Overpower()
	{
		for (int i = 0; i < 4 && Cards.Any(c => c.GetNowHP() > 0); i++)
		{
			foreach (BattleEnemy e in GlobalObjects.GetEnemyData()) { e.atk_now = 99999; e.current_atk_cd = 1; }
			Round(false);
		}
		Engine.Frames(30);
	}

	[Fact]
	public void MissionIsPlayedToItsResults()
	{
		StartMission(111);
		for (int b = 0; b < 3; b++) Fight();
		BattleRelatedData data = GlobalObjects.battleRelatedData;
		Assert.True(data.missionData.question.Count >= 10, "question_more keeps ten questions");
		Assert.True(data.topAnsCombo >= 3 && data.missionLog.question.All(q => q.a == 1));
		Assert.Equal(new[] { 20, 23 }, data.rewardCardIDs);
		Assert.Equal("x 2", core.getCardLabel.text);
		Step(core, "MissionComplete");
		RunUntil(() => Engine.LoadedLevel == "BattleEnding");
	}

	[Fact]
	public void OrderingRoundOpensItsChest()
	{
		StartMission(113, 111, 112);
		Fight();
		Fight();
		Ordering(true);
		Assert.Equal(new[] { 1, 2, 3, 4 }, GlobalObjects.battleRelatedData.missionLog.question_seq[0].a);
		Assert.Equal(GlobalObjects.battleRelatedData.missionData.battle[2].drop.value, GlobalObjects.battleRelatedData.showGetGold);
		Assert.Equal(3, GlobalObjects.battleRelatedData.nowBattleIndex);
	}

	[Fact]
	public void LostBattleContinuesWithCrystalsThenIsGivenUp()
	{
		GameServer.User user = StartMission(111);
		int coin = user.Coin;
		GlobalObjects.battleRelatedData.helper = null;
		Spawn();
		Overpower();
		Step(Battle, "BattleLose");
		Await(core, "AnimationFinished");
		Step(Battle, "CheckIfContinue");
		Answer("positiveButton", "消耗10瓶聖水");
		Await(core, "True");
		Assert.Equal(10, user.Crystal);
		Assert.Equal(10, GlobalObjects.GetPlayer().crystal);
		foreach (var c in Cards) Step(c, "Revive");
		Step(Battle, "ReviveSpirit");
		Assert.All(Cards, c => Assert.True(c.GetNowHP() > 0));
		Click("RetireButton");
		Answer("positiveButton");
		RunUntil(() => Find<CityControl>() != null);
		Assert.Equal(0, user.MissionId);
		Assert.Equal(coin, user.Coin);
		Assert.Null(GlobalObjects.battleRelatedData);
	}

	[Fact]
	public void ContinueNeedsTenCrystals()
	{
		GameServer.User user = StartMission(111);
		GlobalObjects.GetPlayer().crystal = user.Crystal = 9;
		Step(Battle, "CheckIfContinue");
		Answer("positiveButton", "聖水不足");
		Engine.Frames(30);
		Assert.True(Battle.shopPanel.activeSelf);
		Battle.shopPanelESCButton.SendMessage("OnClick");
		Answer("negativeButton");
		Answer("positiveButton", "放棄的話");
		RunUntil(() => core.GetComponent<PlayMakerFSM>().SentEvents.Contains("False"));
		Assert.Equal(9, user.Crystal);
	}

	[Fact]
	public void HelperReplacesAFallenCard()
	{
		StartMission(111);
		OtherPlayer helper = GlobalObjects.battleRelatedData.helper;
		Spawn();
		Overpower();
		int alive = Cards.Count(c => c.GetNowHP() > 0);
		Step(Battle, "IsHelperExist");
		Await(core, "True");
		Step(Battle, "HelperReplace");
		Assert.Null(GlobalObjects.battleRelatedData.helper);
		Assert.Contains(GlobalObjects.battleRelatedData.battleSpirits, s => s.id == helper.leader.id && s.current_hp > 0);
		Assert.Equal(alive + 1, Cards.Count(c => c.GetNowHP() > 0));
	}

	[Fact]
	public void ResultsGiveRewardsAddTheHelperAndGoBackToTheMap()
	{
		GameServer.User user = StartMission(111);
		int coin = GlobalObjects.GetPlayer().coin, helperId = GlobalObjects.battleRelatedData.helper.user_id;
		for (int b = 0; b < 3; b++) Fight();
		Step(core, "MissionComplete");
		RunUntil(() => Find<BattleEndCore>() != null);
		Answer("positiveButton", "加為你的好友");
		RunUntil(() => Object.FindObjectsOfType<UILabel>().Any(l => l.text.StartsWith("已成功將")));
		BattleEndCore end = Find<BattleEndCore>();
		Assert.Equal((GlobalObjects.GetPlayer().coin - coin).ToString(), end.label_gold.text);
		Assert.Contains(helperId, user.Following);
		Assert.Contains(user.Cards, c => c.CardId == 23);
		Assert.Equal(2, end.table_getCard.transform.childCount);
		Click("positiveButton");
		end.button_ok.SendMessage("OnClick");
		RunUntil(() => Find<CityControl>() != null);
		Assert.True(GlobalObjects.allCityData[0].FindMission(111).isClear);
		Assert.Contains(GlobalObjects.GetPlayer().spiritsArray, s => s.id == 23);
	}
}

// Battle and results jobs, played as the player plays them: the host's stand-in for the battle graphs
// (BattleGraph) runs the battle scene; a test clicks a question tile and an answer when the graph waits for them.
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>The player's side of a mission or tournament battle, shared by the mission and tournament tests.</summary>
public abstract class BattleTest : GameTest
{
	protected static MissionCore Core => Find<MissionCore>();
	protected static NewBattleSpiritItem[] Cards => Object.FindObjectsOfType<NewBattleSpiritItem>();
	protected static string State => Core ? BattleController.GetNowState() : "";

	/// <summary>When the graph asks for a question, picks the first tile and answers it right or wrong.</summary>
	protected static void Round(bool right)
	{
		RunUntil(() => State == BattleGraph.SelectQuestion);
		Click("Question0");
		RunUntil(() => State == BattleGraph.SelectAnswer);
		Tap(Object.FindObjectsOfType<NewBattleSelectionItem>().First(a => a.IsRightAns() == right));
		// A card's special skill is not clicked while the round plays.
		Click("Spirit0");
		Assert.False(Find<DialogControl>()?.page.activeSelf == true);
	}

	/// <summary>Answers right until the condition holds.</summary>
	protected static void Win(Func<bool> until)
	{
		for (RunUntil(() => until() || State == BattleGraph.SelectQuestion); !until(); RunUntil(() => until() || State == BattleGraph.SelectQuestion))
			Round(true);
	}

	/// <summary>The enemies hit hard and at once (the test's own strong foes) and the player answers wrong, until the
	/// condition holds.</summary>
	protected static void Lose(Func<bool> until)
	{
		for (RunUntil(() => until() || State == BattleGraph.SelectQuestion); !until(); RunUntil(() => until() || State == BattleGraph.SelectQuestion))
		{
			foreach (BattleEnemy e in GlobalObjects.GetEnemyData()) { e.atk_now = 99999; e.current_atk_cd = 1; }
			Round(false);
		}
	}

	/// <summary>Waits until a label shows the text, then clicks the button.</summary>
	protected static void Answer(string button, string text = "")
	{
		RunUntil(() => Object.FindObjectsOfType<UILabel>().Any(l => l.text.Contains(text)));
		Engine.Frames(30);
		Click(button);
	}
}

public class BattleTests : BattleTest
{
	/// <summary>Logs in with a deck of the three elements and the given missions cleared, starts a mission as the stage
	/// panel does and opens the battle scene, whose graph runs up to the first question.</summary>
	GameServer.User StartMission(int id, params int[] cleared)
	{
		GameServer.User user = LoginAsGuest();
		foreach (int card in new[] { 319, 347, 469 })
			user.Decks[0].Add(Server.State.AddCard(user, card, 10).PoolId);
		user.Cleared.UnionWith(cleared);
		Begin(id);
		return user;
	}

	/// <summary>Starts the mission with the first helper and opens its battle, up to the first question.</summary>
	static void Begin(int id)
	{
		Mission m = GlobalObjects.allCityData.Select(c => c.FindMission(id)).First(x => x != null);
		OtherPlayer helper = GlobalObjects.GetHelperList().First();
		var api = new MissionStartAPI(GlobalObjects.GetSessionKey(), id, GlobalObjects.GetPlayer().deck_id + 1, helper.user_id);
		api.SetCallBack(_ => GlobalObjects.SetMissionData(api.GetMissionData(), m, helper, true), null);
		api.Start();
		RunUntil(() => GlobalObjects.battleRelatedData != null);
		Load("NewBattle");
		RunUntil(() => State == BattleGraph.SelectQuestion);
	}

	static bool Dialog(string text) => Object.FindObjectsOfType<UILabel>().Any(l => l.text.Contains(text));

	[Fact]
	public void MissionIsPlayedToItsResults()
	{
		StartMission(111);
		// While a tile is awaited a card's special skill answers a click (not ready yet).
		Click("Spirit0");
		Assert.Contains("尚需答對", Dialog());
		Click("PositiveButton");
		RunUntil(() => !Find<DialogControl>().page.activeSelf);
		MissionCore core = Core;
		BattleRelatedData data = GlobalObjects.battleRelatedData;
		Win(() => data.nowBattleIndex == 2);
		// The boss's encounter: its stage shows (the crack stone, where the boss's blow plays).
		RunUntil(() => State == BattleGraph.SelectQuestion);
		Assert.Equal(94f, Find<BrainStoneController>().transform.position.z);
		// The retire dialog holds one card per loot card; cancelling plays on.
		Click("RetireButton");
		RunUntil(() => Find<RewardSpiritController>() != null);
		Assert.Equal(2, data.rewardCardIDs.Count);
		Assert.Equal(2, Object.FindObjectsOfType<RewardSpiritController>().Length);
		Answer("negativeButton", "放棄的話");
		Win(() => Engine.LoadedLevel == "BattleEnding");
		Assert.True(data.missionData.question.Count >= 10, "question_more keeps ten questions");
		Assert.True(data.topAnsCombo >= 3 && data.missionLog.question.All(q => q.a == 1));
		Assert.Equal(new[] { 20, 20, 23 }, data.rewardCardIDs);
		Assert.Equal("x 3", core.getCardLabel.text);
		Assert.Equal(new[] { 1, 2, 99, 100 }, data.missionLog.battle.Select(b => b.pos));
	}

	[Fact]
	public void OrderingRoundOpensItsChest()
	{
		StartMission(113, 111, 112);
		HutongGames.PlayMaker.FsmVariables ordering = Vars(Find<OrderQController>());
		Win(() => ordering.GetFsmString("ansOrderString").Value != "");
		for (char n = '0'; n < '4'; n++) Click("OrderingSelection" + ordering.GetFsmString("ansOrderString").Value.IndexOf(n));
		BattleRelatedData data = GlobalObjects.battleRelatedData;
		RunUntil(() => data.showGetGold == data.missionData.battle[2].drop.value);
		Assert.Equal(new[] { 1, 2, 3, 4 }, data.missionLog.question_seq[0].a);
		Assert.Equal(3, data.nowBattleIndex);
		RunUntil(() => State == BattleGraph.SelectQuestion);
	}

	[Fact]
	public void LostBattleContinuesWithCrystalsThenIsGivenUp()
	{
		GameServer.User user = StartMission(111);
		int coin = user.Coin;
		GlobalObjects.battleRelatedData.helper = null;
		// A question left to time out is logged unanswered, at the full 20 seconds.
		Click("Question0");
		List<QuestionLog> log = GlobalObjects.battleRelatedData.missionLog.question;
		RunUntil(() => log.Count == 1, 900);
		Assert.Equal((-1, 20f), (log[0].a, log[0].time));
		Lose(() => Dialog("消耗10瓶聖水"));
		Answer("PositiveButton", "消耗10瓶聖水");
		RunUntil(() => Cards.All(c => c.GetNowHP() > 0));
		Assert.Equal(10, user.Crystal);
		Assert.Equal(10, GlobalObjects.GetPlayer().crystal);
		RunUntil(() => State == BattleGraph.SelectQuestion);
		Click("RetireButton");
		Answer("PositiveButton");
		RunUntil(() => Find<CityControl>() != null);
		Assert.Equal(0, user.MissionId);
		Assert.Equal(coin, user.Coin);
		Assert.Null(GlobalObjects.battleRelatedData);
	}

	[Fact]
	public void ContinueNeedsTenCrystalsElseTheMissionIsGivenUp()
	{
		GameServer.User user = StartMission(111);
		GlobalObjects.battleRelatedData.helper = null;
		GlobalObjects.GetPlayer().crystal = user.Crystal = 9;
		BattleController battle = Find<BattleController>();
		Assert.False(battle.shopPanel.activeSelf);
		Lose(() => Dialog("聖水不足"));
		Answer("PositiveButton", "聖水不足");
		// The shop panel opens with the shop list; closing it asks again.
		RunUntil(() => Find<ShopItemController>() != null);
		Click("shopPanelESCButton");
		Assert.False(battle.shopPanel.activeSelf);
		Answer("negativeButton", "聖水不足");
		Answer("PositiveButton", "放棄的話");
		RunUntil(() => Find<CityControl>() != null);
		Assert.Equal(9, user.Crystal);
		Assert.Equal(0, user.MissionId);
		// The next battle's retire button asks again.
		Begin(111);
		Click("RetireButton");
		RunUntil(() => Dialog("你的戰利品"));
		// A refused end request leads back to the title.
		user.MissionId = 0;
		Answer("PositiveButton", "你的戰利品");
		RunUntil(() => Dialog("請重新進入遊戲"));
		Click("PositiveButton");
		RunUntil(() => Engine.LoadedLevel == "TitleScene");
	}

	[Fact]
	public void AHelperIsCountedPerPlayer()
	{
		LoginAsGuest();
		int helper = GlobalObjects.GetHelperList().First().user_id;
		Server.State.NewUser("second-uuid", "乙", 1).SessionKey = "second";
		for (int i = 0; i < 3; i++) Call(new MissionStartAPI(GlobalObjects.GetSessionKey(), 111, 1, helper));
		Assert.Equal(3, Call(new StageListAPI(GlobalObjects.GetSessionKey())).GetRecommendHelperList().Single(h => h.user_id == helper).help_count);
		Assert.Equal(0, Call(new StageListAPI("second")).GetRecommendHelperList().Single(h => h.user_id == helper).help_count);
	}

	static T Call<T>(T api) where T : APIBase
	{
		bool done = false;
		api.SetCallBack(_ => done = true, null);
		((dynamic)api).Start();
		RunUntil(() => done);
		return api;
	}

	[Fact]
	public void HelperReplacesAFallenCard()
	{
		StartMission(111);
		OtherPlayer helper = GlobalObjects.battleRelatedData.helper;
		Lose(() => Cards.Any(c => c.GetNowHP() <= 0) || GlobalObjects.battleRelatedData.helper == null);
		RunUntil(() => State == BattleGraph.SelectQuestion);
		int slot = GlobalObjects.battleRelatedData.battleSpirits.FindIndex(s => s.id == helper.leader.id && s.current_hp > 0);
		// The enemies' hits showed before the helper came: its bar is full.
		Assert.Equal(1f, Cards.Single(c => c.GetSpiritID() == slot).hp_bar.value);
	}

	[Fact]
	public void ResultsGiveRewardsAddTheHelperAndGoBackToTheMap()
	{
		GameServer.User user = StartMission(111);
		int coin = GlobalObjects.GetPlayer().coin, helperId = GlobalObjects.battleRelatedData.helper.user_id;
		Win(() => Find<BattleEndCore>() != null);
		Answer("PositiveButton", "加為你的好友");
		RunUntil(() => Object.FindObjectsOfType<UILabel>().Any(l => l.text.StartsWith("已成功將")));
		BattleEndCore end = Find<BattleEndCore>();
		Assert.Equal((GlobalObjects.GetPlayer().coin - coin).ToString(), end.label_gold.text);
		Assert.Contains(helperId, user.Following);
		Assert.Contains(user.Cards, c => c.CardId == 23);
		Assert.Equal(3, end.table_getCard.transform.childCount);
		Click("PositiveButton");
		end.button_ok.SendMessage("OnClick");
		RunUntil(() => Find<CityControl>() != null);
		Assert.True(GlobalObjects.allCityData[0].FindMission(111).isClear);
		Assert.Contains(GlobalObjects.GetPlayer().spiritsArray, s => s.id == 23);
	}
}

// Tournament jobs: the lobby, the rounds (one battle each, played as in BattleTest), the ranking between
// rounds, the end with its BP and points panels, and the history.
using System.Linq;
using HutongGames.PlayMaker;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Drives the tournament screens as a player would: Lobby logs in a prepared account and opens the
/// lobby, Enter goes on to the entry ranking, and Next and NextRound play one round's battle from
/// the ranking, winning it with BattleTest's helpers. The user field is the state these steps
/// share: Lobby sets it, Enter calls Lobby only while it is still null, and the tests check the
/// server's copy of the account through it. Steps must run in order (lobby, entry, then rounds),
/// because each one clicks buttons that only the previous screen shows.
/// </summary>
public class TournamentTests : BattleTest
{
	GameServer.User user;

	/// <summary>Logs in with a deck of the three elements and stage 2 cleared, opens the tournament from the menu.</summary>
	void Lobby(Action<GameServer.User> setup = null)
	{
		user = LoginAsGuest(u =>
		{
			foreach (int card in new[] { 319, 347, 469 })
				u.Decks[0].Add(Server.State.AddCard(u, card, 10).PoolId);
			u.Cleared.UnionWith(new[] { 111, 112, 113, 121, 122, 123 });
			// The caller's setup runs after the three cards are added, so a setup such as BagLimit
			// = u.Cards.Count sees those cards and leaves the bag exactly full.
			setup?.Invoke(u);
		});
		Click("tournamentButton");
		// The reward label is filled only once the lobby has its data, so waiting for text rather
		// than for the component keeps the next click from landing too early.
		RunUntil(() => Find<TournamentCore>() is TournamentCore t && t.rewardLabel.text != "");
	}

	void Enter()
	{
		// A test that already called Lobby with its own setup keeps that account; only a bare
		// Enter logs in with the defaults.
		if (user == null) Lobby();
		Click("button_enter_special");
		Engine.Frames(60);
		Click("button_tournament");
		Answer("PositiveButton", "建議在網路穩定");
		RunUntil(() => Find<TournamentRankingCore>() != null);
		Engine.Frames(30);
	}

	/// <summary>From the ranking, the next round's battle, up to its first question.</summary>
	void Next()
	{
		Click("button_next");
		// The battle scene loads first and its graph reaches the question only later, so both
		// waits are needed before a round can be played.
		RunUntil(() => Engine.LoadedLevel == "NewBattle");
		RunUntil(() => State == BattleGraph.SelectQuestion);
	}

	/// <summary>A round: its battle fought to the win, then the ranking again.</summary>
	void NextRound()
	{
		Next();
		Win(() => Find<TournamentRankingCore>() != null);
		Engine.Frames(30);
	}

	[Fact]
	public void EnteringATournamentListsTheRivalsAndStartsTheBattle()
	{
		Lobby();
		TournamentCore lobby = Find<TournamentCore>();
		Assert.Equal(("比賽擂台第1級", "體力消耗 5", "每週擂台"), (lobby.tourTitleLabel.text, lobby.mpCostLabel.text, lobby.speTourNameLabel.text));
		Enter();
		TournamentData tour = GlobalObjects.battleRelatedData.tournamentData;
		Assert.Equal(user.Id, tour.competitor[0].id);
		Assert.Equal(4, tour.competitor.Count);
		// Rivals' per-battle answer counts must include at least two distinct values, so they
		// cannot all have answered the same number of questions.
		Assert.True(tour.competitor.Skip(1).SelectMany(c => c.ans).Select(b => b.Count).Distinct().Count() > 1, "the rivals' answers a battle vary");
		Assert.Equal("比賽名單", Find<TournamentRankingCore>().titleLabel.text);
		Assert.True(user.InTour);
		Assert.Equal(15, user.Mp);
		Next();
		Assert.Equal(4, Vars(Core).GetFsmInt("spiritCount").Value);
		Assert.Equal(4, Cards.Length);
	}

	[Fact]
	public void RivalsAnswersShowAsTheClockPassesTheirTimes()
	{
		Enter();
		// A rival who let the first question time out (logged at 20 s) never comes in before the round ends.
		GlobalObjects.battleRelatedData.tournamentData.competitor[1].ans[0][0][1] = 20;
		Next();
		CompetitorController rivals = Find<CompetitorController>();
		CompetitorIconController[] icons = rivals.competitorParent.GetComponentsInChildren<CompetitorIconController>();
		// Sorting the rivals' first answers by time lines them up with the icons; answers[0] is
		// the earliest rival.
		List<float>[] answers = GlobalObjects.battleRelatedData.tournamentData.competitor.Skip(1).Select(c => c.ans[0][0]).OrderBy(a => a[1]).ToArray();
		Assert.Equal(3, icons.Length);
		// The question panel's clock is the global "duringTime" of the battle's graph.
		FsmFloat clock = PlayMakerGlobals.Instance.Variables.GetFsmFloat("duringTime");
		clock.Value = answers[0][1] + 0.05f;
		Engine.Frames(30);
		for (int i = 0; i < 3; i++)
			Assert.Equal(answers[i][1] < clock.Value ? -285f + i * 80 : 465f + i * 80, icons[i].transform.localPosition.x);
		Assert.True(icons[0].answerSprite.gameObject.activeSelf);
		Assert.Equal(answers[0][0] == 1 ? "battle_frame_18" : "battle_frame_19", icons[0].answerSprite.spriteName);
		Round(true);
		RunUntil(() => icons.Take(2).All(icon => icon.transform.localPosition.x == -700f));
		RunUntil(() => State == BattleGraph.SelectQuestion || Find<TournamentRankingCore>() != null);
	}

	[Fact]
	public void RankingAfterARoundLeadsToTheNext()
	{
		Enter();
		NextRound();
		TournamentRankingCore ranking = Find<TournamentRankingCore>();
		BattleRelatedData data = GlobalObjects.battleRelatedData;
		Assert.Equal("目前排名", ranking.titleLabel.text);
		Competitor me = data.tournamentData.competitor.Single(c => c.id == user.Id);
		Assert.Equal(new[] { data.missionLog.question.Count }, me.ans_turns);
		RankPanelController[] rows = ranking.rankingListController.table.transform.Cast<Transform>().Select(t => t.GetComponent<RankPanelController>()).ToArray();
		Assert.Equal(data.tournamentData.competitor.Select(c => c.name), rows.Select(r => r.nameLabel.text));
		// Rows run from fewest turns to most, so a rival who needed fewer questions in the round
		// ranks above the player.
		Assert.Equal(data.tournamentData.competitor.Select(c => c.ans_turns[0]).OrderBy(t => t), rows.Select(r => int.Parse(r.turnLabel.text)));
		Assert.Equal("1234", string.Concat(Enumerable.Range(0, 4).Select(i => data.tournamentData.GetRankJSON()["data"][0][i]["rank"].Value)));
		Assert.Equal(me.name, rows.Single(r => r.heightlight.gameObject.activeSelf).nameLabel.text);
		Next();
		Assert.Equal(1, Vars(Core).GetFsmInt("encountConut").Value);
	}

	[Fact]
	public void TournamentEndGivesBPAndPointsThenBackToTheLobby()
	{
		// Starting at 90 BP makes any gain above 10 cross the 100 BP level. For example, a gain of
		// 30 leaves user.Bp at 120, the label at "30", bp_now at 20 and the requirement label at
		// "180".
		Lobby(u => u.Bp = 90);
		Enter();
		// The entry list's rows show no rank arrow; only the final page shows its buttons.
		Assert.DoesNotContain(Find<TournamentRankingCore>().rankingListController.table.gameObject.GetComponentsInChildren<RankPanelController>(), r => r.upDownSprite.gameObject.activeSelf);
		Assert.False(Find<TournamentRankingCore>().buttons.activeSelf);
		for (int r = 0; r < 3; r++)
		{
			NextRound();
			// The confirm buttons stay hidden through the first two rounds and appear only on the
			// third round's ranking.
			Assert.Equal(r == 2, Find<TournamentRankingCore>().buttons.activeSelf);
		}
		Assert.Equal("比賽結果", Find<TournamentRankingCore>().titleLabel.text);
		// Only the player's place, when in the top three, shows its effect.
		RankingListController list = Find<TournamentRankingCore>().rankingListController;
		// The player's place is their index in the competitor list, taken as the final order, plus
		// one; a place above 3 expects no effect shown.
		int place = GlobalObjects.battleRelatedData.tournamentData.competitor.FindIndex(c => c.id == user.Id) + 1;
		Assert.Equal(new[] { 1, 2, 3 }.Select(i => i == place), new[] { list.rank1effect, list.rank2effect, list.rank3effect }.Select(e => e.activeSelf));
		Click("button_confirm");
		RunUntil(() => Find<BattleEndCore>() is BattleEndCore e && e.bpLabel.text != "");
		BattleEndCore end = Find<BattleEndCore>();
		// The end screen opens on the result panel alone; each button_ok afterwards moves it on
		// one panel, first to BP and then to points.
		Assert.Equal((true, false, false), (end.resultPanel.activeSelf, end.panel_bp.activeSelf, end.ptPanel.activeSelf));
		// The server pays the rank that the game shows; past a level, BP counts from the new level (100 BP).
		Assert.Equal(end.rankLabel.text, user.TourHistory[0].Rank.ToString());
		Assert.Equal((user.Bp - 90).ToString(), end.bpLabel.text);
		Assert.Equal(user.Bp - 100, GlobalObjects.GetPlayer().bp_now);
		Assert.False(user.InTour);
		Click("button_ok");
		string left = (200 - GlobalObjects.GetPlayer().bp_now).ToString();
		RunUntil(() => !end.resultPanel.activeSelf && end.bpRequireLabel.text == left);
		Assert.Equal("擂台 2 級", end.tourLabel.text);
		Click("button_ok");
		RunUntil(() => !end.panel_bp.activeSelf && end.ptTotalLabel.text != "");
		Assert.Equal((user.TourHistory[0].Point.ToString(), user.TourPoints.ToString()), (end.ptGetLabel.text, end.ptTotalLabel.text));
		Engine.Frames(30);
		Click("button_ok");
		RunUntil(() => Find<TournamentCore>() != null);
		Assert.Null(GlobalObjects.battleRelatedData);
	}

	[Fact]
	public void HistoryListsPastTournaments()
	{
		Lobby(u => u.TourHistory.Add(new GameServer.TourRecord { Id = 1, Name = "每週擂台", Time = GameServer.Server.Now, Rank = 2, Point = 35 }));
		Click("recordButton");
		RunUntil(() => Find<TournamentRecordCore>() != null);
		Engine.Frames(60);
		RecordPanelController row = Find<RecordPanelController>();
		Assert.Equal(("每週擂台", "擂台紀錄：2", "擂台積分：35"), (row.nameLabel.text, row.rankLabel.text, row.pointLabel.text));
		// Unity's null check on GameObject.Find means the no-record placeholder must be absent
		// once a record exists.
		Assert.False(GameObject.Find("NoRecord"));
		Click("backButton");
		RunUntil(() => Find<TournamentCore>() != null);
	}

	[Fact]
	public void EntryNeedsRoomInTheBagAndEnoughStamina()
	{
		// A bag limit equal to the card count leaves no free slot, so the entry is refused and the
		// game moves to the spirits screen.
		Lobby(u => u.BagLimit = u.Cards.Count);
		Click("button_tournament");
		Answer("PositiveButton", "建議在網路穩定");
		Answer("PositiveButton", "已達到背包格數上限");
		RunUntil(() => Find<SpiritsCore>() != null);
		user.BagLimit = 40;
		// Stamina 3 is below the entry cost of 5 shown in the lobby.
		user.Mp = 3;
		GlobalObjects.GetPlayer().mp_limit = 4;
		Click("tournamentButton");
		RunUntil(() => Find<TournamentCore>() is TournamentCore t && t.rewardLabel.text != "");
		Click("button_tournament");
		Answer("PositiveButton", "建議在網路穩定");
		Answer("PositiveButton", "請先努力提昇等級");
		// The refused entry creates no battle data and takes no stamina from the server's account.
		Assert.Null(GlobalObjects.battleRelatedData);
		Assert.Equal(3, user.Mp);
	}
}

// Home, menus and quests: the home screen, scene changes, panels, the map, mission start, sweep, MP refill.
using System.Linq;
using UnityEngine;

/// <summary>
/// Tests that log in through the title as a player would, then drive the home screen, the world map
/// and mission start with clicks. Each checks what the screen shows and what the in-process
/// server's state recorded.
/// </summary>
public class HomeQuestTests : GameTest
{
	/// <summary>
	/// Length in the x-y plane only; z is left out, so a flat mesh vertex gives its distance from
	/// the mesh origin.
	/// </summary>
	static float Len(Vector3 v) => MathF.Sqrt(v.x * v.x + v.y * v.y);

	[Fact]
	public void HomeShowsFriendsBadgesNewsDeckAndCollection()
	{
		// Stored in prefs before LoginAsGuest boots the game, so the value is already there when
		// the title and home screens run.
		PlayerPrefs.SetString("NewbieFlag", NewbieFlagManager.completeFlag);
		GameServer.User user = LoginAsGuest(u =>
		{
			// Following 1001 is what makes the later check expect one followed player named 小明.
			// The gift gives the badge a count to match. The card put into deck 0 gives the home
			// screen a second deck card for Card1 to select.
			u.Following.Add(1001);
			Server.State.AddGift(u, 3, 100, "金幣");
			u.Decks[0].Add(Server.State.AddCard(u, 6, 1).PoolId);
		});
		// The news web view and the followed list are read only after this flag is set, not as
		// soon as the home screen appears.
		RunUntil(() => GlobalObjects.isNewsShowed);
		Assert.Equal("小明", Assert.Single(GlobalObjects.GetPlayer().followingList).name);
		Assert.Equal(user.Gifts.Count.ToString(), MenuButtonsController.instance.giftCounterLabel.text);
		Assert.Equal(GlobalObjects.NewsURL, Find<MAWebView>().url);
		// The collection list fills after the home screen appears, so the test waits for both
		// entries instead of reading it at once.
		RunUntil(() => GlobalObjects.collectionList.Count == 2);
		MainControl home = Find<MainControl>();
		string first = home.nameLabel.text;
		Assert.Equal(GlobalObjects.GetPlayer().deckData.deckList[0][0].name, first);
		// Card1 selects deck slot 1. The label is first waited on to change away from slot 0's
		// name, then compared with slot 1's name.
		Click("Card1");
		RunUntil(() => home.nameLabel.text != first);
		Assert.Equal(GlobalObjects.GetPlayer().deckData.deckList[0][1].name, home.nameLabel.text);
	}

	[Fact]
	public void StatusBarShowsThePlayerAndRegainsMpOverTime()
	{
		LoginAsGuest(u => u.Mp = 10);
		InforPanelController bar = Find<InforPanelController>();
		// Two frames let the bar pick up the values the login loaded before its labels are read.
		Engine.Frames(2);
		Assert.Equal("10/20", bar.mpLabel.text);
		Assert.Equal("玩家", bar.nameLabel.text);
		Assert.EndsWith("秒後回復1體力", bar.mpRestoreLabel.text);
		// Moves the game's time offset forward 610 seconds instead of waiting. After two frames
		// the bar must read 12/20, two points above the 10 set at login.
		GlobalObjects.timeOffset += System.TimeSpan.FromSeconds(610);
		Engine.Frames(2);
		Assert.Equal("12/20", bar.mpLabel.text);
	}

	[Fact]
	public void DialogsReachTheirCallbacks()
	{
		LoginAsGuest();
		string answered = null;
		// The callback is the only sign that the click reached the dialog, so the test waits on it
		// rather than on the dialog closing.
		DialogManager.Instance.ShowAlertDialog("", "完成", "好", () => answered = "ok");
		Click("PositiveButton");
		RunUntil(() => answered == "ok");
		// A closed dialog's buttons hide with its page.
		Assert.False(Find<DialogControl>().positiveButton.activeInHierarchy);
		// The same DialogControl is reused for a confirm dialog with a title. The banner check
		// shows that this kind of dialog turns the banner on.
		Find<MainControl>().GetComponent<MAComponent>().ShowConfirmDialog("標題", "確定嗎？", "好", "不要", () => answered = "yes", () => answered = "no");
		DialogControl dialog = Find<DialogControl>();
		Assert.Equal(("標題", "確定嗎？"), (dialog.labelTitle.text, dialog.labelMessage.text));
		Assert.True(dialog.banner.activeSelf);
		// The negative button must run the second callback, "no", and not the positive one.
		Click("negativeButton");
		RunUntil(() => answered == "no");
	}

	[Fact]
	public void MenuButtonsChangeTheAddedScene()
	{
		LoginAsGuest();
		Click("Quests");
		// Both conditions are needed: the new added scene must be up and the home one gone, or the
		// following click could hit the old scene.
		RunUntil(() => Find<QuestsCore_New>() != null && Find<MainControl>() == null);
		Assert.Equal("Quests", GlobalObjects.nowScene);
		Click("Main");
		RunUntil(() => Find<MainControl>() != null && Find<QuestsCore_New>() == null);
		Click("MainQuestsButton");
		RunUntil(() => Find<QuestsCore_New>() != null && Find<MainControl>() == null);
		CommonObjectsController common = Find<CommonObjectsController>();
		Click("tournamentButton");
		// A new CommonObjectsController is the sign that the tournament button loaded a whole
		// level (PreMain), not an added scene.
		RunUntil(() => Find<TournamentCore>() != null && Find<CommonObjectsController>() != common);
		Assert.Equal("PreMain", Engine.LoadedLevel);
		Assert.Null(Find<QuestsCore_New>());
	}

	[Fact]
	public void InvokeAndTournamentStayLockedUntilTheirStagesAreCleared()
	{
		// Only 111, 112 and 113 are cleared. The invoke button is expected to unlock, but neither
		// the tournament button nor the map's tournament and event buttons.
		LoginAsGuest(u => u.Cleared.UnionWith(new[] { 111, 112, 113 }));
		Assert.True(MenuButtonsController.instance.invokeSceneButton.GetComponent<UIButton>().isEnabled);
		Assert.False(MenuButtonsController.instance.tournamentButton.GetComponent<UIButton>().isEnabled);
		Click("Quests");
		RunUntil(() => Find<QuestsCore_New>() != null);
		// Two frames let the map set its buttons' enabled state after it appears.
		Engine.Frames(2);
		Assert.False(Find<QuestsCore_New>().tourBtn.isEnabled);
		Assert.False(Find<QuestsCore_New>().eventBtn.isEnabled);
	}

	[Fact]
	public void MenuPanelsOpen()
	{
		LoginAsGuest();
		MenuButtonsController menu = MenuButtonsController.instance;
		// Opening the menu hides the info panel. Each button below must then show its own panel;
		// the button name is the message if one fails.
		Click("openMenuButton");
		Assert.True(menu.menuPanel.activeSelf);
		Assert.False(menu.inforPanel.activeSelf);
		foreach (var (button, panel) in new[] { ("openStatusButton", menu.statusPanel), ("openGiftButton", menu.giftPanel), ("openOptionButton", menu.optionPanel),
			("openSNButton", menu.snPanel), ("openHelpButton", menu.helpPanel), ("openNewsButton", menu.newsPanel) })
		{
			Click(button);
			Assert.True(panel.activeSelf, button);
		}
		Assert.Equal(GlobalObjects.NewsURL, menu.newsPanel.GetComponent<WebviewPanelController>().webview.url);
		Click("openFansButton");
		// Engine.OpenedUrls records the links the game asked the system to open, so the fan page
		// button is checked without a browser.
		Assert.Contains("https://www.facebook.com/examplefanpage", Engine.OpenedUrls);
	}

	[Fact]
	public void MyStatusShowsLevelsAndAnswerRates()
	{
		// Sets 8 right out of 10 asked in answer category 1 for the status chart.
		LoginAsGuest(u => { u.Right[1] = 8; u.Total[1] = 10; });
		Click("openStatusButton");
		MyStatusPanelController status = Find<MyStatusPanelController>();
		Assert.Equal("玩家", status.nameLabel.text);
		Assert.Equal("1", status.lvLabel.text);
		Assert.Equal(GlobalObjects.GetPlayer().deckData.deckList[0][0].atk_now.ToString(), status.atkLabel.text);
		// The chart mesh has 7 vertices. The six corners are read at 1 plus the client index that
		// Common.AnswerRateMapingToClientIndex gives, so vertex 0 is never read as a corner.
		Vector3[] corners = status.hexagon.GetComponent<MeshFilter>().mesh.vertices;
		Assert.Equal(7, corners.Length);
		// Expected corner distances from the mesh origin, measured with Len and checked to one
		// decimal: 80 for category 0 and 10 for category 1.
		Assert.Equal(80f, Len(corners[1 + Common.AnswerRateMapingToClientIndex(0)]), 1);
		Assert.Equal(10f, Len(corners[1 + Common.AnswerRateMapingToClientIndex(1)]), 1);
		// The star is expected on category 0 and not on category 1.
		Assert.True(status.starsList[Common.AnswerRateMapingToClientIndex(0)].activeSelf);
		Assert.False(status.starsList[Common.AnswerRateMapingToClientIndex(1)].activeSelf);
	}

	[Fact]
	public void BackKeyClosesTheNewestPanelThenAsksToQuit()
	{
		LoginAsGuest();
		Click("openStatusButton");
		// Escape held for one frame closes only the newest panel, the status panel, and leaves the
		// menu open. The second Escape closes the menu and returns to the main option panel.
		Engine.HoldKey(KeyCode.Escape, 1);
		Assert.False(MenuButtonsController.instance.statusPanel.activeSelf);
		Assert.True(MenuButtonsController.instance.menuPanel.activeSelf);
		Engine.HoldKey(KeyCode.Escape, 1);
		Assert.False(MenuButtonsController.instance.menuPanel.activeSelf);
		Assert.True(MenuButtonsController.instance.mainOptionPanel.activeSelf);
		Click("Quests");
		RunUntil(() => Find<QuestsCore_New>() != null);
		// In the Quests scene with no panel open, Escape asks whether to quit instead of closing
		// anything.
		Engine.HoldKey(KeyCode.Escape, 1);
		Assert.Equal("是否要退出遊戲？", Dialog());
		Click("PositiveButton");
		RunUntil(() => Engine.QuitRequested);
	}

	[Fact]
	public void WorldMapOpensTheCitiesAndTheEvents()
	{
		// Nine stages are cleared, three per city for cities 1 to 3.
		LoginAsGuest(u => u.Cleared.UnionWith(new[] { 111, 112, 113, 121, 122, 123, 131, 132, 133 }));
		Click("Quests");
		RunUntil(() => Find<QuestsCore_New>() != null);
		QuestsCore_New map = Find<QuestsCore_New>();
		// The third city object starts active and is hidden once the map has read progress, so the
		// test waits for that before checking the others.
		RunUntil(() => !map.cities[2].activeSelf);
		Assert.True(map.cities[0].activeSelf && map.cities[1].activeSelf);
		// Ordered by city id, only the first two cities show their kanban.
		Assert.Equal(new[] { true, true, false }, UnityEngine.Object.FindObjectsOfType<CityItem>().OrderBy(c => c.id).Select(c => c.kanban.activeSelf));
		Click("eventBtn");
		RunUntil(() => Find<EventItem>() != null);
		// The event button selects city 2 before the event stage appears.
		Assert.Equal(2, GlobalObjects.nowCityId);
		Assert.Equal("週末活動", Find<EventItem>().GetStage().name);
	}

	/// <summary>
	/// Shared path from home to stage 11 of city 1. Stage21 must not exist while city 1 is open, so
	/// only that city's stages are listed.
	/// </summary>
	static void OpenStageOne()
	{
		Click("Quests");
		RunUntil(() => Find<CityButton>() != null);
		Click("City1");
		RunUntil(() => Find<CityControl>() != null);
		Assert.Null(GameObject.Find("Stage21"));
		Click("Stage11");
		// Thirty frames let the stage's mission list build before a mission is picked.
		Engine.Frames(30);
	}

	// Types into the helper search ("" changes nothing): the helpers whose names hold the text stay; the last is chosen.
	static void ChooseMissionAndHelper(string search = "")
	{
		Click("missionButton");
		Engine.Frames(30);
		Find<StagePanelController>().searchInput.value = search;
		// One frame lets the helper list apply the search text before a helper is clicked.
		Engine.Frame();
		Click(Find<HelperItemController>().name);
		Engine.Frames(30);
	}

	static void RunUntilDialog(string message) => RunUntil(() => Dialog().Contains(message));

	[Fact]
	public void CityStageMissionHelperDeckStartsTheBattle()
	{
		GameServer.User user = LoginAsGuest();
		OpenStageOne();
		// Searching "阿" leaves helpers whose names contain it. The server must then record bot-2
		// as the helper.
		ChooseMissionAndHelper("阿");
		Click("missionStartButton");
		RunUntil(() => Engine.LoadedLevel == "NewBattle");
		Assert.Equal(111, user.MissionId);
		Assert.Equal(Server.State.ByUuid("bot-2").Id, user.HelperId);
		// The account's MP after the start is read from the server's state, not from the screen.
		Assert.Equal(16, user.Mp);
		Assert.Equal(111, GlobalObjects.battleRelatedData.missionID);
	}

	[Fact]
	public void WithoutEnoughMpCrystalsRefillIt()
	{
		// Two MP is too few to start the mission, so starting leads to the refill dialog instead
		// of a battle.
		GameServer.User user = LoginAsGuest(u => u.Mp = 2);
		OpenStageOne();
		ChooseMissionAndHelper();
		Click("missionStartButton");
		RunUntilDialog("聖水補滿體力");
		// MissionId is still 0: the server never recorded a start.
		Assert.Equal(0, user.MissionId);
		// Here the negative button is the one that accepts the refill.
		Click("negativeButton");
		RunUntilDialog("體力已補滿！");
		Assert.Equal(20, GlobalObjects.GetPlayer().mp_now);
		// After the refill, MP is full at 20, crystals are at 10 and one purchase is counted.
		// Client and server are both checked.
		Assert.Equal((20, 10, 1), (user.Mp, user.Crystal, user.MpBuyCount));
		Assert.Equal((10, 1), (GlobalObjects.GetPlayer().crystal, GlobalObjects.GetPlayer().mpbuy_count));
	}

	[Fact]
	public void TournamentRefillCountsTheBuy()
	{
		LoginAsGuest(u => u.Mp = 2);
		Click("tournamentButton");
		RunUntil(() => Find<TournamentCore>() != null);
		// Sixty frames let the tournament screen settle before its button is clicked.
		Engine.Frames(60);
		Click("button_tournament");
		Click("PositiveButton");
		RunUntilDialog("聖水補滿體力");
		Click("negativeButton");
		RunUntilDialog("體力已補滿！");
		Assert.Equal((20, 10, 1), (GlobalObjects.GetPlayer().mp_now, GlobalObjects.GetPlayer().crystal, GlobalObjects.GetPlayer().mpbuy_count));
	}

	[Fact]
	public void RefillWithTooFewCrystalsOffersTheShop()
	{
		// Five crystals is fewer than the 10 the refill costs in the test above (20 down to 10).
		GameServer.User user = LoginAsGuest(u => { u.Mp = 2; u.Crystal = 5; });
		OpenStageOne();
		ChooseMissionAndHelper();
		Click("missionStartButton");
		RunUntilDialog("聖水補滿體力");
		Click("negativeButton");
		RunUntilDialog("是否要購買聖水");
		// Nothing is spent or given when the refill is refused for lack of crystals.
		Assert.Equal((2, 5), (user.Mp, user.Crystal));
		Click("PositiveButton");
		RunUntil(() => Find<ShopListController>() != null);
	}

	[Fact]
	public void SweepingAClearedMissionWithCrystalsShowsTheResult()
	{
		GameServer.User user = LoginAsGuest(u => u.Cleared.Add(111));
		OpenStageOne();
		// The crystal sweep button is picked by its mission's id, 111, instead of by object name,
		// then clicked directly.
		UnityEngine.Object.FindObjectsOfType<MissionItem>().First(m => m.GetMission().id == 111).missionCrystalButton.SendMessage("OnClick");
		RunUntilDialog("聖水可直接掃蕩");
		Click("PositiveButton");
		RunUntil(() => Engine.LoadedLevel == "BattleEnding");
		// Crystals go from the 20 a new account has (see the shop test) to 15, and MP to 16.
		Assert.Equal((15, 16), (user.Crystal, user.Mp));
		Assert.Equal(15, GlobalObjects.GetPlayer().crystal);
		Assert.Equal(("任務1-1-1", "新手村入口"), (GlobalObjects.missionCrystalData.missionName, GlobalObjects.missionCrystalData.stageName));
	}
}

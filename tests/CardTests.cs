// Card jobs in the Spirits scene: bag, pool, detail, deck, enhance, evolve, sell, unseal, collection.
using System.Linq;
using UnityEngine;

public class CardTests : GameTest
{
	/// <summary>
	/// Adds each listed card at level 1 to the server user during login, then runs the extra setup;
	/// with every tutorial flag complete, no tutorial opens. The assertions below show the account
	/// also holds card 1, its deck's leader, and 3000 coins.
	/// </summary>
	GameServer.User Open(Action<GameServer.User> more, params int[] cards)
	{
		GameServer.User user = LoginAsGuest(u => { foreach (int id in cards) Server.State.AddCard(u, id, 1); more?.Invoke(u); });
		NewbieFlagManager.CompleteAllFlag();
		Spirits();
		return user;
	}

	static void Spirits()
	{
		CommonObjectsController.LoadScene("Spirits");
		// The Spirits screen opens while the level is PreMain, so both are awaited, then five
		// frames more.
		RunUntil(() => Engine.LoadedLevel == "PreMain" && Find<SpiritsCore>() != null);
		Engine.Frames(5);
	}

	/// <summary>
	/// Picks the item by the id of its first card; First throws if no item shows that card.
	/// </summary>
	static SpiritItemController Item(int cardId) => UnityEngine.Object.FindObjectsOfType<SpiritItemController>().First(i => i.GetSpiritsData()[0].id == cardId);

	[Fact]
	public void DeckEditSavesTheDeckAsNumberPlusOne()
	{
		GameServer.User user = Open(null, 20, 21);
		Click("deckButton");
		DeckController deck = Find<SpiritsCore>().deckController;
		Tap(Item(20));
		Click("confirmButton");
		RunUntil(() => !deck.confirmButton.isEnabled);
		// Card 20 is saved after the leader, card 1, on the server and client alike.
		Assert.Equal(new[] { 1, 20 }, user.Decks[0].Select(p => user.Cards.First(c => c.PoolId == p).CardId));
		Assert.Equal(new[] { 1, 20 }, GlobalObjects.GetPlayer().deckData.deckList[0].Select(s => s.id));
		Assert.Equal("6/20", deck.deckCostLabel.text);
		// Back on the hub, the next tutorial (enhance) starts.
		NewbieFlagManager.SetFlagOff(NewbieFlagManager.FlagType.Enhance);
		NewbieFlagManager.SaveFlag();
		Click("backButton");
		RunUntil(() => Find<OwlDialogControl>()?.dialogLabel.text.Length > 0);
		Tap(Find<OwlDialogControl>().maskSprite);
		RunUntil(() => Find<SpiritSceneController>().newbieTips501.activeInHierarchy);
		// Each tip's button is live only while its tip shows.
		Assert.True(Find<SpiritSceneController>().newbieTips501Btn.activeInHierarchy);
		Assert.False(Find<MenuButtonsController>().newbieTips401Btn.activeInHierarchy);
	}

	[Fact]
	public void DeckOverTheLimitOrEmptyIsNotSaved()
	{
		GameServer.User user = Open(null, 25, 319);
		Click("deckButton");
		DeckController deck = Find<SpiritsCore>().deckController;
		Tap(Item(25));
		Tap(Item(319));
		// The total cost of 27 is over the limit of 20, so it shows in red and confirming is off.
		Assert.Equal("[FF0000]27[-]/20", deck.deckCostLabel.text);
		Assert.False(deck.confirmButton.isEnabled);
		Tap(deck.nextDeckButton);
		// Leaving the over-limit deck asks first; declining moves to deck 2 unsaved, leaving an
		// empty deck is refused too, and deck 1 on the server keeps its one card.
		Assert.StartsWith("隊伍空間不足", Dialog());
		Click("negativeButton");
		RunUntil(() => deck.deckNumLabel.text == "隊伍 2");
		Tap(deck.nextDeckButton);
		RunUntil(() => Dialog().StartsWith("隊伍不能沒人啊OAQ"));
		Assert.False(deck.confirmButton.isEnabled);
		Assert.Single(user.Decks[0]);
	}

	[Fact]
	public void EnhanceFeedsMaterialsForExpAndCoins()
	{
		GameServer.User user = Open(null, 20, 21);
		// Back to the hub while the town music still fades out: the town music plays on.
		Click("enhanceButton");
		Click("backButton");
		Engine.Frames(90);
		Assert.True(GameObject.Find("B008_inTown")?.GetComponent<AudioSource>().isPlaying);
		Click("enhanceButton");
		EnhanceController enh = Find<SpiritsCore>().enhanceController;
		Tap(Item(1));
		Tap(Item(20));
		Tap(Item(21));
		Assert.Equal("113", enh.gainExpLabel.text);
		Assert.Equal("66", enh.requireCoinLabel.text);
		Assert.Equal("[FFE9BC]1->4[-]", enh.lvLabel.text);
		Click("confirmButton");
		// 3000 coins less the 66 shown leave 2934.
		RunUntil(() => GlobalObjects.GetPlayer().coin == 2934);
		Assert.Equal(new[] { 1 }, user.Cards.Select(c => c.CardId));
		Assert.Equal((4, 113), (user.Cards[0].Lv, user.Cards[0].Exp));
		MySpirit card = GlobalObjects.GetPlayer().spiritsArray.Single();
		Assert.Equal((4, 113), (card.lv, card.exp));
		// The info panel fills in later, so the wait comes before its level and exp are read.
		RunUntil(() => enh.enhanceInfoController.hpAfter.text != "");
		Assert.Equal(("4", "113"), (enh.enhanceInfoController.lvLabel.text, enh.enhanceInfoController.expLabel.text));
	}

	[Fact]
	public void EnhanceNeedsACardBelowItsCapAndTheCoins()
	{
		// Card 20 comes at level 10, which the labels show as its cap, and coins drop to 10.
		Open(u => { Server.State.AddCard(u, 20, 10); u.Coin = 10; }, 21);
		Click("enhanceButton");
		EnhanceController enh = Find<SpiritsCore>().enhanceController;
		Tap(Item(20));
		Tap(Item(21));
		Assert.Equal("[FFE9BC]Max->Max[-]", enh.lvLabel.text);
		Assert.StartsWith("此精靈等級已滿", Dialog());
		Assert.False(enh.startEnhanceButton.isEnabled);
		// Tapping the main card takes it out; card 1 as main then needs 33 coins, more than the 10
		// held, so the cost is drawn with a gradient and starting stays off.
		Tap(enh.mainItemContainer.GetComponentInChildren<TeamMemberItemController>());
		Tap(Item(1));
		Assert.Equal("33", enh.requireCoinLabel.text);
		Assert.True(enh.requireCoinLabel.applyGradient);
		Assert.False(enh.startEnhanceButton.isEnabled);
	}

	[Fact]
	public void EvolveTurnsACappedCardIntoItsNextForm()
	{
		// Card 5 at level 10 evolves into card 6 for 1000 coins: 3000 less 1000 leaves 2000, and
		// card 6 starts at level 1.
		GameServer.User user = Open(u => Server.State.AddCard(u, 5, 10), 30);
		Click("evolveButton");
		EvolveController evo = Find<SpiritsCore>().evolveController;
		Tap(Item(5));
		Assert.Equal("1000", evo.requireCoinLabel.text);
		Click("confirmButton");
		RunUntil(() => evo.spiritInforPanelController.nameLabel.text == "雷鼠戰士");
		Assert.Equal(new[] { 1, 6 }, user.Cards.Select(c => c.CardId));
		Assert.Equal((2000, 1), (user.Coin, user.Cards[1].Lv));
		Assert.Equal(new[] { 1, 6 }, GlobalObjects.GetPlayer().spiritsArray.Select(c => c.id).OrderBy(i => i));
		Assert.Equal(2000, GlobalObjects.GetPlayer().coin);
	}

	[Fact]
	public void EvolveNeedsAnEvolvableCardAtMaxLevel()
	{
		GameServer.User user = Open(null, 5, 30, 20);
		Click("evolveButton");
		EvolveController evo = Find<SpiritsCore>().evolveController;
		Tap(Item(20));
		// Card 20 is not taken as the card to evolve: the main slot stays empty.
		Assert.Empty(evo.mainItemContainer.transform.Cast<Transform>());
		Tap(Item(5));
		// Card 5 at level 1 is taken as main, but starting is refused and the server keeps card 5.
		Tap(evo.startEvolveButton);
		Assert.StartsWith("若精靈等級還沒滿級", Dialog());
		Assert.Equal(5, user.Cards[1].CardId);
	}

	[Fact]
	public void SellTurnsCardsIntoCoins()
	{
		GameServer.User user = Open(u => Server.State.AddCard(u, 21, 1, true), 20);
		Tap(Find<SpiritsCore>().sellButton);
		SpiritSellController sell = Find<SpiritsCore>().spiritSellController;
		Tap(Item(20));
		Tap(Item(21));
		// Cards 20 and 21 sell for 150 together; 3000 plus 150 gives 3150, leaving only card 1.
		Assert.Equal("150", sell.getCoinLabel.text);
		Click("confirmButton");
		RunUntil(() => sell.nowCoinLabel.text == "3150");
		Assert.Equal((3150, 1), (user.Coin, user.Cards.Single().CardId));
		Assert.Equal(new[] { 1 }, GlobalObjects.GetPlayer().spiritsArray.Select(c => c.id));
	}

	[Fact]
	public void HubShowsTheBagAndCrystalsBuyMoreRoom()
	{
		GameServer.User user = Open(null, 20);
		SpiritsCore hub = Find<SpiritsCore>();
		// Card 1 and card 20 in a bag of 40; one purchase raises the limit by 5 and leaves 10
		// crystals.
		Assert.Equal("2/40", hub.labelPoolLimit.text);
		Click("increaseSpiritsLimitButton");
		Click("PositiveButton");
		RunUntil(() => Dialog() == "背包空間已經增大了！");
		Assert.Equal("2/45", hub.labelPoolLimit.text);
		Assert.Equal((10, 45), (user.Crystal, user.BagLimit));
		Assert.Equal((10, 45), (GlobalObjects.GetPlayer().crystal, GlobalObjects.GetPlayer().bag_limit));
	}

	/// <summary>
	/// Ordering by object name gives the ids a fixed order, not FindObjectsOfType's.
	/// </summary>
	static int[] Pool() => UnityEngine.Object.FindObjectsOfType<SpiritItemController>().OrderBy(i => i.name).Select(i => i.GetSpiritsData()[0].id).ToArray();

	[Fact]
	public void PoolSortIsKeptInPrefs()
	{
		Open(null, 25, 23);
		Click("deckButton");
		PoolController pool = Find<SpiritsCore>().deckController.poolController;
		Assert.Equal(("攻擊", 25), (pool.sortButtonLabel.text, Pool()[0]));
		// Choosing "02" and low-to-high sorts the pool as 1, 23, 25.
		Click("02");
		Tap(pool.lowToHighButton);
		Tap(pool.sortEscButton);
		Assert.Equal(new[] { 1, 23, 25 }, Pool());
		Assert.Equal("空間", pool.sortButtonLabel.text);
		// After reloading the scene the same sort label and order come back, so the choice is kept
		// in prefs.
		Spirits();
		Click("deckButton");
		Assert.Equal("空間", Find<SpiritsCore>().deckController.poolController.sortButtonLabel.text);
		Assert.Equal(new[] { 1, 23, 25 }, Pool());
		Assert.Equal("9", Item(23).inforLabel.text);
	}

	[Fact]
	public void DetailFavouritesACardAndLeadsToWhereItAppears()
	{
		// Deck 1 holds only card 20, so it is the leader whose press opens the info panel.
		GameServer.User user = Open(u => u.Decks[0] = new List<int> { Server.State.AddCard(u, 20, 1).PoolId });
		Click("deckButton");
		DeckController deck = Find<SpiritsCore>().deckController;
		SpiritInforPanelController info = deck.spiritInforPanelController;
		deck.leaderContainer.GetComponentInChildren<TeamMemberItemController>().gameObject.SendMessage("OnPress", true);
		RunUntil(() => info.nameLabel.text == "水史萊姆");
		Tap(info.favButton);
		// The wait ends on the button's sprite; server and client must then both mark card 20 as
		// favourite.
		RunUntil(() => info.favButton.GetComponent<UIButton>().normalSprite == "spirits_btn_51");
		Assert.True(user.Cards[1].Fav);
		Assert.True(GlobalObjects.GetPlayer().spiritsArray.Single(c => c.id == 20).is_fav);
		Tap(info.appearButton);
		RunUntil(() => Find<CardAppearItemController>() != null);
		CardAppearItemController row = UnityEngine.Object.FindObjectsOfType<CardAppearItemController>().Single(r => r.missionNameLabel.text == "任務1-1-1");
		Assert.Equal("[75FF3E]可進入[-]", row.statusLabel.text);
		// Tapping the row leaves the Spirits screen for city 1 of the quest map, with mission id
		// 0.
		Tap(row.buttonSprite);
		RunUntil(() => Find<CityControl>() != null);
		Assert.Equal((1, 0, "QuestsCity"), (GlobalObjects.nowCityId, GlobalObjects.nowMissionId, GlobalObjects.nowScene));
		Assert.Null(Find<SpiritsCore>());
	}

	[Fact]
	public void UnsealWithCrystals()
	{
		// Card 21 comes with AddCard's extra flag set; unsealing it, the second card after card 1,
		// clears Lock on the server and is_lock on the client and leaves 15 crystals.
		GameServer.User user = Open(u => Server.State.AddCard(u, 21, 1, true));
		Click("deckButton");
		Tap(Item(21));
		Tap(Find<SealUnLockUIController>().holyWaterSealButton);
		Click("PositiveButton");
		RunUntil(() => !GlobalObjects.GetPlayer().spiritsArray[1].is_lock);
		Assert.Equal((15, false), (user.Crystal, user.Cards[1].Lock));
		Assert.Equal(15, GlobalObjects.GetPlayer().crystal);
		RunUntil(() => Find<SpiritsCore>().deckController.poolController.spiritInforPanelController.nameLabel.text == "雷史萊姆");
	}

	[Fact]
	public void CollectionShowsOwnedOfAll()
	{
		Open(u => u.Cleared.UnionWith(new[] { 111, 112, 113, 121, 122, 123 }), 20, 21);
		SpiritsCore hub = Find<SpiritsCore>();
		Assert.True(hub.collectionButton.GetComponent<UIButton>().isEnabled);
		Tap(hub.collectionButton);
		RunUntil(() => hub.collectionController.numberLabel.text != "");
		// Cards 1, 20 and 21 make 3 owned, counted against every card in allCardData, with one
		// cell per card.
		Assert.Equal("3/" + GlobalObjects.allCardData.Count, hub.collectionController.numberLabel.text);
		RunUntil(() => hub.collectionController.topPanelController.activeSelf);
		CollectionItemController[] cells = UnityEngine.Object.FindObjectsOfType<CollectionItemController>();
		Assert.Equal(GlobalObjects.allCardData.Count, cells.Length);
	}
}

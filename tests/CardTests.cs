// Card jobs in the Spirits scene (J34-J42): bag, pool, detail, deck, enhance, evolve, sell, unseal, collection.
using System.Linq;
using UnityEngine;

public class CardTests : GameTest
{
	GameServer.User Open(params int[] cards)
	{
		GameServer.User user = LoginAsGuest(u => { foreach (int id in cards) Server.State.AddCard(u, id, 1); });
		NewbieFlagManager.CompleteAllFlag();
		CommonObjectsController.LoadScene("Spirits");
		RunUntil(() => Find<SpiritsCore>() != null);
		Engine.Frames(5);
		return user;
	}

	static void Dump(string file)
	{
		var sb = new System.Text.StringBuilder();
		void P(Transform t, int d) { if (!t.gameObject.activeInHierarchy) return; sb.AppendLine(new string(' ', d * 2) + t.name + " [" + string.Join(",", ((List<Component>)typeof(GameObject).GetField("components", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(t.gameObject)).Select(c => c.GetType().Name)) + "]" + string.Concat(((List<Component>)typeof(GameObject).GetField("components", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(t.gameObject)).OfType<UILabel>().Select(l => " \"" + l.text + "\""))); foreach (Transform c in t) P(c, d + 1); }
		foreach (Transform r in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null)) P(r, 0);
		File.WriteAllText("/tmp/cards/" + file + ".tree", sb.ToString());
		File.WriteAllText("/tmp/cards/" + file + ".log", Log.ToString());
	}

	static void Tap(Component c) { c.gameObject.SendMessage("OnClick"); Engine.Frame(); }

	static SpiritItemController Item(int cardId) => UnityEngine.Object.FindObjectsOfType<SpiritItemController>().First(i => i.GetSpiritsData()[0].id == cardId);

	[Fact]
	public void DeckEditSavesTheDeckAsNumberPlusOne()
	{
		GameServer.User user = Open(20, 21);
		Click("deckButton");
		DeckController deck = Find<SpiritsCore>().deckController;
		Tap(Item(20));
		Tap(deck.confirmButton);
		RunUntil(() => !deck.confirmButton.isEnabled);
		Assert.Equal(new[] { 1, 20 }, user.Decks[0].Select(p => user.Cards.First(c => c.PoolId == p).CardId));
		Assert.Equal(new[] { 1, 20 }, GlobalObjects.GetPlayer().deckData.deckList[0].Select(s => s.id));
		Assert.Equal("6/20", deck.deckCostLabel.text);
	}

	static string Dialog() => Find<DialogControl>()?.labelMessage.text ?? "";

	[Fact]
	public void DeckOverTheLimitOrEmptyIsNotSaved()
	{
		GameServer.User user = Open(25, 319);
		Click("deckButton");
		DeckController deck = Find<SpiritsCore>().deckController;
		Tap(Item(25));
		Tap(Item(319));
		Assert.Equal("[FF0000]27[-]/20", deck.deckCostLabel.text);
		Assert.False(deck.confirmButton.isEnabled);
		Tap(deck.nextDeckButton.transform);
		Assert.StartsWith("隊伍空間不足", Dialog());
		Click("negativeButton");
		RunUntil(() => deck.deckNumLabel.text == "隊伍 2");
		Tap(deck.nextDeckButton.transform);
		RunUntil(() => Dialog().StartsWith("隊伍不能沒人啊OAQ"));
		Assert.False(deck.confirmButton.isEnabled);
		Assert.Single(user.Decks[0]);
	}

	[Fact]
	public void EnhanceFeedsMaterialsForExpAndCoins()
	{
		GameServer.User user = Open(20, 21);
		Click("enhanceButton");
		EnhanceController enh = Find<SpiritsCore>().enhanceController;
		Tap(Item(1));
		Tap(Item(20));
		Tap(Item(21));
		Assert.Equal("113", enh.gainExpLabel.text);
		Assert.Equal("66", enh.requireCoinLabel.text);
		Assert.Equal("[FFE9BC]1->4[-]", enh.lvLabel.text);
		Tap(enh.startEnhanceButton);
		RunUntil(() => GlobalObjects.GetPlayer().coin == 2934);
		Assert.Equal(new[] { 1 }, user.Cards.Select(c => c.CardId));
		Assert.Equal((4, 113), (user.Cards[0].Lv, user.Cards[0].Exp));
		MySpirit card = GlobalObjects.GetPlayer().spiritsArray.Single();
		Assert.Equal((4, 113), (card.lv, card.exp));
		Engine.Frames(400);
		Dump("enh");
	}
}

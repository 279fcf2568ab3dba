// Stands in for the game server's card calls: card_list, deck_list, deck_edit, card_sell, card_enh,
// card_evo, card_fav, card_unlock, pool_buy, collection_list, invoke_list, invoke_get, first_invoke.
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		/// <summary>Summon pools: id, type (1 Friendship, 2 Crystal, 3 CrystalEvent), name, cards, promoted cards.</summary>
		static readonly (int id, int type, string name, int[] cards, int[] promote)[] Pools =
		{
			(1, 1, "友情召喚", new[] { 20, 21, 22, 30, 1, 5, 9 }, new[] { 1, 5, 9 }),
			(2, 2, "聖水召喚", new[] { 2, 6, 10, 23, 24, 154, 323, 319, 347, 469 }, new[] { 319, 347, 469 }),
			(3, 3, "炎龍降臨", new[] { 25, 23, 24, 319, 347, 469 }, new[] { 25 }),
		};

		JsonNode Api_card_list(Call c)
		{
			return new JsonObject { ["active_deck"] = c.User.ActiveDeck, ["deck_list"] = DeckList(c.User), ["card_list"] = CardList(c.User) };
		}

		JsonNode Api_deck_list(Call c)
		{
			return new JsonObject { ["deck"] = DeckList(c.User), ["active"] = c.User.ActiveDeck };
		}

		/// <summary>active = the 1-based deck number; deck = {"<number>":[pool ids]} or {}.</summary>
		JsonNode Api_deck_edit(Call c)
		{
			int number = c.I("active");
			if (number < 1 || number > c.User.Decks.Count)
				throw new ApiError(-92, "InvalidRequest");
			JsonArray ids = c.Json("deck")?[number.ToString()] as JsonArray;
			List<int> deck = ids == null ? new List<int>() : ids.Select(Int).ToList();
			deck.ForEach(p => State.PoolCard(c.User, p));
			c.User.Decks[number - 1] = deck;
			c.User.ActiveDeck = number - 1;
			return DeckList(c.User);
		}

		JsonNode Api_card_sell(Call c)
		{
			List<Card> cards = PoolCards(c, "ids");
			if (cards.Any(InDeck(c.User)))
				throw new ApiError(-92, "InvalidRequest");
			foreach (Card card in cards)
			{
				c.User.Coin += Data.CardInt(card.CardId, card.Lock ? "lock_price" : "price");
				c.User.Cards.Remove(card);
			}
			return new JsonObject { ["coin_now"] = c.User.Coin, ["card_list"] = CardList(c.User) };
		}

		/// <summary>The caller's cards whose pool ids the field lists (-221 if one is not theirs).</summary>
		List<Card> PoolCards(Call c, string key) { return c.Ints(key).Select(p => State.PoolCard(c.User, p)).ToList(); }

		static Func<Card, bool> InDeck(User u) { return card => u.Decks.Any(d => d.Contains(card.PoolId)); }

		/// <summary>Materials feed exp to the target; the coin cost is EnhanceController's (rank factor x lv x (deck_cost+30) per material).</summary>
		JsonNode Api_card_enh(Call c)
		{
			Card target = State.PoolCard(c.User, c.I("target_id"));
			List<Card> materials = PoolCards(c, "source_id");
			if (materials.Count == 0 || materials.Contains(target) || materials.Any(InDeck(c.User)))
				throw new ApiError(-92, "InvalidRequest");
			if (target.Lv >= Data.CardInt(target.CardId, "rank") * 10)
				throw new ApiError(-200, "UnknownCardError");
			double[] factor = { 1, 1, 1, 1.5, 2, 3, 8, 14, 16 };
			int cost = materials.Count * (int)Math.Ceiling(target.Lv * factor[Data.CardInt(target.CardId, "rank")] * (Data.CardInt(target.CardId, "deck_cost") + 30));
			if (c.User.Coin < cost)
				throw new ApiError(-12, "CoinNotEnough");
			int type = Data.CardInt(target.CardId, "type");
			foreach (Card m in materials)
			{
				int exp = Data.CardInt(m.CardId, "feed_exp") + Data.CardInt(m.CardId, "feed_exp_diff") * (m.Lv - 1);
				target.Exp += Data.CardInt(m.CardId, "type") == type ? (int)Math.Round(exp * 1.25, MidpointRounding.AwayFromZero) : exp;
				c.User.Cards.Remove(m);
			}
			target.Lv = Data.CardLevelOf(target.CardId, target.Exp);
			c.User.Coin -= cost;
			return new JsonObject { ["coin_now"] = c.User.Coin, ["card_list"] = CardList(c.User) };
		}

		/// <summary>A card at its level cap becomes evo_next (same pool id, level 1), using up its evo_material cards and evo_price coins.</summary>
		JsonNode Api_card_evo(Call c)
		{
			Card target = State.PoolCard(c.User, c.I("target_id"));
			List<Card> materials = PoolCards(c, "source_id");
			JsonObject entry = Data.Cards[target.CardId];
			int next = Int(entry["evo_next"]);
			List<int> need = entry["evo_material"].AsArray().Select(Int).OrderBy(i => i).ToList();
			if (next == 0 || !need.SequenceEqual(materials.Select(m => m.CardId).OrderBy(i => i)) || materials.Contains(target) || materials.Any(InDeck(c.User)))
				throw new ApiError(-210, "InvalidcardEvolution");
			if (target.Lv < Int(entry["rank"]) * 10)
				throw new ApiError(-211, "TargetCardNotAtMaxLevel");
			if (c.User.Coin < Int(entry["evo_price"]))
				throw new ApiError(-12, "CoinNotEnough");
			c.User.Coin -= Int(entry["evo_price"]);
			materials.ForEach(m => c.User.Cards.Remove(m));
			target.CardId = next;
			target.Lv = 1;
			target.Exp = 0;
			c.User.Collection.Add(next);
			return new JsonObject { ["coin_now"] = c.User.Coin, ["card_list"] = CardList(c.User), ["new_card"] = next };
		}

		JsonNode Api_card_fav(Call c)
		{
			List<Card> cards = PoolCards(c, "ids");
			cards.ForEach(card => card.Fav = c.I("fav") == 1);
			return Ints(cards.Select(card => card.PoolId));
		}

		/// <summary>Unseals a card: with crystal > 0 for its unlock_crystal, with crystal 0 once 3 friends helped.</summary>
		JsonNode Api_card_unlock(Call c)
		{
			Card card = State.PoolCard(c.User, c.I("id"));
			int price = Data.CardInt(card.CardId, "unlock_crystal");
			if (!card.Lock)
				throw new ApiError(-92, "InvalidRequest");
			if (c.I("crystal") > 0)
			{
				if (c.User.Crystal < price)
					throw new ApiError(-11, "CrystalNotEnough");
				c.User.Crystal -= price;
			}
			else if (card.UnlockFriends.Count < 3)
				throw new ApiError(-92, "InvalidRequest");
			card.Lock = false;
			return new JsonObject { ["crystal"] = c.User.Crystal, ["pool_id"] = card.PoolId };
		}

		/// <summary>10 crystals for 5 more bag slots (SpiritsCore's offer).</summary>
		JsonNode Api_pool_buy(Call c)
		{
			if (c.User.Crystal < 10)
				throw new ApiError(-11, "CrystalNotEnough");
			c.User.Crystal -= 10;
			c.User.BagLimit += 5;
			return new JsonObject { ["crystal"] = c.User.Crystal, ["pool_limit"] = c.User.BagLimit };
		}

		JsonNode Api_collection_list(Call c)
		{
			return Ints(c.User.Collection.OrderBy(i => i));
		}

		long WeekEnd { get { return (Now / 604800 + 1) * 604800; } }

		JsonNode Api_invoke_list(Call c)
		{
			return new JsonObject
			{
				["banner"] = new JsonObject { ["pic"] = "banner/invoke.png" }, ["friend_points"] = c.User.FriendPoint,
				["invoke"] = Arr(Pools, p => new JsonObject
				{
					["id"] = p.id, ["type"] = p.type, ["name"] = p.name, ["descr"] = "從 " + p.cards.Length + " 種精靈中召喚",
					["expire_time"] = p.type == 3 ? WeekEnd : 0, ["promote"] = Ints(p.promote)
				})
			};
		}

		/// <summary>Friendship draws cost 200 friend points (one free single draw a day), crystal draws 50 crystals.</summary>
		JsonNode Api_invoke_get(Call c)
		{
			var pool = Pools.FirstOrDefault(p => p.id == c.I("id"));
			int count = c.I("count") == 10 ? 10 : 1;
			if (pool.cards == null)
				throw new ApiError(-203, "InvalidInvoke");
			if (c.User.Cards.Count + count > c.User.BagLimit)
				throw new ApiError(-101, "UserCardPoolIsFull");
			if (pool.type == 1)
			{
				if (count == 1 && c.User.LastFreeDrawDay != Today)
					c.User.LastFreeDrawDay = Today;
				else if (c.User.FriendPoint < 200 * count)
					throw new ApiError(-201, "InsufficientFriendshipInvoke");
				else
					c.User.FriendPoint -= 200 * count;
			}
			else if (c.User.Crystal < 50 * count)
				throw new ApiError(-202, "InsufficientCrystalInvoke");
			else
				c.User.Crystal -= 50 * count;
			JsonArray cards = new JsonArray();
			for (int i = 0; i < count; i++)
			{
				int[] from = State.Random.Next(3) == 0 ? pool.promote : pool.cards;
				Card card = State.AddCard(c.User, from[State.Random.Next(from.Length)], 1);
				cards.Add(new JsonObject { ["id"] = card.CardId, ["lv"] = card.Lv, ["pool_id"] = card.PoolId });
			}
			return new JsonObject { ["cards"] = cards, ["friend_point"] = c.User.FriendPoint, ["crystal"] = c.User.Crystal };
		}

		/// <summary>The tutorial's summon: grants the 50 crystals of one crystal draw, once.</summary>
		JsonNode Api_first_invoke(Call c)
		{
			if (!c.User.FirstInvokeDone)
			{
				c.User.FirstInvokeDone = true;
				c.User.Crystal += 50;
			}
			return new JsonObject { ["crystal"] = c.User.Crystal };
		}
	}
}

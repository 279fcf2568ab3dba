// Stands in for the game server's reply writers: the JSON shapes the client's parsers read
// (card entry protocol.md §2.1, player, other player §2.3, question §2.5, battle §2.5, reward §2.4).
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		static JsonArray Arr<T>(IEnumerable<T> items, Func<T, JsonNode> f) { return new JsonArray(items.Select(f).ToArray()); }

		static JsonArray Ints(IEnumerable<int> items) { return Arr(items, i => (JsonNode)i); }

		static long Today { get { return Now / 86400; } }

		/// <summary>A card-list entry: the client looks the catalog up by "id" and then reads the player's values.</summary>
		static JsonObject CardJson(Card c)
		{
			return new JsonObject
			{
				["id"] = c.CardId, ["pool_id"] = c.PoolId, ["lv"] = c.Lv, ["exp"] = c.Exp, ["is_fav"] = c.Fav, ["is_lock"] = c.Lock,
				["created"] = c.Created, ["unlock_friends"] = Ints(c.UnlockFriends)
			};
		}

		static JsonArray CardList(User u) { return Arr(u.Cards, CardJson); }

		static JsonArray DeckList(User u) { return Arr(u.Decks, Ints); }

		JsonObject PlayerJson(User u)
		{
			return new JsonObject
			{
				["user_id"] = u.Id, ["name"] = u.Name, ["comment"] = u.Comment, ["lv"] = u.Lv, ["exp"] = u.Exp, ["coin"] = u.Coin,
				["crystal"] = u.Crystal, ["friend_point"] = u.FriendPoint, ["mp_now"] = u.Mp, ["mp_time"] = u.MpTime, ["mp_limit"] = u.MpLimit,
				["pool_limit"] = u.BagLimit, ["deck_limit"] = u.DeckLimit, ["active_deck"] = u.ActiveDeck, ["tour_now"] = Data.TourOf(u.Bp),
				["bp_now"] = u.Bp - Data.Bp[Data.TourOf(u.Bp) - 1], ["invite_code"] = u.InviteCode, ["daily_count"] = u.DailyCount,
				["free_draw"] = u.LastFreeDrawDay != Today, ["mpbuy_count"] = MpBuyCount(u),
				["follower_count"] = State.Users.Values.Count(o => o.Following.Contains(u.Id)), ["following_count"] = u.Following.Count,
				["answerRateList"] = AnswerRates(u)
			};
		}

		static JsonObject AnswerRates(User u)
		{
			JsonObject o = new JsonObject();
			for (int cat = 1; cat <= 6; cat++)
				o[cat.ToString()] = new JsonObject { ["r"] = u.Right[cat], ["t"] = u.Total[cat] };
			return o;
		}

		static Card Leader(User u)
		{
			List<int> deck = u.Decks[u.ActiveDeck];
			return u.Cards.Find(c => deck.Count > 0 && c.PoolId == deck[0]) ?? u.Cards.FirstOrDefault();
		}

		/// <summary>Another player as a friend, helper or search hit (OtherPlayer keys; answer_rate is a string holding JSON).</summary>
		JsonObject OtherJson(User o, User me)
		{
			Card leader = Leader(o);
			bool following = me != null && me.Following.Contains(o.Id), follower = me != null && o.Following.Contains(me.Id);
			return new JsonObject
			{
				["user_id"] = o.Id, ["name"] = o.Name, ["lv"] = o.Lv, ["comment"] = o.Comment, ["fb_id"] = o.FbId ?? "0",
				["captain_card"] = leader?.CardId ?? 1, ["captain_card_lv"] = leader?.Lv ?? 1, ["help_count"] = me != null ? HelpCount(me, o.Id) : 0,
				["isFollowing"] = following, ["isFollower"] = follower, ["isMutual"] = following && follower,
				["answer_rate"] = AnswerRates(o).ToJsonString()
			};
		}

		static int MpBuyCount(User u) { return u.MpBuyDay == Today ? u.MpBuyCount : 0; }

		/// <summary>How many missions the player has started with this helper today.</summary>
		static int HelpCount(User u, int helper) { return u.Helped.TryGetValue(helper, out var h) && h.day == Today ? h.count : 0; }

		/// <summary>The deck as catalog ids and levels (mission and tournament data).</summary>
		static JsonArray DeckCards(User u, int deckNumber)
		{
			List<int> deck = deckNumber >= 1 && deckNumber <= u.Decks.Count ? u.Decks[deckNumber - 1] : u.Decks[u.ActiveDeck];
			return Arr(deck.Select(p => u.Cards.Find(c => c.PoolId == p)).Where(c => c != null), c => new JsonObject { ["card_id"] = c.CardId, ["lv"] = c.Lv });
		}

		JsonArray Questions(int count)
		{
			return Arr(Data.Questions.Where(q => q["order"] == null).OrderBy(_ => State.Random.Next()).Take(count), QuestionJson);
		}

		static JsonObject QuestionJson(JsonObject q)
		{
			return new JsonObject { ["id"] = q["id"].DeepClone(), ["cat"] = q["cat"].DeepClone(), ["q"] = q["q"].DeepClone(), ["a"] = q["a"].DeepClone(), ["percent"] = q["percent"].DeepClone() };
		}

		static JsonObject Enemy(int cardId, int lv) { return new JsonObject { ["card_id"] = cardId, ["lv"] = lv }; }

		/// <summary>The user block of mission_end, mission_crystal and tour_end (exp_now holds the TOTAL exp).</summary>
		static JsonObject UserBlock(User u)
		{
			return new JsonObject
			{
				["lv_now"] = u.Lv, ["exp_now"] = u.Exp, ["mp_now"] = u.Mp, ["mp_time"] = u.MpTime, ["mp_limit"] = u.MpLimit, ["deck_limit"] = u.DeckLimit
			};
		}
	}
}

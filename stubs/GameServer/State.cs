// Stands in for the game server's database: the master data it serves and the small state per player
// that every call reads and changes. Public so that tests can read it and set it up.
using System.Text.Json.Nodes;

namespace GameServer
{
	/// <summary>The master data files in data/ (the same files the client downloads), read once.</summary>
	public class Catalog
	{
		public string Dir;
		public Dictionary<int, JsonObject> Cards = new Dictionary<int, JsonObject>();
		public List<JsonObject> Stages = new List<JsonObject>();
		/// <summary>Missions in play order (city, stage, mission); event stages' missions are not in it, nor those of
		/// the order-0 stage, the tutorial's (NewbieMissionCore's mission 1), which is not on the map.</summary>
		public List<JsonObject> Missions = new List<JsonObject>();
		public List<JsonObject> EventStages = new List<JsonObject>();
		public List<int> Exp, SpiritExp, Bp;
		public List<JsonObject> Questions;

		public Catalog(string dir)
		{
			Dir = dir;
			foreach (JsonNode c in Load("cardall.json").AsArray())
				Cards[Server.Int(c["card_id"])] = c.AsObject();
			foreach (JsonNode city in Load("stageall.json").AsArray())
				foreach (JsonNode st in city["stages"].AsArray().OrderBy(s => Server.Int(s["order"])))
				{
					Stages.Add(st.AsObject());
					if (st["IsEvent"] != null && st["IsEvent"].GetValue<bool>())
						EventStages.Add(st.AsObject());
					else if (Server.Int(st["order"]) > 0)
						Missions.AddRange(st["missions"].AsArray().OrderBy(m => Server.Int(m["order"])).Select(m => m.AsObject()));
				}
			JsonNode update = Load("update.json");
			Exp = update["exp"].AsArray().Select(Server.Int).ToList();
			SpiritExp = update["spirit_exp"].AsArray().Select(Server.Int).ToList();
			Bp = update["bp"].AsArray().Select(Server.Int).ToList();
			Questions = Load("questions.json").AsArray().Select(q => q.AsObject()).ToList();
		}

		JsonNode Load(string file) { return JsonNode.Parse(File.ReadAllText(Path.Combine(Dir, file))); }

		public JsonObject Mission(int id)
		{
			return Stages.SelectMany(s => s["missions"].AsArray()).FirstOrDefault(m => Server.Int(m["id"]) == id)?.AsObject();
		}

		public JsonObject Stage(int id) { return Stages.FirstOrDefault(s => Server.Int(s["id"]) == id); }

		public int CardInt(int cardId, string key) { return Server.Int(Cards[cardId][key]); }

		/// <summary>Player level for a total exp: level L spans [Exp[L-1], Exp[L]) (GlobalObjects.GetLvUpExp).</summary>
		public int LevelOf(int totalExp)
		{
			int lv = 1;
			while (lv < Exp.Count - 1 && totalExp >= Exp[lv]) lv++;
			return lv;
		}

		/// <summary>Card level for a total card exp, capped at rank*10 (EnhanceInfoController).</summary>
		public int CardLevelOf(int cardId, int exp)
		{
			int lv = 1, cap = CardInt(cardId, "rank") * 10;
			while (lv < cap && lv < SpiritExp.Count && exp >= SpiritExp[lv]) lv++;
			return lv;
		}

		public int TourOf(int totalBp)
		{
			int t = 1;
			while (t < Bp.Count - 1 && totalBp >= Bp[t]) t++;
			return t;
		}
	}

	public class Card
	{
		public int PoolId, CardId, Lv = 1, Exp;
		public bool Fav, Lock;
		public long Created;
		public List<int> UnlockFriends = new List<int>();
	}

	/// <summary>Gift types as Gift.Type: 1 Card, 2 Crystal, 3 Coin, 4 FriendPoint, 5 MPFull, 6 UnlockSpirit.</summary>
	public class Gift
	{
		public int Id, Type, Value;
		public string Descr;
		public long Created;
	}

	/// <summary>A friend request. Type: 1 ask for MP, 2 Facebook invite, 3 ask for help unsealing (Value "pool_card").</summary>
	public class FriendRequest
	{
		public int Id, From, To, Type;
		public string Value = "";
		public bool Granted;
		public long Created, GrantTime;
	}

	public class Message
	{
		public int From, To;
		public string Text;
	}

	public class TourRecord
	{
		public int Id, Rank, Point;
		public string Name;
		public long Time;
	}

	/// <summary>A serial code: gives Gift (type, value) until Expires; Event names a once-per-account campaign.</summary>
	public class Serial
	{
		public string Code, Event;
		public int GiftType, GiftValue;
		public long Expires;
		public int UsedBy;
		public long UsedAt;
	}

	public class User
	{
		public int Id;
		public string Uuid, Name, Comment = "", InviteCode, FbToken, FbId, SessionKey;
		public bool Banned;
		public int Lv = 1, Exp, Coin = 3000, Crystal = 20, FriendPoint = 400;
		public int Mp = 20, MpLimit = 20, BagLimit = 40, DeckLimit = 20, ActiveDeck, Bp, MpBuyCount, DailyCount = -1;
		public long MpTime, LastLoginDay, LastFreeDrawDay, MpBuyDay;
		public int Streak, TourPoints;
		public bool FirstInvokeDone;
		public string PushToken;
		public HashSet<int> ShopOnce = new HashSet<int>();
		public List<Card> Cards = new List<Card>();
		/// <summary>Up to 5 decks of pool ids; ActiveDeck is 0-based.</summary>
		public List<List<int>> Decks = Enumerable.Range(0, 5).Select(_ => new List<int>()).ToList();
		public List<Gift> Gifts = new List<Gift>();
		public List<int> Following = new List<int>();
		public HashSet<int> Cleared = new HashSet<int>();
		public HashSet<int> Collection = new HashSet<int>();
		public HashSet<string> SerialEvents = new HashSet<string>();
		public List<TourRecord> TourHistory = new List<TourRecord>();
		/// <summary>Answers right / total by question category 1..6.</summary>
		public int[] Right = new int[7], Total = new int[7];
		/// <summary>The battle in progress: mission id (0 none, -1 the tournament), helper, and its drops as
		/// [battle pos, type (1 card, 2 coins), value].</summary>
		public int MissionId, HelperId;
		public bool InTour { get { return MissionId == -1; } }
		public List<int[]> Drops = new List<int[]>();
		/// <summary>The missions started with each helper (by user id): the day and how many that day.</summary>
		public Dictionary<int, (long day, int count)> Helped = new Dictionary<int, (long day, int count)>();
		/// <summary>Per rival of the tournament in progress: user id, answers and their total time.</summary>
		public Dictionary<int, (int turns, float time)> TourRivals = new Dictionary<int, (int turns, float time)>();
	}

	public class State
	{
		public Dictionary<int, User> Users = new Dictionary<int, User>();
		public List<FriendRequest> Requests = new List<FriendRequest>();
		public List<Message> Messages = new List<Message>();
		public Dictionary<string, Serial> Serials = new Dictionary<string, Serial>();
		/// <summary>Purchase tokens already credited by shop_buy.</summary>
		public HashSet<string> PurchaseTokens = new HashSet<string>();
		/// <summary>problem_report and feedback forms as received.</summary>
		public List<Dictionary<string, string>> Reports = new List<Dictionary<string, string>>();
		/// <summary>Mixpanel events (api.mixpanel.com/track/), decoded from their base64 "data".</summary>
		public List<JsonNode> MixpanelEvents = new List<JsonNode>();
		public int FollowingLimit = 50;
		public int NextUserId = 1001, NextPoolId = 1, NextGiftId = 1, NextRequestId = 1;
		public Random Random = new Random(1);
		readonly Catalog data;

		/// <summary>Starts with three other players (helpers, friends, rivals) and a few serial codes.</summary>
		public State(Catalog data)
		{
			this.data = data;
			string[] names = { "小明", "阿花", "大雄" };
			for (int i = 0; i < names.Length; i++)
			{
				User bot = NewUser("bot-" + (i + 1), names[i], new[] { 2, 6, 10 }[i]);
				bot.Exp = data.Exp[Math.Min(3 + i * 2, data.Exp.Count - 1)];
				bot.Lv = data.LevelOf(bot.Exp);
				bot.Comment = "一起冒險吧！";
				// Facebook stand-in accounts 2 to 4, friends of the others.
				bot.FbId = "10000000000000" + (i + 2);
			}
			long day = 86400;
			AddSerial("WELCOME2015", 2, 50, Server.Now + 365 * day, null);
			AddSerial("FREECOIN", 3, 5000, Server.Now + 365 * day, "coin-event");
			AddSerial("FREECOIN2", 3, 5000, Server.Now + 365 * day, "coin-event");
			AddSerial("OLDCODE", 2, 10, Server.Now - 30 * day, null);
			AddSerial("USEDCODE", 2, 10, Server.Now + 365 * day, null).UsedBy = 1;
		}

		public Serial AddSerial(string code, int giftType, int giftValue, long expires, string evt)
		{
			Serial s = new Serial { Code = code, GiftType = giftType, GiftValue = giftValue, Expires = expires, Event = evt, UsedAt = Server.Now - 3600 };
			Serials[code] = s;
			return s;
		}

		/// <summary>A new account holding its first card, which is also its first deck.</summary>
		public User NewUser(string uuid, string name, int firstCardId)
		{
			User u = new User { Id = NextUserId++, Uuid = uuid, Name = name, MpTime = Server.Now };
			u.InviteCode = (100000000 + u.Id * 7919 % 900000000).ToString();
			Users[u.Id] = u;
			Card c = AddCard(u, firstCardId, 1);
			u.Decks[0].Add(c.PoolId);
			return u;
		}

		public Card AddCard(User u, int cardId, int lv, bool locked = false)
		{
			Card c = new Card { PoolId = NextPoolId++, CardId = cardId, Lv = lv, Exp = lv > 1 ? data.SpiritExp[lv - 1] : 0, Lock = locked, Created = Server.Now };
			u.Cards.Add(c);
			u.Collection.Add(cardId);
			return c;
		}

		public Gift AddGift(User u, int type, int value, string descr)
		{
			Gift g = new Gift { Id = NextGiftId++, Type = type, Value = value, Descr = descr, Created = Server.Now };
			u.Gifts.Add(g);
			return g;
		}

		public User ByUuid(string uuid) { return Users.Values.FirstOrDefault(u => u.Uuid == uuid); }

		/// <summary>MP comes back one point every 300 s up to the limit; MpTime is the last tick.</summary>
		public void RegenMp(User u)
		{
			long now = Server.Now;
			if (u.Mp >= u.MpLimit) { u.MpTime = now; return; }
			long ticks = (now - u.MpTime) / 300;
			u.Mp = (int)Math.Min(u.MpLimit, u.Mp + ticks);
			u.MpTime = u.Mp >= u.MpLimit ? now : u.MpTime + ticks * 300;
		}

		/// <summary>Adds player exp; on a level up the limits grow and MP is refilled.</summary>
		public void AddExp(User u, int exp)
		{
			u.Exp += exp;
			int lv = data.LevelOf(u.Exp);
			if (lv > u.Lv)
			{
				u.Lv = lv;
				u.MpLimit = 19 + lv;
				u.DeckLimit = 18 + 2 * lv;
				u.Mp = Math.Max(u.Mp, u.MpLimit);
			}
		}

		public Card PoolCard(User u, int poolId)
		{
			Card c = u.Cards.Find(x => x.PoolId == poolId);
			if (c == null)
				throw new ApiError(-221, "NoSuchCardInUserPool");
			return c;
		}
	}
}

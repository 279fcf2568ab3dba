// Stands in for the game server's quest and tournament calls: stage_list, mission_start, question_more,
// cont_buy, mission_end, mission_crystal, mp_buy, tour_list, tour_start, tour_end, tour_history.
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		const int TourId = 1, TourMpCost = 5, TourRivals = 4;
		const string TourName = "每週擂台";

		/// <summary>Missions open to the player: each in play order up to the first one not cleared, plus the event stages' missions.</summary>
		List<JsonObject> OpenMissions(User u)
		{
			List<JsonObject> open = new List<JsonObject>();
			foreach (JsonObject m in Data.Missions)
			{
				open.Add(m);
				if (!u.Cleared.Contains(Int(m["id"])))
					break;
			}
			open.AddRange(Data.EventStages.SelectMany(s => s["missions"].AsArray()).Select(m => m.AsObject()));
			return open;
		}

		JsonNode Api_stage_list(Call c)
		{
			return new JsonObject
			{
				["mission_list"] = Arr(OpenMissions(c.User), m => new JsonObject { ["id"] = Int(m["id"]), ["is_clear"] = c.User.Cleared.Contains(Int(m["id"])) }),
				["event_list"] = Arr(Data.EventStages, s =>
				{
					JsonObject e = s.DeepClone().AsObject();
					foreach (JsonNode m in e["missions"].AsArray())
					{
						m["isClear"] = c.User.Cleared.Contains(Int(m["id"]));
						m["isEnable"] = Int(m["order"]) == 1 || e["missions"].AsArray().Any(p => Int(p["order"]) == Int(m["order"]) - 1 && c.User.Cleared.Contains(Int(p["id"])));
					}
					return e;
				}),
				["helper_list"] = Arr(State.Users.Values.Where(o => o != c.User && !c.User.Following.Contains(o.Id) && (c.User.FbId == null || o.FbId == null)).Take(10), o => OtherJson(o, c.User))
			};
		}

		/// <summary>The battles of a mission or tournament: weak enemies of the city's kind, a boss last (pos 99),
		/// an ordering round (pos 3) when asked for; the drops (missions only) go to u.Drops. In a regular battle the
		/// client reads a drop's value as the slot of the enemy that drops its own card (NewBattleEnemyItem.ShowUp), so
		/// it drops cards only; in an ordering round as the chest's coins or card (OrderQController.ChestInstantiate).</summary>
		JsonArray Battles(User u, int city, int lv, bool ordering, bool drops = true)
		{
			int weak = 19 + city, boss = 22 + city;
			u.Drops = !drops ? new List<int[]>() : new List<int[]> { new[] { 1, 1, weak }, new[] { 2, 1, weak }, new[] { 99, 1, boss } };
			if (ordering)
				u.Drops.Add(new[] { 3, 2, 100 * lv });
			JsonArray battles = new JsonArray
			{
				new JsonObject { ["pos"] = 1, ["type"] = 1, ["enemy"] = new JsonArray(Enemy(weak, lv)) },
				new JsonObject { ["pos"] = 2, ["type"] = 1, ["enemy"] = new JsonArray(Enemy(weak, lv), Enemy(weak, lv)) }
			};
			if (ordering)
			{
				JsonObject q = QuestionJson(Data.Questions.Where(x => x["order"] != null).OrderBy(_ => State.Random.Next()).First());
				battles.Add(new JsonObject { ["pos"] = 3, ["type"] = 2, ["question"] = q, ["enemy"] = new JsonArray() });
			}
			battles.Add(new JsonObject { ["pos"] = 99, ["type"] = 1, ["enemy"] = new JsonArray(Enemy(boss, lv + 1), Enemy(weak, lv)) });
			foreach (int[] d in u.Drops)
			{
				JsonNode b = battles.First(x => Int(x["pos"]) == d[0]);
				List<int> slots = b["enemy"].AsArray().Select(e => Int(e["card_id"])).ToList();
				b["drop"] = new JsonObject { ["type"] = d[1], ["value"] = Int(b["type"]) == 1 && d[1] == 1 ? slots.IndexOf(d[2]) : d[2] };
			}
			return battles;
		}

		/// <summary>Checks the bag, MP and (for missions) the tournament rank, then takes the MP.</summary>
		void Enter(User u, int mpCost, int rankLimit)
		{
			if (u.Cards.Count >= u.BagLimit)
				throw new ApiError(-101, "UserCardPoolIsFull");
			if (Data.TourOf(u.Bp) < rankLimit)
				throw new ApiError(-112, "UserRankNotEnough");
			if (u.Mp < mpCost)
				throw new ApiError(-111, "UserMPNotEnough");
			u.Mp -= mpCost;
		}

		JsonNode Api_mission_start(Call c)
		{
			User u = c.User;
			JsonObject m = OpenMissions(u).FirstOrDefault(x => Int(x["id"]) == c.I("id"));
			if (m == null)
				throw new ApiError(-93, "InvalidMission");
			Enter(u, Int(m["mp_cost"]), Int(m["rank_limit"]));
			u.MissionId = Int(m["id"]);
			u.HelperId = State.Users.ContainsKey(c.I("helper")) ? c.I("helper") : 0;
			if (u.HelperId != 0)
				u.Helped[u.HelperId] = (Today, HelpCount(u, u.HelperId) + 1);
			int lv = Int(Data.Stage(Int(m["stage"]))["order"]) + Int(m["order"]) - 1;
			return new JsonObject
			{
				["setting"] = new JsonObject { ["scene"] = 1 }, ["deck"] = DeckCards(u, c.I("deck")),
				["battle"] = Battles(u, Int(m["city"]), lv, Int(m["order"]) == 3), ["question"] = Questions(20), ["is_newbie_mission"] = false
			};
		}

		JsonNode Api_question_more(Call c)
		{
			return new JsonObject { ["question"] = Questions(10) };
		}

		/// <summary>A revive costs 10 crystals; the tutorial (no account yet) has none to pay with.</summary>
		JsonNode Api_cont_buy(Call c)
		{
			if (c.User == null)
				return new JsonObject { ["crystal"] = 0 };
			if (c.User.Crystal < 10)
				throw new ApiError(-11, "CrystalNotEnough");
			c.User.Crystal -= 10;
			return new JsonObject { ["crystal"] = c.User.Crystal };
		}

		/// <summary>Counts the log's answers into the player's answer rates; returns (right, total).</summary>
		static (int right, int total) CountAnswers(User u, JsonNode log)
		{
			int right = 0, total = 0;
			foreach (JsonNode q in log?["question"] as JsonArray ?? new JsonArray())
			{
				int cat = Int(q["cat"]), a = Int(q["a"]);
				if (Int(q["id"]) == 0)
					continue;
				total++;
				right += a == 1 ? 1 : 0;
				if (u != null && cat >= 1 && cat <= 6)
				{
					u.Total[cat]++;
					u.Right[cat] += a == 1 ? 1 : 0;
				}
			}
			foreach (JsonNode q in log?["question_seq"] as JsonArray ?? new JsonArray())
			{
				total++;
				right += (q["a"] as JsonArray ?? new JsonArray()).Select(Int).SequenceEqual(new[] { 1, 2, 3, 4 }) ? 1 : 0;
			}
			return (right, total);
		}

		/// <summary>Gives the reward of a mission: when complete, coins, exp, the drops of the battles reached (a card
		/// to the bag, or as a gift when the bag is full) and the clear flag; giving up loses them all (RetireButtonController's dialog).</summary>
		JsonObject Reward(User u, JsonObject m, ICollection<int> reached, bool complete, int rank)
		{
			int cost = Int(m["mp_cost"]), coin = complete ? 30 * cost : 0, exp = complete ? 10 * cost : 0;
			JsonArray drop = new JsonArray();
			foreach (int[] d in u.Drops.Where(d => complete && reached.Contains(d[0])))
			{
				if (d[1] == 2)
					coin += d[2];
				else if (u.Cards.Count < u.BagLimit)
				{
					State.AddCard(u, d[2], 1, Data.CardInt(d[2], "rank") >= 3);
					drop.Add(d[2]);
				}
				else
					State.AddGift(u, 1, d[2], "背包已滿時獲得的精靈");
			}
			u.Coin += coin;
			State.AddExp(u, exp);
			if (complete)
				u.Cleared.Add(Int(m["id"]));
			u.MissionId = 0;
			u.Drops.Clear();
			return new JsonObject { ["rank"] = rank, ["coin"] = coin, ["exp"] = exp, ["drop"] = drop, ["gift"] = u.Gifts.Count };
		}

		/// <summary>Applies the battle log (protocol.md §2.6): a final {"pos":100} means the mission was won.</summary>
		JsonNode Api_mission_end(Call c)
		{
			User u = c.User;
			JsonNode log = c.Json("log");
			if (u != null && u.MissionId <= 0)
				throw new ApiError(-110, "YouAreNotInAnyMission");
			var (right, total) = CountAnswers(u, log);
			int rank = total == 0 ? 1 : right * 10 >= total * 8 ? 3 : right * 2 >= total ? 2 : 1;
			// The tutorial's battle: no account yet, so nothing to give and a new player's values.
			if (u == null)
				return new JsonObject
				{
					["reward"] = new JsonObject { ["rank"] = rank, ["coin"] = 0, ["exp"] = 0, ["drop"] = new JsonArray() }, ["user"] = UserBlock(new User { MpTime = Now })
				};
			// An ordering round's chest (pos 3) counts only when it was opened (drop 1).
			HashSet<int> reached = new HashSet<int>((log?["battle"] as JsonArray ?? new JsonArray()).Where(b => Int(b["pos"]) != 3 || Int(b["drop"]) == 1).Select(b => Int(b["pos"])));
			JsonObject reward = Reward(u, Data.Mission(u.MissionId), reached, reached.Contains(100), rank);
			return new JsonObject { ["reward"] = reward, ["user"] = UserBlock(u) };
		}

		/// <summary>Sweeps a cleared mission for its direct_pass_crystal: all drops, no battle.</summary>
		JsonNode Api_mission_crystal(Call c)
		{
			User u = c.User;
			JsonObject m = Data.Mission(c.I("id"));
			if (m == null || !u.Cleared.Contains(Int(m["id"])) || Int(m["direct_pass_crystal"]) <= 0)
				throw new ApiError(-93, "InvalidMission");
			if (u.Crystal < Int(m["direct_pass_crystal"]))
				throw new ApiError(-11, "CrystalNotEnough");
			Enter(u, Int(m["mp_cost"]), 0);
			u.Crystal -= Int(m["direct_pass_crystal"]);
			Battles(u, Int(m["city"]), 1, false);
			JsonObject reward = Reward(u, m, u.Drops.Select(d => d[0]).ToList(), true, 3);
			return new JsonObject { ["reward"] = reward, ["user"] = UserBlock(u) };
		}

		/// <summary>Refills MP for crystals: 10 for the first three buys of the day, then (count-1)*10 (StagePanelController).</summary>
		JsonNode Api_mp_buy(Call c)
		{
			User u = c.User;
			int count = MpBuyCount(u), price = count > 2 ? (count - 1) * 10 : 10;
			if (u.Crystal < price)
				throw new ApiError(-11, "CrystalNotEnough");
			u.Crystal -= price;
			u.MpBuyDay = Today;
			u.MpBuyCount = count + 1;
			u.Mp = Math.Max(u.Mp, u.MpLimit);
			return new JsonObject { ["crystal"] = u.Crystal, ["mp_now"] = u.Mp, ["mpbuy_count"] = u.MpBuyCount };
		}

		int TourRank(User u) { return 1 + State.Users.Values.Count(o => o.TourPoints > u.TourPoints); }

		/// <summary>"reward" lists the coins tour_end gives ranks 1 to 3.</summary>
		JsonNode Api_tour_list(Call c)
		{
			int rivals = Math.Min(TourRivals, State.Users.Count - 1);
			return new JsonObject
			{
				["tour_id"] = TourId, ["mp_cost"] = TourMpCost, ["reward"] = Ints(new[] { 1, 2, 3 }.Select(r => 100 * (rivals + 2 - r))), ["banner"] = "banner/tour_" + TourId + ".png",
				["rule_url"] = "http://" + c.Host + "/rules/", ["special_name"] = TourName, ["special_end_time"] = WeekEnd,
				["special_rank_now"] = TourRank(c.User), ["special_pt_now"] = c.User.TourPoints
			};
		}

		/// <summary>A tournament: three battles against up to four other players, whose answers are made up here (3 to 7 a
		/// battle).</summary>
		JsonNode Api_tour_start(Call c)
		{
			User u = c.User;
			if (c.I("id") != TourId)
				throw new ApiError(-94, "InvalidTourament");
			Enter(u, TourMpCost, 0);
			u.MissionId = -1;
			JsonArray battles = Battles(u, 2, Data.TourOf(u.Bp) + 1, false, false);
			u.TourRivals.Clear();
			JsonArray rivals = new JsonArray();
			foreach (User o in State.Users.Values.Where(o => o != u).OrderBy(_ => State.Random.Next()).Take(TourRivals))
			{
				JsonArray ans = new JsonArray();
				float time = 0;
				for (int b = 0; b < battles.Count; b++)
				{
					JsonArray round = new JsonArray();
					for (int q = 0, n = State.Random.Next(3, 8); q < n; q++)
					{
						double t = Math.Round(2 + State.Random.NextDouble() * 6, 1);
						time += (float)t;
						round.Add(new JsonArray(State.Random.Next(10) < 6 ? 1 : 0, t));
					}
					ans.Add(round);
				}
				u.TourRivals[o.Id] = (ans.Sum(r => r.AsArray().Count), time);
				Card leader = Leader(o);
				rivals.Add(new JsonObject
				{
					["id"] = o.Id, ["fb_id"] = o.FbId ?? "0", ["captain"] = leader?.CardId ?? 1, ["name"] = o.Name, ["lv"] = o.Lv, ["comment"] = o.Comment,
					["ans"] = ans, ["prev_rank"] = TourRank(o)
				});
			}
			return new JsonObject
			{
				["setting"] = new JsonObject { ["scene"] = 1 }, ["deck"] = DeckCards(u, c.I("deck")), ["battle"] = battles,
				["competitor"] = rivals, ["question"] = Questions(20)
			};
		}

		/// <summary>Ranks the player among the rivals as TournamentRankingCore does: fewest answers, then least time; BP
		/// +30/+20/+10 for the top three, -10 otherwise.</summary>
		JsonNode Api_tour_end(Call c)
		{
			User u = c.User;
			if (!u.InTour)
				throw new ApiError(-110, "YouAreNotInAnyMission");
			JsonNode log = c.Json("log");
			bool complete = (log?["battle"] as JsonArray ?? new JsonArray()).Any(b => Int(b["pos"]) == 100);
			int right = CountAnswers(u, log).right, turns = (log?["question"] as JsonArray)?.Count ?? 0;
			float time = 0;
			foreach (JsonNode q in log?["question"] as JsonArray ?? new JsonArray())
				time += Float(q["time"]);
			int rank = complete ? 1 + u.TourRivals.Values.Count(r => r.turns < turns || r.turns == turns && r.time < time) : u.TourRivals.Count + 1;
			int places = u.TourRivals.Count + 2 - rank, coin = complete ? 100 * places : 0;
			int bp = Math.Max(complete && rank <= 3 ? 40 - 10 * rank : -10, -u.Bp);
			int pt = complete ? places * 10 + right : 0;
			u.Bp += bp;
			u.TourPoints += pt;
			u.Coin += coin;
			State.AddExp(u, complete ? 20 : 0);
			u.TourHistory.Add(new TourRecord { Id = u.TourHistory.Count + 1, Name = TourName, Time = Now, Rank = rank, Point = pt });
			u.MissionId = 0;
			JsonObject user = UserBlock(u);
			user["bp_now"] = u.Bp - Data.Bp[Data.TourOf(u.Bp) - 1];
			return new JsonObject
			{
				["reward"] = new JsonObject { ["rank"] = rank, ["coin"] = coin, ["exp"] = complete ? 20 : 0, ["drop"] = new JsonArray() },
				["bp"] = bp, ["pt"] = pt, ["pt_total"] = u.TourPoints, ["user"] = user
			};
		}

		JsonNode Api_tour_history(Call c)
		{
			return Arr(Enumerable.Reverse(c.User.TourHistory), r => new JsonObject
			{
				["id"] = r.Id, ["tour_name"] = r.Name, ["tour_time"] = DateTimeOffset.FromUnixTimeSeconds(r.Time).ToLocalTime().ToString("yyyy/MM/dd HH:mm"),
				["rank"] = r.Rank, ["point"] = r.Point
			});
		}
	}
}

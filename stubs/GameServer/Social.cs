// Stands in for the game server's friend, gift, request, message, shop, serial and support calls, and for
// the feedback service (/game/feedback).
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		/// <summary>Shop items: id, crystals, price in TWD, once per account.</summary>
		static readonly (int id, string name, int crystals, int twd, bool once)[] Shop =
		{
			(1, "一小瓶聖水", 6, 30, false), (2, "一箱聖水", 65, 300, false), (3, "新手禮包", 30, 30, true),
		};

		JsonNode Api_friend_list(Call c)
		{
			return Arr(c.User.Following.Select(id => State.Users[id]), o => OtherJson(o, c.User));
		}

		JsonNode Api_friend_add(Call c)
		{
			int id = c.I("user_id");
			if (id == c.User.Id)
				throw new ApiError(-194, "YouShouldNotAddYourselfAsFriend");
			if (!State.Users.ContainsKey(id))
				throw new ApiError(-7, "InvalidUserID");
			if (c.User.Following.Contains(id))
				throw new ApiError(-193, "UserIsAlreadyInTheFollowingList");
			if (c.User.Following.Count >= State.FollowingLimit)
				throw new ApiError(-191, "UserFollowingIsFull");
			c.User.Following.Add(id);
			return new JsonObject { ["following_count"] = c.User.Following.Count };
		}

		JsonNode Api_friend_remove(Call c)
		{
			c.User.Following.Remove(c.I("user_id"));
			return new JsonObject { ["following_count"] = c.User.Following.Count };
		}

		/// <summary>Players whose invite code is `invite`, or whose name holds `name`.</summary>
		JsonNode Api_friend_search(Call c)
		{
			string invite = c.S("invite").Replace(",", "").Replace(" ", ""), name = c.S("name");
			return Arr(State.Users.Values.Where(o => o != c.User && (invite != "" && o.InviteCode == invite || name != "" && o.Name.Contains(name))), o => OtherJson(o, c.User));
		}

		JsonNode Api_info_list(Call c)
		{
			return new JsonObject
			{
				["gift_count"] = c.User.Gifts.Count, ["request_count"] = State.Requests.Count(r => r.To == c.User.Id && !r.Granted || r.From == c.User.Id && r.Granted),
				["mpbuy_count"] = MpBuyCount(c.User)
			};
		}

		JsonNode Api_gift_list(Call c)
		{
			return Arr(c.User.Gifts, g => new JsonObject { ["id"] = g.Id, ["descr"] = g.Descr, ["value"] = g.Value, ["type"] = g.Type, ["create"] = g.Created });
		}

		/// <summary>Takes the gifts that fit: a card gift stays while the bag is full (a single one is refused with -101).</summary>
		JsonNode Api_gift_take(Call c)
		{
			User u = c.User;
			List<int> ids = c.Ints("ids");
			foreach (int id in ids)
			{
				Gift g = u.Gifts.Find(x => x.Id == id);
				if (g == null)
					throw new ApiError(-181, "InvalidGiftID");
				if (g.Type == 1 || g.Type == 6 && !u.Cards.Any(x => x.Lock && x.CardId == g.Value))
				{
					if (u.Cards.Count >= u.BagLimit)
					{
						if (ids.Count == 1)
							throw new ApiError(-101, "UserCardPoolIsFull");
						continue;
					}
					State.AddCard(u, g.Value, 1);
				}
				else if (g.Type == 6)
					u.Cards.First(x => x.Lock && x.CardId == g.Value).Lock = false;
				else if (g.Type == 2)
					u.Crystal += g.Value;
				else if (g.Type == 3)
					u.Coin += g.Value;
				else if (g.Type == 4)
					u.FriendPoint += g.Value;
				else if (g.Type == 5)
					u.Mp = Math.Max(u.Mp, u.MpLimit);
				u.Gifts.Remove(g);
			}
			return new JsonObject { ["coin_now"] = u.Coin, ["crystal_now"] = u.Crystal, ["fp_now"] = u.FriendPoint, ["mp_now"] = u.Mp };
		}

		/// <summary>A request to the players whose Facebook ids are in data's "to" (type 1 MP, 2 invite, 3 unseal help).</summary>
		JsonNode Api_request_add(Call c)
		{
			JsonNode data = c.Json("data");
			HashSet<string> to = new HashSet<string>((data?["to"] as JsonArray ?? new JsonArray()).Select(n => n?.ToString()));
			List<FriendRequest> added = new List<FriendRequest>();
			foreach (User o in State.Users.Values.Where(o => o != c.User && o.FbId != null && to.Contains(o.FbId)))
			{
				FriendRequest r = new FriendRequest { Id = State.NextRequestId++, From = c.User.Id, To = o.Id, Type = c.I("type"), Value = c.S("value"), Created = Now };
				State.Requests.Add(r);
				added.Add(r);
			}
			return Ints(added.Select(r => r.Id));
		}

		static JsonObject RequestJson(FriendRequest r)
		{
			return new JsonObject
			{
				["Id"] = r.Id, ["FromUserId"] = r.From, ["ToUserId"] = r.To, ["RequestType"] = r.Type,
				["RequestValue"] = r.Value, ["CreateTime"] = r.Created, ["GrantTime"] = r.GrantTime
			};
		}

		JsonNode Api_request_list(Call c)
		{
			int me = c.User.Id;
			return new JsonObject
			{
				["request"] = Arr(State.Requests.Where(r => r.To == me && !r.Granted && r.Type != 2), RequestJson),
				["granted"] = Arr(State.Requests.Where(r => r.From == me && r.Granted), RequestJson),
				["get_point"] = Arr(State.Requests.Where(r => r.To == me && r.Type == 2), RequestJson)
			};
		}

		/// <summary>mp_check grants a friend's MP request, or collects +3 MP from a granted one of mine; unlock_check
		/// helps unseal a friend's card; the *_delete lists discard; invite takes a full MP refill from one invite.</summary>
		JsonNode Api_request_send(Call c)
		{
			User u = c.User;
			List<int> check = c.Ints("mp_check"), unlock = c.Ints("unlock_check");
			foreach (FriendRequest r in State.Requests.Where(r => check.Contains(r.Id)).ToList())
			{
				if (r.To == u.Id && !r.Granted)
				{
					r.Granted = true;
					r.GrantTime = Now;
				}
				else if (r.From == u.Id && r.Granted)
				{
					u.Mp += 3;
					State.Requests.Remove(r);
				}
			}
			foreach (FriendRequest r in State.Requests.Where(r => r.To == u.Id && r.Type == 3 && unlock.Contains(r.Id)).ToList())
			{
				Card card = State.Users[r.From].Cards.Find(x => x.PoolId.ToString() == r.Value.Split('_')[0]);
				if (card != null && !card.UnlockFriends.Contains(u.Id))
					card.UnlockFriends.Add(u.Id);
				State.Requests.Remove(r);
			}
			FriendRequest invite = State.Requests.Find(r => r.Id == c.I("invite") && r.To == u.Id && r.Type == 2);
			if (invite != null)
			{
				u.Mp = Math.Max(u.Mp, u.MpLimit);
				State.Requests.Remove(invite);
			}
			List<int> delete = c.Ints("mp_delete").Concat(c.Ints("unlock_delete")).ToList();
			State.Requests.RemoveAll(r => delete.Contains(r.Id) && (r.To == u.Id || r.From == u.Id));
			return new JsonObject { ["mp_now"] = u.Mp };
		}

		/// <summary>One entry per correspondent: "message" holds [sender key, text] where the key names the sender's id field.</summary>
		JsonNode Api_message_list(Call c)
		{
			int me = c.User.Id;
			List<Message> mine = State.Messages.Where(m => m.From == me || m.To == me).ToList();
			return new JsonObject
			{
				["list"] = Arr(mine.Select(m => m.From == me ? m.To : m.From).Distinct(), other => new JsonObject
				{
					["profile"] = new JsonObject { ["id"] = other, ["name"] = State.Users.TryGetValue(other, out User o) ? o.Name : "" },
					["me"] = me, ["you"] = other,
					["message"] = Arr(mine.Where(m => m.From == other || m.To == other), m => new JsonArray(m.From == me ? "me" : "you", m.Text))
				})
			};
		}

		JsonNode Api_message_send(Call c)
		{
			List<int> to = c.Ints("to").Where(State.Users.ContainsKey).ToList();
			if (to.Count == 0)
				throw new ApiError(-7, "InvalidUserID");
			to.ForEach(id => State.Messages.Add(new Message { From = c.User.Id, To = id, Text = c.S("message") }));
			return new JsonObject { ["sent"] = to.Count };
		}

		JsonNode Api_shop_list(Call c)
		{
			return Arr(Shop.Where(s => !c.User.ShopOnce.Contains(s.id)), s => new JsonObject
			{
				["id"] = s.id, ["iap_id"] = "crystal_pack_" + s.id, ["payload"] = "u" + c.User.Id + "s" + s.id, ["name"] = s.name, ["price"] = "NT$" + s.twd,
				["item_value"] = s.crystals, ["price_value"] = s.twd, ["descr"] = s.crystals + " 瓶聖水", ["pic"] = "crystal_" + s.id + ".png",
				["is_once"] = s.once, ["end_time"] = 0
			});
		}

		/// <summary>Credits a store purchase the client reports (billing itself is the client's stand-in): the sku must
		/// name the item and each purchase token counts once.</summary>
		JsonNode Api_shop_buy(Call c)
		{
			var item = Shop.FirstOrDefault(s => s.id == c.I("id"));
			string sku = c.S("sku"), token = c.S("token");
			if (item.name == null || item.once && c.User.ShopOnce.Contains(item.id))
				throw new ApiError(-81, "InvalidShopID");
			if (token == "" || sku.Split('_').Length < 3 || sku.Split('_')[2] != item.id.ToString() || State.PurchaseTokens.Contains(token))
				throw new ApiError(-82, "InvalidPurchase");
			State.PurchaseTokens.Add(token);
			c.User.Crystal += item.crystals;
			if (item.once)
				c.User.ShopOnce.Add(item.id);
			return new JsonObject { ["crystal"] = c.User.Crystal, ["is_once"] = item.once };
		}

		/// <summary>A serial code's reward arrives as a gift; -172 and -173 carry result.time (end time / time used).</summary>
		JsonNode Api_serial_get(Call c)
		{
			if (!State.Serials.TryGetValue(c.S("serial").Trim().ToUpperInvariant(), out Serial s))
				throw new ApiError(-171, "InvalidSerial");
			if (s.Expires < Now)
				throw new ApiError(-172, "SerialExpired", new JsonObject { ["time"] = s.Expires });
			if (s.UsedBy != 0)
				throw new ApiError(-173, "SerialHasBeenUsed", new JsonObject { ["time"] = s.UsedAt });
			if (s.Event != null && c.User.SerialEvents.Contains(s.Event))
				throw new ApiError(-174, "SerialEventUsed");
			s.UsedBy = c.User.Id;
			s.UsedAt = Now;
			if (s.Event != null)
				c.User.SerialEvents.Add(s.Event);
			State.AddGift(c.User, s.GiftType, s.GiftValue, "序號 " + s.Code + " 的獎勵");
			return new JsonObject { ["time"] = Now };
		}

		JsonNode Api_problem_report(Call c)
		{
			State.Reports.Add(new Dictionary<string, string>(c.Form));
			return new JsonObject { ["id"] = State.Reports.Count };
		}

		/// <summary>The feedback service: {"status":{"type","subtype","message"},"data":{"result","msg"}}, with the error texts HelpPanelControl maps.</summary>
		JsonNode Feedback(Dictionary<string, string> form)
		{
			string Get(string k) { return form.TryGetValue(k, out string v) ? v : ""; }
			int.TryParse(Get("issue_id"), out int issue);
			string error = Get("email") == "" || Get("issue_detail") == "" || Get("game_code") == "" ? "parameter incomplete"
				: !Get("email").Contains('@') ? "email format incorrect"
				: issue < 61 || issue > 85 || (issue - 61) % 3 != 0 ? "issue_id incorrect"
				: !long.TryParse(Get("time"), out long _) ? "time incorrect" : null;
			if (error == null)
				State.Reports.Add(form);
			return new JsonObject
			{
				["status"] = new JsonObject { ["type"] = error == null ? "OK" : "ERROR", ["subtype"] = "", ["message"] = error ?? "" },
				["data"] = new JsonObject { ["result"] = error == null ? State.Reports.Count : 0, ["msg"] = error ?? "ok" }
			};
		}
	}
}

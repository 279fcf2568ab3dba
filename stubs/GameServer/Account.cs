// Stands in for the game server's account calls: user_new, user_login, user_token, fb_query,
// fb_helper, user_regpsn.
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		static readonly int[] Starters = { 1, 5, 9 };

		JsonNode Api_user_new(Call c)
		{
			string uuid = c.S("uuid"), name = c.S("name").Trim(), invite = c.S("invite");
			int first = c.I("first_card");
			if (uuid == "")
				throw new ApiError(-1, "InvalidUUID");
			if (name == "")
				throw new ApiError(-6, "InvalidUserName");
			if (first < 1 || first > 3)
				throw new ApiError(-8, "InvalidFirstCardID");
			User inviter = State.Users.Values.FirstOrDefault(u => u.InviteCode == invite);
			if (invite != "" && inviter == null)
				throw new ApiError(-5, "InvalidInviteCode");
			User old = State.ByUuid(uuid);
			if (old != null)
				old.Uuid = null;
			User user = State.NewUser(uuid, name, Starters[first - 1]);
			// What the Spirits tutorials read: a deck of four whose fourth ([3]) makes way for a stronger card [6]
			// (DeckController) and is then fed to the first card [0] (EnhanceController); after that, [8] is at its
			// level cap with its evolution stone among [6] and [7] (EvolveController).
			foreach (int id in new[] { 20, 21, 22, 43, 45, 23, 30, 30, 9 })
			{
				Card card = State.AddCard(user, id, id == 9 ? 10 : 1);
				if (user.Decks[0].Count < 4)
					user.Decks[0].Add(card.PoolId);
			}
			if (inviter != null)
				State.AddGift(inviter, 2, 10, "邀請好友 " + name + " 的獎勵");
			return new JsonObject { ["user_id"] = user.Id };
		}

		JsonNode Api_user_login(Call c)
		{
			string uuid = c.S("uuid"), token = c.S("token");
			User u = token == "" ? null : State.Users.Values.FirstOrDefault(x => x.FbToken == token);
			if (u != null)
				u.Uuid = uuid;
			else
				u = State.ByUuid(uuid);
			if (u == null || uuid == "")
				throw new ApiError(-1, "InvalidUUID");
			if (token != "" && u.FbToken != null && u.FbToken != token)
				throw new ApiError(-2, "InvalidFacebookToken");
			if (u.Banned)
				throw new ApiError(-9, "UserIsBanned");
			if (u.LastLoginDay != Today)
			{
				u.Streak = u.LastLoginDay == Today - 1 ? u.Streak + 1 : 1;
				u.DailyCount = u.Streak;
				u.LastLoginDay = Today;
				State.AddGift(u, 3, 500 * Math.Min(u.Streak, 5), "第 " + u.Streak + " 天登入獎勵");
			}
			else
				u.DailyCount = -1;
			u.SessionKey = Guid.NewGuid().ToString("N");
			State.RegenMp(u);
			string site = "http://" + c.Host;
			return new JsonObject
			{
				["session_key"] = u.SessionKey, ["pic_url"] = site + "/img/", ["news_url"] = site + "/news/", ["data_url"] = site + "/data/",
				["time"] = Now, ["user"] = PlayerJson(u)
			};
		}

		JsonNode Api_user_token(Call c)
		{
			string token = c.S("token");
			if (c.S("type") != "fb" || token == "" || State.Users.Values.Any(u => u.FbToken == token && u != c.User))
				throw new ApiError(-2, "InvalidFacebookToken");
			c.User.FbToken = token;
			// The Facebook account the token belongs to (the stand-in's tokens are "token-" + the account id).
			c.User.FbId = token.Substring(token.IndexOf('-') + 1);
			return new JsonObject { ["user_id"] = c.User.Id };
		}

		/// <summary>Success means "this Facebook account is bound to an account"; -7 means not bound yet.</summary>
		JsonNode Api_fb_query(Call c)
		{
			string token = c.S("token");
			if (token == "")
				throw new ApiError(-2, "InvalidFacebookToken");
			User u = State.Users.Values.FirstOrDefault(x => x.FbToken == token);
			if (u == null)
				throw new ApiError(-7, "InvalidUserID");
			return PlayerJson(u);
		}

		/// <summary>Facebook friends who play: here every other player with a bound Facebook account or id.</summary>
		JsonNode Api_fb_helper(Call c)
		{
			return Arr(State.Users.Values.Where(o => o != c.User && o.FbId != null), o =>
			{
				JsonObject j = OtherJson(o, c.User);
				j["playerType"] = 2;
				return j;
			});
		}

		JsonNode Api_user_regpsn(Call c)
		{
			c.User.PushToken = c.S("token");
			return new JsonObject { ["platform"] = c.I("platform") };
		}
	}
}

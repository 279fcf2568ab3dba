// Invoke, gifts, friends, requests, shop and serial codes.
using System.Linq;
using UnityEngine;

/// <summary>
/// Tests for invoke, gifts, friends, friend requests, the shop and serial codes, mostly driven by
/// tapping controls found in the loaded scenes.
/// </summary>
public class SocialShopTests : GameTest
{
	/// <summary>
	/// Returns the first invoke pool of that type; First throws if the scene has none.
	/// </summary>
	static InvokeItemController Pool(InvokeObject.InvokeType type) => UnityEngine.Object.FindObjectsOfType<InvokeItemController>().First(i => i.invoke.type == type);

	InvokeCore OpenInvoke()
	{
		// Loads Invoke as the game's own scene change does, then waits for at least one pool item.
		CommonObjectsController.LoadScene("Invoke");
		RunUntil(() => UnityEngine.Object.FindObjectsOfType<InvokeItemController>().Length > 0);
		return Find<InvokeCore>();
	}

	/// <summary>
	/// Waits for the touch mask, then sends a press and a release, which is the gesture that starts
	/// the summon.
	/// </summary>
	static void Summon(InvokeCore core)
	{
		RunUntil(() => core.touchDetectionMask.activeSelf);
		core.touchDetectionMask.SendMessage("OnPress", true);
		core.touchDetectionMask.SendMessage("OnPress", false);
	}

	[Fact]
	public void InvokeDrawsFreeAndTenCrystalCards()
	{
		// 520 crystals are enough for the ten-card draw; CompleteAllFlag keeps the tutorial out of
		// the invoke screen.
		GameServer.User user = LoginAsGuest(u => u.Crystal = 520);
		NewbieFlagManager.CompleteAllFlag();
		InvokeCore core = OpenInvoke();
		Click("friendshipInvokeButton");
		Click("PositiveButton");
		Summon(core);
		// Two cards means the one a new account has plus the free draw; the name label must also
		// have been filled.
		RunUntil(() => core.invokeScene.activeSelf && user.Cards.Count == 2 && core.spiritInfoPanelController.nameLabel.text != "");
		Assert.Equal(GlobalObjects.allCardData.Find(c => c.id == user.Cards[1].CardId).name, core.spiritInfoPanelController.nameLabel.text);
		Assert.Equal(400, GlobalObjects.GetPlayer().friend_point);
		Assert.False(GlobalObjects.GetPlayer().free_draw);

		Click("megaCrystalInvokeButton");
		Click("PositiveButton");
		Summon(core);
		RunUntil(() => core.spiritInforPanel10Controller.gameObject.activeSelf);
		// Twelve cards is 2 plus the ten drawn. Crystals fall from 520 to 20.
		Assert.Equal(12, user.Cards.Count);
		Assert.Equal(20, GlobalObjects.GetPlayer().crystal);
		Assert.Equal(12, GlobalObjects.GetPlayer().spiritsArray.Count);
	}

	[Fact]
	public void TheTutorialsCrystalDrawGetsItsCrystalsFirst()
	{
		GameServer.User user = LoginAsGuest();
		NewbieFlagManager.CompleteAllFlag();
		// Turns off only the crystal draw tutorial flag and saves it, so the invoke screen runs
		// that tutorial step.
		NewbieFlagManager.SetFlagOff(NewbieFlagManager.FlagType.InvokeCrystle);
		NewbieFlagManager.SaveFlag();
		InvokeCore core = OpenInvoke();
		RunUntil(() => Find<OwlDialogControl>()?.dialogLabel.text.Length > 0);
		// The owl dialog is tapped away, then the tip button starts the tutorial draw.
		Tap(Find<OwlDialogControl>().maskSprite);
		Tap(core.newbieTips1501Btn);
		// The server must mark the first invoke done and the dialog must mention 50 crystals
		// before the draw is confirmed.
		RunUntil(() => user.FirstInvokeDone && Dialog().Contains("50聖水"));
		Click("PositiveButton");
		Summon(core);
		// The draw ends with two cards and the tutorial flag set again; crystals end at 20.
		RunUntil(() => user.Cards.Count == 2 && NewbieFlagManager.GetFlag(NewbieFlagManager.FlagType.InvokeCrystle));
		Assert.Equal(20, user.Crystal);
	}

	[Fact]
	public void InvokeRefusesAFullBagAndTooFewPointsOrCrystals()
	{
		// A bag limit of 1 is already full with the starting card, and 100 friend points are below
		// the big draw's price.
		LoginAsGuest(u => { u.BagLimit = 1; u.FriendPoint = 100; });
		NewbieFlagManager.CompleteAllFlag();
		OpenInvoke();
		Tap(Pool(InvokeObject.InvokeType.Friendship).friendshipInvokeButton);
		Assert.Contains("背包容量不足", Dialog());
		Tap(Pool(InvokeObject.InvokeType.Friendship).megaFriendshipInvokeButton);
		Assert.Contains("2000 友情點數進行召喚，但您只有100", Dialog());
		// Too few crystals offers the shop; the positive button must open it.
		Tap(Pool(InvokeObject.InvokeType.Crystal).crystalInvokeButton);
		Assert.Contains("沒有足夠的聖水", Dialog());
		Click("PositiveButton");
		RunUntil(() => Find<ShopListController>() != null);
	}

	/// <summary>
	/// Finds a gift row by its shown description, or null once the row is gone.
	/// </summary>
	static GiftBarPanelControl Gift(string descr) => UnityEngine.Object.FindObjectsOfType<GiftBarPanelControl>().FirstOrDefault(g => g.nameLabelB.text == descr);

	/// <summary>Logs in with these gifts (type, value, descr) only, and opens the gift panel.</summary>
	GameServer.User OpenGifts(int bag, params (int type, int value, string descr)[] gifts)
	{
		GameServer.User user = LoginAsGuest(u => u.BagLimit = bag);
		// Gifts the new account already has are removed first, so only the listed gifts are shown.
		user.Gifts.Clear();
		foreach (var g in gifts) Server.State.AddGift(user, g.type, g.value, g.descr);
		Tap(MenuButtonsController.instance.openGiftButton);
		// With no gifts the panel shows its empty label; otherwise the wait also needs a gift row
		// to exist.
		RunUntil(() => Find<GiftListControl>()?.nullLabel.activeSelf == (gifts.Length == 0) && (gifts.Length == 0 || Find<GiftBarPanelControl>() != null));
		return user;
	}

	[Fact]
	public void TakingACardGiftRefreshesTheCards()
	{
		GameServer.User user = OpenGifts(40, (1, 5, "卡片"), (3, 500, "金幣"));
		Tap(Gift("卡片"));
		// The card gift's row must go while the coin gift's row stays.
		RunUntil(() => Dialog().StartsWith("已領取") && Gift("卡片") == null && Gift("金幣") != null);
		Assert.Equal(2, GlobalObjects.GetPlayer().spiritsArray.Count);
		Assert.Contains(user.Cards, c => c.CardId == 5);
		// Only the coin gift is left on the server.
		Assert.Single(user.Gifts);
	}

	[Fact]
	public void AGiftIsRefusedWithAFullBagOrFullMp()
	{
		GameServer.User user = OpenGifts(1, (1, 5, "卡片"), (5, 0, "麵包"));
		Tap(Gift("卡片"));
		// A bag limit of 1 refuses the card, and full MP refuses the type 5 gift.
		Assert.Contains("背包已滿", Dialog());
		Tap(Gift("麵包"));
		Assert.Equal("目前體力已滿，不能使用麵包。", Dialog());
		// Ten frames give any request time to reach the server; both gifts must still be there.
		Engine.Frames(10);
		Assert.Equal(2, user.Gifts.Count);
	}

	[Fact]
	public void TakeAllLeavesTheBread()
	{
		// Take all skips the type 5 gift. The 30 crystals make 20 + 30 = 50, and the card makes
		// two cards.
		GameServer.User user = OpenGifts(40, (5, 0, "麵包"), (2, 30, "聖水"), (1, 5, "卡片"));
		Tap(Find<GiftListControl>().takeAllButton);
		RunUntil(() => Dialog() == "已領取2個禮物。");
		Assert.Equal(50, GlobalObjects.GetPlayer().crystal);
		Assert.Equal(2, GlobalObjects.GetPlayer().spiritsArray.Count);
		Assert.Equal(5, user.Gifts.Single().Type);
		Assert.NotNull(Gift("麵包"));
	}

	[Fact]
	public void TakeAllNeedsGiftsOtherThanBread()
	{
		GameServer.User user = OpenGifts(40);
		Tap(Find<GiftListControl>().takeAllButton);
		Assert.Equal("沒有禮物可以領取。", Dialog());
		// A type 5 gift is added on the server only, so the panel is closed and reopened to reload
		// the list.
		Server.State.AddGift(user, 5, 0, "麵包");
		MenuButtonsController.SetGiftPanelActive(false);
		Tap(MenuButtonsController.instance.openGiftButton);
		RunUntil(() => Find<GiftBarPanelControl>() != null);
		Tap(Find<GiftListControl>().takeAllButton);
		// With only a type 5 gift left, take all is refused with its own message.
		Assert.Equal("麵包無法使用一次全領。", Dialog());
	}

	/// <summary>Opens the friend list; its row shows these players, as the add-friend search would (it has no UI).</summary>
	static FriendPanelController FriendRow(FriendPanelController.FriendPanelType type, params OtherPlayer[] players)
	{
		// Reuses the open Friends scene if there is one, so both rows in a test come from the same
		// scene.
		FriendsCore core = Find<FriendsCore>() ?? OpenScene<FriendsCore>("Friends");
		Tap(core.friendListButton);
		FriendPanelController row = Find<FriendPanelController>();
		// Indexes 0 to n-1 pair each player with its position, and the count is the number of
		// players passed in.
		row.Init(players.ToList(), Enumerable.Range(0, players.Length).ToList(), type, players.Length, core.friendStatusPanel.GetComponent<StatusPanelController>());
		return row;
	}

	GameServer.User LoginWithFriends(params int[] ids)
	{
		GameServer.User user = LoginAsGuest(u => u.Following.AddRange(ids));
		NewbieFlagManager.CompleteAllFlag();
		// Waits until the followed list has loaded, since tests index into it.
		RunUntil(() => GlobalObjects.GetPlayer().followingList != null);
		return user;
	}

	static T OpenScene<T>(string scene) where T : Component
	{
		CommonObjectsController.LoadScene(scene);
		RunUntil(() => Find<T>() != null);
		return Find<T>();
	}

	[Fact]
	public void FriendsAreRemovedAddedAndShown()
	{
		GameServer.User user = LoginWithFriends(1001);
		Tap(OpenScene<FriendsCore>("Friends").friendListButton);
		FriendPanelController row = Find<FriendPanelController>();
		// Deleting and adding again use the same row. Both the client's list and the server's
		// Following are checked each time.
		Tap(row.deleteButton);
		RunUntil(() => Dialog() == "刪除好友成功！" && GlobalObjects.GetPlayer().followingList.Count == 0);
		Assert.Empty(user.Following);
		Tap(row.addButton);
		RunUntil(() => Dialog() == "新增好友成功！" && GlobalObjects.GetPlayer().followingList.Count == 1);
		Assert.Equal(1001, user.Following.Single());
		// Tapping the row opens that player's status and hides the friend list.
		Tap(row);
		StatusPanelController status = Find<StatusPanelController>();
		Assert.Equal("小明", status.nameLabel.text);
		Assert.False(Find<FriendsCore>().friendListPanel.activeSelf);
	}

	[Fact]
	public void AddingAFriendIsRefusedWhenFullOrYourself()
	{
		// NextUserId is read before LoginAsGuest creates the account, so it is the id the guest
		// receives: the account follows itself. The last assert checks this.
		GameServer.User user = LoginWithFriends(1002, Server.State.NextUserId);
		List<OtherPlayer> listed = GlobalObjects.GetPlayer().followingList;
		// 1002 is removed on the server only, and the limit is set to 1. The self follow fills it,
		// so adding 1002 hits the limit.
		user.Following.Remove(1002);
		Server.State.FollowingLimit = 1;
		Tap(FriendRow(FriendPanelController.FriendPanelType.Add, listed[0]).addButton);
		RunUntil(() => Dialog().StartsWith("已達好友上限"));
		// The second row holds the player's own entry, which is refused with its own message.
		Tap(FriendRow(FriendPanelController.FriendPanelType.Add, listed[1]).addButton);
		RunUntil(() => Dialog() == "請不要加自己為好友啊啊啊~~");
		Assert.Equal(new[] { user.Id }, user.Following);
	}

	[Fact]
	public void InvitingFacebookFriendsSendsARequest()
	{
		GameServer.User user = LoginWithFacebook();
		GameServer.User invited = Server.State.ByUuid("bot-3");
		// bot-3 takes the second invitable Facebook id, which the search below keeps.
		invited.FbId = FB.InvitableIds[1];
		FriendsCore core = OpenScene<FriendsCore>("Friends");
		Tap(core.fbInviteButton);
		InvitableListController list = core.fbInvitePanel.GetComponent<InvitableListController>();
		// The send button starts disabled while nobody is selected.
		Assert.False(list.sendButton.GetComponent<UIButton>().isEnabled);
		list.search.value = "Invitable 2";
		// Selecting all twice then unticking the friend leaves nobody to send to.
		Tap(list.selectAllButton);
		Tap(list.selectAllButton);
		Tap(Find<InvitableFriendPanelController>().chceckBox);
		Assert.False(list.sendButton.GetComponent<UIButton>().isEnabled);
		// A third select all picks the searched friend again before sending.
		Tap(list.selectAllButton);
		Tap(list.sendButton);
		RunUntil(() => Server.State.Requests.Any());
		SimpleJSON.JSONNode to = FB.AppRequests.Last()["to"];
		// The Facebook request goes to that id only, and the server records a type 2 request from
		// the player to bot-3.
		Assert.Equal((1, FB.InvitableIds[1]), (to.Count, to[0].Value));
		GameServer.FriendRequest r = Server.State.Requests.Single();
		Assert.Equal((user.Id, invited.Id, 2), (r.From, r.To, r.Type));
	}

	[Fact]
	public void AskingFacebookFriendsForMp()
	{
		GameServer.User user = LoginWithFacebook();
		FriendsCore core = OpenScene<FriendsCore>("Friends");
		Tap(core.requestMPButton);
		RunUntil(() => Find<RequestMPFriendPanelController>() != null);
		// The search leaves Friend 2, so the one type 1 request goes to 1002.
		core.requestMPPanel.search.value = "Friend 2";
		Tap(core.requestMPPanel.selectAllButton);
		Tap(core.requestMPPanel.sendButton);
		RunUntil(() => Dialog() == "已成功送出請求。");
		Assert.Equal(new[] { 1002 }, Server.State.Requests.Where(r => r.Type == 1).Select(r => r.To));
		Assert.All(Server.State.Requests, r => Assert.Equal(user.Id, r.From));
		// After sending, the ask button is hidden until the panel is closed.
		Assert.False(core.requestMPButton.activeInHierarchy);
		Click("PositiveButton");
		Click("escButton");
		Assert.False(core.requestMPPanel.gameObject.activeSelf);
		Assert.True(core.requestMPButton.activeInHierarchy);
	}

	GameServer.FriendRequest Request(int from, int to, int type, bool granted = false)
	{
		// Takes the next id from the server's counter and adds the request straight to the
		// server's list.
		var r = new GameServer.FriendRequest { Id = Server.State.NextRequestId++, From = from, To = to, Type = type, Granted = granted };
		Server.State.Requests.Add(r);
		return r;
	}

	[Fact]
	public void AnsweringRequestsAtHomeGivesAndCollectsMp()
	{
		GameServer.FriendRequest asked = null;
		// One type 1 request comes in from 1001, and one sent to 1002 is already granted.
		GameServer.User user = LoginWithFacebook(u => { u.Mp = 10; asked = Request(1001, u.Id, 1); Request(u.Id, 1002, 1, true); });
		RunUntil(() => Find<RequestMessagePanelController>() != null);
		RequestListController popup = Find<RequestListController>();
		Tap(popup.selectAllButton);
		Tap(popup.sendButton);
		// Answering raises MP from 10 to 13 and closes the popup.
		RunUntil(() => GlobalObjects.GetPlayer().mp_now == 13 && !popup.gameObject.activeSelf);
		Assert.Equal(13, user.Mp);
		Assert.True(asked.Granted);
		// The granted outgoing request is gone, while the answered one stays and is marked
		// granted.
		Assert.Equal(asked, Server.State.Requests.Single());
	}

	[Fact]
	public void AnsweringAnInviteAtHomeRefillsMp()
	{
		GameServer.User user = LoginWithFacebook(u =>
		{
			u.Mp = 5;
			Request(1001, u.Id, 2);
			// The invite tutorial flag is turned off and saved before boot, so the invite popup
			// shows at home.
			NewbieFlagManager.SetFlagOff(NewbieFlagManager.FlagType.InviteRequest);
			NewbieFlagManager.SaveFlag();
		});
		RunUntil(() => Find<InviteRequestListPanelController>() != null);
		InviteRequestListController popup = Find<InviteRequestListController>();
		Tap(Find<InviteRequestListPanelController>().sendButton);
		RunUntil(() => !popup.gameObject.activeSelf);
		Assert.True(NewbieFlagManager.GetFlag(NewbieFlagManager.FlagType.InviteRequest));
		// MP goes from 5 to the account's limit, and the invite is removed from the server.
		Assert.Equal(user.MpLimit, user.Mp);
		Assert.Empty(Server.State.Requests);
	}

	[Fact]
	public void AFriendsUnsealHelpOnTheFriendsPageReloadsItAndOffersTheCards()
	{
		// The flag is set before boot so no request popup opens at home. The granted type 3
		// request's value is the pool id of a new card 21, then "_21".
		GameServer.User user = LoginWithFacebook(u => { GlobalObjects.isShowedRequestListPopoup = true; Request(u.Id, 1002, 3, true).Value = Server.State.AddCard(u, 21, 1, true).PoolId + "_21"; });
		FriendsCore core = OpenScene<FriendsCore>("Friends");
		Tap(core.requestMessageButton);
		RunUntil(() => Find<RequestMessagePanelController>() != null);
		// Reopened after another request came, the page lists both.
		core.OnEscButtonClick();
		Request(1001, user.Id, 1);
		// Thirty frames pass before reopening, so the page is read again and must list both
		// requests.
		Engine.Frames(30);
		Tap(core.requestMessageButton);
		RunUntil(() => UnityEngine.Object.FindObjectsOfType<RequestMessagePanelController>().Length == 2);
		Tap(core.requestListController.selectAllButton);
		Tap(core.requestListController.sendButton);
		RunUntil(() => Dialog().StartsWith("您有朋友來幫你解精靈封印"));
		// The request list stays open while the dialog is shown. Its positive button leads to the
		// spirits scene.
		Assert.True(core.requestListController.gameObject.activeSelf);
		Click("PositiveButton");
		RunUntil(() => Find<SpiritsCore>() != null);
	}

	[Fact]
	public void TheShopsTermsOpenInTheirWebView()
	{
		LoginAsGuest();
		ShopListController shop = OpenScene<ShopListController>("Shop");
		RunUntil(() => Find<ShopItemController>() != null);
		Assert.False(shop.termsPanel.activeSelf);
		// The terms row is a prefab clone, found by its cloned object name.
		Click("termsPrefab(Clone)");
		UniWebView view = shop.termsPanel.GetComponentInChildren<UniWebView>();
		Assert.True(view.isShowing);
		Assert.Equal("http://www.qs.gamesite.example/provision.html", view.loadedUrl);
	}

	[Fact]
	public void ShopPurchasesAreUnpaidUnlessTheStorePays()
	{
		GameServer.User user = LoginAsGuest();
		OpenScene<ShopListController>("Shop");
		RunUntil(() => Find<ShopItemController>() != null);
		GameObject pack = UnityEngine.Object.FindObjectsOfType<ShopItemController>().Single(i => i.nameLabel.text == "一箱聖水").gameObject;
		Tap(pack);
		Engine.Frames(10);
		// Without a paying store the tap changes nothing: still 20 crystals and no purchase token.
		Assert.Equal(20, user.Crystal);
		Assert.Empty(Server.State.PurchaseTokens);
		try
		{
			OnePF.OpenIAB.TestPurchaseSucceeds = true;
			Tap(pack);
			RunUntil(() => Dialog() == "聖水購買成功！");
		}
		finally { OnePF.OpenIAB.TestPurchaseSucceeds = false; }
		// 20 plus the pack's crystals gives 85, on the server and the client. Nothing stays owned
		// or stored in prefs afterwards.
		Assert.Equal(85, user.Crystal);
		Assert.Equal(85, GlobalObjects.GetPlayer().crystal);
		Assert.Empty(OnePF.OpenIAB.Owned);
		Assert.Equal("", PlayerPrefs.GetString("PurchaseData", ""));
	}

	static void EnterSerial(SNPanelControl panel, string code)
	{
		panel.input.value = code;
		Tap(panel.confirmButton);
		Engine.Frames(3);
	}

	[Fact]
	public void ASerialCodeBecomesAGift()
	{
		GameServer.User user = LoginAsGuest();
		Tap(MenuButtonsController.instance.openSNButton);
		EnterSerial(Find<SNPanelControl>(), "WELCOME2015");
		RunUntil(() => Dialog() == "請前往主頁的禮物列表中領取禮物。");
		// The code becomes a type 2 gift worth 50, and the client's gift count matches the
		// server's.
		Assert.Contains(user.Gifts, g => g.Type == 2 && g.Value == 50);
		Assert.Equal(user.Gifts.Count, GlobalObjects.giftCount);
		Click("PositiveButton");
		// The dialog's button closes the serial panel and opens the gift panel.
		RunUntil(() => MenuButtonsController.instance.giftPanel.activeSelf);
		Assert.False(MenuButtonsController.instance.snPanel.activeSelf);
	}

	[Fact]
	public void SerialCodesAreCheckedAndRepeatedErrorsLockTheInput()
	{
		GameServer.User user = LoginAsGuest();
		Tap(MenuButtonsController.instance.openSNButton);
		SNPanelControl panel = Find<SNPanelControl>();
		EnterSerial(panel, "OLDCODE");
		Assert.StartsWith("序號已過期", Dialog());
		EnterSerial(panel, "USEDCODE");
		Assert.StartsWith("序號已領過", Dialog());
		EnterSerial(panel, "FREECOIN");
		// After FREECOIN, the second code is refused because the account already took part in that
		// campaign.
		EnterSerial(panel, "FREECOIN2");
		Assert.StartsWith("此帳號已兌換過此活動", Dialog());
		EnterSerial(panel, "NOSUCHCODE");
		// The first wrong code shows the count, 1.
		Assert.Equal("序號錯誤1次：請輸入正確的序號。", Dialog());
		EnterSerial(panel, "NOSUCHCODE");
		EnterSerial(panel, "NOSUCHCODE");
		// After three wrong codes the input is locked.
		Assert.StartsWith("已輸入錯誤3次", Dialog());
		int gifts = user.Gifts.Count;
		EnterSerial(panel, "WELCOME2015");
		Assert.StartsWith("已輸入錯誤3次", Dialog());
		// While locked, even a valid code shows the lock message and adds no gift.
		Assert.Equal(gifts, user.Gifts.Count);
	}
}

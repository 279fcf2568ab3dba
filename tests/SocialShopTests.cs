// Invoke, gifts, friends, requests, shop and serial codes (J43-J51).
using System.Linq;
using UnityEngine;

public class SocialShopTests : GameTest
{
	static string Said => Find<DialogControl>()?.labelMessage.text ?? "";
	static void Tap(GameObject go) { go.SendMessage("OnClick"); Engine.Frame(); }
	static InvokeItemController Pool(InvokeObject.InvokeType type) => UnityEngine.Object.FindObjectsOfType<InvokeItemController>().First(i => i.invoke.type == type);

	InvokeCore OpenInvoke()
	{
		CommonObjectsController.LoadScene("Invoke");
		RunUntil(() => UnityEngine.Object.FindObjectsOfType<InvokeItemController>().Length > 0);
		return Find<InvokeCore>();
	}

	static void Summon(InvokeCore core)
	{
		RunUntil(() => core.touchDetectionMask.activeSelf);
		core.touchDetectionMask.SendMessage("OnPress", true);
		core.touchDetectionMask.SendMessage("OnPress", false);
	}

	[Fact]
	public void InvokeDrawsFreeAndTenCrystalCards()
	{
		GameServer.User user = LoginAsGuest(u => u.Crystal = 520);
		NewbieFlagManager.CompleteAllFlag();
		InvokeCore core = OpenInvoke();
		Tap(Pool(InvokeObject.InvokeType.Friendship).friendshipInvokeButton);
		Click("positiveButton");
		Summon(core);
		RunUntil(() => core.invokeScene.activeSelf && user.Cards.Count == 2 && core.spiritInfoPanelController.nameLabel.text != "");
		Assert.Equal(GlobalObjects.allCardData.Find(c => c.id == user.Cards[1].CardId).name, core.spiritInfoPanelController.nameLabel.text);
		Assert.Equal(400, user.FriendPoint);
		Assert.False(GlobalObjects.GetPlayer().free_draw);

		Tap(Pool(InvokeObject.InvokeType.Crystal).megaCrystalInvokeButton);
		Click("positiveButton");
		Summon(core);
		RunUntil(() => core.spiritInforPanel10Controller.gameObject.activeSelf);
		Assert.Equal(12, user.Cards.Count);
		Assert.Equal(20, GlobalObjects.GetPlayer().crystal);
		Assert.Equal(12, GlobalObjects.GetPlayer().spiritsArray.Count);
	}

	[Fact]
	public void TheTutorialsCrystalDrawGetsItsCrystalsFirst()
	{
		GameServer.User user = LoginAsGuest();
		NewbieFlagManager.CompleteAllFlag();
		NewbieFlagManager.SetFlagOff(NewbieFlagManager.FlagType.InvokeCrystle);
		NewbieFlagManager.SaveFlag();
		InvokeCore core = OpenInvoke();
		RunUntil(() => Find<OwlDialogControl>()?.dialogLabel.text.Length > 0);
		Tap(Find<OwlDialogControl>().maskSprite);
		Tap(core.newbieTips1501Btn);
		RunUntil(() => user.FirstInvokeDone && Said.Contains("50聖水"));
		Click("positiveButton");
		Summon(core);
		RunUntil(() => user.Cards.Count == 2 && NewbieFlagManager.GetFlag(NewbieFlagManager.FlagType.InvokeCrystle));
		Assert.Equal(0, user.Crystal);
	}

	[Fact]
	public void InvokeRefusesAFullBagAndTooFewPointsOrCrystals()
	{
		LoginAsGuest(u => { u.BagLimit = 1; u.FriendPoint = 100; });
		NewbieFlagManager.CompleteAllFlag();
		OpenInvoke();
		Tap(Pool(InvokeObject.InvokeType.Friendship).friendshipInvokeButton);
		Assert.Contains("背包容量不足", Said);
		Tap(Pool(InvokeObject.InvokeType.Friendship).megaFriendshipInvokeButton);
		Assert.Contains("2000 友情點數進行召喚，但您只有100", Said);
		Tap(Pool(InvokeObject.InvokeType.Crystal).crystalInvokeButton);
		Assert.Contains("沒有足夠的聖水", Said);
		Click("positiveButton");
		RunUntil(() => Find<ShopListController>() != null);
	}

	static GiftBarPanelControl Gift(string descr) => UnityEngine.Object.FindObjectsOfType<GiftBarPanelControl>().FirstOrDefault(g => g.nameLabelB.text == descr);

	void OpenGifts()
	{
		Tap(MenuButtonsController.instance.openGiftButton);
		RunUntil(() => Find<GiftBarPanelControl>() != null);
	}

	[Fact]
	public void TakingACardGiftRefreshesTheCards()
	{
		GameServer.User user = LoginAsGuest(u => { Server.State.AddGift(u, 1, 5, "卡片"); Server.State.AddGift(u, 3, 500, "金幣"); });
		OpenGifts();
		Tap(Gift("卡片").gameObject);
		RunUntil(() => Said.StartsWith("已領取") && Gift("卡片") == null && Gift("金幣") != null);
		Assert.Equal(2, GlobalObjects.GetPlayer().spiritsArray.Count);
		Assert.Contains(user.Cards, c => c.CardId == 5);
		Assert.Single(user.Gifts);
	}

	[Fact]
	public void AGiftIsRefusedWithAFullBagOrFullMp()
	{
		GameServer.User user = LoginAsGuest(u => { u.BagLimit = 1; Server.State.AddGift(u, 1, 5, "卡片"); Server.State.AddGift(u, 5, 0, "麵包"); });
		OpenGifts();
		Tap(Gift("卡片").gameObject);
		Assert.Contains("背包已滿", Said);
		Tap(Gift("麵包").gameObject);
		Assert.Equal("目前體力已滿，不能使用麵包。", Said);
		Engine.Frames(10);
		Assert.Equal(2, user.Gifts.Count);
	}

	[Fact]
	public void TakeAllLeavesTheBread()
	{
		GameServer.User user = LoginAsGuest(u => { Server.State.AddGift(u, 5, 0, "麵包"); Server.State.AddGift(u, 2, 30, "聖水"); Server.State.AddGift(u, 1, 5, "卡片"); });
		OpenGifts();
		Tap(Find<GiftListControl>().takeAllButton);
		RunUntil(() => Said == "已領取2個禮物。");
		Assert.Equal(50, GlobalObjects.GetPlayer().crystal);
		Assert.Equal(2, GlobalObjects.GetPlayer().spiritsArray.Count);
		Assert.Equal(5, user.Gifts.Single().Type);
		Assert.NotNull(Gift("麵包"));
	}

	[Fact]
	public void TakeAllNeedsGiftsOtherThanBread()
	{
		GameServer.User user = LoginAsGuest();
		OpenGifts();
		Tap(Find<GiftListControl>().takeAllButton);
		Assert.Equal("沒有禮物可以領取。", Said);
		Server.State.AddGift(user, 5, 0, "麵包");
		MenuButtonsController.SetGiftPanelActive(false);
		OpenGifts();
		Tap(Find<GiftListControl>().takeAllButton);
		Assert.Equal("麵包無法使用一次全領。", Said);
	}
}

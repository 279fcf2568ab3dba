// Home, menus and quests (J13-J23): the home screen, scene changes, panels, the map, mission start, sweep, MP refill.
using System.Linq;
using UnityEngine;

public class HomeQuestTests : GameTest
{
	static T Field<T>(object o, string name) => (T)o.GetType().GetField(name).GetValue(o);
	static UILabel Label(object o, string name) => Field<UILabel>(o, name);

	[Fact]
	public void HomeShowsFriendsBadgesNewsDeckAndCollection()
	{
		PlayerPrefs.SetString("NewbieFlag", NewbieFlagManager.completeFlag);
		GameServer.User user = LoginAsGuest(u =>
		{
			u.Following.Add(1001);
			Server.State.AddGift(u, 3, 100, "金幣");
			u.Decks[0].Add(Server.State.AddCard(u, 6, 1).PoolId);
		});
		RunUntil(() => GlobalObjects.isNewsShowed);
		Assert.Equal("小明", Assert.Single(GlobalObjects.GetPlayer().followingList).name);
		Assert.Equal(user.Gifts.Count.ToString(), MenuButtonsController.instance.giftCounterLabel.text);
		Assert.Equal(GlobalObjects.NewsURL, Find<MAWebView>().url);
		RunUntil(() => GlobalObjects.collectionList.Count == 2);
		MainControl home = Find<MainControl>();
		string first = home.nameLabel.text;
		Assert.Equal(GlobalObjects.GetPlayer().deckData.deckList[0][0].name, first);
		Click("Card1");
		RunUntil(() => home.nameLabel.text != first);
		Assert.Equal(GlobalObjects.GetPlayer().deckData.deckList[0][1].name, home.nameLabel.text);
	}

	[Fact]
	public void StatusBarShowsThePlayerAndRegainsMpOverTime()
	{
		LoginAsGuest(u => u.Mp = 10);
		InforPanelController bar = Find<InforPanelController>();
		Engine.Frames(2);
		Assert.Equal("10/20", bar.mpLabel.text);
		Assert.Equal("玩家", bar.nameLabel.text);
		Assert.EndsWith("秒後回復1體力", bar.mpRestoreLabel.text);
		GlobalObjects.timeOffset += System.TimeSpan.FromSeconds(610);
		Engine.Frames(2);
		Assert.Equal("12/20", bar.mpLabel.text);
	}

	[Fact]
	public void DialogsReachTheirCallbacks()
	{
		LoginAsGuest();
		string answered = null;
		Find<MainControl>().GetComponent<MAComponent>().ShowConfirmDialog("標題", "確定嗎？", "好", "不要", () => answered = "yes", () => answered = "no");
		Assert.Equal("確定嗎？", Find<DialogControl>().labelMessage.text);
		Click("negativeButton");
		RunUntil(() => answered != null);
		Assert.Equal("no", answered);
		DialogManager.Instance.ShowAlertDialog("", "完成", "好", () => answered = "ok");
		Click("positiveButton");
		RunUntil(() => answered == "ok");
	}
}

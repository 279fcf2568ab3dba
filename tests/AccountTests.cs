// Account jobs from the title scene: guest and Facebook login, the new-player flow, deleting data, push registration.
using System.Linq;
using UnityEngine;

public class AccountTests : GameTest
{
	[Fact]
	public void GuestLoginOfAnExistingAccountReachesMain()
	{
		// LoginAsGuest returns the server's user, so these check that the client took its session
		// key, id and card count from the login.
		GameServer.User user = LoginAsGuest();
		Assert.Equal(user.SessionKey, GlobalObjects.GetSessionKey());
		Assert.Equal(user.Id, GlobalObjects.GetPlayer().user_id);
		Assert.Equal(user.Cards.Count, GlobalObjects.GetPlayer().spiritsArray.Count);
		Assert.NotNull(Find<MainControl>());
	}

	[Fact]
	public void RefusedGuestLoginsGoToTheNewbieFlowOrSupport()
	{
		// The banned user exists only on the server; its uuid and id go into prefs so the boot
		// below starts from that account.
		GameServer.User user = Server.State.NewUser("banned-uuid", "壞人", 1);
		user.Banned = true;
		PlayerPrefs.SetString("uuid", user.Uuid);
		PlayerPrefs.SetInt("userID", user.Id);
		Boot();
		Click("startButton");
		Click("PositiveButton");
		RunUntil(() => Shown("停權") != null);
		Click("PositiveButton");
		// The second confirm opens the support mail link, so the refusal ends at that link without
		// leaving the title scene.
		RunUntil(() => Engine.OpenedUrls.Contains("mailto:support@game-service.example"));
		Assert.Equal("TitleScene", Engine.LoadedLevel);

		// An uuid the server does not know is refused, and with HasUserNew set the flow goes to
		// Newbie instead.
		PlayerPrefs.SetString("uuid", "unknown-uuid");
		PlayerPrefsX.SetBool("HasUserNew", true);
		Boot();
		Click("startButton");
		Click("PositiveButton");
		RunUntil(() => Engine.LoadedLevel == "Newbie");
		// The default is true, so this passes only if the flag was written as false, not merely
		// left unset.
		Assert.False(PlayerPrefsX.GetBool("HasUserNew", true));
	}

	[Fact]
	public void DeviceWithoutAccountGetsTheNewbieIntroThenTheTutorialBattle()
	{
		Boot();
		Click("startButton");
		Click("PositiveButton");
		RunUntil(() => Engine.LoadedLevel == "Newbie");
		// While no owl dialog exists the ?. yields a null int?, and null > 0 is false, so the wait
		// goes on until the label has text.
		RunUntil(() => Find<OwlDialogControl>()?.dialogLabel.text.Length > 0);
		Click("maskSprite");
		Click("maskSprite");
		RunUntil(() => Engine.LoadedLevel == "NewbieBattle", 600);
	}

	[Fact]
	public void StorySkipGoesToNickname()
	{
		Boot();
		Load("Story");
		Engine.Frames(2);
		Assert.Equal("很久以前，知識的魔力守護著這片大陸。", Find<StoryControl>().storyLabel.text);
		// The story's music fades in, and out again as the next scene loads.
		RunUntil(() => GameObject.Find("B018_story")?.GetComponent<AudioSource>().volume == 0.3f);
		Click("skipBtn");
		// Both parts must hold at once, so the music object has to be gone after the switch, not
		// just faded.
		RunUntil(() => Engine.LoadedLevel == "Nickname" && GameObject.Find("B018_story") == null);
	}

	[Fact]
	public void NicknameGoesToSelectCard()
	{
		Boot();
		Load("Nickname");
		Engine.Frames(2);
		NicknameControl nick = Find<NicknameControl>();
		nick.nameInput.value = "小綠";
		nick.inviteIDInput.value = "AB, C";
		Click("nameConfirmButton");
		RunUntil(() => Engine.LoadedLevel == "SelectCard");
		Assert.Equal("小綠", NicknameControl.nickname);
		// The invite ID comes back as "ABC", with the comma and space of "AB, C" taken out.
		Assert.Equal("ABC", NicknameControl.inviteID);
	}

	[Fact]
	public void NicknameRefusesEmptyAndBannedNames()
	{
		Load("Nickname");
		Engine.Frames(2);
		Click("nameConfirmButton");
		Assert.Null(Find<DialogControl>());
		Find<NicknameControl>().nameInput.value = "我是GM";
		Click("nameConfirmButton");
		Engine.Frames(60);
		Assert.NotNull(Shown("此暱稱無法使用"));
		Assert.Equal("Nickname", Engine.LoadedLevel);
	}

	[Fact]
	public void FirstCardCreatesTheAccountAndGoesOnToMain()
	{
		Boot();
		// The statics are set as the Nickname scene leaves them, so SelectCard is loaded directly.
		NicknameControl.nickname = "小綠";
		NicknameControl.inviteID = "";
		Load("SelectCard");
		Engine.Frames(2);
		int card = Find<SelectCardControl>().cylinder.nowSpirit.id;
		Click("selectBtn");
		Click("PositiveButton");
		RunUntil(() => Engine.LoadedLevel == "DailyPoke");
		RunUntil(() => Find<MainControl>() != null);
		// The account is found by the uuid the game saved, which ties prefs, server and client to
		// the same user.
		GameServer.User user = Server.State.ByUuid(PlayerPrefs.GetString("uuid", ""));
		Assert.Equal("小綠", user.Name);
		Assert.Equal(card, user.Cards[0].CardId);
		Assert.Equal(user.Id, PlayerPrefs.GetInt("userID", 0));
		Assert.Equal(user.SessionKey, GlobalObjects.GetSessionKey());
		Assert.Equal(card, GlobalObjects.GetPlayer().spiritsArray[0].id);
	}

	[Fact]
	public void PushRegistrationReachesTheServer()
	{
		GameServer.User user = LoginAsGuest();
		RunUntil(() => user.PushToken != null);
		Assert.Equal(PlayerPrefs.GetString("endpointArn", ""), user.PushToken);
	}

	[Fact]
	public void DeletingGameDataWipesPrefsAndFilesAndReboots()
	{
		// A stored user id gives the wipe something to remove; the wait ends when the key reads
		// back as the -1 default.
		PlayerPrefs.SetInt("userID", 1001);
		Boot();
		string uuid = PlayerPrefs.GetString("uuid", ""), data = Application.persistentDataPath;
		File.WriteAllText(Path.Combine(data, "mobile_analytic_event.db"), "");
		Directory.CreateDirectory(Path.Combine(data, "cards"));
		Click("clearButton");
		Click("PositiveButton");
		RunUntil(() => PlayerPrefs.GetInt("userID", -1) == -1);
		// Only the analytics database may remain: the cards folder and anything else under the
		// data path is gone after the wipe.
		Assert.Equal(new[] { "mobile_analytic_event.db" }, Directory.GetFileSystemEntries(data).Select(Path.GetFileName));
		RunUntil(() => Engine.LoadedLevel == "Logo");
		RunUntil(() => Engine.LoadedLevel == "TitleScene");
		Assert.NotEqual(uuid, PlayerPrefs.GetString("uuid", ""));
	}

	[Fact]
	public void FacebookLoginBindsAGuestAccountAndLoadsFriends()
	{
		GameServer.User bot = Server.State.ByUuid("bot-1");
		GameServer.User user = LoginWithFacebook();
		Assert.Equal((FB.AccessToken, FB.AccountId), (user.FbToken, user.FbId));
		Assert.True(PlayerPrefsX.GetBool("isFBBind", false));
		MyPlayer player = GlobalObjects.GetPlayer();
		Assert.Equal(FB.AccountId, player.myFB.id);
		// The server's bot-1 account must appear among the friends with FB's first friend id.
		Assert.Equal(FB.FriendIds[0], player.fbFriendList.Single(f => f.user_id == bot.Id).fbUser.id);
		Assert.Equal(FB.InvitableIds.Count, player.fbInvitableUserList.Count);
		FB.Logout();
	}

	[Fact]
	public void CancelledFacebookLoginReenablesTheButton()
	{
		Boot();
		FB.TestCancelNextLogin = true;
		Click("fbStartButton");
		RunUntil(() => Shown("您已取消登入") != null);
		UIButton button = Find<TitleSceneControl>().fbStartButton.GetComponent<UIButton>();
		Assert.False(button.isEnabled);
		Click("PositiveButton");
		RunUntil(() => button.isEnabled);
		Assert.Equal("", PlayerPrefs.GetString("FBToken", ""));
		// After an earlier Facebook login only the big button shows; a cancel re-enables it as well.
		PlayerPrefs.SetString("FBToken", "token");
		Boot();
		FB.TestCancelNextLogin = true;
		Click("fbStartBigButton");
		RunUntil(() => Shown("您已取消登入") != null);
		UIButton big = Find<TitleSceneControl>().fbStartBigButton.GetComponent<UIButton>();
		Assert.False(big.isEnabled);
		Click("PositiveButton");
		RunUntil(() => big.isEnabled);
	}

	/// <summary>
	/// First active label containing the text, or null; hidden labels are skipped, so closed
	/// dialogs don't count.
	/// </summary>
	static UILabel Shown(string text) => UnityEngine.Object.FindObjectsOfType<UILabel>().FirstOrDefault(l => l.gameObject.activeInHierarchy && l.text.Contains(text));

	// The tutorial battle, played as the player plays it through the host's stand-in for its graphs (BattleGraph).
	static string State => Find<NewbieMissionCore>() ? NewbieBattleController.GetNowState() : "";

	static void CloseOwl()
	{
		// At least 20 and at most 40 passes of 10 frames each; after the 20th, a pass with no owl
		// dialog ends the loop, so with none ever shown it waits 200 frames. A dialog is clicked
		// only once its label has text.
		for (int i = 0; i < 40 && (Find<OwlDialogControl>() != null || i < 20); i++, Engine.Frames(10))
			if (Find<OwlDialogControl>()?.dialogLabel.text.Length > 0) Click("maskSprite");
	}

	// The tip shown, if any (the tips' root holds them, all off until one is shown).
	static Transform Tip() => Find<NewbieBattleTipsController>()?.newbieTips.transform.Cast<Transform>().FirstOrDefault(t => t.gameObject.activeInHierarchy);

	/// <summary>Boots and opens the tutorial battle, whose graph runs up to its first question.</summary>
	static void OpenTutorial()
	{
		Boot();
		// Progress is a static, so it is reset to None for the tutorial to show its tips from the
		// first.
		NewbieBattleTipsController.Progress = NewbieBattleTipsController.OwlTips.None;
		Load("NewbieBattle");
		RunUntil(() => State == BattleGraph.SelectQuestion);
	}

	/// <summary>One question: the tile of most elements (icons 05-08 over 02-04), then an answer.</summary>
	static void Round(bool right)
	{
		RunUntil(() => State == BattleGraph.SelectQuestion);
		// Tiles sort by their FSM "type" string, highest first, so per the summary a type of 05-08
		// wins over one of 02-04.
		Tap(UnityEngine.Object.FindObjectsOfType<NewbieBattleQuestionItem>().OrderByDescending(t => Vars(t).GetFsmString("type").Value).First());
		RunUntil(() => State == BattleGraph.SelectAnswer);
		Tap(UnityEngine.Object.FindObjectsOfType<NewbieBattleSelectionItem>().First(a => a.IsRightAns() == right));
	}

	[Fact]
	public void TutorialBattleIsWonAndGoesToTheStory()
	{
		OpenTutorial();
		Assert.Equal("新手教學", Find<NewbieMissionCore>().stageNameLabel.text);
		BattleRelatedData data = GlobalObjects.battleRelatedData;
		var tips = new List<string>();
		for (int n = 0; Engine.LoadedLevel != "Story"; n++)
		{
			// Sixty passes bound the loop, each handling one owl dialog, tip or question.
			Assert.True(n < 60, "the tutorial does not end");
			RunUntil(() => Engine.LoadedLevel == "Story" || State == BattleGraph.SelectQuestion || Find<OwlDialogControl>() != null || Tip() != null);
			if (Find<OwlDialogControl>() != null) CloseOwl();
			else if (Tip() is Transform tip)
			{
				tips.Add(tip.name);
				// The player follows the tip: taps its mask or button, or lets a card go over an enemy.
				if (tip.childCount > 0) Tap(tip.GetChild(0).gameObject);
				else
				{
					NewbieBattleSpiritItem card = Find<NewbieBattleSpiritItem>();
					NewbieBattleEnemyItem enemy = Find<NewbieBattleEnemyItem>();
					// The drag is played by hand: press on the card, point at the enemy for one
					// frame, then release; the card must end up targeting that enemy.
					card.gameObject.SendMessage("OnPress", true);
					Engine.Pointed = enemy.gameObject;
					Engine.Frame();
					card.gameObject.SendMessage("OnPress", false);
					Engine.Pointed = null;
					Assert.Same(enemy, card.customTarget);
				}
			}
			else if (State == BattleGraph.SelectQuestion) Round(true);
		}
		// The tips must come in exactly this order.
		Assert.Equal(new[] { "questionTypeAndCategoryTip", "selectQuestionTip", "spiritAndEnemyTip", "answerPanelTip", "selectAnswerTip", "suppressedByTip",
			"useSpecialSkillTip", "confirmToUseSpecialSkillTip", "assignEnemyTip", "selectQuestionToAnswerSkillTip", "answerSkillTip", "selectAnswerToAnswerSkillTip" }, tips);
		Assert.Equal(new[] { 1, 2, 99, 100 }, data.missionLog.battle.Select(b => b.pos));
		// The flags are reloaded so the check reads what the tutorial stored.
		NewbieFlagManager.LoadFlag();
		Assert.True(NewbieFlagManager.GetFlag(NewbieFlagManager.FlagType.Battle));
		Assert.True(Singleton<AndroidBackManager>.Instance.IsBackClickable);
	}

	[Fact]
	public void LosingOrGivingUpTheTutorialGoesBackToTheTitle()
	{
		OpenTutorial();
		Click("RetireButton");
		Click("PositiveButton");
		RunUntil(() => Shown("連線已中斷") != null);
		Click("PositiveButton");
		RunUntil(() => Engine.LoadedLevel == "TitleScene");
		// Retiring must leave the time scale back at 1.
		Assert.Equal(1f, Time.timeScale);

		OpenTutorial();
		while (Shown("聖水不足") == null)
		{
			// Each wrong answer follows a boost to the enemies' attack with their cooldown at 1,
			// so the cards fall until that notice shows.
			foreach (BattleEnemy e in GlobalObjects.GetEnemyData()) { e.atk_now = 99999; e.current_atk_cd = 1; }
			Round(false);
			RunUntil(() => Shown("聖水不足") != null || State == BattleGraph.SelectQuestion);
		}
		Click("negativeButton");
		RunUntil(() => Shown("放棄任務") != null);
		Click("PositiveButton");
		RunUntil(() => Engine.LoadedLevel == "TitleScene");
	}
}

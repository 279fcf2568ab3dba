// Account jobs from the title scene (J3–J12): guest and Facebook login, the new-player flow, deleting data, push registration.
using System.Linq;
using UnityEngine;

public class AccountTests : GameTest
{
	[Fact]
	public void GuestLoginOfAnExistingAccountReachesMain()
	{
		GameServer.User user = LoginAsGuest();
		Assert.Equal(user.SessionKey, GlobalObjects.GetSessionKey());
		Assert.Equal(user.Id, GlobalObjects.GetPlayer().user_id);
		Assert.Equal(user.Cards.Count, GlobalObjects.GetPlayer().spiritsArray.Count);
		Assert.NotNull(Find<MainControl>());
	}

	[Fact]
	public void RefusedGuestLoginsGoToTheNewbieFlowOrSupport()
	{
		GameServer.User user = Server.State.NewUser("banned-uuid", "壞人", 1);
		user.Banned = true;
		PlayerPrefs.SetString("uuid", user.Uuid);
		PlayerPrefs.SetInt("userID", user.Id);
		Boot();
		Click("startButton");
		Click("positiveButton");
		RunUntil(() => Shown("停權") != null);
		Click("positiveButton");
		RunUntil(() => Engine.OpenedUrls.Contains("mailto:support@game-service.example"));
		Assert.Equal("TitleScene", Engine.LoadedLevel);

		PlayerPrefs.SetString("uuid", "unknown-uuid");
		PlayerPrefsX.SetBool("HasUserNew", true);
		Boot();
		Click("startButton");
		Click("positiveButton");
		RunUntil(() => Engine.LoadedLevel == "Newbie");
		Assert.False(PlayerPrefsX.GetBool("HasUserNew", true));
	}

	[Fact]
	public void DeviceWithoutAccountGetsTheNewbieIntroThenTheTutorialBattle()
	{
		Boot();
		Click("startButton");
		Click("positiveButton");
		RunUntil(() => Engine.LoadedLevel == "Newbie");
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
		NicknameControl.nickname = "小綠";
		NicknameControl.inviteID = "";
		Load("SelectCard");
		Engine.Frames(2);
		int card = Find<SelectCardControl>().cylinder.nowSpirit.id;
		Click("selectBtn");
		Click("positiveButton");
		RunUntil(() => Engine.LoadedLevel == "DailyPoke");
		RunUntil(() => Find<MainControl>() != null);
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
		PlayerPrefs.SetInt("userID", 1001);
		Boot();
		string uuid = PlayerPrefs.GetString("uuid", ""), data = Application.persistentDataPath;
		File.WriteAllText(Path.Combine(data, "mobile_analytic_event.db"), "");
		Directory.CreateDirectory(Path.Combine(data, "cards"));
		Click("clearButton");
		Click("positiveButton");
		RunUntil(() => PlayerPrefs.GetInt("userID", -1) == -1);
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
		Click("positiveButton");
		RunUntil(() => button.isEnabled);
		Assert.Equal("", PlayerPrefs.GetString("FBToken", ""));
	}

	static UILabel Shown(string text) => UnityEngine.Object.FindObjectsOfType<UILabel>().FirstOrDefault(l => l.gameObject.activeInHierarchy && l.text.Contains(text));

	// The tutorial battle's graphs are not written: these call, in the graph's order, what they call.
	NewbieMissionCore core;
	NewbieBattleController Battle => core.GetComponent<NewbieBattleController>();
	static NewbieBattleEnemyItem[] Enemies => NewbieMissionCore.enemyItemList.Where(e => e.GetBattleID() == GlobalObjects.battleRelatedData.nowBattleIndex && e.GetNowHP() > 0).ToArray();

	static void CloseOwl()
	{
		for (int i = 0; i < 40 && (Find<OwlDialogControl>() != null || i < 20); i++, Engine.Frames(10))
			if (Find<OwlDialogControl>()?.dialogLabel.text.Length > 0) Click("maskSprite");
	}

	/// <summary>The tutorial battle's opening (NewbieMissionCore's graph) up to the first enemies.</summary>
	void OpenTutorial()
	{
		Boot();
		NewbieBattleTipsController.Progress = NewbieBattleTipsController.OwlTips.None;
		Load("NewbieBattle");
		Engine.Frame();
		core = Find<NewbieMissionCore>();
		foreach (string step in new[] { "FSMInit", "MissionInit", "SceneInit", "SceneInitFinish", "ShowScene", "QuestionCheck", "QuestionCheckFinished", "DownloadNeededSprite", "DownloadFinished" })
			if (step.EndsWith("Finish") || step.EndsWith("Finished")) Await(core, step); else Step(core, step);
		// The card prefab holds one effect per element under each effect object, and no target of its own.
		NewbieBattleSpiritItem card = core.spiritPrefab.GetComponent<NewbieBattleSpiritItem>();
		foreach (GameObject g in new[] { card.tattooObject, card.showAtkEffectGO, card.showSpecEffectGO, card.skillEffectGO, card.readyEffectGO, EffectControl.Instance.showEnemyPreb })
			foreach (string color in new[] { "Red", "Blue", "Yellow" })
				g.transform.Find(color);
		card.customTarget = null;
		Step(core, "InstantiateCards");
		Spawn();
	}

	/// <summary>One question: the tile of most elements (icons 05-08 over 02-04), the right answer, the cards' attacks, the enemies' turn, a new question on the tile.</summary>
	void Round()
	{
		NewbieBattleQuestionItem tile = UnityEngine.Object.FindObjectsOfType<NewbieBattleQuestionItem>().OrderByDescending(t => Vars(t).GetFsmString("type").Value).First();
		Step(tile, "SetQuestion");
		NewbieQuestionPanelController panel = Find<NewbieQuestionPanelController>();
		foreach (string step in new[] { "ResetText", "Init", "ShowText" }) Step(panel, step);
		string order = Vars(tile).GetFsmString("ansOrderString").Value;
		var answers = UnityEngine.Object.FindObjectsOfType<NewbieBattleSelectionItem>().OrderBy(a => a.name).ToArray();
		for (int k = 0; k < 4; k++) Step(answers[k], "SetAnswer", order[k] - '0');
		Vars(panel).GetFsmString("ansOrderString").Value = order;
		Vars(panel).GetFsmInt("selectAnsId").Value = order.IndexOf('0');
		foreach (var a in answers) Step(a, "UpdateButtonColor", a.IsRightAns());
		Step(panel, "SetQuestionLog");
		foreach (var c in UnityEngine.Object.FindObjectsOfType<NewbieBattleSpiritItem>())
		{
			c.UpdateSpeCD();
			Step(c, "CheckIsAbleToAttack");
			if (!Vars(c).GetFsmBool("isAbleToAttack").Value) continue;
			foreach (string step in new[] { "PrepareToAtk", "CheckAnswerSkill", "Attack" }) Step(c, step);
			Await(c, "AttackFinished");
		}
		Engine.Frames(30);
		foreach (var e in Enemies)
		{
			Step(e, "DecreaseTurn");
			if (!Vars(e).GetFsmBool("isAttack").Value) continue;
			Step(e, "Attack");
			Await(e, "AttackFinished");
		}
		Step(tile, "Init");
		CloseOwl();
	}

	/// <summary>A battle's start: its enemies, the owl's tips, the question tiles; in battle 2 the player aims a card.</summary>
	void Spawn()
	{
		Step(core, "CheckIsBattle");
		Step(Battle, "EnemyInstatiate");
		CloseOwl();
		foreach (var t in UnityEngine.Object.FindObjectsOfType<NewbieBattleQuestionItem>()) Step(t, "Init");
		if (GlobalObjects.battleRelatedData.nowBattleIndex != 2) return;
		Step(Enemies[0], "AimedAnimation");
		CloseOwl();
	}

	[Fact]
	public void TutorialBattleIsWonAndGoesToTheStory()
	{
		OpenTutorial();
		Assert.Equal("新手教學", core.stageNameLabel.text);
		for (int b = 0; b < 3; b++)
		{
			if (b > 0) Spawn();
			for (int n = 0; Enemies.Length > 0; n++)
			{
				Assert.True(n < 10, "battle " + b + " does not end");
				Round();
			}
			Step(Battle, "BattleWin");
			CloseOwl();
			Await(core, "AnimationFinished");
		}
		Assert.Equal(3, GlobalObjects.battleRelatedData.missionLog.battle.Count);
		Step(core, "MissionComplete");
		RunUntil(() => Find<OwlDialogControl>() != null);
		CloseOwl();
		RunUntil(() => Engine.LoadedLevel == "Story");
		NewbieFlagManager.LoadFlag();
		Assert.True(NewbieFlagManager.GetFlag(NewbieFlagManager.FlagType.Battle));
		Assert.True(Singleton<AndroidBackManager>.Instance.IsBackClickable);
	}

	[Fact]
	public void LosingOrGivingUpTheTutorialGoesBackToTheTitle()
	{
		OpenTutorial();
		Click("RetireButton");
		Click("positiveButton");
		RunUntil(() => Shown("連線已中斷") != null);
		Click("positiveButton");
		RunUntil(() => Engine.LoadedLevel == "TitleScene");
		Assert.Equal(1f, Time.timeScale);

		OpenTutorial();
		Step(Battle, "BattleLose");
		Await(core, "AnimationFinished");
		Step(Battle, "CheckIfContinue");
		RunUntil(() => Shown("聖水不足") != null);
		Click("negativeButton");
		RunUntil(() => Shown("放棄任務") != null);
		Click("positiveButton");
		Await(core, "False");
		Step(Battle, "MissionEnd");
		RunUntil(() => Engine.LoadedLevel == "TitleScene");
	}
}

// Services: options and audio, the help ticket, the web view and analytics, localised text, and the server
// calls that no screen makes.
using System.Linq;
using Amazon.MobileAnalytics.MobileAnalyticsManager;
using UnityEngine;

/// <summary>
/// Tests for services that are not part of the game flow: options and sound, the help form, the
/// news web view with its analytics, localised labels, and server calls made directly through the
/// API classes.
/// </summary>
public class ServicesTests : GameTest
{
	/// <summary>
	/// Returns null when no object has that name; a null name passes through ?. without throwing.
	/// </summary>
	static AudioSource Sound(string name) => GameObject.Find(name)?.GetComponent<AudioSource>();

	/// <summary>
	/// Status 1 means still waiting. Success sets it to 0, and failure sets the status the callback
	/// reports, so the wait ends on either. Anything other than 0 fails the test.
	/// </summary>
	static T Run<T>(T api, Action<T> start) where T : APIBase
	{
		int status = 1;
		api.SetCallBack(_ => status = 0, (_, s, __) => status = s);
		start(api);
		RunUntil(() => status != 1);
		Assert.Equal(0, status);
		return api;
	}

	[Fact]
	public void OptionsAreKeptInPrefsAndObeyedByTheAudio()
	{
		LoginAsGuest();
		// The home screen's music (the title's, which plays on), through the one controller that the first scene made.
		NewAudioController audio = NewAudioController.GetInstance();
		// Waits until the title's login music is playing. The ?. calls allow for the clip or its
		// object not existing yet.
		RunUntil(() => Sound(audio._B001_login?.name)?.isPlaying == true);
		// A button as the prefabs hold them, with its click sound through the old AudioController.
		Engine.RegisterScene("Sounds", new SceneObject("clickButton", typeof(ButtonPlaySE)));
		Application.LoadLevelAdditiveAsync("Sounds");
		Click("openOptionButton");
		Click("bgmButtonOn");
		Click("seButtonOn");
		Click("reButtonOff");
		Assert.True(Sound(audio._B001_login.name).mute);
		// The true defaults mean a missing key counts as on, so this passes only if both keys were
		// stored as false. The RE key, whose default is false, must have been stored as true.
		Assert.False(PlayerPrefsX.GetBool("isBGMOn", true) || PlayerPrefsX.GetBool("isSEOn", true));
		Assert.True(PlayerPrefsX.GetBool("isREOn", false));
		Click("clickButton");
		DialogManager.Instance.ShowAlertDialog("", "off", "OK");
		Engine.Frames(5);
		// With sound effects off, neither the click nor the dialog may create its sound object.
		Assert.Null(GameObject.Find("NGUI Sound"));
		Assert.Null(GameObject.Find(audio._S016_dialogBox.name));

		// This click turns sound effects back on; the click and the dialog must then make their
		// sounds, and the click clip must be AudioController's.
		Click("seButtonOff");
		Click("clickButton");
		DialogManager.Instance.ShowAlertDialog("", "on", "OK");
		RunUntil(() => GameObject.Find(audio._S016_dialogBox.name) != null);
		Assert.Equal(Find<AudioController>()._buttonClickSE, Sound("NGUI Sound").clip);
	}

	[Fact]
	public void AHelpTicketReachesTheFeedbackService()
	{
		GameServer.User user = LoginAsGuest();
		Click("openHelpButton");
		HelpPanelControl help = Find<HelpPanelControl>();
		help.nameInput.value = "小明";
		help.emailInput.value = "ming@mail.example";
		help.deviceInput.value = "phone";
		help.descInput.value = "卡住了";
		help.typePop.value = "建議與回饋";
		Click("submitButton");
		RunUntil(() => Dialog() == "感謝您的支持與回報，我們將盡快處理。");
		// The one stored report must carry the player's id, the email typed and issue_id "82".
		Assert.Equal(new[] { user.Id.ToString(), "ming@mail.example", "82" }, new[] { "user_id", "email", "issue_id" }.Select(k => Server.State.Reports.Single()[k]));
		// The description field is emptied after a successful send.
		Assert.Equal("", help.descInput.value);
	}

	[Fact]
	public void AHelpTicketNeedsEveryFieldAndAType()
	{
		LoginAsGuest();
		Click("openHelpButton");
		HelpPanelControl help = Find<HelpPanelControl>();
		help.nameInput.value = "小明";
		help.emailInput.value = "ming@mail.example";
		help.descInput.value = "卡住了";
		Click("submitButton");
		// With the device field empty, the form refuses before checking the type.
		Assert.Equal("資料不完全，請填寫必填資料。", Dialog());
		help.deviceInput.value = "phone";
		Click("submitButton");
		Assert.Equal("請選擇類型", Dialog());
		// Thirty frames give a send time to reach the server. No report may arrive.
		Engine.Frames(30);
		Assert.Empty(Server.State.Reports);
	}

	[Fact]
	public void TheNewsButtonOpensTheWebViewAndTracksTheTap()
	{
		GameServer.User user = LoginAsGuest();
		// The four event lists are cleared after login, so each Single below counts only the news
		// tap.
		FlurryAgent.Events.Clear();
		AppsFlyer.Events.Clear();
		GoogleAnalytics.Events.Clear();
		MobileAnalyticsManager.RecordedEvents.Clear();
		Click("openNewsButton");
		WebviewPanelController panel = Find<WebviewPanelController>();
		UniWebView view = panel.webview.GetComponent<UniWebView>();
		Assert.True(view.isShowing);
		Assert.Equal(GlobalObjects.NewsURL, view.loadedUrl);
		// Mixpanel events go to the in-process server through the host map, so the test waits for
		// them. The last one must carry the player's id as distinct_id.
		RunUntil(() => Server.State.MixpanelEvents.Any(e => (string)e["event"] == "tap_news"));
		Assert.Equal(user.Id.ToString(), (string)Server.State.MixpanelEvents.Last()["properties"]["distinct_id"]);
		Assert.Equal("tap_news", FlurryAgent.Events.Single().Key);
		Assert.Equal("tap_news", AppsFlyer.Events.Single().Key);
		Assert.StartsWith("tap_news|time|", GoogleAnalytics.Events.Single());
		Assert.Equal("tap_news", MobileAnalyticsManager.RecordedEvents.Single().EventType);

		panel.escButton.SendMessage("OnClick");
		// The close button must hide the web view and the panel together.
		Assert.False(view.isShowing || panel.gameObject.activeSelf);
	}

	[Fact]
	public void ALabelShowsItsLocalisedText()
	{
		// A one-object scene with a label translated by key "ok" and the suffix "!", so the
		// expected text is "OK!".
		Engine.RegisterScene("Locale", new SceneObject("okLabel", typeof(UILabel), typeof(SimpleLocaleTextTranslate)) { Values = { ["m_key"] = "ok", ["m_exStringAfterKey"] = "!" } });
		Load("Locale");
		RunUntil(() => GameObject.Find("okLabel").GetComponent<UILabel>().text == "OK!");
		// Switching to Traditional Chinese must change what LocaleText returns for the same key.
		LoadLocalizeData.Instance.Init(SystemLanguage.ChineseTraditional);
		Assert.Equal("取消", LoadLocalizeData.Instance.LocaleText("cancel"));
	}

	[Fact]
	public void DeckListAndFriendSearchAnswerFromTheServer()
	{
		GameServer.User user = LoginAsGuest();
		string key = GlobalObjects.GetSessionKey();
		DeckListAPI decks = Run(new DeckListAPI(key), a => a.Start());
		Assert.Equal(user.Decks, decks.GetDeckList());
		Assert.Equal(user.ActiveDeck, decks.GetActiveDeckID());
		GameServer.User bot = Server.State.Users.Values.First(u => u.Name == "阿花");
		// The search uses the other player's invite code; the result must be that player, with
		// their first card as leader.
		FriendSearchAPI search = Run(new FriendSearchAPI(key, bot.InviteCode, ""), a => a.Start());
		Assert.Equal(new[] { bot.Id }, search.GetFriendList().Select(p => p.user_id));
		Assert.Equal(bot.Cards[0].CardId, search.GetFriendList()[0].leader.id);
	}

	[Fact]
	public void AMessageSentIsListedOnBothSides()
	{
		GameServer.User user = LoginAsGuest();
		GameServer.User bot = Server.State.Users.Values.First(u => u.Name == "阿花");
		Run(new MessageSendAPI(GlobalObjects.GetSessionKey(), new List<int> { bot.Id }, "你好"), a => a.Start());
		Assert.Equal((user.Id, bot.Id, "你好"), Server.State.Messages.Select(m => (m.From, m.To, m.Text)).Single());
		// The list call must return the sent message with the same sender, receiver and text as
		// the server stored.
		Message message = Run(new MessageListAPI(GlobalObjects.GetSessionKey()), a => a.Start()).GetMessageList().Single();
		Assert.Equal((user.Id, bot.Id, "你好"), (message.user_id, message.target_user_id, message.text));
	}

	[Fact]
	public void AProblemReportIsKeptByTheServer()
	{
		LoginAsGuest();
		Run(new ProblemReportAPI(GlobalObjects.GetSessionKey(), "小明", "ming@mail.example", "phone", 3, "卡住了", "log", "GPA.1"), a => a.Start());
		// Number 3 must come back as the string "3" in the stored report.
		Assert.Equal(new[] { "ming@mail.example", "3", "GPA.1" }, new[] { "email", "questionType", "iapOrderID" }.Select(k => Server.State.Reports.Single()[k]));
	}
}

// The scene table: what Unity's scene files would hold, per scene name that the game loads: the root
// objects (name, tag, components), the scene's controller and the objects that the code finds by name or tag.
using System;
using System.Linq;
using UnityEngine;

public static class SceneTable
{
	// The scenes that PreMain adds (LoadLevelAdditiveAsync); the menu finds their roots by the scene's name as tag.
	static readonly string[] additive = { "Main", "Quests", "QuestsCity", "Spirits", "Invoke", "Shop", "Friends", "Tournament" };

	static SceneObject O(string name, params Type[] components) => new SceneObject(name, components);
	// An object the scene holds switched off (a field of that name on its parent points at it).
	static SceneObject Off(string name, params Type[] components) => new SceneObject(name, components) { Active = false };
	// An object holding n children (an array or list field of that name holds them).
	static SceneObject Many(string name, int n, params Type[] components) => new SceneObject(name) { Children = Enumerable.Range(0, n).Select(i => O(name + i, components)).ToList() };
	// The enhance/evolve animation: its material slots hold a frame sprite each.
	static SceneObject Anim(string name, Type type) => new SceneObject(name, type, typeof(Animator)) { Active = false, Children = { new SceneObject("matSpiritsSprite") {
		Children = Enumerable.Range(0, 8).Select(i => new SceneObject("mat" + i) { Children = { O("frame", typeof(UISprite)) } }).ToList() } } };
	// An inspector value of the object's components (a name, or names, for a reference field: the scene's object of that name).
	static SceneObject Set(this SceneObject so, string field, object value) { so.Values[field] = value; return so; }
	static SceneObject Numbered<TC>(string holder, string name) => new SceneObject(holder) { Children = Enumerable.Range(1, 3).Select(i => O(name + i, typeof(TC)).Set("id", i)).ToList() };
	// A city map's signboards: one StageItem per stage, named after the stage id (city, order).
	static SceneObject Kanbans(int city) => new SceneObject("kanbanList" + city) { Children = Enumerable.Range(1, 3).Select(i => new SceneObject("Stage" + city + i, typeof(StageItem)) {
		Children = { O("Sprite", typeof(UISprite)), O("SpriteNow", typeof(UISprite)) } }.Set("stagePanelController", "StagePanelController")).ToList() };
	static SceneObject T(string tag, string name, params Type[] components) => new SceneObject(name, components) { Tag = tag };
	static SceneObject Cam(params Type[] more) => T("MainCamera", "Main Camera", more.Prepend(typeof(Camera)).ToArray());
	static SceneObject[] Battle => new[] { Cam(typeof(Skybox), typeof(CameraShakeController)), O("Camera", typeof(Camera)),
		O("EnemyAndChest Camera", typeof(Camera)), O("CameraRoot"), O("AnsPanel"), O("Balls"), O("ChestContainer") };
	// The battle card prefab (the core's spiritPrefab): each effect object holds one effect per element, which the card
	// finds by name (Common.DeepFind), and a card aims at no enemy (customTarget) until the player drags it onto one.
	static GameObject Card<T>() where T : Component
	{
		GameObject prefab = Resources.Load<GameObject>("spiritPrefab/" + typeof(T).Name);
		dynamic card = prefab.GetComponent<T>();
		foreach (GameObject effect in new GameObject[] { card.tattooObject, card.showAtkEffectGO, card.showSpecEffectGO, card.skillEffectGO, card.readyEffectGO })
			ByElement(effect);
		if (card is NewbieBattleSpiritItem)
		{
			UnityEngine.Object.DestroyImmediate(card.customTarget.gameObject);
			card.customTarget = null;
		}
		return prefab;
	}
	static void ByElement(GameObject effect) { foreach (string color in new[] { "Red", "Blue", "Yellow" }) effect.transform.Find(color).gameObject.SetActive(false); }

	static void Scene(string name, params SceneObject[] roots)
	{
		if (additive.Contains(name))
			foreach (SceneObject root in roots) root.Tag = name;
		else
			roots = new[] { O("UI Root", typeof(UIRoot)), T("Audio", "NewAudioController", typeof(NewAudioController)) }.Concat(roots).ToArray();
		Engine.RegisterScene(name, roots);
	}

	public static void Register()
	{
		// The effect prefab's enemy entry effect holds one effect per element too.
		ByElement(Resources.Load<GameObject>("EffectControl").GetComponent<EffectControl>().showEnemyPreb);
		Scene("Start", O("LoadTitleScene", typeof(LoadTitleScene)), O("FBController", typeof(FBController)),
			O("AWSAnalyticsController", typeof(AWSAnalyticsController)), O("FlurryController", typeof(FlurryController)),
			O("AppsFlyerController", typeof(AppsFlyerController)));
		Scene("Logo", Cam(), O("LogoControl", typeof(LogoControl), typeof(MAComponent)));
		Scene("TitleScene", Cam(), new SceneObject("TitleSceneControl", typeof(TitleSceneControl), typeof(MAComponent)) { Children = { Off("newbieTips100"), O("clearButton", typeof(ClearCacheButton), typeof(MAComponent)) } });
		Scene("Newbie", Cam(), O("NewbieControl", typeof(NewbieControl), typeof(MAComponent)));
		Scene("NewbieBattle", Battle.Concat(new[] { O("Cards"), O("Enemy0Effect", typeof(NewbieEnemyEffectPoolController)), O("Enemy1Effect", typeof(NewbieEnemyEffectPoolController)),
			new SceneObject("Questions") { Children = "123".Select(c => O(c.ToString(), typeof(NewbieBattleQuestionItem), typeof(UILabel), typeof(PlayMakerFSM))).ToList() },
			new SceneObject("Selections") { Children = "1234".Select(c => O(c.ToString(), typeof(NewbieBattleSelectionItem), typeof(UIButton), typeof(UILabel), typeof(PlayMakerFSM), typeof(MAComponent))).ToList() },
			O("NewbieMissionCore", typeof(NewbieMissionCore), typeof(NewbieBattleController), typeof(PlayMakerFSM), typeof(MAComponent), typeof(BattleGraph))
				.Set("cardsParent", "Cards").Set("spiritPrefab", Card<NewbieBattleSpiritItem>()),
			O("QuestionPanelController", typeof(NewbieQuestionPanelController), typeof(PlayMakerFSM), typeof(MAComponent)),
			O("NewbieBattleTipsController", typeof(NewbieBattleTipsController), typeof(MAComponent)),
			O("RetireButton", typeof(NewbieRetireButtonController), typeof(PlayMakerFSM), typeof(MAComponent)) }).ToArray());
		Scene("Story", Cam(), O("StoryControl", typeof(StoryControl), typeof(MAComponent)));
		Scene("Nickname", Cam(), O("NicknameControl", typeof(NicknameControl), typeof(MAComponent)));
		Scene("SelectCard", Cam(), O("SelectCardControl", typeof(SelectCardControl), typeof(MAComponent)));
		Scene("DailyPoke", Cam(), O("DailyPokeControl", typeof(DailyPokeControl)));
		Scene("PreMain", Cam(typeof(Animator), typeof(SceneCameraController)), O("CardCamera", typeof(Camera)), O("GiftPanel"),
			new SceneObject("CommonObjectsController", typeof(CommonObjectsController), typeof(PreMainControl)) { Children = { Many("townName", 3), Numbered<CityItem>("citys", "CityItem") } },
			new SceneObject("MenuButtonsController", typeof(MenuButtonsController), typeof(MAComponent)) { Children = {
				Off("optionPanel", typeof(OptionsControl)), Off("helpPanel", typeof(HelpPanelControl)),
				new SceneObject("menuButtons") { Children = new[] { "Main", "Quests", "Spirits", "Invoke", "Shop", "Friends" }
					.Select(s => O(s, typeof(MenuButtonScript), typeof(UIButton), typeof(BoxCollider)).Set("sceneName", s)).ToList() },
				O("tournamentButton", typeof(ChangeSceneButton), typeof(UIButton)).Set("sceneName", "Tournament").Set("isLoadPreMain", true),
				Off("menuPanel", typeof(MenuPanelControl)), Off("newsPanel", typeof(WebviewPanelController)), Off("giftPanel", typeof(GiftListControl), typeof(MAComponent)),
				new SceneObject("statusPanel", typeof(MyStatusPanelController), typeof(SystemMenuEscControl)) { Active = false, Children = { Many("starsList", 6) } }.Set("menuPanel", "menuPanel"),
				Off("snPanel", typeof(SNPanelControl), typeof(SystemMenuEscControl), typeof(MAComponent)).Set("menuPanel", "menuPanel") } }
				.Set("spiritSceneButton", "Spirits").Set("shopSceneButton", "Shop").Set("invokeSceneButton", "Invoke"),
			O("InforPanelController", typeof(InforPanelController), typeof(MAComponent)));
		Scene("Main", new SceneObject("MainControl", typeof(MainControl), typeof(MAComponent)) { Children = { O("MainQuestsButton", typeof(MainQuestsButton)) } });
		Scene("Quests", new SceneObject("QuestsCore_New", typeof(QuestsCore_New), typeof(MAComponent)) { Children = { Numbered<CityButton>("cities", "City") } });
		Scene("QuestsCity", Off("StagePanelController", typeof(StagePanelController), typeof(MAComponent)),
			new SceneObject("CityControl", typeof(CityControl), typeof(MAComponent)) { Children = { Many("cityMaps", 3), Many("cityMapsBg", 3), Kanbans(1), Kanbans(2), Kanbans(3),
				O("eventButton", typeof(StageItem), typeof(UIButton)).Set("stagePanelController", "StagePanelController") } });
		Scene("Spirits", new SceneObject("SpiritsCore", typeof(SpiritsCore), typeof(SpiritSceneController), typeof(MAComponent)) { Children = {
			// The "where it appears" list sits beside the card panels, so it stays shown when they hide.
			new SceneObject("deckController", typeof(DeckController), typeof(CardAppearListController), typeof(MAComponent)) { Children = {
				new SceneObject("poolController") { Children = { Many("sortButtons", 9), Off("spiritInforPanelController", typeof(SpiritInforPanelController)) } } } },
			new SceneObject("enhanceController") { Children = { Anim("enhObjectController", typeof(EnhanceObjectController)) } },
			new SceneObject("evolveController") { Children = { Anim("evoObjectController", typeof(EvolveObjectController)) } } } });
		Scene("Invoke", new SceneObject("InvokeCore", typeof(InvokeCore), typeof(MAComponent)) { Children = { Off("touchDetectionMask"), Off("invoke1Anim", typeof(Animator)),
			Off("invoke10Anim", typeof(Animator)), Many("invoke10Renderer", 10, typeof(Renderer)), Many("invoke10CardBackRenderer", 10, typeof(Renderer)),
			new SceneObject("spiritInforPanel10Controller") { Active = false, Children = { Many("spiritSprites", 10) } } } });
		Scene("Shop", O("ShopListController", typeof(ShopListController), typeof(MAComponent)));
		Scene("Friends", new SceneObject("FriendsCore", typeof(FriendsCore), typeof(MAComponent)) { Children = {
			Off("friendListPanel", typeof(FriendListController)).Set("statusPanelController", "friendStatusPanel"),
			new SceneObject("friendStatusPanel", typeof(StatusPanelController), typeof(TweenScale)) { Active = false, Children = { Many("starsList", 6) } },
			Off("requestMessagePanel", typeof(RequestListController), typeof(MAComponent)), Off("requestMPPanel", typeof(RequestMPListController), typeof(MAComponent)),
			Off("fbInvitePanel", typeof(InvitableListController)) } }.Set("requestListController", "requestMessagePanel"));
		Scene("Tournament", O("TournamentCore", typeof(TournamentCore), typeof(MAComponent)), O("recordButton", typeof(ChangeSceneButton)).Set("sceneName", "TournamentRecord"));
		Scene("TournamentRanking", Cam(), O("TournamentRankingCore", typeof(TournamentRankingCore), typeof(MAComponent)));
		Scene("TournamentRecord", Cam(), O("NoRecord", typeof(UILabel)), O("TournamentRecordCore", typeof(TournamentRecordCore), typeof(MAComponent)),
			O("backButton", typeof(ChangeSceneButton)).Set("sceneName", "Tournament").Set("isLoadPreMain", true));
		Scene("NewBattle", Battle.Concat(Enumerable.Range(0, 3).Select(i => O("Enemy" + i + "Effect", typeof(EnemyEffectPoolController))))
			.Concat(Enumerable.Range(0, 3).Select(i => O("Question" + i, typeof(NewBattleQuestionItem), typeof(UILabel), typeof(PlayMakerFSM), typeof(MAComponent))))
			.Concat(Enumerable.Range(0, 4).Select(i => O("Selection" + i, typeof(NewBattleSelectionItem), typeof(UIButton), typeof(UILabel), typeof(PlayMakerFSM), typeof(MAComponent))))
			.Concat(Enumerable.Range(0, 4).Select(i => O("OrderingSelection" + i, typeof(OrderingSelectionController), typeof(PlayMakerFSM), typeof(MAComponent)))).Concat(new[] { O("RewardBG"),
			O("ComboPanelController", typeof(ComboPanelController)), O("RetireButton", typeof(RetireButtonController), typeof(PlayMakerFSM), typeof(MAComponent)),
			O("OrderQController", typeof(OrderQController), typeof(PlayMakerFSM)),
			O("OrderingQuestionPanelController", typeof(OrderingQuestionPanelController), typeof(PlayMakerFSM), typeof(MAComponent)),
			O("MissionCore", typeof(MissionCore), typeof(BattleController), typeof(PlayMakerFSM), typeof(MAComponent), typeof(BattleGraph)).Set("spiritPrefab", Card<NewBattleSpiritItem>()),
			O("QuestionPanelController", typeof(NewQuestionPanelController), typeof(PlayMakerFSM), typeof(MAComponent)),
			O("CompetitorController", typeof(CompetitorController)) }).ToArray());
		Scene("BattleEnding", Cam(), O("BattleEndCore", typeof(BattleEndCore), typeof(MAComponent)));
	}
}

// The scene table: what Unity's scene files would hold, per scene name that the game loads: the root
// objects (name, tag, components), the scene's controller and the objects that the code finds by name or tag.
using System;
using System.Collections.Generic;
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
	// Tutorial tips, off until the code shows them, each holding its button.
	static SceneObject Tips(this SceneObject so, params int[] ids) => ids.Aggregate(so, (s, i) => s.Tip(i, O("newbieTips" + i + "Btn")));
	// A tutorial tip holding these objects (its buttons, stand-in cards), which the controller's fields of their names point at.
	static SceneObject Tip(this SceneObject so, int id, params SceneObject[] held) => so.Holding(Off("newbieTips" + id), held);
	// The tutorial battle's tips in their root, all off until the code shows one: a tip closes on its "Mask" or holds the
	// button that goes on ("tip/child").
	static SceneObject BattleTips(this SceneObject so, params string[] tips)
	{
		so.Children.Add(new SceneObject("newbieTips") { Active = false, Children = tips.Select(t => t.Split('/'))
			.Select(t => new SceneObject(t[0]) { Active = false, Children = t.Skip(1).Select(child => O(child)).ToList() }).ToList() });
		foreach (string name in tips.SelectMany(t => t.Split('/')).Append("newbieTips").Where(n => n != "Mask")) so.Set(name, name);
		return so;
	}
	// A child holding these objects, to which the object's fields of their names point.
	static SceneObject Holding(this SceneObject so, SceneObject holder, params SceneObject[] held)
	{
		holder.Children.AddRange(held);
		so.Children.Add(holder);
		foreach (SceneObject h in held) so.Set(h.Name, h.Name);
		return so;
	}
	// The parts that the card views share, by the names of the fields that point at them; the center panel's one confirm
	// button is each view's start button.
	static SceneObject Shared(this SceneObject so) => new[] { "poolController", "spiritInforPanelController", "topPanelController", "centerPanelController",
		"cardAppearListController", "collectionCenterPoolPanel", "confirmButton" }.Aggregate(so, (s, name) => s.Set(name, name))
		.Set("newbieSpiritInforPanelController", "spiritInforPanelController").Set("topPanelControl", "topPanelController")
		.Set("startEnhanceButton", "confirmButton").Set("startEvolveButton", "confirmButton").Set("sellButton", "confirmButton");
	// A search field (the controller's field of that name): each change of its text runs the controller's Search (NGUI's On Change).
	static SceneObject SearchField<T>(this SceneObject so, string field) where T : MonoBehaviour
	{
		so.Children.Add(O(field, typeof(UIInput)).Set("onChange",
			(Func<Component, object>)(c => new List<EventDelegate> { new EventDelegate(c.transform.parent.GetComponent<T>(), "Search") })));
		return so;
	}
	// An invoke row prefab (the core's field of that name) holds only the buttons of its kind.
	static SceneObject Row(this SceneObject so, string prefab, params string[] buttons)
	{
		InvokeItemController row = Resources.Load<GameObject>("invoke/" + prefab).GetComponent<InvokeItemController>();
		foreach (var f in typeof(InvokeItemController).GetFields().Where(f => f.Name.EndsWith("Button") && !buttons.Contains(f.Name)))
		{
			UnityEngine.Object.DestroyImmediate((GameObject)f.GetValue(row));
			f.SetValue(row, null);
		}
		return so.Set(prefab, row.gameObject);
	}
	// The game's shop list, with its web pages (the Shop scene; a battle's shop panel holds it too).
	static SceneObject ShopList() => new SceneObject("ShopListController", typeof(ShopListController), typeof(MAComponent)) { Children = { WebPanel("termsPanel"), WebPanel("detailPanel") } };
	// A battle core's shop panel, off until the continue dialog opens it: the shop list and the button that closes it.
	static SceneObject ShopPanel(this SceneObject so) => so.Holding(Off("shopPanel"), ShopList(), O("shopPanelESCButton"));
	static SceneObject TourButton(string name) => O(name, typeof(ChangeSceneButton), typeof(UIButton)).Set("sceneName", "Tournament").Set("isLoadPreMain", true);
	static SceneObject T(string tag, string name, params Type[] components) => new SceneObject(name, components) { Tag = tag };
	// A web page panel, switched off: its tween, played to its end, opens its web view (NGUI's On Finished).
	static SceneObject WebPanel(string name) => Off(name, typeof(WebviewPanelController), typeof(TweenScale)).Set("onFinished",
		(Func<Component, object>)(c => new List<EventDelegate> { new EventDelegate(c.GetComponent<WebviewPanelController>(), "OpenWebview") }));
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
	// The enemy prefab, held off until the enemy shows up (ShowUp), holds the collider that a card is let go over to aim at it.
	static GameObject Enemy<T>()
	{
		GameObject prefab = Resources.Load<GameObject>("enemyPrefabs/" + typeof(T).Name);
		prefab.AddComponent<BoxCollider>();
		prefab.SetActive(false);
		return prefab;
	}
	static void ByElement(GameObject effect) { foreach (string color in new[] { "Red", "Blue", "Yellow" }) effect.transform.Find(color).gameObject.SetActive(false); }

	static void Scene(string name, params SceneObject[] roots)
	{
		if (additive.Contains(name))
			foreach (SceneObject root in roots) root.Tag = name;
		else
			roots = roots.Prepend(O("UI Root", typeof(UIRoot))).ToArray();
		Engine.RegisterScene(name, roots);
	}

	public static void Register()
	{
		// The effect prefab's enemy entry effect holds one effect per element too.
		ByElement(Resources.Load<GameObject>("EffectControl").GetComponent<EffectControl>().showEnemyPreb);
		// The dialog prefabs hold their labels, buttons, banner and grid on their page, which closing hides; the game finds
		// the positive button by its name (NewbieBattleTipsController).
		ResourceReference prefabs = Resources.Load<GameObject>("ResourceReference").GetComponent<ResourceReference>();
		foreach (DialogControl dialog in new[] { prefabs.dialogPreb, prefabs.dialogMissionPreb })
		{
			foreach (Transform part in dialog.transform)
				if (part.gameObject != dialog.page && part != dialog.tweenScale.transform) part.SetParent(dialog.page.transform, false);
			dialog.positiveButton.name = "PositiveButton";
		}
		// The give-up questions (the retire buttons' and the battle cores' own) open the mission dialog, whose page draws the
		// loot cards in the blank lines that their text leaves (a placeholder grows the component that it is asked for).
		prefabs.dialogMissionPreb.page.GetComponent<GiveUpPanelController>();
		// The owl's dialog shows its mask (a click goes on) once its first line comes (OwlDialogControl.DialogStartBuffer).
		prefabs.owlDialogPreb.maskSprite.SetActive(false);
		// The ranking's row prefab shows its highlight only on the player's row (RankPanelController.ShowHighLight), its
		// arrow only where the rank changed (RankPanelController.Init).
		GameObject rankRow = Resources.Load<GameObject>("rankPanelPrefab");
		rankRow.GetComponent<RankPanelController>().heightlight.gameObject.SetActive(false);
		rankRow.GetComponent<RankPanelController>().upDownSprite.gameObject.SetActive(false);
		// The first scene also holds the one audio controller, kept across loads (MAComponent finds it by its tag).
		Scene("Start", O("LoadTitleScene", typeof(LoadTitleScene)), O("FBController", typeof(FBController)),
			O("AWSAnalyticsController", typeof(AWSAnalyticsController)), O("FlurryController", typeof(FlurryController)),
			O("AppsFlyerController", typeof(AppsFlyerController)), new SceneObject("NewAudioController", typeof(NewAudioController)) { Tag = "Audio", Keep = true });
		Scene("Logo", Cam(), O("LogoControl", typeof(LogoControl), typeof(MAComponent)));
		Scene("TitleScene", Cam(), new SceneObject("TitleSceneControl", typeof(TitleSceneControl), typeof(MAComponent)) { Children = { O("clearButton", typeof(ClearCacheButton), typeof(MAComponent)) } }.Tips(100));
		Scene("Newbie", Cam(), O("NewbieControl", typeof(NewbieControl), typeof(MAComponent)));
		Scene("NewbieBattle", Battle.Concat(new[] { O("Cards"), O("Enemy0Effect", typeof(NewbieEnemyEffectPoolController)), O("Enemy1Effect", typeof(NewbieEnemyEffectPoolController)),
			new SceneObject("Questions") { Children = "123".Select(c => O(c.ToString(), typeof(NewbieBattleQuestionItem), typeof(UILabel), typeof(PlayMakerFSM))).ToList() },
			new SceneObject("Selections") { Children = "1234".Select(c => O(c.ToString(), typeof(NewbieBattleSelectionItem), typeof(UIButton), typeof(UILabel), typeof(PlayMakerFSM), typeof(MAComponent))).ToList() },
			O("NewbieMissionCore", typeof(NewbieMissionCore), typeof(NewbieBattleController), typeof(PlayMakerFSM), typeof(MAComponent), typeof(BattleGraph))
				.Set("cardsParent", "Cards").Set("spiritPrefab", Card<NewbieBattleSpiritItem>()).Set("dialogPrefab", prefabs.dialogMissionPreb.gameObject)
				.Set("enemyPrefabs", Enemy<NewbieBattleEnemyItem>()).ShopPanel(),
			O("QuestionPanelController", typeof(NewbieQuestionPanelController), typeof(PlayMakerFSM), typeof(MAComponent)),
			O("NewbieBattleTipsController", typeof(NewbieBattleTipsController), typeof(UIPanel), typeof(MAComponent)).BattleTips("questionTypeAndCategoryTip/Mask",
				"selectQuestionTip/selectQuestionButton", "spiritAndEnemyTip/Mask", "answerPanelTip/Mask", "selectAnswerTip/selectAnswerButton", "suppressedByTip/Mask",
				"useSpecialSkillTip/useSpecialSkillSpirit", "confirmToUseSpecialSkillTip/confirmToUseSpecialSkillButton", "assignEnemyTip",
				"selectQuestionToAnswerSkillTip/selectQuestionToAnswerSkillButton", "answerSkillTip/Mask", "selectAnswerToAnswerSkillTip/selectAnswerToAnswerSkillButton"),
			O("RetireButton", typeof(NewbieRetireButtonController), typeof(PlayMakerFSM), typeof(MAComponent)) }).ToArray());
		Scene("Story", Cam(), O("StoryControl", typeof(StoryControl), typeof(MAComponent)));
		Scene("Nickname", Cam(), O("NicknameControl", typeof(NicknameControl), typeof(MAComponent)));
		Scene("SelectCard", Cam(), O("SelectCardControl", typeof(SelectCardControl), typeof(MAComponent)));
		Scene("DailyPoke", Cam(), O("DailyPokeControl", typeof(DailyPokeControl)));
		Scene("PreMain", Cam(typeof(Animator), typeof(SceneCameraController)), O("CardCamera", typeof(Camera)), O("GiftPanel"),
			new SceneObject("CommonObjectsController", typeof(CommonObjectsController), typeof(PreMainControl)) { Children = { Many("townName", 3), Numbered<CityItem>("citys", "CityItem") } },
			new SceneObject("MenuButtonsController", typeof(MenuButtonsController), typeof(MAComponent)) { Children = {
				new SceneObject("optionPanel", typeof(OptionsControl), typeof(SystemMenuEscControl)) { Active = false, Children = {
					O("fbButton", typeof(FBButtonScript), typeof(UIButton), typeof(MAComponent)), O("resetButton", typeof(ClearCacheButton), typeof(MAComponent)) } }.Set("menuPanel", "menuPanel"),
				Off("helpPanel", typeof(HelpPanelControl), typeof(SystemMenuEscControl)).Set("menuPanel", "menuPanel"),
				new SceneObject("menuButtons") { Children = new[] { "Main", "Quests", "Spirits", "Invoke", "Shop", "Friends" }
					// The Spirits button also takes a card view back to the hub (every object has a Transform: nothing more).
					.Select(s => O(s, typeof(MenuButtonScript), typeof(UIButton), typeof(BoxCollider), s == "Spirits" ? typeof(SpiritMenuButton) : typeof(Transform)).Set("sceneName", s)).ToList() },
				O("tournamentButton", typeof(ChangeSceneButton), typeof(UIButton)).Set("sceneName", "Tournament").Set("isLoadPreMain", true),
				Off("menuPanel", typeof(MenuPanelControl), typeof(PanelBaseControl)).Set("activeMainOption", true).Set("activeSubOption", true).Set("activeInforPanel", true),
				Off("newsPanel", typeof(WebviewPanelController)), Off("giftPanel", typeof(GiftListControl), typeof(SystemMenuEscControl), typeof(MAComponent)).Set("menuPanel", "menuPanel"),
				new SceneObject("statusPanel", typeof(MyStatusPanelController), typeof(SystemMenuEscControl)) { Active = false, Children = { Many("starsList", 6) } }.Set("menuPanel", "menuPanel"),
				Off("snPanel", typeof(SNPanelControl), typeof(SystemMenuEscControl), typeof(MAComponent)).Set("menuPanel", "menuPanel") } }
				.Set("spiritSceneButton", "Spirits").Set("shopSceneButton", "Shop").Set("invokeSceneButton", "Invoke").Tips(401, 402),
			O("InforPanelController", typeof(InforPanelController), typeof(MAComponent)));
		Scene("Main", new SceneObject("MainControl", typeof(MainControl), typeof(MAComponent)) { Children = { O("MainQuestsButton", typeof(MainQuestsButton)),
			Off("requestListPopup", typeof(RequestListController), typeof(MAComponent)).Set("m_escControll", null), Off("inviteRequestListPopup", typeof(InviteRequestListController)) } });
		Scene("Quests", new SceneObject("QuestsCore_New", typeof(QuestsCore_New), typeof(MAComponent)) { Children = { Numbered<CityButton>("cities", "City"), TourButton("tourBtn") } });
		Scene("QuestsCity", new SceneObject("StagePanelController", typeof(StagePanelController), typeof(MAComponent)) { Active = false, Children = {
				new SceneObject("deckSelectPanelController", typeof(DeckSelectPanelController)) { Active = false, Children = { O("missionStartButton", typeof(BoxCollider)) } } } }
				.Set("missionStartButton", "missionStartButton").SearchField<StagePanelController>("searchInput"),
			// Each city's signboards sit in its map, so only the shown city's are live.
			new SceneObject("CityControl", typeof(CityControl), typeof(MAComponent)) { Children = {
				new SceneObject("cityMaps") { Children = Enumerable.Range(0, 3).Select(i => new SceneObject("cityMaps" + i) { Children = { Kanbans(i + 1) } }).ToList() },
				Many("cityMapsBg", 3),
				O("eventButton", typeof(StageItem), typeof(UIButton)).Set("stagePanelController", "StagePanelController"), TourButton("tournamentButton") } });
		// The card views share one pool (in the center panel), top panel and card panel; the card panel and the "where it
		// appears" list sit beside the views, so they stay shown when the views' panels hide.
		Scene("Spirits", new SceneObject("SpiritsCore", typeof(SpiritsCore), typeof(MAComponent)) { Children = {
			O("deckController", typeof(DeckController), typeof(MAComponent)).Shared().Tip(403, O("newbieFakeMember")).Tip(404, O("newbieFakeSpirit404"))
				.Tip(405, O("newbieTips405Btn")).Tip(406, O("newbieTips406Btn"), O("newbieTips406EscBtn")).Tips(407),
			new SceneObject("enhanceController", typeof(EnhanceController)) { Children = { Anim("enhObjectController", typeof(EnhanceObjectController)) } }.Shared().Tips(502, 503, 504),
			new SceneObject("evolveController", typeof(EvolveController)) { Children = { Anim("evoObjectController", typeof(EvolveObjectController)) } }.Shared().Tips(1602),
			O("spiritSellController", typeof(SpiritSellController)).Shared(), O("collectionController", typeof(CollectionController)).Shared().Set("centerPanel", "collectionCenterPanel"),
			Off("topPanelController", typeof(TopPanelConrtoller), typeof(MAComponent))
				.Set("centerPanel", "centerPanelController").Set("collectionCenterPanel", "collectionCenterPanel").Set("spiritsScene", "spiritsScene"),
			new SceneObject("centerPanelController", typeof(CenterPanelController)) { Active = false, Children = {
				new SceneObject("poolController", typeof(PoolController)) { Children = { Many("sortButtons", 9) } }.Shared(),
				new SceneObject("confirmButton", typeof(UIButton), typeof(UISprite)) { Children = { O("Label", typeof(UILabel)) } } } }.Shared(),
			new SceneObject("collectionCenterPanel") { Active = false, Children = { O("collectionCenterPoolPanel") } },
			Off("spiritInforPanelController", typeof(SpiritInforPanelController), typeof(Animator), typeof(MAComponent)).Shared(),
			Off("cardAppearListController", typeof(CardAppearListController)) } }
			// The hub: its controller starts the next tutorial each time it is shown.
			.Holding(O("spiritsScene", typeof(SpiritSceneController)).Tips(402, 501, 1601).Set("enhanceController", "enhanceController").Set("evolveController", "evolveController"),
				O("deckButton"), O("enhanceButton"), O("evolveButton"), O("sellButton"), O("collectionButton", typeof(UIButton)),
				O("increaseSpiritsLimitButton"), O("labelPoolLimit", typeof(UILabel), typeof(TweenColor))));
		Scene("Invoke", new SceneObject("InvokeCore", typeof(InvokeCore), typeof(MAComponent)) { Children = { Off("touchDetectionMask"), Off("invoke1Anim", typeof(Animator)),
			Off("invoke10Anim", typeof(Animator)), Many("invoke10Renderer", 10, typeof(Renderer)), Many("invoke10CardBackRenderer", 10, typeof(Renderer)),
			new SceneObject("spiritInforPanel10Controller") { Active = false, Children = { Many("spiritSprites", 10) } } } }.Tips(1301, 1401, 1501)
			.Row("friendshipInvokePrefab", "friendshipInvokeButton", "megaFriendshipInvokeButton")
			.Row("crystalInvokePrefab", "crystalInvokeButton", "megaCrystalInvokeButton", "spiritInfoButton")
			.Row("eventInvokePrefab", "crystalInvokeButton", "megaCrystalInvokeButton", "spiritInfoButton", "eventDetailButton"));
		Scene("Shop", ShopList());
		// Each page closes back to the hub (mainPanel, which holds the hub's buttons) with its own esc button.
		Scene("Friends", new SceneObject("FriendsCore", typeof(FriendsCore), typeof(MAComponent)) { Children = {
			Off("friendListPanel", typeof(FriendListController), typeof(FriendsMenuEscControl)).Set("statusPanelController", "friendStatusPanel"),
			new SceneObject("friendStatusPanel", typeof(StatusPanelController), typeof(TweenScale)) { Active = false, Children = { Many("starsList", 6) } },
			Off("requestMessagePanel", typeof(RequestListController), typeof(MAComponent), typeof(FriendsMenuEscControl)).Set("escButtonForPopup", null)
				.Set("m_escControll", "requestMessagePanel"),
			Off("requestMPPanel", typeof(RequestMPListController), typeof(MAComponent), typeof(FriendsMenuEscControl)).SearchField<RequestMPListController>("search"),
			Off("fbInvitePanel", typeof(InvitableListController), typeof(FriendsMenuEscControl)).SearchField<InvitableListController>("search"),
			Off("addFriendPanel", typeof(FriendsMenuEscControl)) } }.Set("requestListController", "requestMessagePanel")
			.Holding(O("mainPanel"), O("requestMessageButton"), O("requestMPButton"), O("fbInviteButton"), O("friendListButton"), O("addFriendButton")));
		Scene("Tournament", O("TournamentCore", typeof(TournamentCore), typeof(MAComponent)), O("recordButton", typeof(ChangeSceneButton)).Set("sceneName", "TournamentRecord"));
		// The rank effects and the row's highlight show only for the player (RankingListController.PrefabInstantiate); the
		// final page's buttons show only there (TournamentRankingCore.Start).
		Scene("TournamentRanking", Cam(), new SceneObject("TournamentRankingCore", typeof(TournamentRankingCore), typeof(MAComponent)) { Children = {
			new SceneObject("rankingListController", typeof(RankingListController)) { Children = { Off("rank1effect"), Off("rank2effect"), Off("rank3effect") } }
				.Set("rankPanelPrefab", rankRow).Set("rankPanelPrefab_middle", rankRow) } }
			.Holding(Off("buttons"), O("button_confirm"), O("button_shareVideo", typeof(UIButton)), O("button_shareRanking")));
		Scene("TournamentRecord", Cam(), O("NoRecord", typeof(UILabel)), O("TournamentRecordCore", typeof(TournamentRecordCore), typeof(MAComponent)),
			O("backButton", typeof(ChangeSceneButton)).Set("sceneName", "Tournament").Set("isLoadPreMain", true));
		Scene("NewBattle", Battle.Concat(Enumerable.Range(0, 3).Select(i => O("Enemy" + i + "Effect", typeof(EnemyEffectPoolController))))
			.Concat(Enumerable.Range(0, 3).Select(i => O("Question" + i, typeof(NewBattleQuestionItem), typeof(UILabel), typeof(PlayMakerFSM), typeof(MAComponent))))
			.Concat(Enumerable.Range(0, 4).Select(i => O("Selection" + i, typeof(NewBattleSelectionItem), typeof(UIButton), typeof(UILabel), typeof(PlayMakerFSM), typeof(MAComponent))))
			.Concat(Enumerable.Range(0, 4).Select(i => O("OrderingSelection" + i, typeof(OrderingSelectionController), typeof(PlayMakerFSM), typeof(MAComponent)))).Concat(new[] { O("RewardBG"),
			O("ComboPanelController", typeof(ComboPanelController)), O("RetireButton", typeof(RetireButtonController), typeof(PlayMakerFSM), typeof(MAComponent)),
			O("OrderQController", typeof(OrderQController), typeof(PlayMakerFSM)),
			O("OrderingQuestionPanelController", typeof(OrderingQuestionPanelController), typeof(PlayMakerFSM), typeof(MAComponent)),
			O("MissionCore", typeof(MissionCore), typeof(BattleController), typeof(PlayMakerFSM), typeof(MAComponent), typeof(BattleGraph)).Set("spiritPrefab", Card<NewBattleSpiritItem>())
				.Set("dialogPrefab", prefabs.dialogMissionPreb.gameObject).Set("enemyPrefabs", Enemy<NewBattleEnemyItem>()).ShopPanel(),
			O("QuestionPanelController", typeof(NewQuestionPanelController), typeof(PlayMakerFSM), typeof(MAComponent)),
			O("CompetitorController", typeof(CompetitorController)) }).ToArray());
		Scene("BattleEnding", Cam(), new SceneObject("BattleEndCore", typeof(BattleEndCore), typeof(MAComponent)) { Children = { Off("panel_bp"), Off("ptPanel") } });
	}
}

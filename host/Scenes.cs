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
	static SceneObject Many(string name, int n) => new SceneObject(name) { Children = Enumerable.Range(0, n).Select(i => O(name + i)).ToList() };
	static SceneObject T(string tag, string name, params Type[] components) => new SceneObject(name, components) { Tag = tag };
	static SceneObject Cam(params Type[] more) => T("MainCamera", "Main Camera", more.Prepend(typeof(Camera)).ToArray());
	static SceneObject[] Battle => new[] { Cam(typeof(Skybox), typeof(CameraShakeController)), O("Camera", typeof(Camera)),
		O("EnemyAndChest Camera", typeof(Camera)), O("CameraRoot"), O("AnsPanel"), O("Balls"), O("ChestContainer") };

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
		Scene("Start", O("LoadTitleScene", typeof(LoadTitleScene)), O("FBController", typeof(FBController)),
			O("AWSAnalyticsController", typeof(AWSAnalyticsController)), O("FlurryController", typeof(FlurryController)),
			O("AppsFlyerController", typeof(AppsFlyerController)));
		Scene("Logo", Cam(), O("LogoControl", typeof(LogoControl), typeof(MAComponent)));
		Scene("TitleScene", Cam(), new SceneObject("TitleSceneControl", typeof(TitleSceneControl), typeof(MAComponent)) { Children = { Off("newbieTips100") } });
		Scene("Newbie", Cam(), O("NewbieControl", typeof(NewbieControl), typeof(MAComponent)));
		Scene("NewbieBattle", Battle.Concat(new[] { O("Cards"), O("Questions"), O("Selections"),
			O("NewbieMissionCore", typeof(NewbieMissionCore), typeof(NewbieBattleController), typeof(PlayMakerFSM), typeof(MAComponent)),
			O("QuestionPanelController", typeof(NewbieQuestionPanelController), typeof(PlayMakerFSM), typeof(MAComponent)),
			O("NewbieBattleTipsController", typeof(NewbieBattleTipsController), typeof(MAComponent)) }).ToArray());
		Scene("Story", Cam(), O("StoryControl", typeof(StoryControl), typeof(MAComponent)));
		Scene("Nickname", Cam(), O("NicknameControl", typeof(NicknameControl), typeof(MAComponent)));
		Scene("SelectCard", Cam(), O("SelectCardControl", typeof(SelectCardControl), typeof(MAComponent)));
		Scene("DailyPoke", Cam(), O("DailyPokeControl", typeof(DailyPokeControl)));
		Scene("PreMain", Cam(typeof(Animator), typeof(SceneCameraController)), O("CardCamera", typeof(Camera)), O("GiftPanel"),
			O("CommonObjectsController", typeof(CommonObjectsController), typeof(PreMainControl)),
			new SceneObject("MenuButtonsController", typeof(MenuButtonsController), typeof(MAComponent)) { Children = {
				Off("optionPanel", typeof(OptionsControl)), Off("helpPanel", typeof(HelpPanelControl)) } },
			O("InforPanelController", typeof(InforPanelController), typeof(MAComponent)));
		Scene("Main", O("MainControl", typeof(MainControl), typeof(MAComponent)));
		Scene("Quests", O("QuestsCore_New", typeof(QuestsCore_New), typeof(MAComponent)));
		Scene("QuestsCity", O("CityControl", typeof(CityControl), typeof(MAComponent)), O("StagePanelController", typeof(StagePanelController), typeof(MAComponent)));
		Scene("Spirits", O("SpiritsCore", typeof(SpiritsCore), typeof(SpiritSceneController), typeof(MAComponent)));
		Scene("Invoke", new SceneObject("InvokeCore", typeof(InvokeCore), typeof(MAComponent)) { Children = { Off("touchDetectionMask"), Off("invoke1Anim", typeof(Animator)),
			Off("invoke10Anim", typeof(Animator)), Many("invoke10Renderer", 10), Many("invoke10CardBackRenderer", 10),
			new SceneObject("spiritInforPanel10Controller") { Active = false, Children = { Many("spiritSprites", 10) } } } });
		Scene("Shop", O("ShopListController", typeof(ShopListController), typeof(MAComponent)));
		Scene("Friends", O("FriendsCore", typeof(FriendsCore), typeof(MAComponent)));
		Scene("Tournament", O("TournamentCore", typeof(TournamentCore), typeof(MAComponent)));
		Scene("TournamentRanking", Cam(), O("TournamentRankingCore", typeof(TournamentRankingCore), typeof(MAComponent)));
		Scene("TournamentRecord", Cam(), O("NoRecord", typeof(UILabel)), O("TournamentRecordCore", typeof(TournamentRecordCore), typeof(MAComponent)));
		Scene("NewBattle", Battle.Concat(Enumerable.Range(0, 3).Select(i => O("Enemy" + i + "Effect", typeof(EnemyEffectPoolController))))
			.Concat(Enumerable.Range(0, 3).Select(i => O("Question" + i, typeof(NewBattleQuestionItem), typeof(PlayMakerFSM), typeof(MAComponent))))
			.Concat(Enumerable.Range(0, 4).Select(i => O("Selection" + i, typeof(NewBattleSelectionItem), typeof(UIButton), typeof(PlayMakerFSM), typeof(MAComponent))))
			.Concat(Enumerable.Range(0, 4).Select(i => O("OrderingSelection" + i, typeof(OrderingSelectionController), typeof(PlayMakerFSM), typeof(MAComponent)))).Concat(new[] { O("RewardBG"),
			O("ComboPanelController", typeof(ComboPanelController)), O("RetireButton", typeof(RetireButtonController), typeof(PlayMakerFSM), typeof(MAComponent)),
			O("OrderQController", typeof(OrderQController), typeof(PlayMakerFSM)),
			O("OrderingQuestionPanelController", typeof(OrderingQuestionPanelController), typeof(PlayMakerFSM), typeof(MAComponent)),
			O("MissionCore", typeof(MissionCore), typeof(BattleController), typeof(PlayMakerFSM), typeof(MAComponent)),
			O("QuestionPanelController", typeof(NewQuestionPanelController), typeof(PlayMakerFSM), typeof(MAComponent)),
			O("CompetitorController", typeof(CompetitorController)) }).ToArray());
		Scene("BattleEnding", Cam(), O("BattleEndCore", typeof(BattleEndCore), typeof(MAComponent)));
	}
}

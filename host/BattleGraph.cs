// Stand-in for the battle scenes' PlayMaker graphs (tutorial, mission, tournament), which live in the scenes and are
// not here. When a battle scene loads, it calls in the graph's order the methods that the graph calls on the mission
// core and battle controller, the question tiles, the question panel and its answers, the cards, the enemies, the
// chests, the rivals and the ordering question, and waits for the events that they send back to their graphs. The
// player picks a question tile and then an answer by clicking them (an ordering question: its four answers in order);
// win, lose, continue and give up go on as the code decides.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using UnityEngine;
using Object = UnityEngine.Object;

public class BattleGraph : MonoBehaviour
{
	// The states in which the graph waits for the player (BattleController.GetNowState; the cards' special skills check them).
	public const string SelectQuestion = "WaitForUserSelectQuestion", SelectAnswer = "WaitForUserSelectAnswer";

	PlayMakerFSM fsm;
	bool tutorial, tournament, givenUp;
	Type cardType, tileType, answerType, panelType;
	GameObject clicked;

	static FsmVariables Vars(Component c) => c.GetComponent<PlayMakerFSM>().FsmVariables;
	// The graph's variables that are global in the game (read through PlayMakerGlobals).
	static FsmVariables Globals => PlayMakerGlobals.Instance.Variables;

	// An action of the graph: the method called by name on the object.
	static void Send(Component c, string method, object arg = null)
	{
		c.GetComponent<PlayMakerFSM>()?.SentEvents.Clear();
		c.gameObject.SendMessage(method, arg);
	}

	// Waits for an event that the object's scripts send to its graph.
	static IEnumerator Await(Component c, string evt)
	{
		while (!c.GetComponent<PlayMakerFSM>().SentEvents.Remove(evt)) yield return null;
	}

	// Waits for the first of the events and tells which came.
	static IEnumerator Await(Component c, Action<string> got, params string[] events)
	{
		string evt;
		while ((evt = events.FirstOrDefault(c.GetComponent<PlayMakerFSM>().SentEvents.Contains)) == null) yield return null;
		got(evt);
	}

	// The graph enters a state in which it waits for the player, or leaves it (""): only while it waits can a card's
	// special skill be clicked.
	void Wait(string state)
	{
		fsm.Fsm.ActiveStateName = state;
		foreach (Component card in Cards) Send(card, "SetSpeActive", state != "");
	}

	static int Hp(Component c) => ((dynamic)c).GetNowHP();
	static bool Right(Component answer) => ((dynamic)answer).IsRightAns();
	Component[] All(Type type) => Object.FindObjectsOfType(type).Cast<Component>().OrderBy(c => c.name).ToArray();
	Component[] Cards => All(cardType);
	Component[] Enemies => (tutorial ? NewbieMissionCore.enemyItemList.Cast<Component>() : MissionCore.enemyItemList)
		.Where(e => e && ((dynamic)e).GetBattleID() == GlobalObjects.battleRelatedData.nowBattleIndex && Hp(e) > 0).ToArray();

	// The retire button's "MissionRetire" (sent to every graph) ends the graph; the button ends the mission.
	void Update()
	{
		if (fsm != null && fsm.SentEvents.Contains("MissionRetire")) DestroyImmediate(this);
	}

	IEnumerator Start()
	{
		fsm = GetComponent<PlayMakerFSM>();
		tutorial = GetComponent<NewbieMissionCore>() != null;
		cardType = tutorial ? typeof(NewbieBattleSpiritItem) : typeof(NewBattleSpiritItem);
		tileType = tutorial ? typeof(NewbieBattleQuestionItem) : typeof(NewBattleQuestionItem);
		answerType = tutorial ? typeof(NewbieBattleSelectionItem) : typeof(NewBattleSelectionItem);
		panelType = tutorial ? typeof(NewbieQuestionPanelController) : typeof(NewQuestionPanelController);
		// The player's clicks on the tiles and answers reach the graph.
		foreach (Component c in All(tileType).Concat(All(answerType)).Concat(All(typeof(OrderingSelectionController))))
			UIEventListener.Get(c.gameObject).onClick = go => clicked = go;
		yield return null;
		tournament = GlobalObjects.battleRelatedData?.battleType == BattleRelatedData.BattleType.Tournament;
		foreach (string step in new[] { "FSMInit", "MissionInit", "SceneInit", "SceneInitFinish", "ShowScene", "QuestionCheck", "QuestionCheckFinished",
			"DownloadNeededSprite", "DownloadFinished", "InstantiateCards" })
			if (step.EndsWith("Finish") || step.EndsWith("Finished")) yield return Await(this, step); else Send(this, step);
		Wait("");
		bool more = true;
		while (more)
		{
			int encounter = GlobalObjects.battleRelatedData.nowBattleIndex;
			Send(this, "CheckIsBattle");
			if (fsm.SentEvents.Contains("False")) yield return Ordering();
			else
			{
				yield return Battle();
				if (givenUp) yield break;
			}
			// A mission goes on to its next encounter while there is one (GlobalObjects.BattleComplete moves to it).
			Send(this, "IsMission");
			more = fsm.SentEvents.Contains("True") && GlobalObjects.battleRelatedData.nowBattleIndex > encounter;
		}
		Send(this, "MissionComplete");
	}

	// A battle: its enemies come, then rounds until they or the cards have all fallen. The helper takes a fallen card's
	// place; when all have fallen the battle is lost: a continue (crystals) revives the cards, giving up ends the mission.
	IEnumerator Battle()
	{
		// A mission's last encounter is its boss's: the stage shows it (the boss's blow effect then plays on it).
		if (!tournament && GlobalObjects.battleRelatedData.nowBattleIndex == GlobalObjects.battleRelatedData.missionData.battle.Count - 1)
			Send(this, "ShowBossStage");
		Send(this, "EnemyInstatiate");
		yield return new WaitForSeconds(2);
		int round = 0;
		while (Enemies.Length > 0)
		{
			if (Cards.Any(c => Hp(c) <= 0))
			{
				Send(this, "IsHelperExist");
				if (fsm.SentEvents.Contains("True"))
				{
					Send(this, "HelperReplace");
					yield return new WaitForSeconds(1);
					Send(this, "HelperReplaceFinished");
				}
			}
			if (Cards.All(c => Hp(c) <= 0))
			{
				string got = null;
				Send(this, "BattleLose");
				yield return Await(this, "AnimationFinished");
				Send(this, "CheckIfContinue");
				yield return Await(this, e => got = e, "True", "False");
				if (givenUp = got == "False")
				{
					Send(this, "MissionEnd");
					yield break;
				}
				foreach (Component card in Cards) Send(card, "Revive");
				Send(this, "ReviveSpirit");
			}
			fsm.FsmVariables.GetFsmInt("battleRound").Value = Globals.GetFsmInt("battleRound").Value = ++round;
			yield return Round(round);
		}
		yield return new WaitForSeconds(1);
		foreach (ChestController chest in Object.FindObjectsOfType<ChestController>())
		{
			Send(chest, "OpenChest");
			yield return new WaitForSeconds(2);
			Send(chest, "DestroyChest");
		}
		Send(this, "BattleWin");
		yield return Await(this, "AnimationFinished");
	}

	// A round: the player picks a tile and answers its question (or the time runs out); on a right answer the cards of
	// the tile's elements attack (with their answer skills); then the enemies' turn.
	IEnumerator Round(int round)
	{
		CompetitorController rivals = tournament ? Object.FindObjectOfType<CompetitorController>() : null;
		if (rivals != null)
		{
			Globals.GetFsmFloat("duringTime").Value = 0;
			Send(rivals, "InitCompetitorObject");
		}
		Component[] tiles = All(tileType), answers = All(answerType);
		// Each round brings new questions on the tiles; the tutorial's tiles are set for each of its battles, and a used
		// one gets a new question.
		if (!tutorial || round == 1)
			foreach (Component t in tiles) Send(t, "Init");
		if (!tutorial) Send(tiles[0], "PlayEnterSound");
		Component tile;
		clicked = null;
		Wait(SelectQuestion);
		while ((tile = tiles.FirstOrDefault(t => t.gameObject == clicked)) == null)
		{
			// Each tile shows its elements' icon (a special skill may change them).
			foreach (Component t in tiles) t.GetComponent<UILabel>().text = Vars(t).GetFsmString("type").Value;
			// A special skill may end the battle while the player chooses.
			if (Enemies.Length == 0) break;
			yield return null;
		}
		Wait("");
		if (tile == null) yield break;
		Send(tile, "SetQuestion");
		Component panel = All(panelType)[0];
		foreach (string step in new[] { "ResetText", "Init", "ShowText" }) Send(panel, step);
		string order = Vars(tile).GetFsmString("ansOrderString").Value;
		for (int k = 0; k < 4; k++)
		{
			Send(answers[k], "SetAnswer", order[k] - '0');
			answers[k].GetComponent<UILabel>().text = Vars(answers[k]).GetFsmString("ansText").Value;
		}
		FsmVariables timer = Vars(panel);
		timer.GetFsmBool("isTiming").Value = true;
		int picked;
		clicked = null;
		Wait(SelectAnswer);
		while ((picked = Array.FindIndex(answers, a => a.gameObject == clicked)) < 0 && !panel.GetComponent<PlayMakerFSM>().SentEvents.Contains("TimesUp"))
		{
			if (rivals != null) Globals.GetFsmFloat("duringTime").Value = timer.GetFsmFloat("duringTime").Value;
			yield return null;
		}
		Wait("");
		if (picked >= 0) Send(answers[picked], "PlaySelectSound");
		timer.GetFsmBool("isTiming").Value = false;
		timer.GetFsmString("ansOrderString").Value = order;
		timer.GetFsmInt("selectAnsId").Value = picked;
		foreach (Component a in answers) Send(a, "UpdateButtonColor", Right(a));
		Send(panel, "SetQuestionLog");
		bool right = picked >= 0 && Right(answers[picked]);
		ComboPanelController combo = Object.FindObjectOfType<ComboPanelController>();
		if (combo != null) Send(combo, "UpdateCombo", right);
		// The rivals' answers all show once the player has answered.
		if (rivals != null) Globals.GetFsmFloat("duringTime").Value = 20;
		foreach (Component card in right ? Cards : new Component[0])
		{
			((dynamic)card).UpdateSpeCD();
			Send(card, "CheckIsAbleToAttack");
			if (!Vars(card).GetFsmBool("isAbleToAttack").Value) continue;
			Send(card, "PrepareToAtk");
			Send(card, "CheckAnswerSkill");
			if (Vars(card).GetFsmBool("isAnswerSkillCast").Value) Send(card, "CastAnswerSkill");
			Send(card, "Attack");
			yield return Await(card, "AttackFinished");
		}
		yield return new WaitForSeconds(1);
		foreach (Component enemy in Enemies)
		{
			Send(enemy, "DecreaseTurn");
			if (!Vars(enemy).GetFsmBool("isAttack").Value) continue;
			Send(enemy, "Attack");
			yield return Await(enemy, "AttackFinished");
		}
		// An enemy's hit shows (and a card falls) when its ball lands, just after its AttackFinished.
		yield return new WaitForSeconds(0.5f);
		foreach (Component c in Cards.Concat(Enemies)) Send(c, "UpdateBuffRounds");
		Send(this, "SaveMissionData");
		if (tutorial) Send(tile, "Init");
		if (rivals == null) yield break;
		Send(rivals, "CompetitorLeave");
		Send(this, "IsCompetitorAnimationEnd");
		yield return Await(this, "AnimationFinished");
		Send(rivals, "InitCompetitorClearObject");
	}

	// An ordering question (OrderQController's graph): the player picks the four answers in order (or the time runs
	// out); the chest opens when the order is right, else it goes away.
	IEnumerator Ordering()
	{
		OrderQController question = Object.FindObjectOfType<OrderQController>();
		Component panel = Object.FindObjectOfType<OrderingQuestionPanelController>();
		Component[] answers = All(typeof(OrderingSelectionController));
		Send(question, "Init");
		foreach (string step in new[] { "ResetText", "Init", "ShowText" }) Send(panel, step);
		string order = Vars(question).GetFsmString("ansOrderString").Value;
		for (int k = 0; k < 4; k++)
		{
			Send(answers[k], "SetAnswer", order[k] - '0');
			Send(answers[k], "ResetNumberSprite");
		}
		Vars(panel).GetFsmBool("isTiming").Value = true;
		var picks = new List<int>();
		clicked = null;
		while (picks.Count < 4 && !panel.GetComponent<PlayMakerFSM>().SentEvents.Contains("OrderingTimesUp"))
		{
			int k = Array.FindIndex(answers, a => a.gameObject == clicked);
			clicked = null;
			if (k >= 0 && !picks.Contains(k))
			{
				picks.Add(k);
				Vars(answers[k]).GetFsmInt("nosOrderAnsIndex").Value = picks.Count;
				Send(answers[k], "NumberSpriteAnimation");
				Send(answers[k], "PlaySelectSound");
			}
			yield return null;
		}
		Vars(panel).GetFsmBool("isTiming").Value = false;
		for (int n = 1; n <= 4; n++)
			Vars(question).GetFsmInt("orderingAns" + n).Value = Vars(panel).GetFsmInt("orderingAns" + n).Value = n <= picks.Count ? order[picks[n - 1]] - '0' : -1;
		Send(panel, "SetQuestionLog");
		Send(question, "IsOrderingCorrect");
		bool right = question.GetComponent<PlayMakerFSM>().SentEvents.Contains("True");
		Send(question, "ChestInstantiate");
		Send(question, right ? "OpenChest" : "DestroyChest");
		yield return new WaitForSeconds(3);
	}
}

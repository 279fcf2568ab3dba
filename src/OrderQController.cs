/*
 * Runs the ordering-question encounter. Init sets the current question and shuffles its four
 * answers, storing the display order in the FSM string "ansOrderString". IsOrderingCorrect checks
 * the player's picks and answers the FSM with a "True" or "False" event. ChestInstantiate places a
 * reward chest; OpenChest and DestroyChest then resolve it, add a battle log entry and complete
 * the battle.
 */
using System.Collections.Generic;
using UnityEngine;

public class OrderQController : MonoBehaviour
{
	public GameObject chestPrefab;

	private ChestController chestController;

	private PlayMakerFSM fsm;

	private void Init()
	{
		fsm = GetComponent<PlayMakerFSM>();

		MissionCore.SetNowQuestion(GlobalObjects.GetNowBattleData().question);
		var arra = new List<int>();
		string ordering = string.Empty;
		var ansOrders = new int[4];
		// Builds the pool {0,1,2,3}. Each loop pass below draws one index without replacement.
		for (int j = 0; j < 4; j++)
		{
			arra.Add(j);
		}
		for (int i = 0; i < 4; i++)
		{
			int num = UnityEngine.Random.Range(0, arra.Count);
			// ordering lists the original answer indices in display order. ansOrders maps each
			// original index to its 1-based display slot.
			ordering += arra[num];
			// Example: if the draws give ordering "2031", then ansOrders[2]=1, [0]=2, [3]=3 and
			// [1]=4, so the logged correct order is "2413".
			ansOrders[arra[num]] = i + 1;
			arra.RemoveAt(num);
		}

		MissionLogController.AddLog("=========第" + (GlobalObjects.battleRelatedData.nowBattleIndex + 1) + "場戰鬥==========" + "\n", true);
		MissionLogController.AddLog("正確答案順序：" + ansOrders[0] + ansOrders[1] + ansOrders[2] + ansOrders[3] + "\n", true);
		fsm.FsmVariables.GetFsmString("ansOrderString").Value = ordering;
		// The next number to place starts at 1.
		fsm.FsmVariables.GetFsmInt("nosOrderAnsIndex").Value = 1;
	}

	private void ChestInstantiate()
	{
		chestController = GameObject.Instantiate(chestPrefab).GetComponent<ChestController>();
		GameObject gameObject = GameObject.Find("ChestContainer").gameObject;
		gameObject.transform.localPosition = new Vector3(0f, 0f, 5f);
		chestController.transform.parent = gameObject.transform;
		chestController.transform.localPosition = Vector3.zero;
		chestController.gameObject.SetActive(true);
		DropItem drop = GlobalObjects.GetNowBattleData().drop;
		// A Gold drop gives a gold chest. Every other drop type gives a card chest with the same
		// value.
		if (drop.type == DropItem.Type.Gold)
		{
			chestController.Init(false, ChestController.Type.Gold, drop.value, true);
			return;
		}
		chestController.Init(false, ChestController.Type.Card, drop.value, true);
	}

	private void IsOrderingCorrect()
	{
		// Joins the string forms of the four FSM ints. Only the exact sequence "0123", meaning the
		// answers were picked in their original order, fires "True".
		string text = string.Concat(string.Empty,
			fsm.FsmVariables.GetFsmInt("orderingAns1"),
			fsm.FsmVariables.GetFsmInt("orderingAns2"),
			fsm.FsmVariables.GetFsmInt("orderingAns3"),
			fsm.FsmVariables.GetFsmInt("orderingAns4"));
		if (text == "0123")
		{
			fsm.Fsm.Event("True");
			return;
		}
		fsm.Fsm.Event("False");
	}

	private void OpenChest()
	{
		chestController.OpenChest();
		fsm.FsmVariables.GetFsmInt("encountConut").Value++;

		BattleLog log = new BattleLog();
		log.pos = GlobalObjects.GetNowBattleData().pos;
		log.rounds = 0;
		// drop is 1 here and 0 in DestroyChest. Both record 0 rounds for this encounter.
		log.drop = 1;
		GlobalObjects.battleRelatedData.missionLog.battle.Add(log);
		GlobalObjects.BattleComplete();
	}

	private void DestroyChest()
	{
		chestController.ChestGoAway();
		fsm.FsmVariables.GetFsmInt("encountConut").Value++;

		BattleLog log = new BattleLog();
		log.pos = GlobalObjects.GetNowBattleData().pos;
		log.rounds = 0;
		log.drop = 0;
		GlobalObjects.battleRelatedData.missionLog.battle.Add(log);
		GlobalObjects.BattleComplete();
	}
}

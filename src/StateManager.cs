/*
 * Declares explore and battle state enums, and broadcasts a state name as a SendMessage method
 * name to every object tagged "Listener".
 */
using UnityEngine;

public class StateManager
{
	public enum ExploreState
	{
		Init,
		Walking,
		Ordering,
		OrderingCorrect,
		OrderingIncorrect,
		BattleEncounter,
		MissionComplete,
		WaitingForRetire
    }

	public enum BattleState
	{
		Init,
		BattlePrepare,
		Idle,
		Answering,
		Attacking
	}

	public static void SetListenerState( string state )
	{
		// Find Listeners
		GameObject[] listeners = GameObject.FindGameObjectsWithTag("Listener");

		// Inform them
		foreach( var listener in listeners )
		{
			listener.SendMessage(state);
		}
	}
}

// Stand-in for PlayMaker (HutongGames visual state machines): a PlayMakerFSM holds named variables and records the
// events sent to it. The state graphs themselves live in scenes and are not run.
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public class FsmInt { public int Value { get; set; } public override string ToString() { return Value.ToString(); } }
	public class FsmFloat { public float Value { get; set; } }
	public class FsmBool { public bool Value { get; set; } }
	public class FsmString { public string Value { get; set; } = ""; }
	public class FsmVector3 { public Vector3 Value { get; set; } }
	public class FsmGameObject { public GameObject Value { get; set; } }

	// Each variable is made on first use and the same one is returned afterwards.
	public class FsmVariables
	{
		readonly Dictionary<string, object> vars = new Dictionary<string, object>();
		T Get<T>(string name) where T : new()
		{
			object v;
			if (!vars.TryGetValue(name, out v)) vars[name] = v = new T();
			return (T)v;
		}
		public FsmInt GetFsmInt(string name) { return Get<FsmInt>(name); }
		public FsmFloat GetFsmFloat(string name) { return Get<FsmFloat>(name); }
		public FsmBool GetFsmBool(string name) { return Get<FsmBool>(name); }
		public FsmString GetFsmString(string name) { return Get<FsmString>(name); }
		public FsmVector3 GetFsmVector3(string name) { return Get<FsmVector3>(name); }
		public FsmGameObject GetFsmGameObject(string name) { return Get<FsmGameObject>(name); }
	}

	public class FsmEventTarget
	{
		public enum EventTarget { Self, BroadcastAll }
		public EventTarget target;
	}

	public class Fsm
	{
		internal readonly PlayMakerFSM Owner;
		public readonly FsmVariables Variables = new FsmVariables();
		public string ActiveStateName { get; set; } = "";
		internal Fsm(PlayMakerFSM owner) { Owner = owner; }

		public void Event(string fsmEventName) { Owner.SentEvents.Add(fsmEventName); }

		// BroadcastAll records the event on every live PlayMakerFSM; any other target on this one.
		public void Event(FsmEventTarget eventTarget, string fsmEventName)
		{
			if (eventTarget == null || eventTarget.target != FsmEventTarget.EventTarget.BroadcastAll) { Event(fsmEventName); return; }
			foreach (PlayMakerFSM f in Object.FindObjectsOfType<PlayMakerFSM>()) f.SentEvents.Add(fsmEventName);
		}
	}
}

public class PlayMakerFSM : MonoBehaviour
{
	public List<string> SentEvents = new List<string>();
	Fsm fsm;
	public Fsm Fsm { get { if (fsm == null || !ReferenceEquals(fsm.Owner, this)) fsm = new Fsm(this); return fsm; } }
	public FsmVariables FsmVariables { get { return Fsm.Variables; } }
	public void SendEvent(string eventName) { SentEvents.Add(eventName); }
}

public class PlayMakerGlobals
{
	public static PlayMakerGlobals Instance { get; } = new PlayMakerGlobals();
	public FsmVariables Variables { get; } = new FsmVariables();
}

// Stand-in for Unity's coroutine types: what a coroutine may yield; Engine resumes it when the wait is over.
using System.Collections;

namespace UnityEngine
{
	public sealed class Coroutine
	{
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal object wait;
		internal bool done;
		internal int stepped;
		internal double until;
	}

	public sealed class WaitForSeconds
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame { }
	public sealed class WaitForFixedUpdate { }

	public class AsyncOperation { internal bool isDone; }
}

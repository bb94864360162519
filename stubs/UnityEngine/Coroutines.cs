// Stands in for UnityEngine's Coroutine, WaitForSeconds, WaitForEndOfFrame, AsyncOperation and ResourceRequest.
using System.Collections;

namespace UnityEngine
{
	public sealed class Coroutine
	{
		internal IEnumerator it;
		internal MonoBehaviour owner;
		internal object wait;
		internal double until;
		internal int frame;
		internal bool done, late;
		internal Coroutine parent;

		internal Coroutine(IEnumerator it, MonoBehaviour owner)
		{
			this.it = it;
			this.owner = owner;
		}
	}

	public class WaitForSeconds
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame
	{
	}

	public class AsyncOperation
	{
		internal string scene;
		internal bool additive;
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		public bool allowSceneActivation { get; set; }

		internal AsyncOperation()
		{
			allowSceneActivation = true;
			StandIn.ops.Add(this);
		}
	}

	public sealed class ResourceRequest : AsyncOperation
	{
	}
}

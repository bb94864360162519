// Stands in for UnityEngine.MonoBehaviour: lifecycle state and coroutines.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;
		internal List<Coroutine> routines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!go.Live) {
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(routine, this);
			routines.Add(c);
			StandIn.routines.Add(c);
			StandIn.Step(c);
			return c;
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine c in routines.ToArray()) {
				if (c.it == routine) {
					c.done = true;
					routines.Remove(c);
				}
			}
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in routines) c.done = true;
			routines.Clear();
		}

		public static void print(object message) { Debug.Log(message); }
	}
}

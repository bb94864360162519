// Stands in for UnityEngine.Animator: it keeps its parameters; no controller runs, so no clip plays.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AnimatorUpdateMode { UnscaledTime = 2 }

	public struct AnimatorClipInfo
	{
		public AnimationClip clip;
	}

	public struct AnimatorStateInfo
	{
		// No controller steps through the states, so any state a caller waits for counts as reached, by name or hash.
		public bool IsName(string name) { return true; }

		public int nameHash { get { return 0; } }
	}

	public class Animator : Behaviour
	{
		Dictionary<string, object> parameters = new Dictionary<string, object>();

		public float speed { get; set; } = 1f;
		public AnimatorUpdateMode updateMode { get; set; }

		public static int StringToHash(string name) { return 0; } // every state's nameHash

		public void SetTrigger(string name) { parameters[name] = true; }
		public void SetBool(string name, bool value) { parameters[name] = value; }
		public void SetFloat(string name, float value) { parameters[name] = value; }
		public void SetInteger(string name, int value) { parameters[name] = value; }

		public bool GetBool(string name)
		{
			object v;
			return parameters.TryGetValue(name, out v) && v is bool && (bool)v;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) { return new AnimatorClipInfo[0]; }
		public AnimatorClipInfo[] GetNextAnimatorClipInfo(int layerIndex) { return new AnimatorClipInfo[0]; }
	}
}

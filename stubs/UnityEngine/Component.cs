// Stands in for UnityEngine.Component and UnityEngine.Behaviour.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject go;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }

		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public T[] GetComponents<T>() { return go.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
		public T[] GetComponentsInParent<T>(bool includeInactive = false) { return go.GetComponentsInParent<T>(includeInactive); }
		public void SendMessage(string methodName, SendMessageOptions options) { go.SendMessage(methodName, options); }

		internal override void Kill()
		{
			// A Transform is silently left in place here; Unity logs an error when told to destroy
			// one.
			if (destroyed || this is Transform) return;
			Drop(go.Live);
			go.components.Remove(this);
		}

		// Destroys this component: OnDisable if it was live and enabled, OnDestroy if it woke.
		internal void Drop(bool live)
		{
			MonoBehaviour mb = this as MonoBehaviour;
			if (mb != null && mb.awoken) {
				if (live && mb.on) StandIn.Send(mb, "OnDisable");
				StandIn.Send(mb, "OnDestroy");
				mb.StopAllCoroutines();
			}
			destroyed = true;
		}
	}

	public class Behaviour : Component
	{
		internal bool on = true;

		public bool enabled
		{
			get { return on; }
			set
			{
				if (on == value) return;
				on = value;
				MonoBehaviour mb = this as MonoBehaviour;
				if (mb != null && mb.awoken && go.Live) StandIn.Send(mb, value ? "OnEnable" : "OnDisable");
			}
		}
	}
}

// Stands in for UnityEngine.GameObject: components, activation, lookup, SendMessage, Find.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool self = true, prefab, kept;
		readonly Transform tr;
		public int layer;
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			tr = new Transform();
			tr.go = this;
			components.Add(tr);
			StandIn.objects.Add(this);
		}

		public Transform transform { get { return tr; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return self; } }
		public bool active { get { return activeInHierarchy; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = tr; t != null; t = t.p) if (!t.go.self) return false;
				return true;
			}
		}

		// Active in the scene (a prefab's objects never are).
		internal bool Live
		{
			get
			{
				for (Transform t = tr; t != null; t = t.p) if (!t.go.self || t.go.prefab) return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (self == value) return;
			bool was = Live;
			self = value;
			StandIn.Changed(this, was);
		}

		public Component AddComponent(Type componentType)
		{
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.go = this;
			components.Add(c);
			Fields(componentType, delegate(FieldInfo f) {
				Type t = f.FieldType;
				if (f.GetValue(c) != null || !t.IsArray && !t.IsGenericType && t != typeof(string)) return;
				if (t == typeof(string)) f.SetValue(c, "");
				else f.SetValue(c, t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : Activator.CreateInstance(t));
			});
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && Live) StandIn.Wake(mb);
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components) if (c is T) return (T)(object)c;
			return default(T);
		}

		public T[] GetComponents<T>()
		{
			List<T> l = new List<T>();
			foreach (Component c in components) if (c is T) l.Add((T)(object)c);
			return l.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			T[] a = GetComponentsInChildren<T>(false);
			return a.Length > 0 ? a[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> l = new List<T>();
			if (includeInactive || activeInHierarchy) Collect(l, includeInactive);
			return l.ToArray();
		}

		void Collect<T>(List<T> l, bool all)
		{
			foreach (Component c in components) if (c is T) l.Add((T)(object)c);
			foreach (Transform k in tr.kids) if (all || k.go.self) k.go.Collect(l, all);
		}

		public T GetComponentInParent<T>()
		{
			T[] a = GetComponentsInParent<T>(false);
			return a.Length > 0 ? a[0] : default(T);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			List<T> l = new List<T>();
			for (Transform t = tr; t != null; t = t.p) {
				if (includeInactive || t.go.activeInHierarchy) l.AddRange(t.go.GetComponents<T>());
			}
			return l.ToArray();
		}

		public void SendMessage(string methodName) { Send(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { Send(methodName, null, options); }
		public void SendMessage(string methodName, object value) { Send(methodName, new object[] { value }, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { Send(methodName, new object[] { value }, options); }

		void Send(string methodName, object[] args, SendMessageOptions options)
		{
			bool received = false;
			if (activeInHierarchy) {
				foreach (Component c in components.ToArray()) {
					if (!(c is MonoBehaviour)) continue;
					foreach (MethodInfo m in StandIn.Methods(c.GetType(), methodName)) {
						ParameterInfo[] ps = m.GetParameters();
						if (ps.Length == 0 || args != null && (args[0] == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(args[0]))) {
							StandIn.Invoke(c, m, ps.Length == 0 ? null : args);
							received = true;
							break;
						}
					}
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		internal override void Kill()
		{
			if (destroyed) return;
			Teardown(Live);
			if (tr.p != null) tr.p.kids.Remove(tr);
		}

		void Teardown(bool live)
		{
			live = live && self;
			foreach (Component c in components.ToArray()) c.Drop(live);
			foreach (Transform k in tr.kids.ToArray()) k.go.Teardown(live);
			destroyed = true;
		}

		public static GameObject Find(string name)
		{
			string[] path = name.Split('/');
			foreach (GameObject g in StandIn.objects) {
				if (g.destroyed || g.name != path[path.Length - 1] || !g.Live) continue;
				Transform t = g.tr.p;
				int i = path.Length - 2;
				for (; i >= 0 && t != null && t.go.name == path[i]; i--) t = t.p;
				if (i < 0 || i == 0 && path[0] == "" && t == null) return g;
			}
			return null;
		}
	}
}

// Stands in for UnityEngine.Object: names, fake null after Destroy, Instantiate (deep copy), FindObjectsOfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		string objName;
		internal bool destroyed, doomed;

		public string name
		{
			get { Component c = this as Component; return c != null ? c.gameObject.name : objName; }
			set { Component c = this as Component; if (c != null) c.gameObject.name = value; else objName = value; }
		}

		static bool Dead(Object o) { return (object)o == null || o.destroyed; }
		public static bool operator ==(Object a, Object b) { bool da = Dead(a), db = Dead(b); return da || db ? da && db : (object)a == (object)b; }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !Dead(o); }
		public override bool Equals(object o) { return base.Equals(o); }
		public override int GetHashCode() { return base.GetHashCode(); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if (Dead(obj)) return;
			if (t > 0f) StandIn.timed.Add(new KeyValuePair<Object, double>(obj, Time.now + t));
			else if (!obj.doomed) { obj.doomed = true; StandIn.doomed.Add(obj); }
		}

		public static void DestroyImmediate(Object obj) { if (!Dead(obj)) obj.Kill(); }

		internal virtual void Kill() { destroyed = true; }

		public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, false, Vector3.zero, Quaternion.identity); }

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Clone(original, true, position, rotation); }

		public static Object Instantiate(Object original) { return Clone(original, false, Vector3.zero, Quaternion.identity); }

		static Object Clone(Object o, bool place, Vector3 position, Quaternion rotation)
		{
			GameObject src = o is Component ? ((Component)o).gameObject : o as GameObject;
			// A null original reaches MemberwiseClone and throws NullReferenceException, where
			// Unity throws ArgumentException; a destroyed game object also lands here and comes
			// back as a shallow copy that still counts as destroyed, where Unity throws too.
			if (src == null) {
				Object c = (Object)o.MemberwiseClone();
				c.objName = o.name + "(Clone)";
				c.doomed = false;
				return c;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = Copy(src, null, map);
			copy.name = src.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> kv in map) {
				if (kv.Key is Component && !(kv.Key is Transform)) {
					Fields(kv.Key.GetType(), delegate(FieldInfo f) { f.SetValue(kv.Value, Remap(f.GetValue(kv.Key), map)); });
				}
			}
			if (place) {
				copy.transform.position = position;
				copy.transform.rotation = rotation;
			}
			StandIn.Changed(copy, false);
			return map[o];
		}

		static GameObject Copy(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject g = new GameObject(src.name);
			g.self = src.self;
			g.layer = src.layer;
			g.tag = src.tag;
			map[src] = g;
			map[src.transform] = g.transform;
			Transform t = g.transform, st = src.transform;
			t.localPosition = st.localPosition;
			t.localRotation = st.localRotation;
			t.localScale = st.localScale;
			if (parent != null) {
				t.p = parent;
				parent.kids.Add(t);
			}
			foreach (Component c in src.components) {
				if (c is Transform) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.go = g;
				g.components.Add(n);
				map[c] = n;
				if (c is Behaviour) ((Behaviour)n).on = ((Behaviour)c).on;
			}
			foreach (Transform k in st.kids) Copy(k.gameObject, t, map);
			return g;
		}

		// The fields Unity's serializer keeps: public ones of serializable types
		// (every such field of the stand-in engine's own components).
		internal static void Fields(Type type, Action<FieldInfo> act)
		{
			for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					// Unlike Unity, a non-public field of game code is skipped even when marked
					// SerializeField, so the clone keeps the value its constructor gave.
					if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && Serial(f.FieldType) && (f.IsPublic || t.Namespace == "UnityEngine")) act(f);
				}
			}
		}

		static bool Serial(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 && Plain(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Plain(t.GetGenericArguments()[0]);
			return Plain(t);
		}

		static bool Plain(Type t)
		{
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
				|| t.Assembly == typeof(Object).Assembly && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t) && (t.Namespace == "UnityEngine" || t.IsDefined(typeof(SerializableAttribute), false));
		}

		static object Remap(object v, Dictionary<Object, Object> map)
		{
			Object o = v as Object, m;
			if (o != null) return map.TryGetValue(o, out m) ? m : o;
			IList l = v as IList;
			// An instance of a [Serializable] class comes back as is, also inside copied lists and
			// arrays, so clone and original share it; Unity's serializer gives the clone its own
			// copy.
			if (l == null) return v;
			IList n = v is Array ? Array.CreateInstance(v.GetType().GetElementType(), l.Count) : (IList)Activator.CreateInstance(v.GetType());
			for (int i = 0; i < l.Count; i++) {
				if (n is Array) n[i] = Remap(l[i], map);
				else n.Add(Remap(l[i], map));
			}
			return n;
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject g in StandIn.objects) {
				if (g.destroyed || !g.Live) continue;
				if (type.IsInstanceOfType(g)) found.Add(g);
				foreach (Component c in g.components) if (type.IsInstanceOfType(c)) found.Add(c);
			}
			Object[] a = (Object[])Array.CreateInstance(type, found.Count);
			found.CopyTo(a);
			return a;
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject g = target is Component ? ((Component)target).gameObject : target as GameObject;
			if (g != null) g.kept = true;
		}

		public static T[] FindObjectsOfType<T>() where T : Object { return (T[])FindObjectsOfType(typeof(T)); }

		public static T FindObjectOfType<T>() where T : Object
		{
			T[] a = FindObjectsOfType<T>();
			return a.Length > 0 ? a[0] : null;
		}
	}
}

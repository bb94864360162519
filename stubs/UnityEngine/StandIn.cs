// The stand-in engine's own control (not Unity API): runs frames in Unity's order, presses keys, makes prefabs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class StandIn
	{
		public static float frameDuration = 1f / 60f;
		public static float unscaledDeltaTime;
		public static bool quit;
		public static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		public static string resourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
		public static string dataPath { get; set; } = Environment.GetEnvironmentVariable("GAME_DATA_PATH")
			?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Game");

		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>(), starting = new List<MonoBehaviour>();
		internal static List<Coroutine> routines = new List<Coroutine>();
		internal static List<Object> doomed = new List<Object>();
		internal static List<KeyValuePair<Object, double>> timed = new List<KeyValuePair<Object, double>>();
		internal static List<AsyncOperation> ops = new List<AsyncOperation>();
		static Dictionary<Type, Dictionary<string, MethodInfo[]>> messages = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();
		static double fixedTime;
		static bool late;

		public static void Press(KeyCode k) { Input.pressed.Add(k); }
		public static void Release(KeyCode k) { Input.released.Add(k); }

		public static GameObject NewPrefab(string name)
		{
			GameObject g = new GameObject(name);
			g.prefab = true;
			return g;
		}

		public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }

		public static void Run(float seconds) { for (double t = 0.0; t < seconds; t += frameDuration) Frame(); }

		public static void Frame()
		{
			Time.frameCount++;
			unscaledDeltaTime = frameDuration;
			Time.delta = frameDuration * Time.timeScale;
			Time.now += Time.delta;
			Time.real += frameDuration;
			Input.NextFrame();
			objects.RemoveAll(g => g.destroyed);
			behaviours.RemoveAll(b => b.destroyed);
			routines.RemoveAll(c => c.done);
			Starts();
			Time.fixedStep = true;
			// No cap like Unity's Time.maximumDeltaTime applies, so a long frameDuration runs
			// every fixed step it covers within one frame.
			for (fixedTime += Time.delta; fixedTime >= Time.fixedDeltaTime; fixedTime -= Time.fixedDeltaTime) Call("FixedUpdate");
			Time.fixedStep = false;
			Starts();
			Call("Update");
			Resume(false);
			Call("LateUpdate");
			Resume(true);
			for (int i = 0; i < timed.Count; i++) {
				if (timed[i].Value <= Time.now) {
					Object.Destroy(timed[i].Key);
					timed.RemoveAt(i--);
				}
			}
			for (int i = 0; i < doomed.Count; i++) doomed[i].Kill();
			doomed.Clear();
			foreach (AsyncOperation op in ops.ToArray()) {
				if (op.scene != null && !op.allowSceneActivation) {
					op.progress = 0.9f;
					continue;
				}
				ops.Remove(op);
				if (op.scene != null) Load(op.scene, op.additive);
				op.progress = 1f;
				op.isDone = true;
			}
		}

		static void Load(string scene, bool additive)
		{
			if (!additive) {
				foreach (GameObject g in objects.ToArray()) if (g.transform.p == null && !g.prefab && !g.kept) g.Kill();
			}
			Action build;
			if (scenes.TryGetValue(scene, out build)) build();
		}

		internal static AsyncOperation LoadLevel(string scene, bool additive)
		{
			AsyncOperation op = new AsyncOperation();
			op.scene = scene;
			op.additive = additive;
			return op;
		}

		// Empties the scene and the loaded assets, resets time and input, and re-reads PlayerPrefs.
		public static void Reset()
		{
			foreach (GameObject g in objects.ToArray()) if (g.transform.p == null) g.Kill();
			objects.Clear();
			behaviours.Clear();
			starting.Clear();
			routines.Clear();
			doomed.Clear();
			timed.Clear();
			ops.Clear();
			Resources.cache.Clear();
			Time.now = Time.real = fixedTime = 0.0;
			Time.delta = unscaledDeltaTime = 0f;
			Time.timeScale = 1f;
			Time.frameCount = 0;
			Input.Clear();
			PlayerPrefs.prefs = null;
			quit = false;
		}

		static void Starts()
		{
			List<MonoBehaviour> kept = new List<MonoBehaviour>();
			for (int i = 0; i < starting.Count; i++) {
				MonoBehaviour mb = starting[i];
				if (mb.destroyed || mb.started) continue;
				if (!mb.on || !mb.go.Live) {
					kept.Add(mb);
					continue;
				}
				mb.started = true;
				Send(mb, "Start");
			}
			starting = kept;
		}

		static void Call(string message)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray()) {
				if (!mb.destroyed && mb.started && mb.on && mb.go.Live) Send(mb, message);
			}
		}

		internal static void Quit()
		{
			quit = true;
			foreach (MonoBehaviour mb in behaviours.ToArray()) if (!mb.destroyed && mb.go.Live) Send(mb, "OnApplicationQuit");
		}

		// A game object's "live" state (active in the scene) went from was to its current state.
		internal static void Changed(GameObject g, bool was)
		{
			if (g.Live == was) return;
			if (was) Sleep(g);
			else Activate(g);
		}

		static void Activate(GameObject g)
		{
			foreach (Component c in g.components.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed || !g.Live) continue;
				if (!mb.awoken) Wake(mb);
				else if (mb.on) Send(mb, "OnEnable");
			}
			foreach (Transform k in g.transform.kids.ToArray()) if (k.gameObject.Live) Activate(k.gameObject);
		}

		static void Sleep(GameObject g)
		{
			foreach (Component c in g.components.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || !mb.awoken) continue;
				if (mb.on) Send(mb, "OnDisable");
				mb.StopAllCoroutines();
			}
			foreach (Transform k in g.transform.kids.ToArray()) if (k.gameObject.self) Sleep(k.gameObject);
		}

		internal static void Wake(MonoBehaviour mb)
		{
			mb.awoken = true;
			behaviours.Add(mb);
			starting.Add(mb);
			Send(mb, "Awake");
			if (mb.on && !mb.destroyed && mb.go.Live) Send(mb, "OnEnable");
		}

		// The methods of a type (and its bases below MonoBehaviour) with this name and at most one parameter.
		internal static MethodInfo[] Methods(Type t, string name)
		{
			Dictionary<string, MethodInfo[]> d;
			if (!messages.TryGetValue(t, out d)) messages[t] = d = new Dictionary<string, MethodInfo[]>();
			MethodInfo[] found;
			if (d.TryGetValue(name, out found)) return found;
			List<MethodInfo> l = new List<MethodInfo>();
			for (Type b = t; b != null && b != typeof(MonoBehaviour); b = b.BaseType) {
				foreach (MethodInfo m in b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition) l.Add(m);
				}
			}
			return d[name] = l.ToArray();
		}

		internal static void Send(MonoBehaviour mb, string message)
		{
			foreach (MethodInfo m in Methods(mb.GetType(), message)) {
				if (m.GetParameters().Length == 0) {
					// A Start that returns IEnumerator is called but the iterator is dropped, so
					// none of its body runs; Unity runs such a Start as a coroutine.
					Invoke(mb, m, null);
					return;
				}
			}
		}

		internal static void Invoke(object target, MethodInfo m, object[] args)
		{
			try {
				m.Invoke(target, args);
			} catch (TargetInvocationException e) {
				Fail(e.InnerException);
			}
		}

		internal static void Fail(Exception e)
		{
			string at = e.StackTrace == null ? "" : e.StackTrace.Split('\n')[0].Trim();
			Debug.LogError(e.GetType().Name + ": " + e.Message + " " + at);
		}

		internal static void Step(Coroutine c)
		{
			if (c.done) return;
			bool more;
			try {
				more = c.it.MoveNext();
			} catch (Exception e) {
				Fail(e);
				more = false;
			}
			if (c.done) return;
			if (!more) {
				c.done = true;
				c.owner.routines.Remove(c);
				Coroutine parent = c.parent;
				c.parent = null;
				if (parent != null && parent.wait == c) Step(parent);
				return;
			}
			object y = c.it.Current;
			c.frame = Time.frameCount;
			c.late = late;
			if (y is WaitForSeconds) c.until = Time.now + ((WaitForSeconds)y).seconds;
			if (y is IEnumerator) y = c.owner.StartCoroutine((IEnumerator)y);
			Coroutine child = y as Coroutine;
			if (child != null) {
				if (child.done) y = null;
				else child.parent = c;
			}
			c.wait = y;
		}

		static void Resume(bool endOfFrame)
		{
			late = endOfFrame;
			foreach (Coroutine c in routines.ToArray()) {
				if (c.done) continue;
				object w = c.wait;
				bool go;
				if (w is WaitForEndOfFrame) go = endOfFrame && (c.frame < Time.frameCount || !c.late);
				else if (endOfFrame) go = false;
				else if (w is Coroutine) go = ((Coroutine)w).done;
				else if (w is AsyncOperation) go = ((AsyncOperation)w).isDone && c.frame < Time.frameCount;
				else go = c.frame < Time.frameCount && (!(w is WaitForSeconds) || Time.now >= c.until);
				if (go) Step(c);
			}
			late = false;
		}
	}
}

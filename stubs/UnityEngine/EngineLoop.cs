// Stand-in for the Unity engine: the player loop. The host and the tests drive it; the game never calls it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
    public static class EngineLoop {
        internal sealed class Invocation {
            public MonoBehaviour Owner;
            public string Method;
            public float Time;
            public float Rate;
            public bool Done;
        }

        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> Invokes = new List<Invocation>();
        private static readonly List<Object> _toDestroy = new List<Object>();
        private static readonly Dictionary<Tuple<Type, string, int>, MethodInfo> _methods = new Dictionary<Tuple<Type, string, int>, MethodInfo>();
        internal static int FrameCount;

        /// <summary>
        /// A prefab: a GameObject kept as an asset out of the scene (no lifecycle calls, not found by Find or
        /// FindObjectOfType); Instantiate copies it into the scene. Parent children to it before adding their components.
        /// </summary>
        public static GameObject CreatePrefab(string name) {
            return new GameObject(name, true);
        }

        /// <summary>
        /// One frame: time advances by deltaTime (scaled by Time.timeScale for game time), then Start, Update,
        /// invokes, coroutines, LateUpdate, OnGUI, and the objects destroyed during the frame go.
        /// </summary>
        public static void Frame(float deltaTime) {
            FrameCount++;
            Time.Advance(deltaTime);
            foreach (MonoBehaviour b in Behaviours()) {
                if (b._started || !Live(b)) continue;
                b._started = true;
                IEnumerator routine = Call(b, "Start") as IEnumerator;
                if (routine != null) b.StartCoroutine(routine);
            }
            // Unity also calls FixedUpdate on its physics steps, but this loop never calls it.
            CallAll("Update");
            foreach (Invocation i in Invokes.ToArray()) {
                if (i.Done || Time.time < i.Time) continue;
                if (i.Rate > 0) i.Time += i.Rate; else i.Done = true;
                MethodInfo m = FindMethod(i.Owner.GetType(), i.Method, 0);
                if (m == null) Debug.LogError(string.Format("Trying to Invoke method: {0}.{1} couldn't be called.", i.Owner.GetType().Name, i.Method));
                else Call(i.Owner, m);
            }
            Invokes.RemoveAll(i => i.Done);
            foreach (Coroutine c in Coroutines.ToArray()) {
                if (c.Ready) c.Step();
            }
            Coroutines.RemoveAll(c => c._done);
            CallAll("LateUpdate");
            GUI.Labels.Clear();
            CallAll("OnGUI");
            while (_toDestroy.Count > 0) {
                Object[] list = _toDestroy.ToArray();
                _toDestroy.Clear();
                foreach (Object o in list) DestroyNow(o);
            }
        }

        /// <summary>Sends OnApplicationPause(paused) to the scene, as the device does on leaving and coming back.</summary>
        public static void Pause(bool paused) {
            foreach (MonoBehaviour b in Behaviours()) {
                if (!b._destroyed) Call(b, "OnApplicationPause", paused);
            }
        }

        /// <summary>Destroys every object (OnDisable/OnDestroy run) and clears time and pending work.</summary>
        public static void Reset() {
            foreach (GameObject go in Objects.ToArray()) {
                if (go.transform.parent == null) DestroyNow(go);
            }
            Objects.Clear();
            Coroutines.Clear();
            Invokes.Clear();
            _toDestroy.Clear();
            FrameCount = 0;
            Time.Reset();
            PlayerPrefs.Forget();
            GUI.Labels.Clear();
        }

        private static List<MonoBehaviour> Behaviours() {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in Objects.ToArray()) {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go._components) {
                    MonoBehaviour b = c as MonoBehaviour;
                    if (b != null) list.Add(b);
                }
            }
            return list;
        }

        private static bool Live(MonoBehaviour b) {
            return !b._destroyed && b._enabled && b.gameObject.activeInHierarchy;
        }

        private static void CallAll(string method) {
            foreach (MonoBehaviour b in Behaviours()) {
                if (b._started && Live(b)) Call(b, method);
            }
        }

        /// <summary>The named method with argCount parameters, private ones and base classes' included.</summary>
        internal static MethodInfo FindMethod(Type type, string name, int argCount) {
            Tuple<Type, string, int> key = Tuple.Create(type, name, argCount);
            MethodInfo found;
            if (_methods.TryGetValue(key, out found)) return found;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (m.Name == name && m.GetParameters().Length == argCount) {
                        found = m;
                        break;
                    }
                }
            }
            _methods[key] = found;
            return found;
        }

        private static object Call(MonoBehaviour b, string method, params object[] args) {
            MethodInfo m = FindMethod(b.GetType(), method, args.Length);
            return m == null ? null : Call(b, m, args);
        }

        // Exceptions are logged and the loop goes on, as in Unity.
        internal static object Call(MonoBehaviour b, MethodInfo m, params object[] args) {
            try {
                return m.Invoke(b, args);
            } catch (TargetInvocationException e) {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static void Activate(MonoBehaviour b) {
            if (!b._awoken) {
                b._awoken = true;
                Call(b, "Awake");
            }
            if (!b._onEnableCalled && Live(b)) {
                b._onEnableCalled = true;
                Call(b, "OnEnable");
            }
        }

        internal static void Deactivate(MonoBehaviour b) {
            if (!b._onEnableCalled) return;
            b._onEnableCalled = false;
            Call(b, "OnDisable");
        }

        // Awake/OnEnable or OnDisable for the objects whose activeInHierarchy changed; deactivation stops coroutines.
        internal static void ActiveChanged(GameObject go, bool wasActive) {
            bool active = go.activeInHierarchy;
            if (active == wasActive) return;
            foreach (Component c in go._components.ToArray()) {
                MonoBehaviour b = c as MonoBehaviour;
                if (b == null || b._destroyed) continue;
                if (active) {
                    Activate(b);
                } else {
                    Deactivate(b);
                    b.StopCoroutines(r => true);
                }
            }
            foreach (Transform child in go.transform._children.ToArray()) {
                if (child.gameObject._activeSelf) ActiveChanged(child.gameObject, wasActive);
            }
        }

        internal static void QueueDestroy(Object o) {
            if (o != null && !_toDestroy.Contains(o)) _toDestroy.Add(o);
        }

        internal static void DestroyNow(Object o) {
            if (ReferenceEquals(o, null) || o._destroyed) return;
            GameObject go = o as GameObject;
            Component component = o as Component;
            if (go != null) {
                DestroyTree(go);
                go.transform.SetParentRaw(null);
            } else if (component is Transform) {
                Debug.LogError("Destroying the transform component is not allowed.");
            } else if (component != null) {
                DestroyComponent(component);
                component.gameObject._components.Remove(component);
            } else {
                o._destroyed = true;
            }
        }

        private static void DestroyTree(GameObject go) {
            foreach (Component c in go._components.ToArray()) {
                DestroyComponent(c);
            }
            foreach (Transform child in go.transform._children.ToArray()) {
                DestroyTree(child.gameObject);
            }
            go._destroyed = true;
            Objects.Remove(go);
        }

        private static void DestroyComponent(Component c) {
            MonoBehaviour b = c as MonoBehaviour;
            if (b != null) {
                Deactivate(b);
                b.StopCoroutines(r => true);
                foreach (Invocation i in Invokes) {
                    if (i.Owner == b) i.Done = true;
                }
                if (b._awoken) Call(b, "OnDestroy");
            }
            c._destroyed = true;
        }
    }
}

// Stand-in for the Unity engine: GameObject (components, active flags, lookup, SendMessage).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
    public enum SendMessageOptions {
        RequireReceiver,
        DontRequireReceiver
    }

    public sealed class GameObject : Object {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _asset;
        internal bool _dontDestroyOnLoad;
        private readonly Transform _transform;

        public GameObject() : this("New Game Object") {
        }

        public GameObject(string name) : this(name, false) {
        }

        // An asset (prefab) root is kept out of the scene: see EngineLoop.CreatePrefab.
        internal GameObject(string name, bool asset) {
            this.name = name;
            _asset = asset;
            _transform = new Transform();
            _transform._gameObject = this;
            _components.Add(_transform);
            EngineLoop.Objects.Add(this);
        }

        public Transform transform {
            get { return _transform; }
        }

        public bool activeSelf {
            get { return _activeSelf; }
        }

        public bool activeInHierarchy {
            get {
                if (_destroyed || !_activeSelf) return false;
                Transform parent = _transform.parent;
                return parent == null ? !_asset : parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value) {
            if (value == _activeSelf) return;
            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            EngineLoop.ActiveChanged(this, wasActive);
        }

        public T AddComponent<T>() where T : Component {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType) {
            foreach (RequireComponent required in componentType.GetCustomAttributes(typeof(RequireComponent), true)) {
                // Only the first type a RequireComponent names is added here, whereas Unity's
                // RequireComponent can name up to three types and adds each one that is missing.
                if (GetComponent(required.m_Type0) == null) AddComponent(required.m_Type0);
            }
            Component component = (Component)Activator.CreateInstance(componentType, true);
            component._gameObject = this;
            _components.Add(component);
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null && activeInHierarchy) EngineLoop.Activate(behaviour);
            return component;
        }

        public Component GetComponent(Type type) {
            foreach (Component c in _components) {
                if (type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T GetComponent<T>() {
            foreach (Component c in _components) {
                if (c is T) return (T)(object)c;
            }
            return default(T);
        }

        public T[] GetComponents<T>() {
            List<T> found = new List<T>();
            foreach (Component c in _components) {
                if (c is T) found.Add((T)(object)c);
            }
            return found.ToArray();
        }

        public T GetComponentInChildren<T>() {
            T[] found = GetComponentsInChildren<T>();
            return found.Length > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
            List<T> found = new List<T>();
            CollectInChildren(this, includeInactive, found);
            return found.ToArray();
        }

        private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> found) {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.GetComponents<T>());
            foreach (Transform child in go._transform._children) {
                CollectInChildren(child.gameObject, includeInactive, found);
            }
        }

        /// <summary>
        /// Calls the named method (private ones too) on every MonoBehaviour of an active object, with the value
        /// when the method takes one.
        /// </summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
            bool received = false;
            if (activeInHierarchy) {
                foreach (Component c in _components.ToArray()) {
                    MonoBehaviour b = c as MonoBehaviour;
                    if (b == null) continue;
                    MethodInfo m = EngineLoop.FindMethod(b.GetType(), methodName, 1);
                    if (m != null) {
                        Type p = m.GetParameters()[0].ParameterType;
                        if (value == null ? !p.IsValueType : p.IsInstanceOfType(value)) {
                            EngineLoop.Call(b, m, value);
                            received = true;
                            continue;
                        }
                    }
                    m = EngineLoop.FindMethod(b.GetType(), methodName, 0);
                    if (m != null) {
                        EngineLoop.Call(b, m);
                        received = true;
                    }
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver) {
                Debug.LogError(string.Format("SendMessage {0} has no receiver!", methodName));
            }
        }

        /// <summary>
        /// An active object by name, or by path through the hierarchy ("/Root/Child" starts at a scene root).
        /// </summary>
        public static GameObject Find(string name) {
            bool rooted = name.StartsWith("/");
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in EngineLoop.Objects.ToArray()) {
                if (go.name != parts[0] || !go.activeInHierarchy || (rooted && go._transform.parent != null)) continue;
                GameObject found = go;
                for (int i = 1; i < parts.Length && found != null; i++) {
                    GameObject next = null;
                    foreach (Transform child in found._transform._children) {
                        if (child.name == parts[i] && child.gameObject.activeInHierarchy) {
                            next = child.gameObject;
                            break;
                        }
                    }
                    found = next;
                }
                if (found != null) return found;
            }
            return null;
        }
    }
}

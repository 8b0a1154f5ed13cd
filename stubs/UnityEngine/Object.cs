// Stand-in for the Unity engine: UnityEngine.Object (fake null for destroyed objects, Destroy, Instantiate, lookup).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine {
    public class Object {
        private string _name;
        internal bool _destroyed;

        public string name {
            get { Component c = this as Component; return c != null ? c.gameObject.name : _name; }
            set { Component c = this as Component; if (c != null) c.gameObject.name = value; else _name = value; }
        }

        private static bool IsNull(Object o) {
            return ReferenceEquals(o, null) || o._destroyed;
        }

        public static bool operator ==(Object x, Object y) {
            bool xNull = IsNull(x), yNull = IsNull(y);
            return xNull || yNull ? xNull && yNull : ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) {
            return !(x == y);
        }

        public static implicit operator bool(Object o) {
            return !IsNull(o);
        }

        public override bool Equals(object other) {
            return (other == null || other is Object) && this == (other as Object);
        }

        public override int GetHashCode() {
            return RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString() {
            return string.Format("{0} ({1})", name, GetType().FullName);
        }

        /// <summary>Destroys the object at the end of the current frame.</summary>
        public static void Destroy(Object obj) {
            EngineLoop.QueueDestroy(obj);
        }

        public static void DontDestroyOnLoad(Object target) {
            GameObject go = target as GameObject ?? ((Component)target).gameObject;
            // A component or object that has a parent marks its root here, whereas Unity logs a
            // warning that DontDestroyOnLoad only works for root GameObjects and leaves the object
            // as it is.
            while (go.transform.parent != null) {
                go = go.transform.parent.gameObject;
            }
            go._dontDestroyOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object {
            T[] found = FindObjectsOfType<T>();
            return found.Length > 0 ? found[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object {
            List<T> found = new List<T>();
            foreach (GameObject go in EngineLoop.Objects.ToArray()) {
                if (!go.activeInHierarchy) continue;
                if (go is T) found.Add(go as T);
                foreach (Component c in go._components) {
                    if (c is T) found.Add(c as T);
                }
            }
            return found.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object {
            return (T)Clone(original, null, null, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
            return Clone(original, null, position, rotation);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object {
            return (T)Clone(original, parent, null, null);
        }

        // Copies the hierarchy out of the scene, copies the fields with references inside the copy remapped,
        // then places the copy and runs its lifecycle as a new scene object.
        private static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation) {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, null, map);
            foreach (KeyValuePair<Object, Object> pair in map) {
                if (pair.Key is Component && !(pair.Key is Transform)) {
                    CopyFields(pair.Key, pair.Value, map, pair.Key.GetType().Assembly != typeof(Object).Assembly, 0);
                }
            }
            copy.name = source.name + "(Clone)";
            if (parent != null) {
                copy.transform.SetParentRaw(parent);
            }
            if (position.HasValue) {
                copy.transform.position = position.Value;
                copy.transform._localRotation = rotation.Value;
            }
            copy._asset = false;
            EngineLoop.ActiveChanged(copy, false);
            return map[original];
        }

        private static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map) {
            GameObject go = new GameObject(source.name, parent == null);
            if (parent != null) go.transform.SetParentRaw(parent);
            go._activeSelf = source._activeSelf;
            Transform from = source.transform, to = go.transform;
            to._localPosition = from._localPosition;
            to._localRotation = from._localRotation;
            to._localScale = from._localScale;
            map[source] = go;
            map[from] = to;
            foreach (Component c in source._components) {
                if (c is Transform) continue;
                Component added = go.AddComponent(c.GetType());
                Behaviour b = c as Behaviour;
                if (b != null) ((Behaviour)added)._enabled = b._enabled;
                map[c] = added;
            }
            foreach (Transform child in from._children) {
                CopyTree(child.gameObject, to, map);
            }
            return go;
        }

        // Serialized fields only (public or [SerializeField]) for the game's types; every field for stand-ins.
        private static void CopyFields(object from, object to, Dictionary<Object, Object> map, bool serializedOnly, int depth) {
            for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType) {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (serializedOnly && !IsSerialized(f)) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map, serializedOnly, depth));
                }
            }
        }

        private static bool IsSerialized(FieldInfo f) {
            return !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
                && IsSerializable(f.FieldType);
        }

        private static bool IsSerializable(Type t) {
            if (t.IsArray) return IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            // Here any value type outside the System namespaces passes even without
            // [Serializable], whereas Unity serializes a custom struct only when it carries that
            // attribute.
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || ((t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false)) && !typeof(Delegate).IsAssignableFrom(t) && (t.Namespace == null || !t.Namespace.StartsWith("System")))
                || t.Namespace == typeof(Object).Namespace;
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, bool deep, int depth) {
            // A null is copied as null here, whereas Unity's serializer gives a serialized array,
            // list or plain serializable-class field a new empty value in the copy.
            if (value == null || value is string || value.GetType().IsValueType) return value;
            Object o = value as Object;
            if (!ReferenceEquals(o, null)) {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            Type t = value.GetType();
            Array array = value as Array;
            if (array != null) {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, deep, depth), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value) copy.Add(CopyValue(item, map, deep, depth));
                return copy;
            }
            // A stand-in's own serialized classes (e.g. NGUI's EventDelegate) are copied too, their references remapped.
            if ((!deep && t.Assembly != typeof(Object).Assembly) || depth >= 10) return value;
            // As Unity's deserializer does, the parameterless constructor runs where the type has one.
            object result = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(value, result, map, true, depth + 1);
            return result;
        }
    }
}

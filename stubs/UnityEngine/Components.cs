// Stand-in for the Unity engine: Component, Transform, Behaviour and MonoBehaviour (coroutines, invokes).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
    public class Component : Object {
        internal GameObject _gameObject;

        public GameObject gameObject {
            get { return _gameObject; }
        }

        public Transform transform {
            get { return _gameObject.transform; }
        }

        public T GetComponent<T>() {
            return _gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>() {
            return _gameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>() {
            return _gameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
            return _gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public void SendMessage(string methodName, SendMessageOptions options) {
            _gameObject.SendMessage(methodName, null, options);
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
            _gameObject.SendMessage(methodName, value, options);
        }
    }

    public class Transform : Component {
        private Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        internal Vector3 _localPosition;
        internal Quaternion _localRotation = Quaternion.identity;
        internal Vector3 _localScale = Vector3.one;

        internal Transform() {
        }

        /// <summary>Setting the parent keeps the world position, as in Unity.</summary>
        public Transform parent {
            get { return _parent; }
            set {
                Vector3 world = position;
                bool wasActive = gameObject.activeInHierarchy;
                SetParentRaw(value);
                // Only the world position is put back, whereas Unity's parent setter also keeps
                // the world rotation and scale.
                position = world;
                EngineLoop.ActiveChanged(gameObject, wasActive);
            }
        }

        internal void SetParentRaw(Transform value) {
            if (_parent != null) _parent._children.Remove(this);
            _parent = value;
            if (value != null) value._children.Add(this);
        }

        public int childCount {
            get { return _children.Count; }
        }

        public Transform GetChild(int index) {
            return _children[index];
        }

        public Vector3 localPosition {
            get { return _localPosition; }
            set { _localPosition = value; }
        }

        public Vector3 localScale {
            get { return _localScale; }
            set { _localScale = value; }
        }

        public Vector3 position {
            get { return _parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
            set { _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        private Quaternion WorldRotation {
            get { return _parent == null ? _localRotation : _parent.WorldRotation * _localRotation; }
        }

        public Vector3 TransformPoint(Vector3 point) {
            Vector3 p = _localPosition + _localRotation * Vector3.Scale(_localScale, point);
            return _parent == null ? p : _parent.TransformPoint(p);
        }

        private Vector3 InverseTransformPoint(Vector3 point) {
            Vector3 p = _parent == null ? point : _parent.InverseTransformPoint(point);
            p = _localRotation.Inverse() * (p - _localPosition);
            return new Vector3(p.x / _localScale.x, p.y / _localScale.y, p.z / _localScale.z);
        }

        public Vector3 TransformDirection(Vector3 direction) {
            return WorldRotation * direction;
        }

        /// <summary>Moves along the object's own axes.</summary>
        public void Translate(Vector3 translation) {
            position = position + WorldRotation * translation;
        }
    }

    public class Behaviour : Component {
        internal bool _enabled = true;

        public bool enabled {
            get { return _enabled; }
            set {
                if (_enabled == value) return;
                _enabled = value;
                MonoBehaviour b = this as MonoBehaviour;
                if (b == null || !gameObject.activeInHierarchy) return;
                if (value) EngineLoop.Activate(b); else EngineLoop.Deactivate(b);
            }
        }
    }

    public class MonoBehaviour : Behaviour {
        internal bool _awoken;
        internal bool _started;
        internal bool _onEnableCalled;

        /// <summary>Runs the routine's first step now; the loop runs the rest (see Coroutine).</summary>
        public Coroutine StartCoroutine(IEnumerator routine) {
            if (!gameObject.activeInHierarchy) {
                Debug.LogError(string.Format("Coroutine couldn't be started because the the game object '{0}' is inactive!", name));
                return null;
            }
            Coroutine coroutine = new Coroutine(this, routine);
            coroutine.Step();
            return coroutine;
        }

        public Coroutine StartCoroutine(string methodName) {
            MethodInfo m = EngineLoop.FindMethod(GetType(), methodName, 0);
            if (m == null) {
                Debug.LogError(string.Format("Coroutine '{0}' couldn't be started!", methodName));
                return null;
            }
            Coroutine coroutine = StartCoroutine((IEnumerator)m.Invoke(this, null));
            if (coroutine != null) coroutine._methodName = methodName;
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine) {
            StopCoroutines(c => c == routine);
        }

        /// <summary>The first commit's Scheduler hides this overload with its own.</summary>
        public void StopCoroutine(IEnumerator routine) {
            StopCoroutines(c => c._routine == routine);
        }

        public void StopCoroutine(string methodName) {
            StopCoroutines(c => c._methodName == methodName);
        }

        internal void StopCoroutines(Predicate<Coroutine> match) {
            foreach (Coroutine c in EngineLoop.Coroutines) {
                if (c._owner == this && match(c)) c._done = true;
            }
        }

        /// <summary>Calls the named method after time seconds, then every repeatRate seconds (game time).</summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate) {
            EngineLoop.Invokes.Add(new EngineLoop.Invocation { Owner = this, Method = methodName, Time = Time.time + time, Rate = repeatRate });
        }

        public void CancelInvoke(string methodName) {
            foreach (EngineLoop.Invocation i in EngineLoop.Invokes) {
                if (i.Owner == this && i.Method == methodName) i.Done = true;
            }
        }
    }
}

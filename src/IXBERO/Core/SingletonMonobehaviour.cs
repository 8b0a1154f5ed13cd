/*
 * Gives each subclass type one shared instance, held in a static field that C# keeps separately
 * for each T. The field is set by the first Awake or, if something asks for the instance before
 * that, by a scene search; OnDestroy clears it, so the next lookup searches again.
 */
using UnityEngine;

namespace IXBERO.Core {
    /// <summary>
    /// MonoBehaviour of which the scene holds one live instance, found on first use. A second
    /// instance's Awake leaves _isValidNewInstance false and the first one stays the Instance.
    /// </summary>
    public abstract class SingletonMonobehaviour<T> : MonoBehaviour where T : SingletonMonobehaviour<T> {
        private static T _instance;

        protected bool _isValidNewInstance;

        public static T Instance {
            get {
                T instance = InstanceIfAvailable;
                if (instance == null) {
                    Debug.LogError("No instance of " + typeof(T).Name + " in the scene.");
                }
                return instance;
            }
        }

        public static T InstanceIfAvailable {
            get {
                // Unity's overloaded == also treats a destroyed object as null, so a destroyed
                // instance leads to a new search.
                if (_instance == null) {
                    _instance = FindObjectOfType<T>();
                }
                return _instance;
            }
        }

        public static bool IsAvailable {
            get { return InstanceIfAvailable != null; }
        }

        protected virtual void Awake() {
            if (_instance == null) {
                _instance = (T)this;
            }
            // A lookup that ran before this Awake may already have stored this very object, so the
            // check compares with this rather than testing for null.
            _isValidNewInstance = _instance == this;
            if (!_isValidNewInstance) {
                Debug.LogWarning("A second instance of " + typeof(T).Name + " was created on " + name + ".");
            }
        }

        protected virtual void OnDestroy() {
            if (_instance == this) {
                _instance = null;
            }
        }
    }
}

using System.Collections.Generic;
using IXBERO.Core;

namespace LanvoRix {
    /// <summary>
    /// State stores serialized values that are persistent.
    /// To subscribe to value changes use the ValueChangedEvent or AnyValueChangedEvent events.
    /// </summary>

    public abstract class AbstractState<T> : IXBERO.Core.SingletonMonobehaviour<T> where T : AbstractState<T> {
        private Dictionary<string, object> _persistentDictionary;
        protected bool _isNewState = false;

        public delegate void ValueChangedHandler(string key, object oldValue, object newValue);

        public delegate void AnyValueChangedHandler();

        public event ValueChangedHandler ValueChangedEvent;
        public event AnyValueChangedHandler AnyValueChangedEvent;

        /// <summary>
        /// Keyed handlers run first, then AnyValueChangedEvent.
        /// </summary>
        public void FireValueChangedHandler(string key, object oldValue, object newValue) {
            if (ValueChangedEvent != null) {
                ValueChangedEvent(key, oldValue, newValue);
            }

            if (AnyValueChangedEvent != null) {
                AnyValueChangedEvent();
            }
        }

        public void FireAnyValueChangedEvent() {
            if (AnyValueChangedEvent != null) {
                AnyValueChangedEvent();
            }
        }

        /// <summary>
        /// Occurs when new game state created.
        /// </summary>
        protected abstract void OnNewGameState();

        /// <summary>
        /// Gets the storage key.
        /// </summary>
        /// <returns>The storage key.</returns>
        protected abstract string GetStorageKey();

        /// <summary>
        /// Gets the lifecycle.
        /// </summary>
        /// <returns>The lifecycle.</returns>
        protected abstract IXBERO.Storage.StorageLifecycle GetLifecycle();

        protected override void Awake() {
            base.Awake();
            // Loads in Awake so the dictionary exists before any GetValue or SetValue call.
            // Calling either before Awake throws NullReferenceException.
            LoadState(IXBERO.Storage.Storage.Get(GetLifecycle()));
        }

        protected override void OnDestroy() {
            ValueChangedEvent = null;
            base.OnDestroy();
        }

        /// <summary>
        /// Get value from persistence
        /// </summary>
        /// <returns>Value</returns>
        /// <param name="key">Key</param>
        public virtual V GetValue<V>(string key, V defaultvalue) {
            V result = defaultvalue;
            object cacheResult;

            if (_persistentDictionary.TryGetValue(key, out cacheResult)) {
                // A stored value of another type, or a stored null, yields defaultvalue rather
                // than throwing.
                if (cacheResult is V) {
                    result = (V)cacheResult;
                }
            }

            return result;
        }

        /// <summary>
        /// Get value from persistence directly
        /// </summary>
        /// <returns>Value</returns>
        /// <param name="key">Key</param>
        public virtual object GetValue(string key, object defaultValue) {
            object result;

            if (!_persistentDictionary.TryGetValue(key, out result)) {
                result = defaultValue;
            }

            return result;
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        public virtual void SetValue(string key, object value) {
            if (_isNewState) {
                _persistentDictionary[key] = value;
            } else {
                object oldValue;
                if (!_persistentDictionary.TryGetValue(key, out oldValue)) {
                    oldValue = null;
                }

                // A missing key counts as null, so setting null on a missing key adds nothing.
                // Setting an equal value fires no event.
                if (!Equals(oldValue, value)) {
                    _persistentDictionary[key] = value;
                    OnValueChanged(key, oldValue, value);
                }
            }
        }

        /// <summary>
        /// Fires the value changed event.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="oldValue">Old value.</param>
        /// <param name="newValue">New value.</param>
        protected virtual void OnValueChanged(string key, object oldValue, object newValue) {
            FireValueChangedHandler(key, oldValue, newValue);
        }

        /// <summary>
        /// Load game state from given storage.
        /// </summary>
        /// <param name="storage">Storage.</param>
        private void LoadState(IXBERO.Storage.Storage storage) {
            if (storage.Root.ContainsKey(GetStorageKey())) {
                // Throws InvalidCastException if the entry under this key is not a
                // Dictionary<string, object>.
                _persistentDictionary = (Dictionary<string, object>)storage.Root[GetStorageKey()];
            } else {
                _persistentDictionary = new Dictionary<string, object>();
                // The same dictionary instance is placed in the storage root, so later SetValue
                // writes update the stored state without copying it back.
                storage.Root[GetStorageKey()] = _persistentDictionary;
                // While true, SetValue writes defaults from OnNewGameState straight into the
                // dictionary, with no equality check and no change events. It is reset afterwards,
                // so later writes notify listeners.
                _isNewState = true;
                OnNewGameState();
                _isNewState = false;
            }
        }
    }
}

using UnityEngine;
using System.Collections.Generic;
using IXBERO.Storage;
using LanvoRix;

namespace LanvoRix {
// Serializings is a component you can add to a game object to tell it to serialize/deserialize itself

public class Serializing: MonoBehaviour {
	
	// =======
	// Options
	// =======
	
	public StorageLifecycle StorageLifecycle = StorageLifecycle.Game;
	/// <summary>
	/// An empty or null key makes Serialize, Deserialize and Import log a warning and store
	/// nothing.
	/// </summary>
	public string StorageKey;

	// ======
	// Events
	// ======

	// If this object causes another object to start deserialization, hold off until we're done deserializing this object.

	private bool started = false;

	// If something calls Serialize from deserialization, set a flag.

	private bool isDeserializing = false;
	private bool isSerializing = false;

	/// <summary>
	/// Serialize and Deserialize each defer the other while running and replay it once the current
	/// pass finishes.
	/// </summary>
	private bool pendingSerialize = false;
	private bool pendingDeserialize = false;
	
	// ==============
	// Static Methods
	// ==============

	public static string DictToString( Dictionary<string, object> dict ) {
		
		// An empty dictionary yields just " }", since the opening brace is added only before the
		// first entry.
		string result = string.Empty;
		
		foreach (KeyValuePair<string,object> entry in dict) {
			result += (result.Length > 0 ? ", " : "{ ");
			result += string.Format("\"{0}\" => \"{1}\"", entry.Key, entry.Value);
		}
		
		return result + " }";
	}
	
	// =====
	// Setup
	// =====
	
	// Deserialize at start to give other components a chance to deserialize in Awake
	// We can't know for sure if there are other Serializing components that affect ours

	private void Start () {
		// Skipped when Serialize or Import already ran Deserialize before Start.
		if (!started)
			Deserialize();
	}

	// =========
	// Interface
	// =========
	
	public void Serialize () {
		
		// do not do anything
		
		if (isDeserializing) {
			// The deferred Serialize runs at the end of Deserialize, after OnDeserialized.
			pendingSerialize = true;
			return;
		}
		
		// check for validity
		
		if (StorageKey != null && StorageKey.Length > 0) {
			
			// we have to make sure we're all set; Start might not have been called

			if (!started)
				Deserialize();
			
			// set a flag so we know if Deserialize is called while we're serializing
			
			isSerializing = true;
			
			// create or get a dictionary for our values
			
			Dictionary<string, object> values;
			Storage s = Storage.Get(StorageLifecycle);
			if (s.Root.ContainsKey(StorageKey)) {
				// Handlers fill the stored dictionary in place, so keys they do not write keep
				// their earlier values.
				values = (Dictionary<string, object>) s.Root[StorageKey];
			} else {
				values = new Dictionary<string, object>();
				s.Root[StorageKey] = values;
			}
			
			// serialize
			
			SendMessage("OnSerialize", values, SendMessageOptions.DontRequireReceiver);
			SendMessage("OnSerialized", SendMessageOptions.DontRequireReceiver);

			isSerializing = false;
		} else {
			Debug.LogWarning(string.Format("Serializing with empty StorageKey in {0}.", name));
		}

		// if deserializing has been deferred...
		if (pendingDeserialize) {
			pendingDeserialize = false;
			// Runs even when the key was empty, because the deferred request was recorded before
			// the key check.
			Deserialize();
		}
	}
	
	public void Deserialize () {

		if (isSerializing) {
			pendingDeserialize = true;
			return;
		}

		// set a flag so that if another component tries to initiate serialization, we'll get to it later
		
		started = true;
		
		// deserialize

		if (StorageKey != null && StorageKey.Length > 0) {
			isDeserializing = true;

			Storage s = Storage.Get(StorageLifecycle);
			if (s.Root.ContainsKey(StorageKey)) {
				Dictionary<string, object> values = (Dictionary<string, object>) s.Root[StorageKey];
				// OnDeserialize is sent only when data exists, while OnDeserialized is always sent
				// so receivers can set defaults.
				SendMessage("OnDeserialize", values, SendMessageOptions.DontRequireReceiver);
			}
			SendMessage("OnDeserialized", SendMessageOptions.DontRequireReceiver);

			isDeserializing = false;
		} else {
			Debug.LogWarning(string.Format("Deserializing with empty StorageKey in {0}.", name));
		}

		// if serializing has been deferred...
		if (pendingSerialize) {
			pendingSerialize = false;
			Serialize();
		}
	}
	
	public void Import ( Dictionary<string, object> values ) {
		
		if (StorageKey != null && StorageKey.Length > 0) {

			Storage s = Storage.Get(StorageLifecycle);
			// Replaces any stored values under the key, then loads them through the normal
			// deserialize path.
			s.Root[StorageKey] = values;

			Deserialize();
		} else {
			Debug.LogWarning(string.Format("Importing with empty StorageKey in {0}.", name));
		}
	}
	
	public void Delete () {
		if (StorageKey != null && StorageKey.Length > 0) {
			Storage s = Storage.Get(StorageLifecycle);
			s.Root.Remove(StorageKey);
		}
	}

	/// <summary>
	/// Moves stored values to the new key; with no old data an empty dictionary is stored under
	/// newKey. A null newKey would fail as a dictionary key.
	/// </summary>
	public void Rename ( string newKey ) {
		Dictionary<string, object> values = new Dictionary<string, object>();
		Storage s = Storage.Get(StorageLifecycle);
		if (StorageKey != null && StorageKey.Length > 0 && s.Root.ContainsKey(StorageKey)) {
			values = (Dictionary<string, object>) s.Root[StorageKey];
			s.Root.Remove(StorageKey);
		}

		StorageKey = newKey;
		s.Root[StorageKey] = values;
	}

}

}

using IXBERO.Storage;

namespace LanvoRix.Ads {
	/// <summary>
	/// Ad settings shared by the ad managers; IsPayingUser is kept with the game's storage.
	/// </summary>
	public class SharedAdState {
		private const string IsPayingUserKey = "IsPayingUser";

		public bool IsPayingUser {
			get {
				object value;
				return State.TryGetValue(IsPayingUserKey, out value) && (bool)value;
			}
			set { State[IsPayingUserKey] = value; }
		}

		private static System.Collections.Generic.Dictionary<string, object> State {
			get { return Storage.Get(StorageLifecycle.Game).GetDictionary("SharedAdState"); }
		}
	}
}

using System;
using System.Collections.Generic;
using UnityEngine;

namespace LanvoRix
{
	[Serializable]
	public class PlatformDependentSettings
	{
		protected IGameInterface gameInterface
		{
			get
			{
				// The lookup repeats on each access until it returns a non-null service, which is
				// then cached.
				if (_gameInterface == null) _gameInterface = IXBERO.Core.ServiceLocator.Find<IGameInterface>();
				return _gameInterface;
			}
		}

		IGameInterface _gameInterface;

		[SerializeField] List<string> _keys;
		[SerializeField] List<string> _values = new List<string> ();
		[SerializeField] List<string> _iosValues = new List<string>();
		[SerializeField] List<string> _androidValues = new List<string> ();
		[SerializeField] List<string> _chineseValues = new List<string>();

		[SerializeField] List<string> _windowsStoreValues = new List<string>();
		[SerializeField] List<string> _amazonValues = new List<string> ();
		[SerializeField] List<string> _osxStoreValues = new List<string> ();

		/// <summary>
		/// Every list gets one empty entry per key, so index i in each list belongs to _keys[i].
		/// Duplicate keys are kept, but lookups find only the first.
		/// </summary>
		public PlatformDependentSettings (List<string> keys)
		{
			_keys = new List<string>();
			_values = new List<string>();
			_iosValues = new List<string>();
			_androidValues = new List<string>();
			_chineseValues = new List<string> ();
			_windowsStoreValues = new List<string> ();
			_amazonValues = new List<string> ();
			_osxStoreValues = new List<string> ();

			foreach (string key in keys)
			{
				_keys.Add(key);
				_values.Add(string.Empty);
				_iosValues.Add(string.Empty);
				_androidValues.Add(string.Empty);
				_chineseValues.Add(string.Empty);

				_windowsStoreValues.Add(string.Empty);
				_amazonValues.Add(string.Empty);
				_osxStoreValues.Add(string.Empty);
			}
		}

		public string GetSetting(string key)
		{
			// Index is -1 when the key is absent, which skips every branch and yields empty text.
			int settingIndex = _keys.FindIndex(delegate(string match) {
				return match.Equals(key);
			});
				
			// Order is China entry, then this platform's entry, then default. An empty entry counts
			// as unset and falls through. Each list's length is checked on its own rather than
			// assumed equal to _keys.
			List<string> platformValues = _androidValues;
#if UNITY_IOS
			platformValues = _iosValues;
#elif UNITY_WSA
			platformValues = _windowsStoreValues;
#elif UNITY_STANDALONE_OSX
			platformValues = _osxStoreValues;
#endif
			if (gameInterface.GetCountryCode().ToLower() == "cn" && settingIndex >= 0 && settingIndex < _chineseValues.Count && !string.IsNullOrEmpty(_chineseValues[settingIndex]))
			{
				return _chineseValues[settingIndex]; // get chinese settings for China
			}

			if (settingIndex >= 0 && settingIndex < platformValues.Count && !string.IsNullOrEmpty(platformValues[settingIndex])) 
			{
				return platformValues[settingIndex];
			}

			if (settingIndex >= 0 && settingIndex < _values.Count && !string.IsNullOrEmpty(_values[settingIndex]))
			{
				return _values[settingIndex];
			}

			return string.Empty;
		}
	}
}

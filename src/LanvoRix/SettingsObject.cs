using UnityEngine;

namespace LanvoRix
{
	/// <summary>
	/// Settings read once from the Resources text asset named after the settings type (JSON fields).
	/// </summary>
	public class SettingsObject<T> where T : class
	{
		private static T _instance;

		public static T Instance
		{
			get
			{
				if (_instance == null)
				{
					TextAsset asset = (TextAsset)Resources.Load(typeof(T).Name);
					_instance = JsonUtility.FromJson<T>(asset.text);
				}
				return _instance;
			}
		}
	}
}

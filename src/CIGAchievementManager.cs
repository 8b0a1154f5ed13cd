using System;
using System.Collections.Generic;
using System.Linq;
using IXBERO.Core;
using IXBERO.Storage;
using LanvoRix;
using UnityEngine;

/// <summary>
/// The island's achievements. Each follows a counter the game feeds; when the counter reaches a level's
/// target, that level unlocks: its reward is paid, the completed sound plays and the reward popup shows it
/// once no other popup is open. Counters and levels reached are kept in Storage.
/// </summary>
public class CIGAchievementManager : MonoBehaviour
{
	private const string StorageKey = "Achievements";
	private const string LevelSuffix = ".Level";

	/// <summary>A level of an achievement that the player has reached.</summary>
	public class UnlockedAchievement
	{
		public AchievementDefinition Definition;
		public int Level;

		public UnlockedAchievement(AchievementDefinition definition, int level)
		{
			Definition = definition;
			Level = level;
		}
	}

	/// <summary>A count the game feeds, such as the expansions bought.</summary>
	public class Counter
	{
		public readonly string Name;
		public event Action<Counter> Changed;

		public Counter(string name)
		{
			Name = name;
		}

		public int Value { get; internal set; }

		public void Add(int amount)
		{
			Value += amount;
			if (Changed != null)
				Changed(this);
		}
	}

	[Serializable]
	private class Data
	{
		public AchievementDefinition[] Achievements;
	}

	public readonly Counter Expansions = new Counter("Expansions");

	/// <summary>The sound every achievement plays when a level is reached.</summary>
	public AudioClip completedSound;

	public event Action AchievementOrderChanged;
	/// <summary>Raised with the achievements whose last level was just reached.</summary>
	public event Action<IEnumerable<AchievementDefinition>> AchievementsActiveChanged;

	public Dictionary<string, AchievementDefinition> AchievementsByKey { get; private set; }

	/// <summary>Active achievements first, the closest to their next level first; completed ones after.</summary>
	public List<AchievementDefinition> SortedAchievements { get; private set; }

	private AchievementDefinition[] _definitions;
	private Dictionary<string, object> _state;
	private readonly Queue<UnlockedAchievement> _toShow = new Queue<UnlockedAchievement>();

	private void Awake()
	{
		_state = Storage.Get(StorageLifecycle.Game).GetDictionary(StorageKey);
		_definitions = JsonUtility.FromJson<Data>(((TextAsset)Resources.Load("Achievements")).text).Achievements;
		AchievementsByKey = new Dictionary<string, AchievementDefinition>();
		foreach (AchievementDefinition definition in _definitions)
		{
			definition.AchievementCompletedSound = completedSound;
			definition.Level = Stored(definition.Key + LevelSuffix);
			AchievementsByKey[definition.Key] = definition;
		}
		foreach (Counter counter in new[] { Expansions })
		{
			counter.Value = Stored(counter.Name);
			counter.Changed += OnCounterChanged;
			foreach (AchievementDefinition definition in _definitions)
			{
				if (definition.Counter == counter.Name)
					definition.Count = counter.Value;
			}
		}
		SortedAchievements = Sorted();
	}

	private int Stored(string key)
	{
		object value;
		return _state.TryGetValue(key, out value) ? Convert.ToInt32(value) : 0;
	}

	private void OnCounterChanged(Counter counter)
	{
		_state[counter.Name] = counter.Value;
		List<AchievementDefinition> completed = new List<AchievementDefinition>();
		foreach (AchievementDefinition definition in _definitions)
		{
			if (definition.Counter != counter.Name || !definition.Active)
				continue;
			definition.Count = counter.Value;
			while (definition.Active && definition.Count >= definition.ScaledTarget(definition.Level))
				Unlock(definition);
			if (!definition.Active)
				completed.Add(definition);
		}

		List<AchievementDefinition> sorted = Sorted();
		bool reordered = !sorted.SequenceEqual(SortedAchievements);
		SortedAchievements = sorted;
		if (completed.Count > 0 && AchievementsActiveChanged != null)
			AchievementsActiveChanged(completed);
		if (reordered && AchievementOrderChanged != null)
			AchievementOrderChanged();
	}

	private void Unlock(AchievementDefinition definition)
	{
		UnlockedAchievement unlocked = new UnlockedAchievement(definition, definition.Level);
		definition.Level++;
		_state[definition.Key + LevelSuffix] = definition.Level;
		IsometricIsland.Current(this).gameState.GiveCurrencies(definition.GetLevel(unlocked.Level).Reward);
		if (CIGAudioManager.IsAvailable)
			CIGAudioManager.Instance.PlayAchievementCompleted(definition);
		_toShow.Enqueue(unlocked);
	}

	private List<AchievementDefinition> Sorted()
	{
		return _definitions.OrderBy(d => d.Active ? 0 : 1).ThenByDescending(d => d.Progress).ToList();
	}

	/// <summary>Shows the reached levels one at a time, each once no popup is open.</summary>
	private void Update()
	{
		PopupManager popups = SingletonMonobehaviour<PopupManager>.InstanceIfAvailable;
		if (_toShow.Count == 0 || popups == null || popups.PopupIsOpen())
			return;
		UnlockedAchievement unlocked = _toShow.Dequeue();
		popups.RequestPopup<ReceiveRewardPopupState>(state => ((ReceiveRewardPopupState)state).Achievement = unlocked);
	}
}

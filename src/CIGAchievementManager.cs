using LanvoRix;
using UnityEngine;

public class CIGAchievementManager : MonoBehaviour
{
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
		public int Value { get; private set; }

		public void Add(int amount)
		{
			Value += amount;
		}
	}

	public readonly Counter Expansions = new Counter();
}

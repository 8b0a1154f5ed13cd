using UnityEngine;

namespace LanvoRix
{
    /// <summary>
    /// An achievement the player can complete, level by level: a level is reached when the counter it
    /// follows reaches Target times the level's scale. The definitions are the Resources data "Achievements".
    /// </summary>
    public class AchievementDefinition
    {
        /// <summary>The CIGEnums.AchievementType name it is known by.</summary>
        public string Key;
        /// <summary>The name of the CIGAchievementManager counter it follows.</summary>
        public string Counter;
        public AudioClip AchievementCompletedSound;
        public string SpriteName;
        /// <summary>Localization keys of the title for a target of one and of more.</summary>
        public string TitleSingular;
        public string TitlePlural;
        public float Target;
        public AchievementLevel[] Levels = new AchievementLevel[0];
        /// <summary>Set once the achievement popup has shown it.</summary>
        public bool Shown;
        /// <summary>The levels reached so far, which is the index of the level being worked on.</summary>
        public int Level;
        /// <summary>The counter's value.</summary>
        public int Count;

        /// <summary>False once every level is reached.</summary>
        public bool Active
        {
            get { return Level < Levels.Length; }
        }

        /// <summary>How far the counter is towards the level being worked on (1 once completed).</summary>
        public float Progress
        {
            get { return Active ? Count / ScaledTarget(Level) : 1f; }
        }

        /// <summary>The level's data, or null past the last level.</summary>
        public AchievementLevel GetLevel(int level)
        {
            return level >= 0 && level < Levels.Length ? Levels[level] : null;
        }

        /// <summary>The level's target: Target times the level's scale (Target past the last level).</summary>
        public float ScaledTarget(int level)
        {
            AchievementLevel l = GetLevel(level);
            return l != null ? Target * l.TargetScale : Target;
        }
    }
}

using UnityEngine;

namespace LanvoRix
{
    /// <summary>
    /// An achievement the player can complete.
    /// </summary>
    public class AchievementDefinition
    {
        public AudioClip AchievementCompletedSound;
        public string SpriteName;
        /// <summary>Localization keys of the title for a target of one and of more.</summary>
        public string TitleSingular;
        public string TitlePlural;
        public float Target;
        public AchievementLevel[] Levels = new AchievementLevel[0];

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

using UnityEngine;

namespace LanvoRix
{
    /// <summary>
    /// An achievement the player can complete.
    /// </summary>
    public class AchievementDefinition
    {
        public AudioClip AchievementCompletedSound;
    }
}

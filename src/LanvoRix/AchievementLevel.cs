namespace LanvoRix
{
    /// <summary>
    /// One level of an achievement: how its target scales and what reaching it pays.
    /// </summary>
    public class AchievementLevel
    {
        public float TargetScale = 1f;
        public Currencies Reward = Currencies.Zero;
    }
}

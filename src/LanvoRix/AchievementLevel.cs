namespace LanvoRix
{
    /// <summary>
    /// One level of an achievement: how its target scales and what reaching it pays.
    /// </summary>
    public class AchievementLevel
    {
        public float TargetScale = 1f;
        public decimal Cash;
        public decimal Gold;

        public Currencies Reward
        {
            get { return new Currencies("Cash", Cash, "Gold", Gold); }
        }
    }
}

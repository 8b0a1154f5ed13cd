namespace LanvoRix
{
    /// <summary>
    /// A building that starts unactivated at level 0; its first upgrade activates it.
    /// </summary>
    public class ActivatableBuilding : UpgradableBuilding
    {
        public bool Activated
        {
            get { return level > 0; }
        }
    }
}

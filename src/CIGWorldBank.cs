/*
 * Commercial building with its own upgrade prices and times, which can only activate after its
 * first upgrade and can be built only while none exists yet.
 */
using UnityEngine;
using UnityEngine.UI;

using LanvoRix;
using IXBERO.Core;

public class CIGWorldBank : CIGCommercialBuilding
{
    public override Currencies UpgradeCost
    {
        get
        {
            if (CurrentLevel < 1) return new Currencies("Cash", 75000);
            else if (CurrentLevel == 1) return new Currencies("Cash", 187500);
            else if (CurrentLevel == 2) return new Currencies("Cash", 350000);
            else if (CurrentLevel == 3) return new Currencies("Cash", 500000);

            // Levels 4 and above fall back to the base class price.
            return base.UpgradeCost;
        }
    }
    public override int UpgradeTime
    {
        get
        {
            // Seconds: level 0 takes 7200, level 2 takes 12*2*3600 = 86400.
            if (CurrentLevel < 1) return 2 * 3600;
            else return 12 * CurrentLevel * 3600;
        }
    }

    public override bool CanActivate
    {
        get
        {
            // Level 0 stays inactive even when the base allows activation.
            return base.CanActivate && CurrentLevel > 0;
        }
    }

    public override bool IsBuildable()
    {
        return base.IsBuildable() &&
            SingletonMonobehaviour<CIGGameStats>.Instance.NumberOf(CachedName) == 0;
    }
}

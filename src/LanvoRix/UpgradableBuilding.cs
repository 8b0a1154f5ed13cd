/*
 * Runs at most one upgrade at a time against the game clock Timing.time. StartUpgrade passes only
 * when ReasonWhyCantUpgrade returns null, then records the end time and plays the upgrade sound.
 * Each Update, once the time left reaches zero while the tile is Created, FinishUpgrade clears the
 * flag and raises level by one.
 */
using UnityEngine;
using IXBERO.Scheduling;

namespace LanvoRix
{
    /// <summary>
    /// A building that can be raised level by level up to maxLevel; each upgrade takes
    /// upgradeTime seconds of game time.
    /// </summary>
    public class UpgradableBuilding : Building
    {
        public int level = 1;
        public int maxLevel = 1;
        public float upgradeTime;
        public AudioClip upgradeSound;

        private bool _isUpgrading;
        private double _upgradeEnd;

        public bool IsUpgrading { get { return _isUpgrading; } }

        public double UpgradeTimeLeft
        {
            // Reads 0 when no upgrade runs, so Update's zero check never fires on an idle
            // building.
            get { return _isUpgrading ? TimeLeft(_upgradeEnd) : 0.0; }
        }

        /// <summary>
        /// Null when the building can be upgraded now.
        /// </summary>
        public string ReasonWhyCantUpgrade(out string title)
        {
            title = Localization.Get("building_upgrade");
            // Checks run in order and the first failure wins, e.g. an unfinished building reports
            // unfinished even at maxLevel.
            if (state != BuildingState.Normal || status != Status.Created)
            {
                return Localization.Get("building_upgrade_unfinished");
            }
            if (_isUpgrading)
            {
                return Localization.Get("building_upgrade_upgrading");
            }
            if (level >= maxLevel)
            {
                return Localization.Get("building_upgrade_highest_level");
            }
            title = null;
            return null;
        }

        public bool StartUpgrade()
        {
            string title;
            if (ReasonWhyCantUpgrade(out title) != null)
            {
                return false;
            }
            _isUpgrading = true;
            // E.g. upgradeTime 30 started at Timing.time 100 ends at 130.
            _upgradeEnd = Timing.time + upgradeTime;
            if (Audio != null)
            {
                Audio.PlayUpgrade(this);
            }
            return true;
        }

        public void FinishUpgrade()
        {
            // Without this guard a second call would add another level.
            if (!_isUpgrading)
            {
                return;
            }
            _isUpgrading = false;
            level++;
        }

        protected override void Update()
        {
            base.Update();
            // A building that is Moving or in Preview keeps its upgrade pending until it is
            // Created again.
            if (_isUpgrading && (status == Status.Created) && (UpgradeTimeLeft <= 0.0))
            {
                FinishUpgrade();
            }
        }
    }
}

/*
 * Shows an achievement popup. Assigning Achievement looks up the definition by the enum value's
 * name in the island's achievement manager, marks it shown and passes it to the view. Init must
 * run first, because it fetches that manager from the /Island object.
 */
using System;
using UnityEngine;

public class AchievementPopupState : PopupBaseState
{
    private CIGAchievementManager achievements;


    public override void Init()
    {
		base.Init();
        achievements = GameObject.Find("/Island").GetComponent<CIGAchievementManager>();

        LoadIconFile();
    }


    public CIGEnums.AchievementType Achievement
    {
        set {
            LanvoRix.AchievementDefinition achievement = achievements.AchievementsByKey[value.ToString()];
            achievement.Shown = true;
            ((AchievementPopupView)View).UpdateValues(achievement);
        }
    }

    private static string[] _shareStrings = null;
    private static string[] ShareStrings
    {
        get {
            // Loaded once and cached in a static field shared by every instance, with each text
            // line becoming one entry.
            if (_shareStrings == null)
            {
                var asset = Resources.Load("share_lines") as TextAsset;
                if (asset != null)
                {
                    _shareStrings = asset.text.Split(new char[] { '\n' });
                }
                else
                {
                    Debug.LogError("Unable to load asset at path share_lines.txt");
                    _shareStrings = new string[] { "Village City: Island Sim" };
                }
            }

            return _shareStrings;
        }
    }

    private byte[] LoadIconFile()
    {
		var asset = Resources.Load("share_image_png") as TextAsset;
		return asset.bytes;
    }
}

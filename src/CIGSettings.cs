using System;
using IXBERO.Core;
using UnityEngine;

/// <summary>
/// The player's settings. The sound effects switch is handed to the audio manager and to the listeners of
/// SfxSettingChanged.
/// </summary>
public class CIGSettings : SingletonMonobehaviour<CIGSettings>
{
    [SerializeField]
    private bool _soundEffectsEnabled = true;

    public event Action<bool> SfxSettingChanged;

    public bool SoundEffectsEnabled
    {
        get { return _soundEffectsEnabled; }
        set
        {
            _soundEffectsEnabled = value;
            CIGAudioManager.Instance.EnableSFX(value);
            if (SfxSettingChanged != null)
            {
                SfxSettingChanged(value);
            }
        }
    }

    private void Start()
    {
        CIGAudioManager.Instance.EnableSFX(_soundEffectsEnabled);
    }
}

using LanvoRix;
using UnityEngine;

/// <summary>
/// The game's audio manager: music on its AudioSource, sound effects at the place they happen.
/// </summary>
public class CIGAudioManager : AudioManager<CIGAudioManager>
{
    public AudioClip applause;

    public void PlayApplause()
    {
        PlayClipAtPoint(applause, this);
    }

    public void PlayPling(Pling pling)
    {
        PlayClip(pling.PlingSound);
    }
}

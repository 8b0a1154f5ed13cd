using System.Collections.Generic;
using IXBERO.Storage;
using UnityEngine;

/// <summary>
/// The island's tutorial; whether the player finished it is kept with the game's storage.
/// </summary>
public class CIGTutorialManager : MonoBehaviour
{
    public const string FinishedKey = "Finished";

    public bool IsFinished
    {
        get
        {
            object finished;
            return State.TryGetValue(FinishedKey, out finished) && (bool)finished;
        }
    }

    /// <summary>
    /// The stored tutorial state; a save with the tutorial done holds true under FinishedKey.
    /// </summary>
    public static Dictionary<string, object> State
    {
        get { return Storage.Get(StorageLifecycle.Game).GetDictionary("Tutorial"); }
    }
}

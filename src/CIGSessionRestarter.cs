using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using IXBERO.Core;
using IXBERO.Scheduling;

/// <summary>
/// Sends the game back to the loading screen after a long pause in the background, unless a
/// critical process is registered.
/// </summary>
public class CIGSessionRestarter : SingletonMonobehaviour<CIGSessionRestarter> {

    /// <summary>
    /// The amount of seconds after which the game gets restarted after an app pause.
    /// </summary>
    public double GameIdleResetTime {
        // The idle limit is 60 seconds in debug builds and 15 minutes in release builds.
        get { return Debug.isDebugBuild ? 60 : 900; }
    }
    
    double _pauseTime;
    List<object> _processList = new List<object>();
    
    
    void OnApplicationPause(bool pause) {
        if(pause) {
			//when the game is paused, save the time and check later when the game continues
            _pauseTime = Timing.UtcNow;
        } else if (_processList.Count == 0 && _pauseTime != 0 && _pauseTime + GameIdleResetTime < Timing.UtcNow) {
			//game is resumed after enough time has passed, restart it to load new stuff and make memory and network connections predictable
            RestartSession();
        }
    }

    /// <summary>
    /// Registers a process to delay the restarting of the game, for example for showing the loading screen.
    /// </summary>
    /// <param name="process">The process.</param>
    public void RegisterCriticalProcess(object process) {
        // Duplicates are kept, so each registration needs its own unregister before restarts can
        // happen again.
        _processList.Add(process);
    }

    /// <summary>
    /// Unregisters the process.
    /// </summary>
    /// <param name="process">The process.</param>
    public void UnregisterCriticalProcess(object process) {
        _processList.Remove(process);
    }
    
    void RestartSession() {
        // The mark comes before the scene load so the loading screen knows it was reached by
        // returning to it.
        CIGLoadingScreen.MarkReturnToLoadingScreen();
        SceneManager.LoadScene("LoadingScreen");
    }
}

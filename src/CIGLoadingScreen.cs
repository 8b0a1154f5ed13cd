using System.Collections;
using IXBERO.Core;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The first scene: shown for at least its minimum time while the managers start, then it loads
/// the island scene. While it shows, it holds the session restarter off as a critical process.
/// </summary>
public class CIGLoadingScreen : MonoBehaviour
{
    private static bool _returnedToLoadingScreen;

    [SerializeField] private string _gameSceneName = "Island";
    [SerializeField] private float _minimumSeconds = 2f;
    [SerializeField] private IXBERO.Promo.SingleItemLoadingScreenController _otherGame;
    [SerializeField] private string _quanotroGameId;

    /// <summary>
    /// Tells the next loading screen that the game came back to it rather than starting.
    /// </summary>
    public static void MarkReturnToLoadingScreen()
    {
        _returnedToLoadingScreen = true;
    }

    private IEnumerator Start()
    {
        if (_returnedToLoadingScreen)
        {
            _returnedToLoadingScreen = false;
            Debug.Log("Returned to the loading screen, reloading the game.");
        }

        var restarter = SingletonMonobehaviour<CIGSessionRestarter>.InstanceIfAvailable;
        if (restarter != null)
        {
            restarter.RegisterCriticalProcess(this);
        }

        StartCoroutine(PromoteOtherGame());
        yield return new WaitForSeconds(_minimumSeconds);

        if (restarter != null)
        {
            restarter.UnregisterCriticalProcess(this);
        }
        SceneManager.LoadScene(_gameSceneName);
    }

    /// <summary>
    /// Another game is promoted while the screen shows, once its icon has arrived. The panel hides itself in its
    /// Start, so it is asked a frame later.
    /// </summary>
    private IEnumerator PromoteOtherGame()
    {
        yield return null;
        _otherGame.Initialise(_quanotroGameId, Localization.Get("more_games"));
        _otherGame.Show();
    }
}

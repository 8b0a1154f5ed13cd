/*
 * When a timed event is active, creates that event's moving object once and then sends it across
 * the island in repeated passes separated by random waits. Before each pass an announcement clip
 * can play a fixed time ahead. The object's callback starts the next StartMoving, so passes never
 * overlap and the max-level state and interval are read again each time. If no event is active,
 * nothing is created and no loop starts.
 */
using System.Collections;
using IXBERO.Core;
using LanvoRix;
using UnityEngine;

public class TimedEventMovingObjectManager : MonoBehaviour
{
    [SerializeField]
    private IsometricIsland _island;

    [SerializeField]
    [Tooltip("Will play random clip [x] seconds before appearance of moving object. Set to zero if there is no anouncement sound.")]
    private float _anouncementTimeForObject = 3f;

    private TimedEventMovingObject _movingObjectGO;
    private float _appearanceInterval;

    private float _appearanceIntervalMinValue;
    private float _appearanceIntervalMaxValue;

    private float _maxLevelReachedAppearanceIntervalMinValue;
    private float _maxLevelReachedAppearanceIntervalMaxValue;

    private void Start()
    {
        if (!TimedEventManager.Instance.EventIsActive)
            return;

        TimedEvent timedEvent = TimedEventManager.Instance.ActiveEvent;

        _movingObjectGO = Instantiate(timedEvent.MovingObject);
        _movingObjectGO.Initialize(_island);

        _appearanceIntervalMinValue = timedEvent.MovingObjectMinSpawnTimeSeconds;
        _appearanceIntervalMaxValue = timedEvent.MovingObjectMaxSpawnTimeSeconds;

        _maxLevelReachedAppearanceIntervalMinValue = timedEvent.MovingObjectMaxLevelReachedMinSpawnTimeInSeconds;
        _maxLevelReachedAppearanceIntervalMaxValue = timedEvent.MovingObjectMaxLevelReachedMaxSpawnTimeInSeconds;

        StartCoroutine(StartMoving());
    }

    private IEnumerator StartMoving()
    {
        // Read at the start of each pass; it picks the interval range and is also passed to Move
        // to turn off item spawning.
        bool maxLevelReached = TimedEventCollectableItemManager.Instance.ProgressMaximumLevelReached;

        if (maxLevelReached)
            _appearanceInterval = UnityEngine.Random.Range(_maxLevelReachedAppearanceIntervalMinValue, _maxLevelReachedAppearanceIntervalMaxValue);
        else
            _appearanceInterval = UnityEngine.Random.Range(_appearanceIntervalMinValue, _appearanceIntervalMaxValue);

        if (_anouncementTimeForObject > 0)
        {
            // With an interval of 20 and an announcement time of 3, the coroutine waits 17
            // seconds, plays the clip, then waits 3 more, so the object appears 20 seconds in.
            float anouncementWaitTime = _appearanceInterval - _anouncementTimeForObject;
            yield return new WaitForSecondsRealtime(anouncementWaitTime);
            _movingObjectGO.PlayRandomAnounceClip();
            yield return new WaitForSecondsRealtime(_anouncementTimeForObject);
        }
        else
            yield return new WaitForSecondsRealtime(_appearanceInterval);

        // The callback is a closure that restarts this coroutine on the manager, which keeps the
        // cycle going indefinitely.
        _movingObjectGO.Move(() => StartCoroutine(StartMoving()), maxLevelReached);
    }
}

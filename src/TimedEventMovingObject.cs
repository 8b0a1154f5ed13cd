/*
 * Flies a sprite diagonally across the island view from a random side, drops pooled collectable
 * items while it moves, and plays a looping sound that follows the sound-effects setting.
 * Initialize must be called before Move, because the start position and the bounds check both read
 * the island. Move starts MovementLoop, which places and shows the object, starts item spawning
 * unless the max level is reached, and translates it each frame until it leaves the island bounds.
 * It then hides everything and invokes the caller's callback. Items come from a stack filled in
 * Start and are handed the method that pushes them back.
 */
using System.Collections;
using System.Collections.Generic;
using IXBERO.Core;
using LanvoRix;
using UnityEngine;

public class TimedEventMovingObject : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer _animatedObjectSpriteRenderer;

    [SerializeField]
    private SpriteRenderer _shadowSpriteRenderer;

    [SerializeField]
    private Transform _collectableItemsSpawnPoint;

    [SerializeField]
    private TimedEventCollectableItem _collectableItemPrefab;

    [SerializeField]
    private AudioClip[] _randomAudioClips;

    [SerializeField]
    private ParticleSystem _trailingParticles;

    [SerializeField]
    private AudioSource _objectAudioSource;

    [SerializeField]
    private int _collectableItemPoolSize = 10;

    [SerializeField]
    private Vector2 _movementSpeed = new Vector2(-300f, 150f);

    [SerializeField]
    private Clickable _clickHandler;

    [SerializeField]
    private AudioClip _clickSound;

    /// <summary>
    /// Items are popped when spawned and pushed back through AddToCollectableItemPool; when the
    /// stack is empty a new item is instantiated, so the pool can grow past
    /// _collectableItemPoolSize.
    /// </summary>
    private Stack<TimedEventCollectableItem> _collectableItemPool = new Stack<TimedEventCollectableItem>();
    private System.Action _callback;

    private IsometricIsland _island;
    private Transform _cachedTransform;

    /// <summary>
    /// Upper corner of the sprite bounds scaled by the renderer's local scale, used to push the
    /// start point and the exit test out by the sprite's extent.
    /// </summary>
    private Vector2 _spriteOffset;
    private Coroutine _collectableItemsLoop;

    /// <summary>
    /// True means the object starts at the left viewport edge and moves right; false means it
    /// starts at the right edge and moves left.
    /// </summary>
    private bool _isMirrored = false;
    private bool _canPlayMovingObjectSoundLoop;
    private bool _isMoving;

    /// <summary>
    /// Time.time at which the current click sound ends; clicks before then do not start another
    /// one.
    /// </summary>
    private float _playClipEnd;

    private void Awake()
    {
        _clickHandler.OnClickEvent += OnMovingObjectClicked;
        CIGSettings.Instance.SfxSettingChanged += OnSfxSettingsChanged;
        // Copied once here, then kept current by OnSfxSettingsChanged, and read when each pass
        // decides whether to fade the loop in.
        _canPlayMovingObjectSoundLoop = CIGSettings.Instance.SoundEffectsEnabled;
        _cachedTransform = transform;
    }

    private void OnDestroy()
    {
        _clickHandler.OnClickEvent -= OnMovingObjectClicked;
        CIGSettings.Instance.SfxSettingChanged -= OnSfxSettingsChanged;
    }

    private void Start()
    {
        _animatedObjectSpriteRenderer.enabled = false;
        _shadowSpriteRenderer.enabled = false;

        // For example, bounds max (1, 0.5) at local scale (2, 2) gives an offset of (2, 1).
        _spriteOffset = new Vector2(_animatedObjectSpriteRenderer.sprite.bounds.max.x * _animatedObjectSpriteRenderer.transform.localScale.x, _animatedObjectSpriteRenderer.sprite.bounds.max.y * _animatedObjectSpriteRenderer.transform.localScale.y);

        for (int i = 0; i < _collectableItemPoolSize; i++)
            _collectableItemPool.Push(Instantiate(_collectableItemPrefab));
    }

    /// <summary>
    /// Only the x test changes with direction: unmirrored, with min.x -1000 and offset 100,
    /// movement ends once x drops to -1100 or below; mirrored, it ends once x reaches max.x plus
    /// the offset.
    /// </summary>
    private bool InIslandBounds => _cachedTransform.position.y > _island.islandWorldBounds.min.y - _spriteOffset.y
        && (_isMirrored ? _cachedTransform.position.x < _island.islandWorldBounds.max.x + _spriteOffset.x
         : _cachedTransform.position.x > _island.islandWorldBounds.min.x - _spriteOffset.x);

    public void Initialize(IsometricIsland island)
    {
        _island = island;
        _cachedTransform.parent = island.gameObject.transform;
    }

    /// <summary>
    /// The callback is stored and invoked once the object has left the bounds; passing true for the
    /// flag skips item spawning for this pass.
    /// </summary>
    public void Move(System.Action callback, bool achievementMaxLevelReached)
    {
        _callback = callback;
        StartCoroutine(MovementLoop(achievementMaxLevelReached));
    }

    public void PlayRandomAnounceClip()
    {
        if (_randomAudioClips.Length <= 0)
        {
            Debug.Log("There are no anouncement audioclips to play.");
            return;
        }

        // Random.Range with int arguments excludes the maximum, so any index from 0 to Length - 1
        // can be picked.
        if (_randomAudioClips.Length == 1)
            CIGAudioManager.Instance.PlayClip(_randomAudioClips[0]);
        else
            CIGAudioManager.Instance.PlayClip(_randomAudioClips[UnityEngine.Random.Range(0, _randomAudioClips.Length)]);
    }

    private void OnSfxSettingsChanged(bool enabled)
    {
        // Acts only when the playing state differs from the new setting: enabling mid-flight
        // restarts the loop at full volume, any other mismatch stops it and zeroes its volume.
        if (_objectAudioSource.isPlaying != enabled)
        {
            if (enabled && _isMoving)
            {
                _objectAudioSource.volume = 1;
                _objectAudioSource.Play();
            }
            else
            {
                CIGAudioManager.Instance.StopFadeLoop();
                _objectAudioSource.Stop();
                _objectAudioSource.volume = 0;
            }
        }

        _canPlayMovingObjectSoundLoop = enabled;
    }

    private void ResetPosition()
    {
        _isMirrored = UnityEngine.Random.value > 0.5f;

        // Viewport x 0 or 1 picks the left or right edge, and y is random within the upper half of
        // the view.
        Vector3 worldPos = _island.islandCamera.ViewportToWorldPoint(new Vector2(_isMirrored ? 0 : 1, UnityEngine.Random.Range(.5f, 1f)));

        // Moving outward by offset.x places the object just beyond the chosen edge before it
        // enters.
        _cachedTransform.position = new Vector2(_isMirrored ? worldPos.x - _spriteOffset.x : worldPos.x + _spriteOffset.x, worldPos.y + _spriteOffset.y);

        // Taking the absolute value first keeps the flip correct however many passes have already
        // run.
        _cachedTransform.localScale = new Vector2(Mathf.Abs(_cachedTransform.localScale.x) * (_isMirrored ? -1 : 1), _cachedTransform.localScale.y);

        _animatedObjectSpriteRenderer.enabled = true;
        _shadowSpriteRenderer.enabled = true;
        _trailingParticles.Play();
    }

    private IEnumerator MovementLoop(bool maxLevelReached)
    {
        ResetPosition();

        if (!maxLevelReached)
            _collectableItemsLoop = StartCoroutine(SpawnCollectableItemsLoop());

        if (_canPlayMovingObjectSoundLoop)
            CIGAudioManager.Instance.FadeIn(_objectAudioSource, 0.1f);

        // The sign of x is flipped to match the direction, since Translate does not take the
        // negative scale into account.
        Vector2 speed = new Vector2(_movementSpeed.x * (_isMirrored ? -1 : 1), _movementSpeed.y);

        while (InIslandBounds)
        {
            // Unscaled delta time keeps the flight going even when the game's time scale is
            // changed.
            _cachedTransform.Translate(speed * Time.unscaledDeltaTime);
            _isMoving = true;
            yield return null;
        }

        _isMoving = false;

        if (_collectableItemsLoop != null)
            StopCoroutine(_collectableItemsLoop);

        if (_objectAudioSource.isPlaying)
            CIGAudioManager.Instance.FadeOut(_objectAudioSource, 0.1f);

        _trailingParticles.Stop();

        _animatedObjectSpriteRenderer.enabled = false;
        _shadowSpriteRenderer.enabled = false;

        // Called last, after the object is hidden, so the caller can schedule the next pass.
        _callback.Invoke();
    }

    private IEnumerator SpawnCollectableItemsLoop()
    {
        while (true)
        {
            // Real-time wait of 0.5 to 2.5 seconds, so even the first item drops only after a
            // delay.
            yield return new WaitForSecondsRealtime(Random.Range(.5f, 2.5f));
            // Each item gets the spawn point's current position, the island's lowest y and the
            // method that returns it to the pool.
            GetCollectableItemFromPool().StartMovement(_collectableItemsSpawnPoint.position, _island.islandWorldBounds.min.y, AddToCollectableItemPool);
        }
    }

    private void AddToCollectableItemPool(TimedEventCollectableItem item)
    {
        _collectableItemPool.Push(item);
    }

    private TimedEventCollectableItem GetCollectableItemFromPool()
    {
        if (_collectableItemPool.Count > 0)
            return _collectableItemPool.Pop();
        else
        {
            Debug.LogWarning("Not enough collectable items in pool, instantiating a new one!");
            return Instantiate(_collectableItemPrefab);
        }
    }

    private void OnMovingObjectClicked(GameObject go)
    {
        // Stops repeated clicks from stacking copies of the click sound.
        if (Time.time > _playClipEnd)
        {
            CIGAudioManager.Instance.PlayClip(_clickSound);
            _playClipEnd = Time.time + _clickSound.length;
        }
    }
}

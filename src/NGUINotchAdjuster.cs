/*
 * Shifts a UIWidget's horizontal anchors inward by a notch size, on a side chosen by screen
 * orientation. The original anchor offsets are recorded once, and each adjustment starts from
 * them, so shifts never stack. Update reapplies the shift on orientation change while _hasNotch is
 * set.
 */
using UnityEngine;

[RequireComponent(typeof(UIWidget))]
public class NGUINotchAdjuster : MonoBehaviour
{
    [SerializeField] private UIWidget _container;
    [SerializeField] private int _notchSize;
        
    private bool _hasNotch;

    private ScreenOrientation _currentOrientation;
    /// <summary>
    /// Guards the capture so re-enabling doesn't record already-shifted offsets as originals.
    /// </summary>
    private bool _initialized;
    private int _initialLeftAnchorAbsolute;
    private int _initialRightAnchorAbsolute;
	
    private void Awake()
    {
        _currentOrientation = Screen.orientation;
        _hasNotch = false;
    }

    private void OnEnable()
    {
        if (!_initialized)
        {
            _initialized = true;
            _initialLeftAnchorAbsolute = _container.leftAnchor.absolute;
            _initialRightAnchorAbsolute = _container.rightAnchor.absolute;

            if (_hasNotch)
            {
                ApplyNotchIndentation();
            }
        }
    }
	
    private void Update()
    {
        ScreenOrientation currentOrientation = Screen.orientation;

        if (_hasNotch && _currentOrientation != currentOrientation)
        {
            _currentOrientation = currentOrientation;
            ApplyNotchIndentation();
        }
    }

    private void ApplyNotchIndentation()
    {
        int left = _initialLeftAnchorAbsolute;
        int right = _initialRightAnchorAbsolute;
        
        // Example: offsets 0 and 0 with _notchSize 40 give left 40 in LandscapeLeft; any other
        // orientation gives right -40.
        if (_currentOrientation == ScreenOrientation.LandscapeLeft) left += _notchSize;
        else right -= _notchSize;

        _container.leftAnchor.absolute = left;
        _container.rightAnchor.absolute = right;

        // Marks the widget changed and re-resolves its anchors so the new offsets take effect.
        _container.MarkAsChanged();
        _container.ResetAnchors();
        _container.UpdateAnchors();
    }
}

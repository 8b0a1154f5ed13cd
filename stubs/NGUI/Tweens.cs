// Stand-in for NGUI's tweens: UITweener moves a factor from 0 to 1 (or back) over its duration after its
// delay, on unscaled time, handing it to OnUpdate each frame; TweenAlpha fades a widget.
using UnityEngine;

public abstract class UITweener : MonoBehaviour {
    public float delay;
    public float duration = 1f;

    private float _factor;
    private float _direction = 1f;
    private float _delayLeft = -1f;

    public float tweenFactor { get { return _factor; } }

    protected abstract void OnUpdate(float factor, bool isFinished);

    public void Play(bool forward) {
        _direction = forward ? 1f : -1f;
        if (_delayLeft < 0f) _delayLeft = delay;
        enabled = true;
    }

    public void PlayForward() {
        Play(true);
    }

    /// <summary>Back to the start of the current direction, waiting out the delay again.</summary>
    public void ResetToBeginning() {
        _delayLeft = -1f;
        _factor = _direction > 0f ? 0f : 1f;
        OnUpdate(_factor, false);
    }

    void Update() {
        if (_delayLeft < 0f) _delayLeft = delay;
        float delta = Time.unscaledDeltaTime;
        if (_delayLeft > 0f) {
            _delayLeft -= delta;
            if (_delayLeft > 0f) return;
            delta = -_delayLeft;
            _delayLeft = 0f;
        }
        _factor = duration > 0f ? Mathf.Clamp(_factor + _direction * delta / duration, 0f, 1f) : (_direction > 0f ? 1f : 0f);
        bool finished = _direction > 0f ? _factor >= 1f : _factor <= 0f;
        OnUpdate(_factor, finished);
        if (finished) {
            _delayLeft = -1f;
            enabled = false;
        }
    }
}

public class TweenAlpha : UITweener {
    public float from = 1f;
    public float to = 1f;

    protected override void OnUpdate(float factor, bool isFinished) {
        UIWidget widget = GetComponent<UIWidget>();
        if (widget != null) widget.alpha = Mathf.Lerp(from, to, factor);
    }
}

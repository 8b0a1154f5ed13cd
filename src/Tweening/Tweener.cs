using UnityEngine;

namespace Tweening
{
    /// <summary>
    /// While playing, pulses its object's scale from the scale it started with to _toScale and back, once
    /// every _duration seconds (real time).
    /// </summary>
    public class Tweener : MonoBehaviour
    {
        [SerializeField]
        private float _duration = 1f;

        [SerializeField]
        private Vector3 _toScale = new Vector3(1.15f, 1.15f, 1f);

        private Vector3? _fromScale;
        private float _time;

        public bool IsPlaying { get; private set; }

        private void Update()
        {
            if (IsPlaying)
            {
                _time += Time.unscaledDeltaTime;
                Apply();
            }
        }

        public void Play()
        {
            IsPlaying = true;
        }

        public void Stop()
        {
            IsPlaying = false;
        }

        /// <summary>
        /// Puts the tween at its start, or at its peak when toEnd.
        /// </summary>
        public void Reset(bool toEnd)
        {
            _time = toEnd ? _duration * 0.5f : 0f;
            Apply();
        }

        private void Apply()
        {
            float phase = (_time / _duration) % 1f;
            float factor = phase < 0.5f ? phase * 2f : 2f - phase * 2f;
            // The start scale is taken the first time the tween moves the object.
            if (_fromScale == null)
            {
                _fromScale = transform.localScale;
            }
            transform.localScale = Vector3.Lerp(_fromScale.Value, _toScale, factor);
        }
    }
}

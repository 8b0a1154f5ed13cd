/*
 * Shows a frames-per-second readout in a blue box near the top-left of the screen. Update adds
 * each frame's unscaled time and count, CalculateFramerate turns those totals into a rate every
 * 0.05 seconds and resets them, and OnGUI draws the latest rate with three decimals.
 */
using UnityEngine;

namespace IXBERO.Core {
    public class FPSCounter : MonoBehaviour {

        private static FPSCounter _instance;

        protected float _deltaTime = 0f;
        protected int _frameCount = 0;
        protected float _fps = 0f;
        protected GUIStyle _style;

        public static void Create() {
            
        }

		protected virtual void Start() {
            _style = new GUIStyle(GUIStyle.none);
            _style.fontSize = 20;
            _style.normal.textColor = Color.white;
            // The method is found by its string name, so renaming it silently stops the updates;
            // three frames over 0.05 seconds, for example, give 3 / 0.05 = 60.
            InvokeRepeating("CalculateFramerate", 0f, 0.05f);
        }

        protected virtual void OnGUI() {
            GUI.backgroundColor = Color.blue;
            GUI.BeginGroup(Rect.MinMaxRect(10f, 10f, 100f, 40f));
            GUI.Box(Rect.MinMaxRect(0f, 0f, 90f, 30f), string.Empty);
            GUI.Label(Rect.MinMaxRect(10f, 0f, 80f, 20f), string.Format("{0:0.000}", _fps), _style);
            GUI.EndGroup();
        }

        protected virtual void Update() {
            // Unscaled time keeps the rate correct when Time.timeScale is slowed or set to zero.
            _deltaTime += Time.unscaledDeltaTime;
            _frameCount++;
        }

        void CalculateFramerate() {
            if (_frameCount == 0 || _deltaTime == 0) {
                return;
            }
            _fps = _frameCount / _deltaTime;
            _frameCount = 0;
            _deltaTime = 0f;
        }
    }
}

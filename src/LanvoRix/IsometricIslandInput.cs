using UnityEngine;
using System.Collections;

namespace LanvoRix
{
    /// <summary>
    /// Moves the island camera; CenterViewOn pans it onto an object.
    /// </summary>
    public class IsometricIslandInput : MonoBehaviour
    {
        public float panTime = 0.25f;

        private Coroutine _pan;

        /// <summary>
        /// Puts the target in the middle of the view, at once or panning over panTime seconds.
        /// </summary>
        public void CenterViewOn(GameObject target, bool animated)
        {
            Transform cameraTransform = IsometricIsland.Current(this).islandCamera.transform;
            Vector3 to = target.transform.position;
            to.z = cameraTransform.position.z;
            if (_pan != null)
            {
                StopCoroutine(_pan);
            }
            if (animated)
            {
                _pan = StartCoroutine(Pan(cameraTransform, to));
            }
            else
            {
                cameraTransform.position = to;
            }
        }

        private IEnumerator Pan(Transform cameraTransform, Vector3 to)
        {
            Vector3 from = cameraTransform.position;
            for (float t = 0f; t < panTime; t += Time.deltaTime)
            {
                cameraTransform.position = Vector3.Lerp(from, to, t / panTime);
                yield return null;
            }
            cameraTransform.position = to;
        }
    }
}

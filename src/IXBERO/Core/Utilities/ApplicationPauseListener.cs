/*
 * Relays Unity's pause callback to subscribers of an event, passing true when the app pauses and
 * false when it resumes.
 */
using UnityEngine;

namespace IXBERO.Core.Utilities {

    public class ApplicationPauseListener : MonoBehaviour {

        public delegate void ApplicationPauseHandler (bool pause);
        public event ApplicationPauseHandler applicationPauseEvent;


        protected void OnApplicationPause (bool pause) {
            if (applicationPauseEvent != null) {
                applicationPauseEvent (pause);
            }
        }

    }

}

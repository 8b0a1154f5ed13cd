// Stand-in for the device's consent library (a Java class reached through AndroidJavaClass): keeps the user's
// answer; the dialog stays up until the device user answers (Answer).
using System;
using UnityEngine;

namespace Device {
    public static class ConsentLibrary {
        private static bool _requested;
        private static bool _consent;
        private static long _timeStamp;
        private static string _callbackObject;
        private static string _callbackMethod;

        /// <summary>Where the device finds itself; the test or the host says.</summary>
        public static bool LocatedInEU;

        /// <summary>The texts of the dialog on screen (title, message, terms label, accept label), or null.</summary>
        public static string[] Dialog { get; private set; }

        public static void resetConsent() {
            _requested = false;
            _consent = false;
            _timeStamp = 0;
        }

        public static void showConsentDialog(string title, string message, string tosButtonLabel, string acceptButtonLabel,
            string callbackGameObjectName, string callbackMethodName) {
            Dialog = new[] { title, message, tosButtonLabel, acceptButtonLabel };
            _callbackObject = callbackGameObjectName;
            _callbackMethod = callbackMethodName;
            Debug.Log("[device] consent dialog: " + title);
        }

        /// <summary>
        /// The device user's choice (accept, deny or cancelled) on the dialog: accept and deny are kept with the
        /// time; the choice goes to the named object's method, as UnitySendMessage delivers it.
        /// </summary>
        public static void Answer(string choice) {
            Dialog = null;
            if (choice != "cancelled") {
                _requested = true;
                _consent = choice == "accept";
                _timeStamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            }
            GameObject target = GameObject.Find(_callbackObject);
            if (target == null) Debug.LogError("SendMessage: object " + _callbackObject + " not found!");
            else target.SendMessage(_callbackMethod, choice);
        }

        public static bool isLocatedInEU() {
            return LocatedInEU;
        }

        public static bool hasRequestedConsent() {
            return _requested;
        }

        public static bool hasConsent() {
            return _consent;
        }

        public static long getConsentTimeStamp() {
            return _timeStamp;
        }

        public static bool isShowingConsentDialog() {
            return Dialog != null;
        }
    }
}

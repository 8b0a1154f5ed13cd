/*
 * Bridges consent prompts to native iOS functions linked into the app, and the status properties
 * read straight through to native calls. ShowConsentDialog queues a per-call success callback and
 * error logger. It then starts the native alert only if none is already showing. When the alert
 * ends, the static success or error handler runs every queued callback of that kind, then clears
 * both queues and the showing flag. Several overlapping requests therefore share one alert and one
 * result.
 */
using System.Runtime.InteropServices;
using AOT;
using UnityEngine;

namespace CIG
{
    public class IOSConsentRequester : IConsentRequester
    {
        /// <summary>
        /// Signature shared by the native success and error callbacks, each receiving a single
        /// string.
        /// </summary>
        public delegate void StringCallback(string message);

        [DllImport("__Internal", EntryPoint = "ShowConsentAlert")]
        private static extern void ShowConsentAlertInternal(string title, string message, string tosButtonLabel, string acceptButtonLabel,
            StringCallback successCallback, StringCallback errorCallback);

        [DllImport("__Internal", EntryPoint = "HasConsent")]
        private static extern bool HasConsentInternal();

        [DllImport("__Internal", EntryPoint = "HasRequestedConsent")]
        private static extern bool HasRequestedConsentInternal();

        [DllImport("__Internal", EntryPoint = "GetConsentTimeStamp")]
        private static extern long GetConsentTimeStamp();

        [DllImport("__Internal", EntryPoint = "ResetConsent")]
        private static extern void ResetConsentInternal();

        [DllImport("__Internal", EntryPoint = "IsAlertBeingPresented")]
        private static extern bool IsAlertBeingPresentedInternal();

        [DllImport("__Internal", EntryPoint = "IsLocatedInEU")]
        private static extern bool IsLocatedInEUInternal();

        public bool IsLocatedInEU { get { return IsLocatedInEUInternal(); } }
        public bool HasRequestedConsent { get { return HasRequestedConsentInternal(); } }
        public bool HasConsent { get { return HasConsentInternal(); } }
        public long ConsentRequestTimeStamp { get { return GetConsentTimeStamp(); } }

        public bool IsShowingConsentDialog { get { return IsAlertBeingPresentedInternal(); } }

        public void ResetConsent()
        {
            ResetConsentInternal();
        }

        public void ShowConsentDialog(string title, string message, string tosButtonLabel, string acceptButtonLabel, string callbackGameObjectName, string callbackMethodName)
        {
            // The GameObject is looked up by name only when the alert finishes, so an object
            // created or destroyed meanwhile is handled, and a missing one is skipped silently.
            StringCallback successCallback = delegate (string result)
            {
                var callbackObject = GameObject.Find(callbackGameObjectName);

                if (callbackObject != null)
                    callbackObject.SendMessage(callbackMethodName, result, SendMessageOptions.DontRequireReceiver);
            };

            StringCallback errorCallback = delegate (string error)
            {
                Debug.LogErrorFormat("Error showing consent alert: {0}", error);
            };

            // Delegates are combined, so a request made while the alert is already up still
            // receives that alert's result.
            _showConsentSuccessCallbacks += successCallback;
            _showConsentErrorCallbacks += errorCallback;

            // Only the first pending request shows an alert, so the title, message and labels of
            // later overlapping requests are ignored.
            if (!_isShowingAlert)
            {
                _isShowingAlert = true;
                ShowConsentAlertInternal(title, message, tosButtonLabel, acceptButtonLabel,
                    OnShowConsentAlertSuccess, OnShowConsentAlertError);
            }
        }

        /// <summary>
        /// Native code calls back through a plain function pointer, so the handler must be a static
        /// method marked with this attribute rather than a closure or instance method on AOT
        /// builds.
        /// </summary>
        [MonoPInvokeCallback(typeof(StringCallback))]
        private static void OnShowConsentAlertSuccess(string message)
        {
            if (_showConsentSuccessCallbacks != null)
                _showConsentSuccessCallbacks(message);

            // Both queues are cleared after either outcome, so on success the pending error
            // callbacks are dropped without running.
            _showConsentErrorCallbacks = null;
            _showConsentSuccessCallbacks = null;
            _isShowingAlert = false;
        }

        [MonoPInvokeCallback(typeof(StringCallback))]
        private static void OnShowConsentAlertError(string error)
        {
            if (_showConsentErrorCallbacks != null)
                _showConsentErrorCallbacks(error);

            _showConsentErrorCallbacks = null;
            _showConsentSuccessCallbacks = null;
            _isShowingAlert = false;
        }

        /// <summary>
        /// Static, so pending callbacks and the showing flag are shared by every
        /// IOSConsentRequester instance.
        /// </summary>
        private static StringCallback _showConsentSuccessCallbacks;
        private static StringCallback _showConsentErrorCallbacks;
        private static bool _isShowingAlert = false;
    }
}

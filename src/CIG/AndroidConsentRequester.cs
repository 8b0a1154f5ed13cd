using System;
using UnityEngine;

namespace CIG {
    /// <summary>
    /// Wraps the native Android consent class; every call opens a fresh Java class handle and logs
    /// any failure instead of throwing.
    /// </summary>
    public class AndroidConsentRequester : IConsentRequester {
        
        /// <summary>
        /// Must match the fully qualified Java class name, or every call below falls into its catch
        /// block.
        /// </summary>
        private const string NativeClassName = "net.obnevex.consentrequester.ConsentRequester";

        #region Functions
        /// <summary>
        ///     Clears the user's consent state for all providers.
        /// </summary>
        public void ResetConsent() {
            // A failed native call is logged and swallowed, so callers cannot tell whether the
            // reset happened.
            try {
                // Instantiates the ConsentRequester Java class.
                using (var javaClass = new AndroidJavaClass(NativeClassName)) {
                    // Invokes the native call to Reset the Consent.
                    javaClass.CallStatic("resetConsent");
                }
            } catch (Exception ex) {
                // The log line carries the message and the stack trace, each on its own line.
                Debug.LogErrorFormat(
                    "[{0}] Failed to Reset the Consent. Reason: {1}{2}Stacktrace:{2}{3}",
                    nameof(AndroidConsentRequester), ex.Message, Environment.NewLine, ex.StackTrace);
            }
        }

        /// <summary>
        ///     Shows a native dialog (on Android or iOS) to ask the user for consent. Cancelable variant.
        /// </summary>
        /// <param name="title">The title of the consent dialog box.</param>
        /// <param name="message">The message of the consent dialog box.</param>
        /// <param name="tosButtonLabel">The label of the button that shows the Terms of Service.</param>
        /// <param name="acceptButtonLabel">The label of the button that when clicked, grants consent.</param>
        /// <param name="callbackGameObjectName">The Game Object that will receive the callback.</param>
        /// <param name="callbackMethodName">The native class method which receives the result (accept, deny, cancelled).</param>
        public void ShowConsentDialog(
            string title, string message, string tosButtonLabel, string acceptButtonLabel,
            string callbackGameObjectName, string callbackMethodName) {
            // Errors are only logged here, so the callback may never arrive if the dialog fails to
            // open.
            try {
                // Instantiates the ConsentRequester Java class.
                using (var javaClass = new AndroidJavaClass(NativeClassName)) {
                    // Invokes the native call to Show the Consent Dialog.
                    javaClass.CallStatic("showConsentDialog", title, message, tosButtonLabel, acceptButtonLabel, callbackGameObjectName, callbackMethodName);
                }
            } catch (Exception ex) {
                Debug.LogErrorFormat(
                    "[{0}] Failed to show the Consent Dialog. Reason: {1}{2}Stacktrace:{2}{3}",
                    nameof(AndroidConsentRequester), ex.Message, Environment.NewLine, ex.StackTrace);
            }
        }
        #endregion
        #region Properties
        /// <summary>
        ///     Gets a value indicating whether the device location is detected to be in EU.
        /// </summary>
        public bool IsLocatedInEU {
            get {
                // The Java handle is disposed after each read, so each access pays for a new JNI
                // lookup.
                try {
                    // Instantiates the ConsentRequester Java class to gather the value from it.
                    using (var javaClass = new AndroidJavaClass(NativeClassName)) {
                        // Gets the native value.
                        return javaClass.CallStatic<bool>("isLocatedInEU");
                    }
                } catch (Exception ex) {
                    Debug.LogErrorFormat(
                        "[{0}] Failed to obtain Is Located In EU value. Reason: {1}{2}Stacktrace:{2}{3}",
                        nameof(AndroidConsentRequester), ex.Message, Environment.NewLine, ex.StackTrace);
                    // On failure, report the device as in the EU, which keeps the stricter consent
                    // path active.
                    return true;
                }
            }
        }

        /// <summary>
        ///     Gets a value indicating whether the app has already requested consent.
        /// </summary>
        public bool HasRequestedConsent {
            get {
                // Each failing getter below returns a fixed fallback value after logging the
                // error.
                try {
                    using (var javaClass = new AndroidJavaClass(NativeClassName)) {
                        return javaClass.CallStatic<bool>("hasRequestedConsent");
                    }
                } catch (Exception ex) {
                    Debug.LogErrorFormat(
                        "[{0}] Failed to obtain Requested Consent value. Reason: {1}{2}Stacktrace:{2}{3}",
                        nameof(AndroidConsentRequester), ex.Message, Environment.NewLine, ex.StackTrace);
                    // On failure, consent counts as not yet requested.
                    return false;
                }
            }
        }

        /// <summary>
        ///     Gets a value indicating whether the user has consented.
        /// </summary>
        public bool HasConsent {
            get {
                try {
                    using (var javaClass = new AndroidJavaClass(NativeClassName)) {
                        return javaClass.CallStatic<bool>("hasConsent");
                    }
                } catch (Exception ex) {
                    Debug.LogErrorFormat(
                        "[{0}] Failed to obtain Consent value. Reason: {1}{2}Stacktrace:{2}{3}",
                        nameof(AndroidConsentRequester), ex.Message, Environment.NewLine, ex.StackTrace);
                    // On failure, the user counts as not having consented.
                    return false;
                }
            }
        }

        /// <summary>
        ///     Gets the Consent request TimeStamp value.
        /// </summary>
        public long ConsentRequestTimeStamp {
            get {
                try {
                    using (var javaClass = new AndroidJavaClass(NativeClassName)) {
                        // The native method name differs from the property name; both must stay in
                        // step with the Java side.
                        return javaClass.CallStatic<long>("getConsentTimeStamp");
                    }
                } catch (Exception ex) {
                    Debug.LogErrorFormat(
                        "[{0}] Failed to obtain Consent value. Reason: {1}{2}Stacktrace:{2}{3}",
                        nameof(AndroidConsentRequester), ex.Message, Environment.NewLine, ex.StackTrace);
                    // A failed read yields 0, so 0 cannot be told apart from a real zero value.
                    return 0;
                }
            }
        }

        /// <summary>
        ///     Gets a value indicating whether the consent dialog is being shown.
        /// </summary>
        public bool IsShowingConsentDialog {
            get {
                try {
                    using (var javaClass = new AndroidJavaClass(NativeClassName)) {
                        return javaClass.CallStatic<bool>("isShowingConsentDialog");
                    }
                } catch (Exception ex) {
                    Debug.LogErrorFormat(
                        "[{0}] Failed to obtain Consent Dialog Status. Reason: {1}{2}Stacktrace:{2}{3}",
                        nameof(AndroidConsentRequester), ex.Message, Environment.NewLine, ex.StackTrace);
                    // On failure, the dialog counts as not showing.
                    return false;
                }
            }
        }
        #endregion
    }
}

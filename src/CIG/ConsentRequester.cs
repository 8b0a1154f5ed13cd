namespace CIG {
    /// <summary>
    /// Static entry point that forwards every call to a single requester instance created on first
    /// use of the class.
    /// </summary>
    public static class ConsentRequester {
        /// <summary>
        /// Contains the names of the results that the native call to Show the Consent Dialog may return.
        /// </summary>
        public const string ConsentDialogResultCancelled = "cancelled";

        /// <summary>
        /// Set once in the static constructor and never reassigned.
        /// </summary>
        private static IConsentRequester _consentRequester;

        static ConsentRequester() {
            // iOS has its own native side; elsewhere the Android one is used, and its own try
            // blocks absorb failures where the Java class is missing.
#if UNITY_IOS
            _consentRequester = new IOSConsentRequester();
#else
            _consentRequester = new AndroidConsentRequester();
#endif
        }

        #region Functions

        /// <summary>
        ///     Shows a native dialog (on Android or iOS) to ask the user for consent. Cancelable variant.
        /// </summary>
        /// <param name="title">The title of the consent dialog box.</param>
        /// <param name="message">The message of the consent dialog box.</param>
        /// <param name="tosButtonLabel">The label of the button that shows the Terms of Service.</param>
        /// <param name="acceptButtonLabel">The label of the button that when clicked, grants consent.</param>
        /// <param name="callbackGameObjectName">The Game Object that will receive the callback.</param>
        /// <param name="callbackMethodName">The native class method which receives the result (accept, deny, cancelled).</param>
        public static void ShowConsentDialog(
         string title, string message, string tosButtonLabel, string acceptButtonLabel,
         string callbackGameObjectName, string callbackMethodName) {
            // Result names such as ConsentDialogResultCancelled are delivered through the named
            // GameObject and method, not returned here.
            _consentRequester.ShowConsentDialog(
                title, message, tosButtonLabel, acceptButtonLabel,
                callbackGameObjectName, callbackMethodName);
        }

        /// <summary>
        ///     Clears the user's consent state for all providers.
        /// </summary>
        public static void ResetConsent() {
            _consentRequester.ResetConsent();
        }
        #endregion
        #region Properties

        /// <summary>
        ///     Gets a value indicating whether the device location is detected to be in EU.
        /// </summary>
        public static bool IsLocatedInEU {
            get {
                // Inherits the fallback of true when the native call fails.
                return _consentRequester.IsLocatedInEU;
            }
        }

        /// <summary>
        ///     Gets a value indicating whether the app has already requested consent.
        /// </summary>
        public static bool HasRequestedConsent {
            get {
                // Inherits the fallback of false when the native call fails.
                return _consentRequester.HasRequestedConsent;
            }
        }

        /// <summary>
        ///     Gets a value indicating whether the user has consented.
        /// </summary>
        public static bool HasConsent {
            get {
                // Inherits the fallback of false when the native call fails.
                return _consentRequester.HasConsent;
            }
        }

        /// <summary>
        ///     Gets the Consent request TimeStamp value.
        /// </summary>
        public static long ConsentRequestTimeStamp {
            get {
                // Inherits the fallback of 0 when the native call fails.
                return _consentRequester.ConsentRequestTimeStamp;
            }
        }

        /// <summary>
        ///     Gets a value indicating whether the consent dialog is being shown.
        /// </summary>
        public static bool IsShowingConsentDialog {
            get {
                return _consentRequester.IsShowingConsentDialog;
            }
        }

        /// <summary>
        ///     Returns a value indicating whether the Consent Requester is available on this platform.
        /// </summary>
        public static bool IsAvailableOnPlatform {
            get {
                // The static constructor always assigns the field, so this returns true on every
                // platform and does not check the native class.
                return _consentRequester != null;
            }
        }
        #endregion
    }
}

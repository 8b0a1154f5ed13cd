/*
 * Implements IIAP with all three members left empty, so none of them acts or calls a completion
 * handler.
 */
using System;
using System.Collections.Generic;

namespace LanvoRix {
	public class SinoMoGoIAP : IIAP {
		private const string UnknownError = "Unknown error.";

		protected Action<bool, string, string> _purchaseConsumableProductCompletionHandler;

		#region IIAP implementation

		public void init (string androidPublicKey) {
			// Empty for now
		}

		public void requestProductData (string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler) {
			// Yes, empty
		}

		/// <summary>
		/// The handler is neither stored nor invoked, so callers get no purchase result.
		/// </summary>
		public void purchaseConsumableProduct (string productId, Action<bool, string, string> completionHandler) {
			// Empty, too
		}
		#endregion


	}
}

/*
 * Implements IIAP by passing every call and its arguments, completion handlers included, unchanged
 * to the static IAP class.
 */
using System;
using System.Collections.Generic;

namespace LanvoRix {
	public class Prime31IAP : IIAP {
		#region IIAP implementation
		public void init (string androidPublicKey) {
			IAP.init(androidPublicKey);
		}

		public void requestProductData (
			string[] iosProductIdentifiers,
			string[] androidSkus,
			Action<List<IAPProduct>> completionHandler
		) {
			IAP.requestProductData(iosProductIdentifiers, androidSkus, completionHandler);
		}

		/// <summary>
		/// When, or whether, the handler fires is decided by IAP, not here.
		/// </summary>
		public void purchaseConsumableProduct (string productId, Action<bool, string, string> completionHandler) {
			IAP.purchaseConsumableProduct(productId, completionHandler);
		}
		#endregion

	}
}

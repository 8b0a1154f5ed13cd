using System;
using System.Collections.Generic;

namespace LanvoRix {
	/// <summary>
	/// A store backend as MultiIAP hands it out: init, product data and consumable purchases.
	/// </summary>
	public interface IIAP {
		void init(string androidPublicKey);

		void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler);

		/// <summary>
		/// The handler gets (success, purchase data or error text, signature).
		/// </summary>
		void purchaseConsumableProduct(string productId, Action<bool, string, string> completionHandler);
	}
}

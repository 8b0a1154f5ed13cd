/*
 * Records one purchase attempt as an order id, product id and Currencies value. It converts the
 * entry to and from a string-keyed dictionary for IStorable storage, and FromStorage reads back
 * the keys that ToStorage writes.
 */
using System;
using System.Collections.Generic;
using IXBERO.Storage;

namespace LanvoRix {
	/// <summary>
	/// Container of purchase attempt
	/// For use in on-mobile storage
	/// </summary>
	[Serializable]
	public class PurchaseEntry : IStorable {
		public string orderId;
		public string productId;
		public Currencies currencies;

		public PurchaseEntry() {}

		public PurchaseEntry(
			string orderId,
			string productId,
			Currencies currencies
		) : this() {
			this.orderId = orderId;
			this.productId = productId;
			this.currencies = currencies;
		}

		#region IStorable implementation

		private static readonly string _orderIdKey	= "orderId";
		private static readonly string _productIdKey	= "productId";
		private static readonly string _currenciesKey	= "currencies";

		public void FromStorage (IDictionary<string, object> dict) {
			// Defaults are set first, so keys absent from dict leave empty ids and null currencies
			// instead of earlier values.
			orderId = 
			productId = string.Empty;
			currencies = null;

			if(dict.ContainsKey(_orderIdKey))
				orderId = (string)dict[_orderIdKey];

			if(dict.ContainsKey(_productIdKey))
				productId = (string)dict[_productIdKey];

			if(dict.ContainsKey(_currenciesKey))
				currencies = (Currencies)dict[_currenciesKey];
		}

		/// <summary>
		/// Both ids are always written, even when null. Currencies is added only when set, and
		/// FromStorage reads a missing key back as null.
		/// </summary>
		public IDictionary<string, object> ToStorage () {
			var dict = new Dictionary<string, object>();

			dict[_orderIdKey] = orderId;
			dict[_productIdKey] = productId;

			if(currencies != null)
				dict[_currenciesKey] = currencies;

			return dict;
		}
		#endregion

		public override string ToString () {
			return string.Format ("[PurchaseEntry: orderId={0}, productId={1}, currencies={2}]", orderId, productId, currencies);
		}
	}
}

/*
 * Converts a purchase record (product, order, payload, signature) to and from a string-keyed
 * dictionary for storage; FromStorage reads back exactly the four keys ToStorage writes.
 */
using System.Collections.Generic;
using IXBERO.Storage;
using UnityEngine;


[System.Serializable]
public class CIGPurchaseData : IStorable
{
	public string sku;
	public string orderId;
	public string purchaseData;
	public string signature;
	
	private static readonly string sku_Key = "sku";
	private static readonly string orderId_Key = "orderId";
	private static readonly string purchaseData_Key = "purchaseData";
	private static readonly string signature_Key = "signature";
	public void FromStorage (IDictionary<string, object> dict)
	{
		// Clearing every field first means a key absent from the dictionary yields an empty string
		// rather than a value left from an earlier load.
		sku = orderId = purchaseData = signature = string.Empty;
		if ( dict.ContainsKey(sku_Key) ) { sku = (string) dict[sku_Key]; }
		if ( dict.ContainsKey(orderId_Key) ) { orderId = (string) dict[orderId_Key]; }
		if ( dict.ContainsKey(purchaseData_Key) ) { purchaseData = (string) dict[purchaseData_Key]; }
		if ( dict.ContainsKey(signature_Key) ) { signature = (string) dict[signature_Key]; }
	}
	
	public IDictionary<string, object> ToStorage ()
	{
		var dict = new Dictionary<string, object>();
		dict[sku_Key] = sku;
		dict[orderId_Key] = orderId;
		dict[purchaseData_Key] = purchaseData;
		dict[signature_Key] = signature;
		return dict;
	}
}

/*
 * Keeps a persisted queue of purchases awaiting server verification and drains it in a coroutine.
 * AddPurchase appends, saves and starts a run; after deserialization a timer also starts runs
 * every ten minutes. Each run waits, then sends each queued purchase to the web service in turn;
 * an "OK" or "ERROR" reply removes it, saves, and raises purchaseVerifiedEvent, while failed or
 * other replies leave it for a later run. processRoutine stops two runs from overlapping.
 */
using IXBERO.Core;
using UnityEngine;


[PersistentManager]
[RequireComponent(typeof(LanvoRix.Serializing))]
public class CIGPurchaseVerificationManager : SingletonMonobehaviour<CIGPurchaseVerificationManager>
{
	public LanvoRix.Serializing serializing;


	/// <summary>
	/// Invoked when a purchase has been verified. First argument delivers the purchase data, second, whether purchase is verified.
	/// </summary>
	public event System.Action<CIGPurchaseData,bool> purchaseVerifiedEvent;


	private System.Collections.IEnumerator processRoutine;


	private CIGPurchaseData[] unverifiedPurchases = new CIGPurchaseData[0];
	private bool processRunning;


	public void AddPurchase( string sku, string orderId, string purchaseData, string signature )
	{
		var purchase = new CIGPurchaseData();
		purchase.sku = sku;
		purchase.orderId = orderId;
		purchase.purchaseData = purchaseData;
		purchase.signature = signature;
		
		// Growing the array by one per purchase keeps it exactly the size of the queue, which
		// OnSerialize stores directly.
		System.Array.Resize(ref unverifiedPurchases, unverifiedPurchases.Length + 1);
		unverifiedPurchases[unverifiedPurchases.Length -1] = purchase;
			
		serializing.Serialize();
		IXBERO.Storage.Storage.SaveAll();
		
		StartProcessing();
	}


	protected override void Awake()
	{
		base.Awake();
	}
	protected void OnSerialize( System.Collections.Generic.Dictionary<string,object> values )
	{
		values["UnverifiedPurchases"] = unverifiedPurchases;
	}
	
	
	protected void OnDeserialize( System.Collections.Generic.Dictionary<string,object> values )
	{
		unverifiedPurchases = null;
		if ( values.ContainsKey("UnverifiedPurchases") )
		{
			unverifiedPurchases = values["UnverifiedPurchases"] as CIGPurchaseData[];
		}
		if ( unverifiedPurchases == null )
		{
			unverifiedPurchases = new CIGPurchaseData[0];
		}
	}


	protected void OnDeserialized()
	{
		if ( !processRunning )
		{
			processRunning = true;
			// processRunning ensures the repeating call is set up once even if deserialization
			// happens again; the first attempt comes after 10 seconds.
			InvokeRepeating( "StartProcessing", 10.0f, 10 * 60.0f );
		}
	}

	
	private void StartProcessing()
	{
		if ( unverifiedPurchases.Length > 0 && processRoutine == null )
		{
			StartCoroutine( processRoutine = ProcessPurchases() );
		}
	}

	
	private System.Collections.IEnumerator ProcessPurchases()
	{
		yield return new WaitForSeconds(20.0f);
		
		for ( int i = 0; i < unverifiedPurchases.Length; ++i )
		{
			var purchase = unverifiedPurchases[i];
			var verifyRequest = CIGWebService.Instance.PurchaseSuccessExtended( purchase );
			yield return verifyRequest;
			
			// A transport error or empty body skips the purchase, keeping it queued for the next
			// run.
			if ( !string.IsNullOrEmpty(verifyRequest.error) || string.IsNullOrEmpty(verifyRequest.text) )
			{
				Debug.LogError( string.Format( "Verify purchase request error: {0}", verifyRequest.error ) );
				continue;
			}
			
			string resultText = verifyRequest.text.Trim();
			if ( "OK".Equals( resultText ) || "ERROR".Equals( resultText ) )
			{
				// Remove purchase order 
				unverifiedPurchases[i] = unverifiedPurchases[unverifiedPurchases.Length-1];
				System.Array.Resize( ref unverifiedPurchases, unverifiedPurchases.Length - 1 );
				// The last element was swapped into slot i, so decrementing i re-checks that slot;
				// for [A,B,C] removing A at i=0 gives [C,B] and C is processed next.
				--i;
				
				serializing.Serialize();
				
				bool verified = "OK".Equals( resultText );
				if ( verified ){
					LanvoRix.Singleton<LanvoRix.Ads.SharedAdState>.Instance.IsPayingUser = true;
				}
				IXBERO.Storage.Storage.SaveAll();
				
				if ( purchaseVerifiedEvent != null )
				{
					purchaseVerifiedEvent( purchase, verified );
				}
			}
		}
		
		processRoutine = null;
	}
}

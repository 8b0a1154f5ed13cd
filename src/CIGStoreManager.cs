/*
 * Creates the in-app purchase store on Start when the web service singleton exists, starts loading
 * its products, creates the product consumer and hands the store to the serialized purchase
 * handler. When the store reports initialization, a routine waits for an error-free load, waits 15
 * minutes and forces one product reload.
 */
using System.Collections;
using System.Collections.Generic;

using CIG;
using IXBERO.Core;

using UnityEngine;

public sealed class CIGStoreManager : SingletonMonobehaviour<CIGStoreManager> {

    #region Public Members

    public IAPStore<VCISStoreProduct> Store
    {
        get;
        private set;
    }

    public IAPShopProductConsumer IAPShopProductConsumer
    {
        get;
        private set;
    }

    public PurchaseHandler PurchaseHandler {
        get { return _purchaseHandler; }
    }
    #endregion

    #region Private Methods

    const float RefreshIntervalSeconds = 900f; // Refresh every 15 minutes.
    
    [SerializeField] PurchaseHandler _purchaseHandler;
    
    
	void Start() {
        if (SingletonMonobehaviour<CIGWebService>.IsAvailable)
        {
            Store = new IAPStore<VCISStoreProduct>(SingletonMonobehaviour<CIGWebService>.Instance, properties => { return new VCISStoreProduct(properties); });
            Store.InitializedEvent += OnStoreInitialized;

            StartCoroutine(Store.LoadProducts(false));
   			IAPShopProductConsumer = new IAPShopProductConsumer();

            _purchaseHandler.Init(Store);
		}
        else
        {
            // In this branch Store and IAPShopProductConsumer stay null and the purchase handler
            // is not initialized.
            Debug.LogError("CIGWebService is null, cannot init IAPStore!");
        }
	}

    protected override void OnDestroy()
    {
        // Store is null when Start found no web service, so there is nothing to unsubscribe.
        if (Store != null)
        {
            Store.InitializedEvent -= OnStoreInitialized;
        }

        base.OnDestroy();
    }

    void OnStoreInitialized()
    {
        StartCoroutine(RefreshRoutine());
    }

    IEnumerator RefreshRoutine()
    {
        // Wait for the first time as the store has been initialized just now.
        yield return new WaitUntil(() => Store.LoadingError == IAPStoreError.None);
        // The routine reloads once and then ends; another reload starts only if InitializedEvent
        // fires again.
        yield return new WaitForSeconds(RefreshIntervalSeconds);
        
        // Forces to reload (async) the products of the store.
        yield return Store.LoadProducts(true);
    }

    #endregion
}

/*
 * Decides which sale the game currently offers by merging two sources: a private sale that this
 * class starts itself from player progress, and a sale announced by the web service after each
 * pull request. Both are kept as expiration ticks and type strings in the game-lifecycle storage
 * dictionary, restored in Awake and merged into currentSale. Start then rechecks private-sale
 * eligibility at once, every 60 seconds and on every level change, while Update replaces expired
 * parts each frame. Every recomputation after Awake raises SaleChanged with the old and new
 * combined sale, and the nested Sale class parses type strings into flags and merges two sales.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IXBERO.Core;
using IXBERO.Storage;
using LanvoRix;
using UnityEngine;

public class CIGSaleManager : SingletonMonobehaviour<CIGSaleManager>
{
    private const string PrivateSaleExpirationKey = "PrivateSaleExpiration";
    private const string PrivateSaleLevelKey = "PrivateSaleLevel";
    private const string PrivateSalePlayTimeKey = "PrivateSalePlayTime";
    private const string PrivateSaleLongAmountKey = "PrivateSaleLongAmount";
    private const string PrivateSaleTimestampKey = "PrivateSaleTimestamp";

    private const string WebserviceSaleExpirationKey = "WebserviceSaleExpiration";
    private const string WebserviceSaletypeKey = "WebserviceSaletype";

    /// <summary>
    /// Persistent dictionary from Storage; keys are the constants above, values are ticks (long),
    /// level and long-sale count (int), minutes played (long) and the web sale type string.
    /// </summary>
    private Dictionary<string, object> state;   
    
    private Sale webserviceSale;
    private Sale currentPrivateSale;
    
    /// <summary>
    /// Combination of currentPrivateSale and webserviceSale; it expires at the earlier of the two,
    /// so Update notices whichever part ends first.
    /// </summary>
    private Sale currentSale;

    public event SaleChangedHandler SaleChanged;

    protected override void Awake() {
        base.Awake();

        state = Storage.Get(StorageLifecycle.Game).GetDictionary("SaleManager");

        object wsSaleType;
        object wsSaleExpirationTicks;
        // The web sale is restored only if its stored expiration is still in the future and its
        // type was stored too; otherwise an empty sale that never expires takes its place.
        if(state.TryGetValue(WebserviceSaleExpirationKey, out wsSaleExpirationTicks) && (long)wsSaleExpirationTicks > DateTime.UtcNow.Ticks && state.TryGetValue(WebserviceSaletypeKey, out wsSaleType) ) {
            webserviceSale = new Sale(new DateTime((long)wsSaleExpirationTicks, DateTimeKind.Utc), (string)wsSaleType);
        } else {
            webserviceSale = new Sale();
        }

        object privateSaleExpirationTicks;
        // An expired private sale becomes an empty Sale here, which lets CheckPrivateSale start a
        // new one.
        if(state.TryGetValue(PrivateSaleExpirationKey, out privateSaleExpirationTicks)) {
            if((long)privateSaleExpirationTicks > DateTime.UtcNow.Ticks) {
                currentPrivateSale = new Sale(new DateTime((long)privateSaleExpirationTicks, DateTimeKind.Utc), Sale.PrivateSaleType);
            }else {
                currentPrivateSale = new Sale();
            }
        }else {
            currentPrivateSale = new Sale();
        }

        // The initial value is set without raising SaleChanged.
        currentSale = currentPrivateSale.Combine(webserviceSale);
    }

    void Start() {

        SingletonMonobehaviour<CIGWebService>.Instance.PullRequestCompleted += PullRequestCompleted;

        // Runs once now, then every minute and on each level change; CheckPrivateSale returns
        // early while a private sale runs, so repeated calls do not restart it.
        CheckPrivateSale();
        StartCoroutine(CheckPrivateSaleRoutine());

        SingletonMonobehaviour<CIGGameState>.Instance.ValueChangedEvent += GameStateValueChanged;
    }

    protected override void OnDestroy() {
        // IsAvailable guards each unsubscribe because either singleton may already be gone when
        // this one is destroyed.
        if(SingletonMonobehaviour<CIGWebService>.IsAvailable) {
            SingletonMonobehaviour<CIGWebService>.Instance.PullRequestCompleted -= PullRequestCompleted;
        }
        
        if(SingletonMonobehaviour<CIGGameState>.IsAvailable) {
            SingletonMonobehaviour<CIGGameState>.Instance.ValueChangedEvent -= GameStateValueChanged;
        }

        base.OnDestroy();
    }

    public Sale CurrentSale {
        get { return currentSale; }
    }

    private void GameStateValueChanged(string key, object oldValue, object newValue) {
        if(key.Equals(CIGGameState.LevelKey)) {
            CheckPrivateSale();
        }
    }

    private IEnumerator CheckPrivateSaleRoutine() {
        while(true) {
            yield return new WaitForSeconds(60f);
            CheckPrivateSale();
        }
    }

    private void Update() {
        var now = DateTime.UtcNow;

        // Empty sales expire at DateTime.MaxValue, so this fires only once a real part has ended.
        // Example: private sale ends in 2 h, web sale in 36 h; after 2 h the private part is
        // dropped and currentSale becomes the web sale alone, expiring 34 h later.
        if(currentSale != null && now.Ticks >= currentSale.Expiration.Ticks){
            
            if(now.Ticks >= currentPrivateSale.Expiration.Ticks) {
                currentPrivateSale = new Sale();
                // Removing the stored expiration keeps Awake from restoring this sale; the level,
                // play time and timestamp entries stay as the baseline for the next eligibility
                // check.
                state.Remove(PrivateSaleExpirationKey);
            }

            if(now.Ticks >= webserviceSale.Expiration.Ticks) {
                // The stored web sale keys stay, but Awake rejects them because their expiration
                // is past.
                webserviceSale = new Sale();
            }

            var oldSale = currentSale;
            currentSale = currentPrivateSale.Combine(webserviceSale);
            OnSaleChanged(oldSale, currentSale);
        }
    }
    
    /// <summary>
    /// Starts a private sale when none is running and the player qualifies. The first is a 36-hour
    /// sale, given when no sale timestamp exists, the tutorial is finished and level is at least
    /// 12. Later ones last 2 hours and need 3 days since the last start, level 12 or higher, two
    /// levels gained and 60 minutes played since the last activation. Example: a long sale at level
    /// 12 after 500 minutes allows the next at level 14, 560 minutes and 3 days on.
    /// </summary>
    void CheckPrivateSale() {
        if (currentPrivateSale.Private) {
            return;
        }

        var gameState = IsometricIsland.Current(this).gameState;

        int level = gameState.Level;
        long totalMinutesPlayed = gameState.TotalMinutesPlayed;

        // Missing keys default to zero, and the timestamp to DateTime.MinValue, which marks that
        // no private sale has ever started.
        int activationLevel = 0;
        if(state.ContainsKey(PrivateSaleLevelKey)) {
            activationLevel = (int)state[PrivateSaleLevelKey];
        }

        long activationMinutesPlayed = 0;
        if(state.ContainsKey(PrivateSalePlayTimeKey)) {
            activationMinutesPlayed = (long)state[PrivateSalePlayTimeKey];
        }

        int longSaleAmount = 0;
        if(state.ContainsKey(PrivateSaleLongAmountKey)) {
            longSaleAmount = (int)state[PrivateSaleLongAmountKey];
        }

        DateTime lastSaleOccured = DateTime.MinValue;
        if(state.ContainsKey(PrivateSaleTimestampKey)) {
            lastSaleOccured = new DateTime((long)state[PrivateSaleTimestampKey], DateTimeKind.Utc);
        }

        DateTime now = DateTime.UtcNow;

        bool isTutorialDone = IsometricIsland.Current(this).GetComponent<CIGTutorialManager>().IsFinished;
        // longSaleAmount only goes from 0 to 1, so the long sale can occur once; every later sale
        // must pass the short-sale branch, which requires longSaleAmount > 0.
        bool showLongSale = lastSaleOccured == DateTime.MinValue && isTutorialDone && level >= 12 && longSaleAmount == 0;

        if(showLongSale ||  (longSaleAmount > 0 &&  ((now.Subtract(lastSaleOccured).TotalDays >= 3d && level >= 12 && level - activationLevel >= 2 && totalMinutesPlayed - activationMinutesPlayed >= 60))))
        {
            // The current level and play time become the baseline the next short sale is measured
            // from.
            state[PrivateSaleLevelKey] = level;
            state[PrivateSalePlayTimeKey] = totalMinutesPlayed;

            if(showLongSale) {
                longSaleAmount++;
                state[PrivateSaleLongAmountKey] = longSaleAmount;
            }

            state[PrivateSaleTimestampKey] = now.Ticks;

            int saleDurationHour = showLongSale ? 36 : 2; 
            var expirationTime = now.AddHours(saleDurationHour);
            // Expiration is stored as ticks so Awake can restore a running private sale after a
            // restart.
            state[PrivateSaleExpirationKey] = expirationTime.Ticks;
            currentPrivateSale = new Sale(expirationTime, Sale.PrivateSaleType);

            Debug.Log("Started a private sale! Ending in: " + LanvoRix.Extensions.TimeLeftString(expirationTime.Subtract(now).TotalSeconds));

            var oldSale = currentSale;
            currentSale = currentPrivateSale.Combine(webserviceSale);
            OnSaleChanged(oldSale, currentSale);
        }
    }

    /// <summary>
    /// Replaces the web sale with the service's latest type and expiry, persists both, and rebuilds
    /// currentSale. The web sale comes first in Combine here, so when the private sale is empty the
    /// web sale object is returned as is.
    /// </summary>
    private void PullRequestCompleted() {
        Debug.Log("Received PullRequestCompleted event");
        var webservice = SingletonMonobehaviour<CIGWebService>.Instance;
        var wSale = webservice.Sale;
        var wSaleExpirationTime = webservice.SaleExpiry;
        state[WebserviceSaletypeKey] = wSale;
        state[WebserviceSaleExpirationKey] = wSaleExpirationTime.Ticks;
        webserviceSale = new Sale(wSaleExpirationTime, wSale);

        var oldSale = currentSale;
        currentSale = webserviceSale.Combine(currentPrivateSale);
        OnSaleChanged(oldSale, currentSale);
    }

    protected virtual void OnSaleChanged(Sale oldSale, Sale newSale) {
        if(SaleChanged != null) {
            SaleChanged(oldSale, newSale);
        }
    }

    public delegate void SaleChangedHandler(Sale oldSale, Sale newSale);

    /// <summary>
    /// Sale types plus an expiration, fixed at construction. Types become flags: private also turns
    /// on cash and gold, and any type starting with unit. sets Items.
    /// </summary>
    public class Sale
    {
        private string[] _saleTypes;
        private DateTime _expiration;
        
        private bool _privateSale = false; 
        private bool _cash = false;
        private bool _gold = false;
        private bool _expansions = false;
        private bool _items = false;

        public const string PrivateSaleType = "private";
        public const string CashSaleType = "cash";
        public const string GoldSaleType = "gold";
        public const string ExpansionsSaleType = "expansions";
        public const string ItemSalePrefix = "unit.";

        /// <summary>
        /// An empty sale never expires, so it never trips the expiry check in Update and yields to
        /// the other sale in Combine.
        /// </summary>
        public Sale() : this(DateTime.MaxValue) {
        }

        public Sale(params string[] saleTypes) : this(DateTime.MaxValue, saleTypes) {
        }

        public Sale(DateTime saleExpiration, params string[] saleTypes) {
            _expiration = saleExpiration;

            if(saleTypes == null || saleTypes.Length == 0) {
                saleTypes = new string[0];
            }else { //some types use a CSV format. split them up into single entries
               // Null entries are skipped and entries are split without trimming, so "cash, gold"
               // yields "cash" and " gold", and the latter matches no flag.
               var split = new List<string>();
               foreach(var entry in saleTypes) {
                   if(entry == null) continue;
                   split.AddRange(entry.Split(','));
               }
               saleTypes = split.ToArray();
            }
            _saleTypes = saleTypes;

            foreach(var entry in saleTypes) {
                if(entry.Equals(Sale.PrivateSaleType)) {
                    _privateSale = true;
                    _cash = true;
                    _gold = true;
                } else if(entry.Equals(Sale.CashSaleType)) {
                    _cash = true;
                } else if(entry.Equals(Sale.GoldSaleType)) {
                    _gold = true;
                } else if(entry.Equals(Sale.ExpansionsSaleType)) {
                    _expansions = true;
                } else if(entry.StartsWith(Sale.ItemSalePrefix)) {
                    _items = true;
                }
            }
        }

        public DateTime Expiration
        {
            get { return _expiration; }
        }

        public bool Private {
            get { return _privateSale; }
        }

        public bool Cash {
            get { return _cash; }
        }

        public bool Gold {
            get { return _gold; }
        }

        public bool Expansions {
            get { return _expansions; }
        }

        public bool Items {
            get { return _items; }
        }

        public bool HasSale {
            // Items is left out, so a sale holding only unit. types reports no sale.
            get { return Private || Cash || Gold || Expansions; }
        }

        public Sale Combine(Sale other) {
            // When other has no types, this sale is returned unchanged, expiration included.
            // Otherwise the types are concatenated with duplicates kept, the earlier expiration
            // wins, and the new Sale reparses the flags.
            if(other._saleTypes == null || other._saleTypes.Length == 0) return this;

            var saleTypes = new string[_saleTypes.Length + other._saleTypes.Length];
            Array.Copy(_saleTypes, 0, saleTypes, 0, _saleTypes.Length);
            Array.Copy(other._saleTypes, 0, saleTypes, _saleTypes.Length, other._saleTypes.Length);
            DateTime concreteExpiration;
            if(this._expiration.Ticks < other._expiration.Ticks) {
                concreteExpiration = this._expiration;
            }else {
                concreteExpiration = other._expiration;
            }
            return new Sale(concreteExpiration, saleTypes);
        }

        public override string ToString ()
        {
            string types = string.Empty;
            foreach(var t in _saleTypes) {
                if(types.Length > 0) {
                    types += ",";
                }
                types += t;
            }
            // Types are listed comma-separated or as empty; a MaxValue expiration prints never,
            // otherwise the time left from now.
            return string.Format("[Sale: {0} (Expires in: {1})]", types.Length == 0 ? "empty" : types, _expiration ==  DateTime.MaxValue ? "never" : LanvoRix.Extensions.TimeLeftString(_expiration.Subtract(DateTime.UtcNow).TotalSeconds));
        }
    }
}

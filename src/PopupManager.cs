/*
 * Queues popup states and opens them on a shared finite state machine. Each request method either
 * switches to the state at once, when popups may open and the machine is initialized, or stores
 * the request at the back or front of a linked list. OpenNextPopup takes queued requests out one
 * at a time; it runs when PopupsMayOpen becomes true, when SuppressQueue becomes false, or when
 * the machine raises its initialized event. The generic, reward, rating and shop helpers wrap
 * these requests in a callback that fills in the state once it has become current.
 */
using IXBERO.Core;
using System.Collections.Generic;
using System;
using UnityEngine;
using LanvoRix.Tracking;
using LanvoRix;

public sealed class PopupManager : SingletonMonobehaviour<PopupManager> {
    /// <summary>
    /// Number of blocked OpenNextPopup attempts after which a warning is logged; it does not end
    /// the suppression. With 2, the third consecutive blocked attempt logs the warning.
    /// </summary>
    private const int MaximumSuppressedPopups = 2;

    [SerializeField]
    private FiniteStateMachine _fsm;

    public FiniteStateMachine Fsm {
        get { return _fsm; }
    }

    [SerializeField]
    private GameObject _overlay;

    /// <summary>
    /// Pending requests in opening order: RequestPopup appends, RequestFirstPopup prepends, and
    /// OpenNextPopup removes from the front.
    /// </summary>
    private LinkedList<PopupRequest> _scheduledRequests = new LinkedList<PopupRequest>();
    private IsometricIsland _island;

    private bool _popupsMayOpen;
    public bool PopupsMayOpen {
        get { return _popupsMayOpen; }
        set {
            _popupsMayOpen = value;
            // Setting true opens only the first queued request, not the whole queue.
            if (value) {
                OpenNextPopup();
            }
        }
    }

    private bool _popupsAreSuppressed;
    public bool SuppressQueue {
        get { return _popupsAreSuppressed; }
        set {
            _popupsAreSuppressed = value;
            // Lifting the suppression opens the first queued request, as allowing popups does.
            if (!value) {
                OpenNextPopup();
            }
        }
    }

    /// <summary>
    /// Counts consecutive OpenNextPopup calls blocked by suppression; it returns to zero once a
    /// request is taken from the queue.
    /// </summary>
    private int SuppressedPopups { get; set; }

    protected override void Awake()
    {
        base.Awake();
        // Setup runs only when the base Awake marks this as a valid new instance.
        if(_isValidNewInstance) {
            _island = IsometricIsland.Current(this);
            if (_island != null) {
                // When a current island exists, the field is replaced by the IsometricIsland
                // component on the /Island object and popups are allowed; otherwise _popupsMayOpen
                // stays false and every request is queued.
                _island = GameObject.Find("/Island").GetComponent<IsometricIsland>();
                _popupsMayOpen = true;
            } else {
                Debug.LogError("IsometricIsland could not be found. Popups will not be able to open.");
            }
        }
    }

    public void ShowOverlay()
    {
        _overlay.SetActive(true);
    }

    public void HideOverlay()
    {
        _overlay.SetActive(false);

        // Rewinds every UITweener on the overlay and enables it, so its tweens start from the
        // beginning again.
        var tweeners = _overlay.GetComponents<UITweener>();
        foreach (var tweener in tweeners) {
            tweener.ResetToBeginning();
            tweener.enabled = true;
        }
    }

    /// <summary>
    /// Requests a Popup for swithing.
    /// </summary>
    /// <param name="requestedState">The requested Popup</param>
    /// <param name="callback">The callback will be invoked when the popup opened</param>
    /// <typeparam name="T">The type of the popup</typeparam>
    /// <returns>Returns if the Popup is instantly displayed</returns>
    public bool RequestPopup<T>(PopupOpened callback) where T : State
    {
        var request = new PopupRequest(Fsm.GetState<T>(), callback);
        // With popups allowed and the machine initialized, the switch happens here and true is
        // returned; otherwise the request waits at the back of the queue.
        if (PopupsMayOpen && Fsm.IsInitialized) {
            OpenPopupNow(request);
            return true;
        }
        // Every queued call adds one more OpenNextPopup handler to the initialized event.
        Fsm.InitializedEvent += new FiniteStateMachine.InitializedHandler (OpenNextPopup);
        _scheduledRequests.AddLast(request);
        return false;
    }

    /// <summary>
    /// Requests a Popup for switching, placing it in front of the queue.
    /// </summary>
    /// <param name="callback">The callback will be invoked when the popup opened</param>
    /// <typeparam name="T">The type of the popup</typeparam>
    /// <returns>Returns if the Popup is instantly displayed</returns>
    public bool RequestFirstPopup<T>(PopupOpened callback) where T : State
    {
        var request = new PopupRequest(Fsm.GetState<T>(), callback);
        if (PopupsMayOpen && Fsm.IsInitialized) {
            OpenPopupNow(request);
            return true;
        }
        // Front insertion lets this request open before anything queued earlier; no
        // initialized-event handler is added here, so it opens the next time OpenNextPopup runs.
        _scheduledRequests.AddFirst(request);
        return false;
    }

    private void OpenPopupNow(PopupRequest request) {
        var popup = request.requestedState;
        // Requesting the state that is already current does nothing, and the callback is not
        // invoked.
        if (Fsm.CurrentState == popup) {
            return;
        }

        Fsm.SwitchState(popup);
        // The result is checked after the switch: the callback runs only if the requested state
        // really became current; otherwise a warning is logged and the request is dropped.
        if (Fsm.CurrentState == popup) {
            if (request.callback != null) {
                request.callback(popup);
            }
        } else {
            Debug.LogWarning("State change unsuccessfull! PopupManager may have become corrupted");
        }
    }

    private void OpenNextPopup() {
        if (_scheduledRequests.Count == 0)
            return;

        // While suppressed, the request stays queued and the attempt is only counted; with the
        // limit at 2, the third and later attempts log a warning.
        if (SuppressQueue) {
            if (++SuppressedPopups > MaximumSuppressedPopups) {
                Debug.LogWarning("Are you quite sure you intended to suppress the popup queue for so long? Maybe you forgot to revert the suppress functionality?");
            }
            return;
        }

        SuppressedPopups = 0;

        // The request is removed before it is opened, so it leaves the queue even if the switch
        // fails.
        var request = _scheduledRequests.First.Value;
        _scheduledRequests.RemoveFirst();
        OpenPopupNow(request);
    }

    public void OpenExchangeOffice(CIGCurrencyExchangeOffice.ExchangeDeal[] deals)
    {
        // Switches directly, bypassing both the queue and the PopupsMayOpen check, then hands the
        // deals to the new state.
        var state = this.Fsm.SwitchState<CurrencyExchangeOfficePopupState>();
        state.LoadDeals(deals);
    }

    public void OpenShopMenu(CIGEnums.ShopType shopType) {
        // Placed at the front of the queue; the shop type is applied in the callback, once the
        // shop state is current.
        this.RequestFirstPopup<ShopItemsPopupState>((state) => {
            ((ShopItemsPopupState)state).EnterShopType(shopType);
        });
    }

    /// <summary>
    /// Closes all the opened popup screens
    /// </summary>
    [Obsolete("Use CloseRecursive instead")]
    public void CloseAll()
    {
        // Walks every GUIView in the scene and closes the state of each popup view.
        var guiViews = GameObject.FindObjectsOfType<GUIView>();
        for (int i = 0; i < guiViews.Length; i++) {
            var view = guiViews[i];
            if (view is PopupBaseView) {
                ((PopupBaseState)view.State).ClosePopup();
            }
        }
    }

    /// <summary>
    /// Closes all the popups recursivly
    /// </summary>
    public void CloseRecursive(bool animated = true)
    {
        // Repeats until the current state is a HUDState or not a popup state, so each ClosePopup
        // call must change the current state for the loop to end.
        while(PopupIsOpen()) {
            ((PopupBaseState)Fsm.CurrentState).ClosePopup(null, animated, true);
        }
    }

    /// <summary>
    /// Returns if any popup is open
    /// </summary>
    /// <returns>True if any popup is open, else false</returns>
    public bool PopupIsOpen()
    {
        // A HUDState counts as no open popup, even if it is also a PopupBaseState.
        return !(Fsm.CurrentState is HUDState) && Fsm.CurrentState is PopupBaseState;
    }

    /// <summary>
    /// Opens the road popup
    /// </summary>
    public void OpenRoadMenu()
    {
        RequestFirstPopup<RoadSelectionPopupState>(null);
    }

    [Obsolete]
    public void ShowAdInfoPopup()
    {
        this.RequestPopup<AdInfoPopupState>(null);
    }

    public void OpenShopWithBuildings(string titleKey, List<string> keys)
    {
        // Looks up each key through BuildingManager and collects its CIGBuilding component in key
        // order; the array is built now, before the request is queued.
        var buildings = new CIGBuilding[keys.Count];
        for(int i = 0; i < keys.Count; i++) {
            var building = BuildingManager.Instance.GetBuilding(keys[i]);
            var cigBuilding = building.GetComponent<CIGBuilding>();
            buildings[i] = cigBuilding;
        }

        this.RequestFirstPopup<ShopItemsPopupState>((state) =>
        {
            ((ShopItemsPopupState)state).EnterShopType(CIGEnums.ShopType.custom_list, buildings);
            ((ShopItemsPopupState)state).SetCustomTitle(titleKey);
        });
    }

    public void OpenYouNeedMore(Currencies missing, bool enableGoldAsAlternativeForCash, CIGEnums.CurrenciesSpentReason spentReason, Action<bool, Currencies> purchaseCallback)
    {
        if(enableGoldAsAlternativeForCash) {
            // The screen name tracked depends on whether gold may stand in for the missing cash.
            Trackers.Instance.Track(new ScreenView("Buy"));
        } else {
            Trackers.Instance.Track(new ScreenView("GoToBank"));
        }

        // Opens through the popup's own ShowPopup rather than through the queue.
        var popup = MoreCashGoldPopupState.Instance;
        popup.ShowPopup(missing, enableGoldAsAlternativeForCash, spentReason, purchaseCallback);
    }

    public void ShowOkCancelPopup(string sprite, string title, string body, Action okButtonAction, Action cancelButtonAction)
    {
        RequestFirstGenericPopup(sprite, title, body,
                                      Localization.Get("ok"), Localization.Get("cancel"),
                                      okButtonAction, cancelButtonAction,
                                      cancelButtonAction, // cancel by default cancelbutton, cause we are closing the popup anyway
                                      true);
    }

    public void ShowOkPopup(string sprite, string title, string body, Action closedCallback)
    {
        // closedCallback is passed for the green, red and close actions alike.
        RequestFirstGenericPopup(sprite, title, body,
                      Localization.Get("ok"), null,
                      closedCallback, closedCallback,
                      closedCallback, // cancel by default cancelbutton, cause we are closing the popup anyway
                      true);
    }

    public void ShowInfoPopup(string title, string body)
    {
        // Uses an empty sprite name and passes no actions.
        RequestFirstGenericPopup(string.Empty, title, body,
                                Localization.Get("ok"), null,
                                null, null,
                                null, true);
    }

    /// <summary>
    /// The Sprite overloads pass null for the sprite name and the string overloads pass null for
    /// the Sprite, so UpdateInfo always receives only one of the two.
    /// </summary>
    public void RequestGenericPopup(Sprite sprite, string title, string body, string greentext, string redtext, Action greenButtonAction, Action redButtonAction, Action closeAction, bool dismissable = true)
    {
       
        RequestPopup<GenericPopupState>((state) =>
        {
            ((GenericPopupState)state).UpdateInfo(null, sprite, title, body, greentext, redtext, greenButtonAction, redButtonAction, closeAction, dismissable);
        });
    }

    public void RequestGenericPopup(string sprite, string title, string body, string greentext, string redtext, Action greenButtonAction, Action redButtonAction, Action closeAction, bool dismissable = true)
    {

        RequestPopup<GenericPopupState>((state) =>
        {
            ((GenericPopupState)state).UpdateInfo(sprite, null, title, body, greentext, redtext, greenButtonAction, redButtonAction, closeAction, dismissable);
        });
    }

    public void RequestFirstGenericPopup(Sprite sprite, string title, string body, string greentext, string redtext, Action greenButtonAction, Action redButtonAction, Action closeAction, bool dismissable = true)
    {
        RequestFirstPopup<GenericPopupState>((state) =>
        {
            ((GenericPopupState)state).UpdateInfo(null, sprite, title, body, greentext, redtext, greenButtonAction, redButtonAction, closeAction, dismissable);
        });
    }

    public void RequestFirstGenericPopup(string sprite, string title, string body, string greentext, string redtext, Action greenButtonAction, Action redButtonAction, Action closeAction, bool dismissable = true)
    {
        RequestFirstPopup<GenericPopupState>((state) =>
        {
            ((GenericPopupState)state).UpdateInfo(sprite, null, title, body, greentext, redtext, greenButtonAction, redButtonAction, closeAction, dismissable);
        });
    }

    public GenericPopupState ShowOrUpdateGenericPopup(string sprite, string title, string body, string greentext, string redtext, Action greenButtonAction, Action redButtonAction, Action closeAction, bool dismissable = true)
    {
        // Both public overloads forward to the private one, which updates a generic popup that is
        // already current or switches to one immediately.
        return ShowOrUpdateGenericPopup(sprite, null, title, body, greentext, redtext, greenButtonAction, redButtonAction, closeAction, dismissable);
    }

    public GenericPopupState ShowOrUpdateGenericPopup(Sprite sprite, string title, string body, string greentext, string redtext, Action greenButtonAction, Action redButtonAction, Action closeAction, bool dismissable = true)
    {
        return ShowOrUpdateGenericPopup(null, sprite, title, body, greentext, redtext, greenButtonAction, redButtonAction, closeAction, dismissable);
    }

    public void ShowReceiveRewardPopup(Currencies reward)
    {
        RequestPopup<ReceiveRewardPopupState>((state) =>
        {
            // Tracking and applause run inside the callback, so they happen only when the reward
            // popup actually opens.
            Trackers.Instance.Track(new ScreenView("MoneyReceived"));
            CIGAudioManager.Instance.PlayApplause();
            ((ReceiveRewardPopupState)state).SetCurrencyReward(reward);
        });
    }

    public void ShowRatingPopup()
    {
        RequestGenericPopup("icon", Localization.Get("thank_you"),
                            string.Format(Localization.Get("rate_game_description"), "Village City: Island Sim"),
                            Localization.Get("rate_game"), Localization.Get("cancel"),
                            () =>
                            {
                                Trackers.Instance.Track(new ScreenView("RateGame"));
                                var islandState = GameObject.Find("/Island").GetComponent<CIGGameState>();
                                var multiplatformManager = MultiplatformManager.Instance;
                                // When the player chooses to rate, a version string is stored in
                                // the island game state before the native rating call; the cancel
                                // button has no action.
                                islandState.SetValue("shownRatingPopupVersion", "1.9.6");
                                multiplatformManager.NativeBindings.RateThisApp("com.fentabex.villagecityislandsim", Localization.Get("rate_game"), string.Format(Localization.Get("rate_game_description"), "Village City: Island Sim"));
                            }, null, null, true);
    }

    private GenericPopupState ShowOrUpdateGenericPopup(string nguiSpriteName, Sprite sprite, string title, string body, string greentext, string redtext, Action greenButtonAction, Action redButtonAction, Action closeAction, bool dismissable)
    {
        // A generic popup that is already current is updated in place without a new switch;
        // otherwise the machine switches to one directly, bypassing the queue.
        var state = Fsm.CurrentState as GenericPopupState ?? Fsm.SwitchState<GenericPopupState>();
        state.UpdateInfo(nguiSpriteName, sprite, title, body, greentext, redtext, greenButtonAction, redButtonAction, closeAction, dismissable);
        return state;
    }

    /// <summary>
    /// Called with the state that was switched to; handlers cast it to their concrete state type.
    /// </summary>
    public delegate void PopupOpened(State state);
}

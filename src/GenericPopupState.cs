/*
 * Popup state for a two-button dialog. UpdateInfo stores the green, red and close callbacks and
 * sends the display details to the view. Each button closes the popup with its own callback, and
 * ClosePopup adds the close callback onto it. Overlay dismissal closes the popup only when the
 * view reports it as dismissable.
 */
using System;
using UnityEngine;

public class GenericPopupState : PopupBaseState
{
    private Action greenButtonAction;
    private Action redButtonAction;
    private Action closeAction;
    public bool overlayDismisses = true;

    public GenericPopupState()
    {
    }

    public override void Enter(State oldState)
    {
        base.Enter(oldState);
        overlayDismisses = true;
    }

    public void GreenButton()
    {
        ClosePopup(greenButtonAction);
    }

    public void RedButton()
    {
        ClosePopup(redButtonAction);
    }

    public void CloseButton()
    {
        ClosePopup(closeAction);
    }

    public override void ClosePopup(Action callback, bool animate, bool synchronous)
    {
        // Comparing Method stops closeAction from running twice when CloseButton or DismissPopup
        // already passes it. For example, green callback G becomes G followed by closeAction.
        if (closeAction != null && (callback == null || callback.Method != closeAction.Method))
        {
            callback = (Action)Delegate.Combine(callback, closeAction);
        }

        base.ClosePopup(callback, animate, synchronous);
    }

    /// <summary>
    /// Must be called before any button is pressed, or the stored callbacks are still null.
    /// </summary>
    public void UpdateInfo(string nguiSpriteName, Sprite icon, string title, string bodytext, string greentext, string redtext, Action greenButtonAction, Action redButtonAction, Action closeAction, bool dismissable)
    {
        this.redButtonAction = redButtonAction;
        this.greenButtonAction = greenButtonAction;
        this.closeAction = closeAction;
        ((GenericPopupView)View).UpdateInfo(nguiSpriteName, icon, title, bodytext, greentext, redtext, dismissable);
    }

    protected override void DismissPopup()
    {
        if (((GenericPopupView)View).Dismissable)
        {
            ClosePopup(closeAction);
        }
    }
}

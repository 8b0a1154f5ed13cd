/*
 * Shows a countdown popup: entering resets the counter to waitSeconds, and Unity's InvokeRepeating
 * calls UpdateSeconds once a second to decrement and display it. Escape can close the popup only
 * once the count reaches zero, and leaving cancels any pending ticks.
 */
using System;
using IXBERO.Core;

[System.Obsolete]
public class AdInfoPopupState : PopupBaseState
{
    public int waitSeconds = 8;
    protected int _currentWait;
    
    public override void Init () {
        base.Init();
    }

    public override void Leave (State newState) {
        base.Leave (newState);
        CancelInvoke("UpdateSeconds");
    }

    public override void Enter (State oldState) {
        base.Enter (oldState);
      ((AdInfoPopupView)View).DidEnterState(); 
        _currentWait = waitSeconds;
        ((AdInfoPopupView)View).UpdateSeconds(_currentWait);
        this.InvokeRepeating("UpdateSeconds", 1F, 1F);
       
        
    }

    public override bool CanCloseWithEscape
    {
        get { return _currentWait <= 0; }
    }

    public void OnButtonClick()
    {
        ClosePopup();
    }

    protected void UpdateSeconds () { 
        _currentWait--;
       ((AdInfoPopupView)View).UpdateSeconds(_currentWait); 
        // The repeat stops at zero, so the count never goes below it.
        if(_currentWait <= 0) {
            CancelInvoke("UpdateSeconds");
        }
    }
}

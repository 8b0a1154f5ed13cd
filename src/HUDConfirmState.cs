/*
 * Confirmation HUD state. An OK, Cancel or Flip click runs any subscribed handler, and the state
 * machine returns to HUDState unless that handler returns false. Entering hides the flip button
 * and the hint. Leaving clears all three events, so subscribers from one visit do not fire on the
 * next.
 */
using UnityEngine;

public class HUDConfirmState : State
{
	public delegate bool ButtonClickHandler();
	public HUDConfirmState ()
	{
	}

	public override void Init()
	{
		base.Init();
	}

	public override void Enter(State oldState)
	{
		base.Enter(oldState);
		((HUDConfirmView)View).SetFlipButtonVisible(false);
		((HUDConfirmView)View).HideHint();
	}
	
	public override void Leave(State newState, bool closeView)
	{
		base.Leave (newState, closeView);
		CancelEvent = null;
		OKEvent = null;
		FlipEvent = null;
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();
	}

	public event ButtonClickHandler OKEvent;
	public event ButtonClickHandler CancelEvent;
	public event ButtonClickHandler FlipEvent;

	public void ShowFlipButton()
	{
		((HUDConfirmView)View).SetFlipButtonVisible(true);
	}

	public void OKClicked()
	{
		// With no subscriber, the click switches straight to HUDState. With several subscribers,
		// only the last handler's return value decides.
		bool ok = true;
		if (OKEvent != null)
			ok = OKEvent.Invoke();

		if (ok)
			_fsm.SwitchState<HUDState>();
	}

	public void CancelClicked()
	{
		bool ok = true;
		if (CancelEvent != null)
			ok = CancelEvent.Invoke();
		
		if (ok)
			_fsm.SwitchState<HUDState>();
	}

	public void FlipClicked()
	{
		bool ok = true;
		if (FlipEvent != null)
			ok = FlipEvent.Invoke();

		if (ok)
			_fsm.SwitchState<HUDState>();
	}

	public void SetHintText(string text)
	{
		((HUDConfirmView)View).SetHintText(text);
	}
}

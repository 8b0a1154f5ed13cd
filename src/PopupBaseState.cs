using System;
using System.Collections;
using IXBERO.Core;
using UnityEngine;

/// <summary>
/// A state shown as a popup over the island. A popup opened from another popup stacks on top of it:
/// the one below stays open and is entered again when the top one closes. PopupBaseView.PopupCount
/// counts the open popup views; PopupManager's overlay shows while any is open.
/// </summary>
public class PopupBaseState : State
{
	/// <summary>The state this popup was opened from and goes back to when it closes.</summary>
	private State _returnState;
	private bool _viewOpen;
	private bool _closing;
	private Action _pendingCallback;
	private Coroutine _closeRoutine;

	public virtual bool CanCloseWithEscape
	{
		get { return true; }
	}

	public override void Enter(State oldState)
	{
		// Coming back from a popup stacked on this one: the view is still open.
		if (_viewOpen)
		{
			Enter(oldState, false);
			return;
		}

		_returnState = oldState;
		Enter(oldState, true);
		_viewOpen = true;
		((PopupBaseView)View).AnimateIn();
		if (++PopupBaseView.PopupCount == 1 && SingletonMonobehaviour<PopupManager>.IsAvailable)
		{
			SingletonMonobehaviour<PopupManager>.Instance.ShowOverlay();
		}
	}

	public override void Leave(State newState)
	{
		// A popup stays open under another popup, unless it is closing.
		bool close = _closing || !(newState is PopupBaseState);
		Leave(newState, close);
		if (close && _viewOpen)
		{
			_viewOpen = false;
			_closing = false;
			if (--PopupBaseView.PopupCount == 0 && SingletonMonobehaviour<PopupManager>.IsAvailable)
			{
				SingletonMonobehaviour<PopupManager>.Instance.HideOverlay();
			}
		}
	}

	/// <summary>An open popup that goes with its scene no longer counts.</summary>
	private void OnDestroy()
	{
		if (_viewOpen)
		{
			PopupBaseView.PopupCount--;
		}
	}

	public void ClosePopup()
	{
		ClosePopup(null);
	}

	public void ClosePopup(Action callback)
	{
		ClosePopup(callback, true, false);
	}

	/// <summary>
	/// Animates the view out over its longest tween (at once when synchronous or not animated), goes
	/// back to the state this popup was opened from and then runs the callback. While an animated close
	/// is under way another close is ignored, or finishes the first at once when synchronous.
	/// </summary>
	public virtual void ClosePopup(Action callback, bool animate, bool synchronous)
	{
		if (_closeRoutine != null)
		{
			if (synchronous)
			{
				StopCoroutine(_closeRoutine);
				_closeRoutine = null;
				FinishClose();
			}
			return;
		}
		_pendingCallback = callback;

		PopupBaseView view = (PopupBaseView)View;
		if (animate)
		{
			view.AnimateOut();
		}
		if (!synchronous && animate && view.LongestTween > 0f)
		{
			_closeRoutine = StartCoroutine(CloseAfter(view.LongestTween));
			return;
		}
		FinishClose();
	}

	private IEnumerator CloseAfter(float seconds)
	{
		yield return new WaitForSecondsRealtime(seconds);
		_closeRoutine = null;
		FinishClose();
	}

	private void FinishClose()
	{
		Action callback = _pendingCallback;
		_pendingCallback = null;
		_closing = true;
		State back = _returnState != null ? _returnState : _fsm.GetState<HUDState>();
		_returnState = null;
		if (_fsm.CurrentState == this)
		{
			_fsm.SwitchState(back);
		}
		else
		{
			// Another popup opened over this one while it was closing: that one goes back in its place.
			foreach (PopupBaseState above in _fsm.GetComponentsInChildren<PopupBaseState>(true))
			{
				if (above._returnState == this)
				{
					above._returnState = back;
				}
			}
			Leave(null);
		}
		_closing = false;
		if (callback != null)
		{
			callback();
		}
	}

	/// <summary>The back key; popups that must not simply close override this.</summary>
	protected virtual void DismissPopup()
	{
		ClosePopup();
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();
		if (Input.GetKeyDown(KeyCode.Escape) && CanCloseWithEscape && _closeRoutine == null)
		{
			DismissPopup();
		}
	}
}

using UnityEngine;

/// <summary>
/// Holds the screen states under it. Start initializes each of them and enters the first (the HUD);
/// from then on exactly one state is current.
/// </summary>
public class FiniteStateMachine : MonoBehaviour
{
	public delegate void InitializedHandler();

	/// <summary>
	/// Raised once the states are initialized. Handlers added later are kept and run the next time
	/// it is raised, so the event is cleared after raising.
	/// </summary>
	public event InitializedHandler InitializedEvent;

	public State CurrentState { get; private set; }

	public bool IsInitialized { get; private set; }

	private void Start()
	{
		State[] states = GetComponentsInChildren<State>(true);
		foreach (State state in states)
		{
			state.fsm = this;
			state.Init();
		}
		IsInitialized = true;
		if (states.Length > 0)
		{
			SwitchState(states[0]);
		}

		InitializedHandler handler = InitializedEvent;
		InitializedEvent = null;
		if (handler != null)
		{
			handler();
		}
	}

	public T GetState<T>() where T : State
	{
		T[] states = GetComponentsInChildren<T>(true);
		return states.Length > 0 ? states[0] : null;
	}

	public T SwitchState<T>() where T : State
	{
		T state = GetState<T>();
		SwitchState(state);
		return state;
	}

	/// <summary>
	/// Leaves the current state and enters the given one; switching to the current state does nothing.
	/// </summary>
	public void SwitchState(State state)
	{
		if (state == null || state == CurrentState)
		{
			return;
		}
		State oldState = CurrentState;
		CurrentState = state;
		if (oldState != null)
		{
			oldState.Leave(state);
		}
		state.Enter(oldState);
	}
}

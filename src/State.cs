/*
 * Base state for a FiniteStateMachine: Enter and Leave set a flag and optionally open or close the
 * assigned View, and OnUpdate runs each frame only while entered.
 */
using UnityEngine;

public class State : MonoBehaviour
{
	public GUIView View;
	protected bool _isInState;

	protected FiniteStateMachine _fsm;
	public FiniteStateMachine fsm
	{
		get { return _fsm; }
		set { _fsm = value; }
	}

	public virtual void  Init()
	{
		View.Init();
	}

    public virtual void Enter(State oldState, bool openView) {
        _isInState = true;
        if (openView)
        {
            View.Open(oldState);
        }
    }

    public virtual void Enter(State oldState)
    {
        Enter(oldState, true);
    }

	public virtual void Leave(State newState, bool closeView)
	{
        _isInState = false;
        if (closeView)
        {
            View.Close(newState);
        }
	}

    public virtual void Leave(State newState)
    {
        Leave(newState, true);
    }

	/// <summary>
	/// Subclasses override OnUpdate rather than Update, so their per-frame work stops after Leave.
	/// </summary>
	void Update() {
		if (_isInState)
		{
			OnUpdate();
		}
	}

    protected virtual void OnUpdate()
    {
    }
}

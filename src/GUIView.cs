/*
 * Base view that a State opens and closes by toggling its GameObject and recording whether it is
 * open; the State-taking overloads just forward.
 */
using UnityEngine;

public class GUIView :  MonoBehaviour {

    public State State;
    protected GameObject _localGO;
    private bool _isOpen;

    public virtual void Init()
    {
		// Init must run before Open or Close, which use _localGO; the view ends closed.
		_localGO = gameObject;
		_localGO.SetActive(true);
		Close();
    }

    public virtual void Open()
    {
        NGUITools.SetActive(_localGO, true);
        _isOpen = true;
    }

    public virtual void Open(State oldState)
    {
        Open();
    }

    public virtual void Close()
    {
        NGUITools.SetActive(_localGO, false);
        _isOpen = false;
    }

    public virtual void Close(State newState)
    {
        Close();
    }

    protected bool IsOpen
    {
        get { return _isOpen; }
    }
}

/// <summary>
/// As a struct, every assignment copies the state, while the callback reference stays shared.
/// </summary>
public struct PopupRequest
{
    public State requestedState;

    public PopupManager.PopupOpened callback;

    /// <summary>
    /// the structure for popup requsts
    /// </summary>
    /// <param name="requestedState">popup state</param>
    /// <param name="callback">the callback for the requested popup</param>
    public PopupRequest(State requestedState, PopupManager.PopupOpened callback)
    {
        this.requestedState = requestedState;
        this.callback = callback;
    }
}

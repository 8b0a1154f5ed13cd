/// <summary>
/// Editor social binding that only logs the code it receives.
/// </summary>
public class SocialEditorBindings : ISocialBindings
{
    public void SomethingCompletelyDifferent(string code)
    {
        UnityEngine.Debug.Log("SomethingCompletelyDifferent: " + code);
    }
}

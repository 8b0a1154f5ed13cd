/// <summary>
/// Android social binding whose only call logs a not-implemented error.
/// </summary>
public class SocialAndroidBindings : ISocialBindings
{
    public void SomethingCompletelyDifferent(string code)
    {
        UnityEngine.Debug.LogError("Not implemented");
    }
}

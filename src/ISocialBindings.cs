/// <summary>
/// A platform's social plug-in calls (SocialAndroidBindings, SocialEditorBindings).
/// </summary>
public interface ISocialBindings
{
}

namespace LanvoRix
{
	/// <summary>
	/// Hands the game's calls to the device's native side.
	/// </summary>
	public class MultiplatformManager : Singleton<MultiplatformManager>
	{
		public NativeBindings NativeBindings { get; private set; }

		public MultiplatformManager()
		{
			NativeBindings = new NativeBindings();
		}
	}
}

/// <summary>
/// The island's default state: the HUD over the island, with no popup open.
/// </summary>
public class HUDState : State
{
}

/// <summary>
/// The game's enumerations.
/// </summary>
public class CIGEnums
{
    public enum CurrenciesSpentReason
    {
        Speedup
    }
}

/// <summary>
/// The game's enumerations.
/// </summary>
public class CIGEnums
{
    /// <summary>
    /// The reason handed to SpendCurrencies, which passes it on to the "you need more" popup when
    /// the balance falls short.
    /// </summary>
    public enum CurrenciesSpentReason
    {
        Speedup,
        Exchange,
        Expansion,
        /// <summary>
        /// CityIsland.StartBuilding pays a new building's PurchasePrice with this reason.
        /// </summary>
        Building
    }

    public enum PlingType
    {
        XP,
        /// <summary>
        /// Shown with the "+amount" text when a vehicle's mission balloon is tapped.
        /// </summary>
        Cash
    }

    /// <summary>
    /// The kind of balloon each mission shows, as Mission.MissionType.
    /// </summary>
    public enum SpeechBaloonType
    {
        Cash
    }

    public enum ShopType
    {
        residential,
        commercial,
        decorations,
        cash,
        gold,
        custom_list
    }

    public enum StoreProductCategory
    {
        Unknown,
        Shop,
        ShopSale,
        Packs
    }

    public enum ELanguage
    {
        English
    }

    /// <summary>The keys of CIGAchievementManager.AchievementsByKey.</summary>
    public enum AchievementType
    {
        Expansions
    }
}

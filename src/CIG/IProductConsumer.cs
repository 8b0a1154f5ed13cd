namespace CIG
{
/// <summary>
/// Gives the player what a bought product holds (IAPShopProductConsumer).
/// </summary>
public interface IProductConsumer
{
}

}

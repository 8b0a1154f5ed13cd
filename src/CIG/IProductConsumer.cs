namespace CIG
{
/// <summary>
/// Gives the player what a bought product holds; false when it could not.
/// </summary>
public interface IProductConsumer
{
    bool ConsumeProduct(VCISStoreProduct product);
}

}

/// <summary>
/// Tabs of the spin and gold shop. The name is sent to analytics.
/// </summary>
public enum ShopType
{
    Spin,
    Gold,
    Egg
}

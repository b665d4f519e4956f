/// <summary>
/// Ad networks. Appodeal is 0, so an unset OfferButtonFrame.Type means Appodeal, which the
/// offer wall shows as no network. The offer wall lists the others in this order.
/// </summary>
public enum AdsManagerType
{
    Appodeal = 0,
    Fyber = 1,
    TapJoy = 2,
    IronSource = 3,
    NativeX = 4,
    LeadBolt = 5,
    SuperRewards = 6
}

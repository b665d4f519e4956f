/// <summary>
/// Currencies reported to analytics. FormManager reads the server's wallet lists for 1 to 4 under
/// the lower-case name and takes item names from the enum "EventGameAnalytics" plus the name.
/// </summary>
public enum AnalyticsCurrencyType
{
    none = 0,
    Gold = 1,
    Silver = 2,
    AdsClick = 3
}

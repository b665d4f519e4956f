/// <summary>
/// How a currency was gained. AnalyticsManager casts it to DevToDev.AccrualType, so the values
/// must match that enum's.
/// </summary>
public enum CurrencyAccuralType
{
    Earned = 0,
    Purchase = 1,
    Bonus = 2
}

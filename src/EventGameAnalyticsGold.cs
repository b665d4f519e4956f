/// <summary>
/// Wallet transaction codes for gold (the server's "type"). Codes from CAState up to
/// EventGameAnalyticsSilver.DragonKeak are withdrawals; 28 to 50 are the codes that
/// AnalyticsManager.GetCurrencyParmsForTransaction has no source for. The compensation codes are
/// deposits counted as bonus.
/// </summary>
public enum EventGameAnalyticsGold
{
    CAState = 28,
    CompensationBonus = 56,
    CompensationBonus_Friends = 57
}

/// <summary>
/// Wallet transaction codes for silver (the server's "type"). DragonKeak is the first code after
/// the withdrawal range.
/// </summary>
public enum EventGameAnalyticsSilver
{
    DragonKeak = 51
}

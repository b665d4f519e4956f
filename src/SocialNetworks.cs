/// <summary>
/// The social network the build is made for (AppConfig.NetworkType). Some prices and
/// percentages show only on Mixi and Mobage.
/// </summary>
public enum SocialNetworks
{
    Facebook = 0,
    Mixi = 1,
    Mobage = 2
}

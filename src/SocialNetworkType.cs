/// <summary>
/// The network a social login event comes from (SocialEventArgs.Type).
/// </summary>
public enum SocialNetworkType
{
    Facebook
}

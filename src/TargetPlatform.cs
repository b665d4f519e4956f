/// <summary>
/// The platform the app is built for (AppConfig.Platform).
/// </summary>
internal enum TargetPlatform
{
    Android,
    IOS,
    Web
}

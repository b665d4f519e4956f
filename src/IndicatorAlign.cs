/// <summary>
/// Where the loading indicator is placed.
/// </summary>
public enum IndicatorAlign
{
    None
}

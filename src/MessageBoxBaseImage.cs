/// <summary>
/// Background of the message box.
/// </summary>
public enum MessageBoxBaseImage
{
    Base,
    Blue
}

using System.Globalization;

/// <summary>
/// Turns the settings' language code (a Windows locale id such as 1033) into its ISO 639-1 name.
/// </summary>
internal static class SystemLanguageUtils
{
    public static string LocalCodeIDToISO(int code)
    {
        try
        {
            return new CultureInfo(code).TwoLetterISOLanguageName;
        }
        catch (CultureNotFoundException)
        {
            return "en";
        }
        catch (System.ArgumentOutOfRangeException)
        {
            return "en";
        }
    }
}

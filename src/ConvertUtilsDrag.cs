/*
 * Parses delimited strings into integer dictionaries, lists and arrays, and joins integer
 * sequences back into comma-separated text. It also converts between DateTime and Unix-epoch
 * seconds. GetEpochTimeSec keeps the latest UTC reading in a static field so its result does not
 * go backwards across calls. GetFormattedTimeSinceDate builds on it to show elapsed time as one
 * coarse unit, using day, hour and minute suffixes from LocalizationManager.
 */
using System.Collections.Generic;
using System;

public static class ConvertUtilsDrag
{
    /// <summary>
    /// Space, comma and semicolon separators, shared by ConvertToList, ConvertToArray and
    /// ConvertToListStr.
    /// </summary>
    private static readonly char[] caSplitChars = new char[] { ' ', ',', ';' };
    /// <summary>
    /// Character comma.
    /// </summary>
    public static char comma_char = ',';
    /// <summary>
    /// Character colon.
    /// </summary>
    public static char colon_char = ':';

    /// <summary>
    /// The jan1970.
    /// </summary>
    private static DateTime jan1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    /// <summary>
    /// Largest UtcNow seen by GetEpochTimeSec(). It starts at MinValue so that the first call
    /// always stores its reading.
    /// </summary>
    private static DateTime cachedUtcNow = DateTime.MinValue;

    public static Dictionary<int, int> ConvertToDictionary(string table)
    {
        return ConvertToDictionary(table, colon_char);
    }

    public static Dictionary<int, int> ConvertToDictionary(string table, char splitchar)
    {
        Dictionary<int, int> dictionary = new Dictionary<int, int>();
        // Newlines and all spaces are removed first, so "1 : 5;\n2:7" parses the same as
        // "1:5;2:7". Entries split on ';' and key from value on splitchar. Pieces with fewer than
        // two parts, such as the empty piece after a trailing ';', are skipped.
        table = table.Replace("\n", string.Empty).Replace("\r", string.Empty).Replace(" ", string.Empty);
        string[] pairs = table.Split(';');
        foreach (string pair in pairs)
        {
            string[] parts = pair.Split(splitchar);
            if (parts.Length < 2)
            {
                continue;
            }
            // int.Parse throws on non-numeric text and Add throws on a repeated key, so one bad
            // entry aborts the whole conversion. Parts after the second are ignored.
            int key = int.Parse(parts[0]);
            int value = int.Parse(parts[1]);
            dictionary.Add(key, value);
        }
        return dictionary;
    }

    /// <summary>
    /// Convert string to list.
    /// </summary>
    /// <param name="values">Values.</param>
    public static List<int> ConvertToList(string values)
    {
        if (string.IsNullOrEmpty(values))
        {
            return new List<int>();
        }

        // Without RemoveEmptyEntries, "1, 2" yields an empty piece between ',' and ' '. TryParse
        // rejects that piece and any non-numeric token, so they are dropped and the list can be
        // shorter than the token count.
        string[] svalues = values.Split(caSplitChars);
        List<int> lvalues = new List<int>(svalues.Length);
        int val;
        for (int index = 0; index < svalues.Length; index++)
        {
            if (int.TryParse(svalues[index], out val))
            {
                lvalues.Add(val);
            }
        }

        return lvalues;
    }

    public static int[] ConvertToArray(string values)
    {
        if (string.IsNullOrEmpty(values))
        {
            return new int[0];
        }

        // Unlike ConvertToList, the array length equals the token count. A token that fails
        // TryParse leaves 0 in its slot: "1,x,3" gives [1,0,3].
        string[] svalues = values.Split(caSplitChars, StringSplitOptions.RemoveEmptyEntries);
        int[] lvalues = new int[svalues.Length];
        int val;
        for (int index = 0; index < svalues.Length; index++)
        {
            if (int.TryParse(svalues[index], out val))
            {
                lvalues[index] = val;
            }
        }

        return lvalues;
    }

    public static List<string> ConvertToListStr(string values)
    {
        if (string.IsNullOrEmpty(values))
        {
            return new List<string>();
        }

        // Only empty pieces from adjacent separators are skipped. Other tokens are kept as they
        // are, non-numeric ones included.
        string[] svalues = values.Split(caSplitChars);
        List<string> lvalues = new List<string>(svalues.Length);
        for (int index = 0; index < svalues.Length; index++)
        {
            if (!string.IsNullOrEmpty(svalues[index]))
            {
                lvalues.Add(svalues[index]);
            }
        }

        return lvalues;
    }

    public static string ConvertToString(List<int> v)
    {
        if (v == null || v.Count == 0)
        {
            return string.Empty;
        }
        // Joins with ',' and no spaces, so [1,2,3] becomes "1,2,3", which ConvertToList reads
        // back. Null or empty input gives "".
        string str = v[0].ToString();
        for (int i = 1; i < v.Count; i++)
        {
            str += ',' + v[i].ToString();
        }

        return str;
    }

    public static string ConvertToString(int[] v)
    {
        if (v == null || v.Length == 0)
        {
            return string.Empty;
        }
        string str = v[0].ToString();
        for (int i = 1; i < v.Length; i++)
        {
            str += ',' + v[i].ToString();
        }

        return str;
    }

    /// <summary>
    /// Returns epoch time (in seconds) for current UTC time
    /// </summary>
    public static long GetEpochTimeSec()
    {
        DateTime now = DateTime.UtcNow;
        // If UtcNow is earlier than the cached value because the clock moved back, the cached
        // value is reused, so results never decrease.
        if (cachedUtcNow > now)
        {
            now = cachedUtcNow;
        }
        else
        {
            cachedUtcNow = now;
        }

        // Truncate drops fractional seconds: 10.9 s after the epoch gives 10.
        return (long)Math.Truncate(now.Subtract(jan1970).TotalSeconds);
    }

    /// <summary>
    /// Returns epoch time (in seconds) for current time
    /// </summary>
    public static long GetTimeSec()
    {
        // Uses local time and no cache, so the result differs from GetEpochTimeSec() by the local
        // UTC offset. DateTime.Subtract ignores Kind.
        return (long)Math.Truncate(DateTime.Now.Subtract(jan1970).TotalSeconds);
    }

    /// <summary>
    /// Converts DateTime to epoch time
    /// </summary>
    /// <param name="dt">Date to convert</param>
    /// <returns>time in seconds</returns>
    public static long GetEpochTimeSec(DateTime dt)
    {
        // Subtract ignores Kind, so dt is treated as UTC. A local-time dt gives a result shifted
        // by the UTC offset.
        return (long)Math.Truncate(dt.Subtract(jan1970).TotalSeconds);
    }

    public static DateTime GetEpochDate(long seconds)
    {
        // Inverse of GetEpochTimeSec(dt). The result keeps jan1970's Utc kind.
        return jan1970.AddSeconds(seconds);
    }

    public static string GetFormattedTimeSinceDate(long time)
    {
        long seconds = (ConvertUtilsDrag.GetEpochTimeSec() - time);
        string day = LocalizationManager.Instance.Translate("day");
        string hour = LocalizationManager.Instance.Translate("hour");
        string min = LocalizationManager.Instance.Translate("minute");

        // A time in the future gives negative elapsed seconds, which are clamped to 0 and yield
        // "0s".
        if (seconds < 0)
        {
            seconds = 0;
        }
        // Uses fixed 365-day years and 30-day months with floor division, and returns the first
        // nonzero unit from largest to smallest. Example: 90000 s gives 0 years and 0 months, then
        // 1 day, so the result is "1" plus the day text. Each unit returns the same text whether
        // its count is 1 or more.
        long years = seconds / 31536000;
        if (years > 0)
        {
            if (years > 1)
            {
                return years + "y";
            }

            return years + "y";
        }

        long month = seconds / 2592000;
        if (month > 0)
        {
            if (month > 1)
            {
                return month + "mo";
            }

            return month + "mo";
        }

        long day2 = seconds / 86400;
        if (day2 > 0)
        {
            if (day2 > 1)
            {
                return day2 + day;
            }

            return day2 + day;
        }

        long hour2 = seconds / 3600;
        if (hour2 > 0)
        {
            if (hour2 > 1)
            {
                return hour2 + hour;
            }

            return hour2 + hour;
        }

        long minute = seconds / 60;
        if (minute > 0)
        {
            if (minute > 1)
            {
                return minute + min;
            }

            return minute + min;
        }

        // Under a minute, the raw seconds get an "s" suffix: 45 gives "45s".
        return seconds.ToString() + "s";
    }
}

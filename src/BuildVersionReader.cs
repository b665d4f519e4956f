/*
 * Reads the build version string and compares dotted version strings by their numeric fields. Read
 * takes the trimmed text of a text resource whose path comes from the PathBuilder, and falls back
 * to Application.version when that resource is missing. easyVersionCompare compares the first two
 * numeric fields. strongVersionCompare calls it and compares the third field only on a tie. Both
 * return 0 for null or empty input and swallow parse and index errors, so malformed versions
 * compare as equal.
 */
using UnityEngine;

class BuildVersionReader
{
    private PathBuilder _pathBuilder;
    public BuildVersionReader(PathBuilder pathBuilder)
    {
        _pathBuilder = pathBuilder;
    }

    public string Read()
    {
        // The "as" cast yields null when the resource is missing or is not a TextAsset, which
        // selects the Application.version fallback.
        TextAsset textAsset = Resources.Load(_pathBuilder.GetBuildVersionPath()) as TextAsset;
        string buildVer = string.Empty;
        if (textAsset != null)
        {
            // Trim drops surrounding whitespace and the trailing newline that text files often end
            // with.
            buildVer = textAsset.text.Trim();
        }
        else
        {
            buildVer = Application.version;
        }

        return buildVer;
    }

    public static int strongVersionCompare(string ver1, string ver2)
    {
        if (string.IsNullOrEmpty(ver1) || string.IsNullOrEmpty(ver2))
        {
            return 0;
        }

        int res = easyVersionCompare(ver1, ver2);
        if (res == 0)
        {
            try
            {
                string[] s1Parts = ver1.Split('.');
                string[] s2Parts = ver2.Split('.');
                int p1 = int.Parse(s1Parts[2]);
                int p2 = int.Parse(s2Parts[2]);

                if (p1 == p2)
                {
                    return 0;
                }

                // Example: "1.2.10" against "1.2.9" ties on major and minor, then 10 > 9 gives 1.
                return p1 > p2 ? 1 : -1;
            }
            catch
            {
            }
        }

        return res;
    }

    public static int easyVersionCompare(string ver1, string ver2)
    {
        if (string.IsNullOrEmpty(ver1) || string.IsNullOrEmpty(ver2))
        {
            return 0;
        }

        try
        {
            string[] s1Parts = ver1.Split('.');
            string[] s2Parts = ver2.Split('.');

            // Example: "2.0" against "1.9" returns 1 from the major field alone, without parsing
            // the minor field.
            int v1 = int.Parse(s1Parts[0]);
            int v2 = int.Parse(s2Parts[0]);

            if (v1 == v2)
            {
                int m1 = int.Parse(s1Parts[1]);
                int m2 = int.Parse(s2Parts[1]);
                if (m1 == m2)
                {
                    return 0;
                }

                return m1 > m2 ? 1 : -1;
            }
            else
            {
                return v1 > v2 ? 1 : -1;
            }
        }
        catch
        {
        }

        return 0;
    }
}

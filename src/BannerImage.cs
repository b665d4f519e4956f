/*
 * Reads a banner's name, comma-separated language and social-network codes, and priority from a
 * Hashtable, keeping empty strings and -1 when data is null. GetName joins the name with the
 * matched language code and, if one matched, the social code, using underscores.
 */
using System;
using UnityEngine;
using System.Collections;

class BannerImage
{
    private string name = string.Empty;
    private string languages = string.Empty;
    private string socials = string.Empty;
    private int priority = -1;

    public BannerImage(Hashtable data)
    {
        if (data != null)
        {
            name = data.TryGet("name", string.Empty);
            languages = data.TryGet("languages", string.Empty);
            socials = data.TryGet("socials", string.Empty);
            priority = data.TryGet("priority", -1);
        }
    }

    public string Name { get { return name; } }
    public string Languages { get { return languages; } }
    public string Socials { get { return socials; } }
    public int Priority
    {
        get { return priority; }
        set { priority = value; }
    }

    /// <summary>
    /// Example: name "promo", languages "1049, 1033", socials "1,2". GetName(1049, 2) gives
    /// "promo_1049_2" and GetName(1031, 5) gives "promo_1033". Entries are trimmed before
    /// comparison. With empty languages, lang stays empty, so only the bare name comes back even
    /// when a social code matches.
    /// </summary>
    public string GetName(int currentLanguage, int socialNetwork)
    {
        string lang = string.Empty;
        string social = string.Empty;

        if (!string.IsNullOrEmpty(languages))
        {
            string[] arr = languages.Split(',');

            lang = "1033";

            for (int i = 0; i < arr.Length; i++)
            {
                if (arr[i].Trim() == currentLanguage.ToString())
                {
                    lang = arr[i].Trim();
                    break;
                }
            }
        }

        if (!string.IsNullOrEmpty(socials))
        {
            string[] arr = socials.Split(',');

            for (int i = 0; i < arr.Length; i++)
            {
                if (arr[i].Trim() == socialNetwork.ToString())
                {
                    social = arr[i].Trim();
                    break;
                }
            }
        }

        if (!string.IsNullOrEmpty(lang))
        {
            if (!string.IsNullOrEmpty(social))
                return string.Format("{0}_{1}_{2}", name, lang, social);
            else
                return string.Format("{0}_{1}", name, lang);
        }

        return name;
    }
};

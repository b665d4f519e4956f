using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;

/// <summary>
/// Translates the interface's text keys into the current language. A language set is the file
/// lng/&lt;code&gt;.xml: one &lt;text id="..."&gt; element per text, where id is the key's number
/// from LocalizationKeysDictionary, or the key itself for a key that has no number there. A key
/// with no text in the set translates to itself.
/// </summary>
internal class LocalizationManager : IGameManager
{
    /// <summary>
    /// English, loaded for a code that is not in the settings' list or whose set is not there.
    /// </summary>
    public const int DEFAULT_LANGUAGE = 1033;

    public static LocalizationManager Instance;

    /// <summary>
    /// The culture name of the language shown, such as "en-US".
    /// </summary>
    public string currentLanguageCode = string.Empty;

    private IResourceManager resourceManager;
    private IPathBuilder pathBuilder;
    private AppConfig config;
    private int languageCode;
    private Dictionary<string, string> texts = new Dictionary<string, string>();

    public LocalizationManager(IResourceManager resourceManager, IPathBuilder pathBuilder, AppConfig config, ILogger logger)
        : base(logger)
    {
        this.resourceManager = resourceManager;
        this.pathBuilder = pathBuilder;
        this.config = config;
        Instance = this;
    }

    /// <summary>
    /// True once a language set is loaded; false again while another one loads.
    /// </summary>
    public bool Ready { get; private set; }

    /// <summary>
    /// Loads the set for a language code of the settings' list (such as 1033); any other code,
    /// such as the -1 of settings never saved, loads English.
    /// </summary>
    public void InitSystemLanguage(int code)
    {
        if (Array.IndexOf(config.Settings.cods, code) < 0)
            code = DEFAULT_LANGUAGE;

        languageCode = code;
        currentLanguageCode = new CultureInfo(code).Name;
        Ready = false;

        IResource res = resourceManager.GetStreamXml(pathBuilder.GetLocalizationSetUrl(code));
        res.OnReady += OnLanguageSetReady;
        res.OnError += OnLanguageSetError;
        res.Load();
    }

    private void OnLanguageSetReady(object sender, EventArgs e)
    {
        IResource res = sender as IResource;
        res.OnReady -= OnLanguageSetReady;
        res.OnError -= OnLanguageSetError;

        // A set that is not there reads as no bytes.
        if (res.Bytes == null || res.Bytes.Length == 0)
        {
            OnLanguageSetError(sender, e);
            return;
        }

        texts.Clear();
        foreach (XmlNode node in res.Xml.DocumentElement.ChildNodes)
        {
            XmlElement text = node as XmlElement;
            if (text != null)
                texts[text.GetAttribute("id")] = text.InnerText;
        }

        Ready = true;
    }

    private void OnLanguageSetError(object sender, EventArgs e)
    {
        IResource res = sender as IResource;
        res.OnReady -= OnLanguageSetReady;
        res.OnError -= OnLanguageSetError;

        if (Logger != null)
            Logger.Send("Can't load language set " + languageCode, ErrorLevel.warning);

        if (languageCode != DEFAULT_LANGUAGE)
            InitSystemLanguage(DEFAULT_LANGUAGE);
    }

    public string Translate(string key)
    {
        uint id;
        string textId = LocalizationKeysDictionary.Localization.TryGetValue(key, out id) ? id.ToString() : key;

        string text;
        if (texts.TryGetValue(textId, out text))
            return text;

        return key;
    }

    /// <summary>
    /// Translates each key written as !_key_! inside the text; the rest stays as it is.
    /// </summary>
    public string FormattedTranslate(string text)
    {
        return Regex.Replace(text, "!_(.+?)_!", m => Translate(m.Groups[1].Value));
    }

    /// <summary>
    /// The name of the social network the app is built for.
    /// </summary>
    public string GetSocialNetwork()
    {
        return Translate("social_name_" + (int)config.NetworkType);
    }

    public string GetSocialNetworkShort()
    {
        return Translate("social_name_short_" + (int)config.NetworkType);
    }
}

/*
 * Loads the game's FX config, localization and asset bundles through a ResourceManager and
 * PathBuilder built on a fresh AppConfig, then pumps EngineLoop until each asynchronous load
 * reports in. xUnit builds a new instance per test, so no test shares these objects with another.
 */
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;

public class ResourceLoadingTests
{
    private readonly AppConfig config = new AppConfig();
    private readonly ResourceManager resourceManager;
    private readonly PathBuilder pathBuilder;

    public ResourceLoadingTests()
    {
        resourceManager = new ResourceManager(config, null);
        pathBuilder = new PathBuilder(false, false, config);
    }

    [Fact]
    public void ReadsTheFxConfigAsFxManagerDoes()
    {
        XmlDocument xml = null;
        IResource loader = resourceManager.GetStreamXml(pathBuilder.GetFxXml());
        loader.OnReady += (sender, e) => xml = ((IResource)sender).Xml;
        loader.Load();

        Assert.True(EngineLoop.RunUntil(() => xml != null, 2f));
        // First throws if no child is named get_medal, and the -1 default makes a missing lifeTime
        // fail the 2f check.
        INameValueCollection medal = new XmlNodeCollection(xml["FxSettings"]).GetChilds()
            .First(item => item.GetString("name", string.Empty) == "get_medal");
        Assert.Equal(2f, medal.GetFloat("lifeTime", -1));
    }

    [Fact]
    public void TranslatesKeysAndGivesBackAKeyItHasNoTextFor()
    {
        var localization = new LocalizationManager(resourceManager, pathBuilder, config, null);
        // 1049 is a listed language whose set is not shipped: English is loaded instead.
        localization.InitSystemLanguage(1049);

        Assert.True(EngineLoop.RunUntil(() => localization.Ready, 2f));
        Assert.Equal("en-US", localization.currentLanguageCode);
        Assert.Equal("OK", localization.Translate("ok"));
        Assert.Equal("The server is overloaded, come back later", localization.Translate("max_lobby_online"));
        Assert.Equal("Connect to Facebook", string.Format(localization.Translate("settings_connect"), localization.GetSocialNetwork()));
        // Keys without text come back as they are, not as null or empty.
        Assert.Equal("no_such_key", localization.Translate("no_such_key"));
        Assert.Equal("news_message_9", localization.Translate("news_message_9"));
    }

    [Fact]
    public void AMissingBundleOrSceneEndsInOnError()
    {
        bool ready = false, bundleFailed = false, sceneFailed = false;
        IResource bundle = resourceManager.GetAssetBundle(pathBuilder.GetFxPath("effects"));
        bundle.OnReady += (sender, e) => ready = true;
        bundle.OnError += (sender, e) => bundleFailed = true;
        bundle.Load();
        // The cast gives access to the Load overload that takes separate success and failure
        // callbacks.
        var scene = (SceneAssetBundleResource)resourceManager.GetSceneAssetBundle(pathBuilder.GetScenePath("lobby"), "lobby");
        scene.Load(() => ready = true, () => sceneFailed = true);

        // Both failures must arrive within two seconds; ready stays false only if neither the
        // bundle's OnReady nor the scene's success callback ran.
        Assert.True(EngineLoop.RunUntil(() => bundleFailed && sceneFailed, 2f));
        Assert.False(ready);
    }
}

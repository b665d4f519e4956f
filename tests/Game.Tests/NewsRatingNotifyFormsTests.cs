using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Events;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// NewsForm, RatingForm and NotifyForm on a small lobby built here: the form's prefab object and the
/// row templates under FrameRoot. FormManager registers its forms and row templates only in
/// Initialize, which runs once the lobby's bundle is loaded; the stand-in has no bundles, so the
/// test calls Initialize itself with this root, and FormManager's factory makes the forms and gives
/// each the object named by its PrefabName. Server answers come from a file that WWW reads.
/// </summary>
public class NewsRatingNotifyFormsTests : IDisposable
{
    /// <summary>
    /// FormManager.Instance is left empty for the tests that follow.
    /// </summary>
    public void Dispose()
    {
        FormManager.Set(null);
    }

    private static string ReplyFile(string name, string json)
    {
        var path = Path.Combine(Path.GetTempPath(), "NewsRatingNotifyFormsTests." + name + ".json");
        File.WriteAllText(path, json);
        return path;
    }

    /// <summary>
    /// The managers the forms call, a transport whose server is the given file, and the lobby root
    /// handed to FormManager.Initialize.
    /// </summary>
    private static FormManager Lobby(Action<Transform, Transform> build, AppConfig config, out Transport transport)
    {
        TestSetup.Reset();
        ILogger.Instance = new UnityLogger();
        var localization = new LocalizationManager(null, null, config, null);
        var connection = new GameObject("ClientTransportManager").AddComponent<ClientTransportManager>();
        connection.CreateComponentTransport();
        ClientTransportManager.Set(connection);
        transport = connection.Transport;

        var forms = new FormManager(null, null, null, config, null, localization, null, null, null, new SoundManager(), null, null);
        FormManager.Set(forms);
        forms.Start();

        new GameObject("Canvas", typeof(RectTransform));
        var root = new GameObject("GuiLobby", typeof(RectTransform));
        build(root.transform, GameSession.Node("FrameRoot", root.transform).transform);

        Type sceneType = typeof(FormManager).GetNestedType("SceneDesc", BindingFlags.NonPublic);
        object scene = Activator.CreateInstance(sceneType, true);
        sceneType.GetProperty("Type").SetValue(scene, GuiSceneType.Lobby);
        typeof(FormManager).GetMethod("Initialize", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(forms, new object[] { null, root, scene });
        return forms;
    }

    private static string Text(Transform row, string name)
    {
        return row.GetComponent<GuiControl>().FindComponent<TextMeshProUGUI>(name).text;
    }

    [Fact]
    public void NewsFormListsTheNewsReceivedWithBattleInvitesFirstThenTheNewest()
    {
        Transform list = null;
        var forms = Lobby((root, frames) =>
        {
            list = GameSession.NewsForm(root, frames);
        }, new AppConfig(), out Transport transport);

        GuiForm news = forms.Get(FormType.NewsForm);
        // What SceneFormsUpdate does once HideSceneForms(FormType.NewsForm) has hidden the panels.
        news.Show();
        // The file answers every command the transport sends, from the login that Init sends on.
        transport.Init(ILogger.Instance, new PlayerLoginData { ServerUrl = ReplyFile("news",
            "[{\"newsinfo\":[" +
            "{\"lastevent\":8,\"eventtime\":100,\"profile\":{\"playername\":\"Ann\"}}," +
            "{\"lastevent\":16,\"eventtime\":50,\"profile\":{\"playername\":\"Bob\"}}," +
            "{\"lastevent\":5,\"eventtime\":200,\"count\":300,\"profile\":{\"playername\":\"Cid\"}}]}]"), LobbyTicket = "t" }, string.Empty);

        Assert.True(EngineLoop.RunUntil(() => GameSession.ActiveRows(list).Length == 3, 2));
        Assert.Equal(new[] { "Bob", "Cid", "Ann" }, GameSession.ActiveRows(list).Select(r => Text(r, "NameText_tmpro")));
        // Only the battle invite offers help.
        Assert.True(GameSession.ActiveRows(list)[0].Find("HelpButton").gameObject.activeSelf);
        Assert.False(GameSession.ActiveRows(list)[2].Find("HelpButton").gameObject.activeSelf);
        news.Dispose();
    }

    [Fact]
    public void RatingFormShowsRatingManagersRatingsBestFirst()
    {
        var config = new AppConfig();
        config.RatingServerUrl = ReplyFile("rating",
            "[{\"ratinglist\":{\"ratings\":[" +
            "{\"playerName\":\"Ann\",\"points\":30,\"loginName\":\"ann\"}," +
            "{\"playerName\":\"Bob\",\"points\":50,\"loginName\":\"bob\"}]}}]");
        Transform list = null;
        var forms = Lobby((root, frames) =>
        {
            list = GameSession.RatingForm("RatingForm", root, frames);
        }, config, out _);
        var ratings = new GameObject("RatingManager").AddComponent<RatingManager>();
        RatingManager.SetConfig(config);
        GuiForm rating = forms.Get(FormType.RatingForm);
        rating.Show();
        EngineLoop.Step();
        Assert.Empty(GameSession.ActiveRows(list));

        // Entering the game asks the rating server; the list on screen follows its answer.
        EventDispatcher.Send(EventId.GameEnter, "me", null);

        Assert.True(EngineLoop.RunUntil(() => GameSession.ActiveRows(list).Length == 2, 2));
        Assert.Equal(new[] { "Bob", "Ann" }, GameSession.ActiveRows(list).Select(r => Text(r, "lblName")));
        Assert.Equal(new[] { "1", "2" }, GameSession.ActiveRows(list).Select(r => Text(r, "lblPosition")));
        rating.Dispose();

        // A destroyed manager, as a restart leaves it, no longer answers a later GameEnter.
        UnityEngine.Object.DestroyImmediate(ratings);
        EventDispatcher.Send(EventId.GameEnter, "me", null);
    }

    [Fact]
    public void NotifyFormShowsTheRewardForAnAd()
    {
        var forms = Lobby((root, frames) =>
        {
            var content = GameSession.Node("Content", GameSession.Node("NotifyForm", root).transform).transform;
            GameSession.Node("RewardText", content, typeof(TextMeshProUGUI));
            GameSession.Node("Icon", content, typeof(Image));
            GameSession.Node("Icon2", content, typeof(Image));
            GameSession.Node("CloseButton", content, typeof(Button));
        }, new AppConfig(), out Transport transport);
        var content = GameObject.Find("NotifyForm").transform.Find("Content");
        Assert.False(content.gameObject.activeSelf);

        // The server's reward for the ad goes to FormManager.ShowNotifyForm.
        transport.Init(ILogger.Instance, new PlayerLoginData { ServerUrl = ReplyFile("notify",
            "[{\"getviewadsreward\":[{\"rewardType\":1,\"rewardAmount\":5},{\"rewardType\":2,\"rewardAmount\":1}]}]"), LobbyTicket = "t" }, string.Empty);

        Assert.True(EngineLoop.RunUntil(() => content.gameObject.activeSelf, 2));
        var localization = LocalizationManager.Instance;
        Assert.Equal("5 " + localization.Translate("spin_ads") + " " + localization.Translate("and") + " 1 " + localization.Translate("attack_ads"),
            content.Find("RewardText").GetComponent<TextMeshProUGUI>().text);

        content.Find("CloseButton").GetComponent<Button>().onClick.Invoke();
        Assert.False(content.gameObject.activeSelf);
    }
}

using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Starts the game as the player does: the server stand-in on this machine and the start object,
/// then runs frames until the lobby has sent the game data.
/// </summary>
internal sealed class GameSession : IDisposable
{
    private GameSession()
    {
        TestSetup.Reset();
        Server = new GameServer.Server();
        Server.Start();
    }

    private readonly System.Collections.Generic.Dictionary<string, int> handled = new System.Collections.Generic.Dictionary<string, int>();

    public GameServer.Server Server { get; }

    public FormManager Forms
    {
        get { return FormManager.Instance; }
    }

    public static GameSession Start()
    {
        var session = new GameSession();
        new GameObject("StartGameManager").AddComponent<StartGameManager>();
        EngineLoop.RunUntil(() => FormManager.Instance != null && FormManager.Instance.GetLastGameData() != null, 30f);
        foreach (var command in session.Server.Received.ToArray())
        {
            session.handled[command] = session.Server.Received.FindAll(c => c == command).Count;
        }

        return session;
    }

    /// <summary>Makes a GUI object with the components under the parent, as the GUI scene holds it.</summary>
    public static GameObject Node(string name, Transform parent, params Type[] components)
    {
        var go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(components).ToArray());
        go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>Makes an object under the parent for each name, each with the component if one is given.</summary>
    public static void Nodes(Transform parent, Type component, params string[] names)
    {
        foreach (var name in names)
        {
            Node(name, parent, component == null ? new Type[0] : new[] { component });
        }
    }

    /// <summary>The text of the named text object under the parent.</summary>
    public static string Text(Transform parent, string name)
    {
        return parent.FindTransformByName(name).GetComponent<TextMeshProUGUI>().text;
    }

    /// <summary>The rows of the list that are on show.</summary>
    public static Transform[] ActiveRows(Transform list)
    {
        return Enumerable.Range(0, list.childCount).Select(list.GetChild).Where(t => t.gameObject.activeSelf).ToArray();
    }

    /// <summary>The player the server stand-in knows, the only one it has.</summary>
    public GameServer.Player Player()
    {
        return Server.Players.Values.Single();
    }

    /// <summary>The lobby scene's camera, which the scene loading hands on to CameraBehaviour.</summary>
    public static CameraBehaviour LobbyCamera()
    {
        CameraBehaviour.Instance = new GameObject("Camera").AddComponent<CameraBehaviour>();
        return CameraBehaviour.Instance;
    }

    /// <summary>The player has finished the first tutorial, so the lobby's message boxes open.</summary>
    public static void CompleteFirstTutorial()
    {
        TutorialManager.Instance.SetStateTutorial(TutorialState.Complete);
    }

    /// <summary>The large or small message box form: its content, close controls and the frame holder.</summary>
    public static void MessageBoxForm(string name, Transform root)
    {
        var form = Node(name, root).transform;
        var content = Node("Content", form, typeof(FadeSpriteEffect), typeof(ScaleControlEffect)).transform;
        Node("FrameRoot", content);
        Node("BaseImage", content, typeof(Image));
        Node("CloseButton", Node("CloseButtonHolder", content).transform, typeof(Button));
        Node("closeClicker", form, typeof(Button));
        Node("Backs", form, typeof(FadeSpriteEffect));
    }

    /// <summary>
    /// The settings menu, which FormManager asks every frame whether it is moving and hides while
    /// an attack, theft or arena form is open: its entries' panel and the player's name under its
    /// content, which is handed back.
    /// </summary>
    public static Transform SettingsMenu(Transform root)
    {
        var content = Node("Content", Node("SettingsForm", root, typeof(SettingsFormController)).transform).transform;
        Node("ButtonsPanel", content);
        Node("NameText_tmpro", content, typeof(TextMeshProUGUI));
        Node("NameText_text", content, typeof(Text));
        return content;
    }

    /// <summary>
    /// What the lobby's scene holds for message boxes to open over it: the two message boxes, the
    /// settings menu with its entries, which FormManager hides and shows with the scene's panels,
    /// and the lobby camera, here looking at none of the screens (the roulette, island and bonus
    /// forms are not built). Message boxes also wait for the first tutorial, which the player has
    /// finished.
    /// </summary>
    public static void MessageBoxLobby(Transform root, Transform frames)
    {
        MessageBoxWithClickerInContent(root, "MessageBox");
        MessageBoxWithClickerInContent(root, "MessageBoxSmall");
        var menu = SettingsMenu(root);
        Node("AvatarRoot", menu);
        Node("ProfileClicker", menu, typeof(Button));
        var entry = Node("SettingsMenuFrame", frames, typeof(Button)).transform;
        Node("Icon", entry, typeof(Image));
        Node("Title", entry, typeof(TextMeshProUGUI));
        LobbyCamera().MoveTo(CameraPositions.None);
        CompleteFirstTutorial();
    }

    /// <summary>
    /// The lobby's message box as MessageBoxLobby builds it: unlike MessageBoxForm, the close
    /// clicker is inside the content, before the close button.
    /// </summary>
    private static void MessageBoxWithClickerInContent(Transform root, string name)
    {
        var box = Node(name, root).transform;
        var content = Node("Content", box, typeof(FadeSpriteEffect), typeof(ScaleControlEffect)).transform;
        Node("closeClicker", content, typeof(Button));
        Node("CloseButton", Node("CloseButtonHolder", content).transform, typeof(Button));
        Node("BaseImage", content, typeof(Image));
        Node("FrameRoot", content);
        Node("Backs", box, typeof(FadeSpriteEffect));
    }

    /// <summary>
    /// The roulette form: the wheel with its twelve sectors, the start button and the spin bar,
    /// and its frame templates; its content is handed back.
    /// </summary>
    public static Transform RouletteForm(Transform root, Transform frames)
    {
        var content = Node("Content", Node("RouletteForm", root).transform).transform;
        var wheel = Node("Roulette", content).transform;
        Node("StartBtn", content, typeof(Button), typeof(RedButtonOnDownController));
        var sectors = Node("SectorPanel", wheel).transform;
        var smooth = Node("SmoothSectorPanel", wheel, typeof(FadeSpriteEffect)).transform;
        for (int i = 0; i < 12; i++)
        {
            Node("sec_" + i, sectors);
            Node("sec_" + i, smooth, typeof(Image));
        }
        Node("SpinsBonusText", content, typeof(TextMeshProUGUI), typeof(TimerController), typeof(VertexAttributeUIModifier));
        Node("SpinsBonusTextInfinity", content, typeof(TextMeshProUGUI), typeof(TimerController), typeof(VertexAttributeUIModifier));
        Node("SpinsBonusTextExtra", content, typeof(TextMeshProUGUI), typeof(VertexAttributeUIModifier));
        Node("Paws", content, typeof(ScaleControlEffect));
        Nodes(content, typeof(FadeSpriteEffect), "WindEffect", "HighlightBtn", "HighlightMiddleBtn", "ButtonDragonIcon");
        Nodes(content, null, "AutoSpinEffectHolder", "GoldEffectHolder", "CenterArrow", "SpinsPanel");
        Node("BottleClicker", content, typeof(Button));

        var sector = Node("RouletteSectorFrame", frames).transform;
        Nodes(sector, typeof(TextMeshProUGUI), "TitleText", "PercentText");
        Node("Icon", sector, typeof(Image));

        var autoSpin = Node("RouletteAutoSpinFrame", frames).transform;
        Node("ContentHolder", autoSpin, typeof(ScaleControlEffect), typeof(FadeSpriteEffect));
        Nodes(autoSpin, typeof(MoveControlEffect), "LeftHolder", "RightHolder");

        var spinBar = Node("SpinBarFrame", frames).transform;
        Nodes(spinBar, typeof(Image), "CropPanel", "SpinsBarHot");
        Nodes(spinBar, null, "CropCenter", "SpinsBarEdge");
        Node("FrostImage", spinBar, typeof(FadeSpriteEffect));
        Node("SpinsBarCold", spinBar, typeof(Image), typeof(FadeSpriteEffect));
        Node("CountText", spinBar, typeof(TextMeshProUGUI));
        return content;
    }

    /// <summary>
    /// The profile page of the message box: the player's panel with its edit button, and the
    /// choice of avatars, shields and colours with its tiles; the dragons' row below, and the
    /// statistics of the player's attacks and thefts.
    /// </summary>
    public static void ProfileFrame(Transform frames)
    {
        var frame = Node("ProfileFrame", frames).transform;
        Node("AvatarFrameRoot", frame);
        foreach (var text in new[] { "NameText_tmpro", "UserIdText", "LevelText", "GoldText", "DragonText" })
            Node(text, frame, typeof(TextMeshProUGUI));
        Node("NameText_text", frame, typeof(Text));
        Node("EditButton", Node("InfoPanel", frame).transform, typeof(Button));
        var choose = Node("ChoosePanel", frame).transform;
        foreach (var root in new[] { "AvatarRoot", "ShieldRoot", "ColorRoot" })
            Node(root, choose);
        foreach (var toggle in new[] { "AvatarToggle", "ShieldToggle", "ColorToggle" })
            Node(toggle, choose, typeof(Toggle));
        foreach (var button in new[] { "SaveButton", "CancelButton", "LeftArrow", "RightArrow" })
            Node(button, choose, typeof(Button));
        Node("DragonGridPanel", frame, typeof(GridLayoutGroup));
        Nodes(Node("MyAttacksPanel", frame).transform, typeof(TextMeshProUGUI), "DamagedValue", "DestroyedValue", "TotalDamageValue");
        Nodes(Node("MyStealsPanel", frame).transform, typeof(TextMeshProUGUI), "TotalStealsValue", "TotalCashStoleValue");
        Node("Connected", frame);
        Node("Disconnected", frame);

        var tile = Node("ProfileAvatarFrame", frames, typeof(Button)).transform;
        Node("Avatar", tile, typeof(Image));
        Node("Select", tile, typeof(Image));
        tile = Node("ProfileShieldFrame", frames, typeof(Button)).transform;
        Node("Shield", tile, typeof(Image));
        Node("Select", tile, typeof(Image));
        tile = Node("ProfileColorFrame", frames, typeof(Button)).transform;
        Node("IconImage", tile, typeof(Image));
        Node("DragonImage", tile, typeof(Image));
        Node("Select", tile, typeof(Image));
        var dragon = Node("DragonProfileFrame", frames).transform;
        Node("AvatarDefaultPanel", dragon);
        Node("Avatar", dragon, typeof(Image));
    }

    /// <summary>
    /// A dragon's tile, as DragonItemFrame looks it up, without the level-up text; the tile is
    /// handed back.
    /// </summary>
    public static Transform DragonItem(string name, Transform frames)
    {
        var item = Node(name, frames, typeof(FadeSpriteEffect), typeof(MoveControlEffect)).transform;
        Node("Content", item, typeof(ScaleControlEffect));
        Nodes(item, typeof(Image), "Avatar", "FrameOutline", "addLockDragonImage", "FrameGlowOutline", "Element");
        Nodes(item, null, "YellowPlusDragon", "AvailableAbility", "AddLockDragon");
        Nodes(Node("AvatarDefaultContent", item).transform, typeof(Image), "backgroundWhite", "AvatarDefault");
        foreach (var stat in new[] { "Level", "Defence", "Attack", "UnlockLevel" })
        {
            Node(stat + "Text", Node(stat, item, typeof(ScaleControlEffect)).transform, typeof(TextMeshProUGUI));
        }
        var lockPanel = Node("DragonLockPanel", item).transform;
        Node("Lock", lockPanel, typeof(Image));
        Node("LockTimerText", Node("LockTimerPanel", lockPanel).transform, typeof(TextMeshProUGUI), typeof(TimerController));
        Node("AbilityValuelText", item, typeof(TextMeshProUGUI));
        Node("ClickHandler", item, typeof(Button));
        return item;
    }

    /// <summary>The news form and its row template; the list the rows go in is handed back.</summary>
    public static Transform NewsForm(Transform root, Transform frames)
    {
        var content = Node("Content", Node("NewsForm", root).transform).transform;
        Node("CloseButton", content, typeof(Button));
        var list = Node("NewsItemsRoot", Node("NewsItemsScroll", content, typeof(ScrollRect)).transform, typeof(GridLayoutGroup)).transform;
        Node("NoItemsText", content);

        var row = Node("NewsFrame", frames).transform;
        Nodes(row, typeof(TextMeshProUGUI), "NameText_tmpro", "NewsText", "NewsTextCut", "TimerText", "TimerTextLine", "IconText");
        Node("NameText_text", row, typeof(Text));
        Nodes(row, typeof(Image), "Icon", "GoldIcon");
        Nodes(row, typeof(Button), "HelpButton", "RevengeButton");
        Node("AvatarRoot", row);
        Node("RightPanel", row);
        return list;
    }

    /// <summary>
    /// A rating form of the given name (RatingForm, SpecialEventRatingForm) and the rating row
    /// template; the list the rows go in is handed back.
    /// </summary>
    public static Transform RatingForm(string name, Transform root, Transform frames)
    {
        var content = Node("Content", Node(name, root).transform).transform;
        Node("CloseButton", content, typeof(Button));
        Node("AllRatingToggle", content, typeof(Toggle));
        Node("FriendsRatingToggle", content, typeof(Toggle));
        Node("RibbonText", content, typeof(TextMeshProUGUI));
        var list = Node("RatingItemsRoot", Node("RatingItemsScroll", content, typeof(ScrollRect)).transform, typeof(GridLayoutGroup)).transform;

        var row = Node("RatingFrame", frames).transform;
        Nodes(row, typeof(TextMeshProUGUI), "lblName", "lblScore", "lblPosition");
        Nodes(row, typeof(Image), "dragonCoin", "princessCoin");
        Node("AvatarRoot", row);
        return list;
    }

    /// <summary>
    /// FormManager registers every lobby form, also those this small scene leaves out, which are
    /// never initialised; the game's scene has them all. A restart unloads the forms and the game
    /// data goes to each, which an uninitialised one can't take, so they are dropped, as if the
    /// scene held just the forms built here.
    /// </summary>
    public static void DropFormsNotInScene(FormManager forms)
    {
        var registered = (IDictionary)typeof(FormManager).GetField("forms", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(forms);
        foreach (var type in registered.Keys.Cast<FormType>().ToList())
        {
            if (GameObject.Find(forms.Get(type).PrefabName) == null)
            {
                registered.Remove(type);
            }
        }
    }

    /// <summary>
    /// Plays the engine's part in loading the lobby's 3D scene, which is not in this build: the
    /// cameras, the island slots and the effect roots, handed to SceneLoadingManager as once the
    /// scene is loaded. The effects bundle is not in the stand-in either; the effects the roulette,
    /// attack, theft and arena play are handed to FxManager as prefabs, the way it takes them from the
    /// bundle, and those placed in the scene are pooled from it.
    /// </summary>
    public static void LobbyScene(params string[] effects)
    {
        new GameObject("Camera", typeof(Camera));
        new GameObject("UICamera", typeof(Camera));
        new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
        Node("FxCamera", new GameObject("FxCameraRig").transform, typeof(Camera));
        var lobby = new GameObject("lobby").transform;
        Nodes(lobby, null, "FX", "FXPool", "TransitionBack", "damage_smoke");
        Node("main_root", lobby);
        var attack = Node("attack_root", lobby).transform;
        Nodes(attack, null, "island_0", "clouds_back");
        var steal = Node("steal_root", lobby, typeof(Animator)).transform;
        for (int i = 0; i < 3; i++)
        {
            Nodes(Node("island_" + i, steal).transform, null, "steal_button_holder", "steal_count_holder", "steal_avatar_holder");
        }
        Node("clouds_back", steal);
        Node("island_0", Node("coliseum_root", lobby).transform);

        typeof(SceneLoadingManager).GetField("levelName", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(SceneLoadingManager.Instance, "lobby");
        typeof(SceneLoadingManager).GetMethod("OnLobbyReady", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(SceneLoadingManager.Instance, new object[] { null });

        var fx = IslandCollection.Instance.fxManager;
        var descriptions = (IDictionary)typeof(FxManager).GetField("fxDescriptionList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fx);
        Xunit.Assert.True(EngineLoop.RunUntil(() => descriptions.Count > 0, 5f));
        var instantiate = typeof(FxManager).GetMethod("InstattiateEffect", BindingFlags.NonPublic | BindingFlags.Instance);
        instantiate.Invoke(fx, new object[] { "TransitionBack", null });
        instantiate.Invoke(fx, new object[] { "damage_smoke", null });
        FakeEffects(fx, new[] { "Transition" }.Concat(effects).ToArray());
    }

    /// <summary>
    /// Hands FxManager the named effects as prefabs, the way it takes them from the effects bundle,
    /// which the stand-in does not have: each an inactive object of that name.
    /// </summary>
    public static void FakeEffects(FxManager fx, params string[] names)
    {
        var prefabs = (IDictionary)typeof(FxManager).GetField("fxList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fx);
        var instantiate = typeof(FxManager).GetMethod("InstattiateEffect", BindingFlags.NonPublic | BindingFlags.Instance);
        foreach (var name in names)
        {
            var prefab = new GameObject(name);
            prefab.SetActive(false);
            prefabs.Add(name, prefab);
            instantiate.Invoke(fx, new object[] { name, prefab });
        }
    }

    /// <summary>
    /// Plays the engine's part in loading the lobby's GUI scene, which is not in this build: build
    /// makes the scene's objects under its root (the forms' objects) and under FrameRoot (the frame
    /// templates), and FormManager initialises the scene as it does once the scene is loaded,
    /// creating the forms that find their objects, and counts it ready.
    /// </summary>
    public FormManager Lobby(Action<Transform, Transform> build)
    {
        new GameObject("Canvas", typeof(RectTransform));
        var root = new GameObject("guiscene", typeof(RectTransform));
        build(root.transform, Node("FrameRoot", root.transform).transform);

        var resources = (IResourceManager)typeof(FormManager).GetField("resourceManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Forms);
        var sceneType = typeof(FormManager).GetNestedType("SceneDesc", BindingFlags.NonPublic);
        var scene = Activator.CreateInstance(sceneType, true);
        sceneType.GetProperty("Type").SetValue(scene, GuiSceneType.Lobby);
        typeof(FormManager).GetMethod("Initialize", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(Forms, new[] { resources.GetSceneAssetBundle("guiscene", "guiscene"), root, scene });
        var state = sceneType.GetProperty("State");
        state.SetValue(scene, Enum.Parse(state.PropertyType, "Ready"));
        ((IDictionary)typeof(FormManager).GetField("scenes", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Forms))["guiscene"] = scene;
        return Forms;
    }

    /// <summary>
    /// Plays the engine's part in loading the GUI items' sprites, which are not in this build: one
    /// blank sprite, so FormManager counts the lobby's items ready.
    /// </summary>
    public static void LobbyItems(FormManager forms)
    {
        var sprites = (IDictionary)typeof(FormManager).GetField("spriteItems", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(forms);
        sprites.Add("icon", new Sprite());
    }

    /// <summary>
    /// The Facebook connect, as the player makes it on a small lobby: inviting friends from the
    /// settings menu without a social login offers to connect, and the box's login button restarts
    /// the game, which signs in to Facebook and logs in to the lobby again. Runs until the game data
    /// has come.
    /// </summary>
    public void ConnectFacebook()
    {
        Lobby((root, frames) =>
        {
            MessageBoxLobby(root, frames);
            Node("LoginButton", Node("FacebookConnectFrame", frames).transform, typeof(Button));
        });
        DropFormsNotInScene(Forms);
        Forms.Get(FormType.SettingsForm).Show();
        GameObject.Find("ButtonsPanel").transform.GetChild((int)SettingsMenuEnum.InviteFriends).GetComponent<Button>().onClick.Invoke();
        Transform page = null;
        Xunit.Assert.True(EngineLoop.RunUntil(() => (page = GameObject.Find("FacebookConnectFrame(Clone)")?.transform) != null, 5));
        page.Find("LoginButton").GetComponent<Button>().onClick.Invoke();
        RunUntilReceived("gameData");
    }

    /// <summary>Hands a reply to the client's transport as it hands on what the lobby answers.</summary>
    public static void Receive(string json)
    {
        typeof(Transport).GetMethod("AddToQueue", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ClientTransportManager.Instance.Transport, new object[] { json });
        EngineLoop.Step();
    }

    /// <summary>
    /// Runs frames until the lobby has got the command once more than when the session started or
    /// this was last asked for it, so a command sent before the call counts, and a bit more for the
    /// reply to be handled.
    /// </summary>
    public void RunUntilReceived(string command)
    {
        int seen;
        handled.TryGetValue(command, out seen);
        EngineLoop.RunUntil(() => Server.Received.FindAll(c => c == command).Count > seen, 10f);
        handled[command] = Server.Received.FindAll(c => c == command).Count;
        EngineLoop.Run(0.2f);
    }

    public void Dispose()
    {
        Server.Dispose();
        TestSetup.Reset();
    }
}

/*
 * Plays three roulette outcomes from start to finish against game.Server: an attack turned into
 * revenge with an extra strike, a gold theft, and an arena fight. Each test builds its form's
 * objects in the lobby and feeds in the spin's sector reply with GameSession.Receive. OpenScene
 * then loads the islands that reply asked for, plays the transition and moves the camera until
 * input is back on. LoadIslands and LoadArena read and write IslandCollection's and
 * ResourceManager's private fields by reflection, so renaming one of those fields fails at run
 * time, not at compile time. xUnit makes a new instance for each test, so loadedIslands starts
 * empty in every test.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AttackTests
{
    /// <summary>
    /// These flags find only private instance fields. Where a name does not match, GetField returns
    /// null, and the cast or GetValue after it throws.
    /// </summary>
    private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

    /// <summary>The island bundles already handed to the game.</summary>
    private readonly HashSet<object> loadedIslands = new HashSet<object>();

    /// <summary>
    /// Plays the engine's part in loading the island bundles that the game asked for, in the
    /// order asked: each island object with its five buildings and holders, placed, registered
    /// and brought in as IslandCollection does with the bundle's prefab, and its load reported to
    /// those waiting for it, who may ask for the next. Tells how many were loaded.
    /// </summary>
    private int LoadIslands()
    {
        // The number of islands handed over in this call, so a caller can sum calls made across
        // frames.
        var count = 0;
        var collection = IslandCollection.Instance;
        // The same path builder that IslandCollection uses, so the building node names match what
        // Island looks up.
        var pathBuilder = (IPathBuilder)typeof(IslandCollection).GetField("pathBuilder", Private).GetValue(collection);
        var resourceManager = typeof(IslandCollection).GetField("resourceManager", Private).GetValue(collection);
        // The pending bundle requests are the values of ResourceManager's private resources
        // dictionary. Only the values are scanned, for their CustomData.
        var resources = (IDictionary)typeof(ResourceManager).GetField("resources", Private).GetValue(resourceManager);
        IResource request;
        // Each pass takes the first request whose data is a non-main island not yet handed over.
        // The dictionary is scanned again on every pass because the onIslandLoadReady handlers
        // below may add a request for the next island. With only main islands pending, the loop
        // never runs and 0 is returned.
        while ((request = resources.Values.OfType<IResource>().FirstOrDefault(r => r.CustomData is IslandData d && d.islandType != IslandType.Main && !loadedIslands.Contains(r))) != null)
        {
            // The request is marked before its handlers run, so the next scan cannot pick it
            // again.
            loadedIslands.Add(request);
            count++;
            var data = (IslandData)request.CustomData;
            var go = new GameObject("island_" + data.Id);
            // One node for each building type from Kingdom up to, but not including, Count. Each
            // is named by pathBuilder and has an attack_holder child for the attack buttons.
            for (var type = BuildingType.Kingdom; type < BuildingType.Count; type++)
            {
                GameSession.Node("attack_holder", GameSession.Node(pathBuilder.GetBuildingName(type), go.transform).transform);
            }
            GameSession.Nodes(go.transform, null, "viking_holder", "avatar_holder", "steal_button_holder");

            // The Island wraps the node tree built above and gets the collection's fxManager.
            var island = new Island(go.transform, pathBuilder, collection.fxManager);
            // An attack island uses its data Id as its slot. A theft island's slot comes from its
            // CustomData cast to int, and that slot also indexes stealHolderList.
            var slot = data.Id;
            if (data.islandType == IslandType.Attack)
            {
                // Only one attack island is kept: each new one is placed under attackHolder and
                // replaces attackIsland.
                go.transform.SetParent((Transform)typeof(IslandCollection).GetField("attackHolder", Private).GetValue(collection), false);
                typeof(IslandCollection).GetField("attackIsland", Private).SetValue(collection, island);
            }
            else
            {
                // For example, CustomData 2 places the island under stealHolderList[2] and stores
                // it as stealIslandsList[2].
                slot = (int)data.CustomData;
                go.transform.SetParent(collection.stealHolderList[slot], false);
                ((IDictionary)typeof(IslandCollection).GetField("stealIslandsList", Private).GetValue(collection))[slot] = island;
            }
            // SetIsland records the data under the slot and type worked out above. GetIsland(slot,
            // type) later looks the island up the same way.
            collection.SetIsland(slot, data.islandType, data);
            // The island starts 5 units below its holder and moves to the origin over 1.2 s. Its
            // scale then steps through 1, 1.1 and 1 with the times 0.8, 0.2 and 0.2.
            go.transform.localPosition = new Vector3(0, -5, 0);
            go.AddComponent<GuiControl>();
            go.AddComponent<MoveControlEffect>().Move(Vector3.zero, 1.2f);
            go.AddComponent<ScaleControlEffect>().Scale(new List<Vector3> { Vector3.one, new Vector3(1.1f, 1.1f, 1.1f), Vector3.one }, new List<float> { 0.8f, 0.2f, 0.2f });

            // The delegate is read on each pass, not once before the loop, so handlers subscribed
            // in the meantime are called too. It is null when nobody listens, hence ?.Invoke. The
            // island's data is passed as the sender.
            var loaded = (EventHandler)typeof(IslandCollection).GetField("onIslandLoadReady", Private).GetValue(collection);
            loaded?.Invoke(data, EventArgs.Empty);
        }

        // Every island handed over has been counted, so a result of 0 means none was pending.
        return count;
    }

    /// <summary>
    /// Plays the engine's part in loading the arena's bundle, which the arena form asks for when
    /// it starts: the arena island with its holders, placed and registered as IslandCollection
    /// does with the bundle's prefab.
    /// </summary>
    private static void LoadArena()
    {
        var collection = IslandCollection.Instance;
        // The arena island is built the same way as the islands above, but with the holders for
        // both sides' vikings and coats of arms.
        var pathBuilder = (IPathBuilder)typeof(IslandCollection).GetField("pathBuilder", Private).GetValue(collection);
        var go = new GameObject("island_coliseum");
        GameSession.Nodes(go.transform, null, "viking_holder", "enemy_viking_holder", "gerb_holder", "enemy_gerb_holder");
        // The arena has a single holder and field, so each call replaces the PVPIsland stored
        // before.
        go.transform.SetParent((Transform)typeof(IslandCollection).GetField("pvpIslandHolder", Private).GetValue(collection), false);
        typeof(IslandCollection).GetField("pvpIsland", Private).SetValue(collection, new PVPIsland(go.transform, pathBuilder, collection.fxManager));
        // Unlike onIslandLoadReady, the arena's event is raised with a null sender.
        var loaded = (EventHandler)typeof(IslandCollection).GetField("onUniqueIslandLoadReady", Private).GetValue(collection);
        loaded?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>The profile, as the settings menu's avatar opens it, once it has the player's statistics.</summary>
    private static Transform Profile(GameSession game)
    {
        game.Forms.OpenMessageBox(MessageBoxType.Profile);
        // The profile's figures come from the statistics reply, so the frame is looked up only
        // after it has arrived.
        game.RunUntilReceived("statistics");
        // GameObject.Find sees only active objects, so the message box must be showing.
        // FindTransformByName then searches below it for the cloned frame.
        return GameObject.Find("MessageBox").transform.FindTransformByName("ProfileFrame(Clone)");
    }

    /// <summary>
    /// The small avatar frame, with an image and a name, and the big one, with a holder and a
    /// shield icon. Both the attack test and the theft test build them.
    /// </summary>
    private static void AvatarFrames(Transform frames)
    {
        var avatar = GameSession.Node("AvatarFrame", frames).transform;
        GameSession.Node("Avatar", avatar, typeof(Image));
        GameSession.Node("Name", avatar, typeof(TextMeshProUGUI));
        var big = GameSession.Node("AvatarBigFrame", frames).transform;
        GameSession.Node("AvatarHolder", big);
        GameSession.Node("ShieldIcon", big, typeof(Image), typeof(ScaleControlEffect));
    }

    /// <summary>
    /// What the roulette does when the sector's effect ends: the islands asked for are in, the
    /// transition plays and the camera moves to the scene, whose form FormManager opens once the
    /// roulette form is hidden. The form shows when the camera and the transition have stopped,
    /// and input comes back on; its "Show" clip turns its content on, which the stand-in's
    /// Animator does not play.
    /// </summary>
    private void OpenScene(GameSession game, CameraPositions position, string start, string end, Transform content)
    {
        // The islands named in the sector reply must be in before the deferred islands are
        // instantiated.
        LoadIslands();
        IslandCollection.Instance.InstantiateDeferredIslands();
        var transition = (AttackFxTransition)IslandCollection.Instance.fxManager.GetAttackTransitionFxBehaviour();
        // The start and end names choose which transition the roulette plays, e.g.
        // roulette_attack_start and roulette_attack_end for the attack.
        transition.SetAdditionalParams(start, end);
        transition.Play();
        game.Forms.MoveToScene(position, true);
        // The event system being enabled again marks the end of the camera move and the
        // transition. The test fails if that takes more than 5 s of engine time.
        Assert.True(EngineLoop.RunUntil(() => FormManager.GetEventSystem().enabled, 5f));
        content.gameObject.SetActive(true);
        // One step lets the components under the content that was just turned on run before the
        // test's checks.
        EngineLoop.Step();
    }

    [Fact]
    public void RevengeOnThePlayerWhoAttackedDamagesHisBuildingAndPaysGoldAndAnExtraAttackDestroysIt()
    {
        using (var game = GameSession.Start())
        {
            GameSession.CompleteFirstTutorial();
            GameSession.LobbyScene("attacked_island_viking", "DragonViking_ref", "fountain_gold");
            Transform content = null;
            game.Lobby((root, frames) =>
            {
                content = GameSession.Node("Content", GameSession.Node("AttackForm", root, typeof(Animator)).transform).transform;
                GameSession.Nodes(content, null, "kingdomHolder", "bankHolder", "gunHolder", "spinHolder", "zappelinHolder", "TargetAvatarHolder");
                GameSession.Node("OkButton", content, typeof(Button), typeof(ScaleControlEffect));
                GameSession.Node("ResultText", content, typeof(TextMeshProUGUI));
                GameSession.Node("AdditionalAttackHolder", content, typeof(ScaleControlEffect));
                GameSession.Node("Count", GameSession.Node("BonusButtonFrame", frames, typeof(Button)).transform, typeof(TextMeshProUGUI));
                var choose = GameSession.Node("ChoosePanel", content).transform;
                GameSession.Node("CloseButton", choose, typeof(Button));
                GameSession.Node("RibbonText", choose, typeof(TextMeshProUGUI));
                GameSession.Node("FrameRoot", GameSession.Node("RevengeItemsScroll", choose, typeof(ScrollRect)).transform, typeof(GridLayoutGroup));
                var basePanel = GameSession.Node("BasePanel", content, typeof(ToggleGroup)).transform;
                GameSession.Nodes(basePanel, typeof(Toggle), "RevengeToggle", "FriendsToggle");
                foreach (var toggle in basePanel.GetComponentsInChildren<Toggle>())
                {
                    toggle.group = basePanel.GetComponent<ToggleGroup>();
                }
                GameSession.Node("AvatarRoot", basePanel);

                var button = GameSession.Node("AttackButtonFrame", frames, typeof(ScaleControlEffect)).transform;
                GameSession.Node("AttackButton", button, typeof(Button));
                GameSession.Node("Glow", button, typeof(Image), typeof(FadeSpriteEffect));
                GameSession.Node("iconRoot", button, typeof(Image));
                var revenge = GameSession.Node("RevengeFrame", frames).transform;
                GameSession.Node("Text", GameSession.Node("RevengeButton", revenge, typeof(Image), typeof(Button)).transform, typeof(TextMeshProUGUI));
                GameSession.Nodes(revenge, typeof(TextMeshProUGUI), "NameText", "RevengeText");
                GameSession.Nodes(revenge, null, "AvatarRoot", "Content");
                AvatarFrames(frames);
                GameSession.SettingsMenu(root);
                GameSession.MessageBoxForm("MessageBox", root);
                GameSession.ProfileFrame(frames);
            });
            var player = game.Server.Players.Values.Single();
            // With one extra attack, AdditionalAttackHolder later shows a Count of "1" and allows
            // exactly one repeat strike.
            player.ExtraAttacks = 1;

            // The spin stops on the attack sector: its reply names a random island to attack.
            GameSession.Receive(game.Server.SectorTarget(player, (int)SectorType.Attack).ToJsonString());
            var bank = content.Find("bankHolder");
            OpenScene(game, CameraPositions.Attack, "roulette_attack_start", "roulette_attack_end", content);
            // The bank holder gets one attack button, over the random target's bank.
            Assert.Equal(1, bank.childCount);

            // The revenge list offers the random target first, then Bob, who attacked the player;
            // picking him swaps the island for his.
            content.Find("BasePanel/RevengeToggle").GetComponent<Toggle>().isOn = true;
            // Index 0 is the random target and index 1 is the attacker, so the wait is on the
            // second item becoming active.
            var list = content.Find("ChoosePanel/RevengeItemsScroll/FrameRoot");
            Assert.True(EngineLoop.RunUntil(() => list.GetChild(1).gameObject.activeSelf, 2f));
            Assert.Equal("Bob", list.GetChild(1).Find("NameText").GetComponent<TextMeshProUGUI>().text);
            list.GetChild(1).Find("RevengeButton").GetComponent<Button>().onClick.Invoke();
            game.RunUntilReceived("revengetargetinfo");
            var loaded = 0;
            // loaded sums the islands each pass hands over. The wait ends when the total reaches
            // one, which is Bob's island, requested after revengetargetinfo.
            Assert.True(EngineLoop.RunUntil(() => (loaded += LoadIslands()) == 1, 5f));
            // Attack islands are stored under their data Id, so slot 1 finds the island whose Id
            // the next line checks.
            var island = IslandCollection.Instance.GetIsland(1, IslandType.Attack);
            Assert.Equal(1, island.Data.Id);
            // Once his island is in, the attack buttons come back over its buildings.
            Assert.True(EngineLoop.RunUntil(() => bank.GetChild(0).gameObject.activeSelf && bank.GetChild(0).localPosition.y < 1000, 5f));

            // The button is clicked only once it is active and has been moved down from its
            // off-screen position, a y below 1000.
            bank.GetChild(0).Find("AttackButton").GetComponent<Button>().onClick.Invoke();
            game.RunUntilReceived("attackbuildingtype");

            // The server's answer marks the bank as broken. That is the damage; destroying it,
            // below, brings its level to 0.
            Assert.True(EngineLoop.RunUntil(() => island.Data.GetBuilding(BuildingType.Bank).broken, 5f));
            Assert.Equal("Bob's Bank is damaged: you got 5,000 gold", content.Find("ResultText").GetComponent<TextMeshProUGUI>().text);
            // The player starts with 1000 gold, and damaging the bank adds 5,000, for 6,000.
            Assert.Equal(1000 + 5000, game.Forms.Gold);

            // The player's extra attack: its button comes up once the result has shown, and a
            // second strike at the same island destroys the damaged bank.
            var extra = content.Find("AdditionalAttackHolder");
            Assert.True(EngineLoop.RunUntil(() => extra.gameObject.activeSelf, 5f));
            Assert.Equal("1", GameSession.Text(extra, "Count"));
            extra.GetChild(0).GetComponent<Button>().onClick.Invoke();
            game.RunUntilReceived("repeatAttack");
            // The repeat attack hides the buttons and brings them back, so the same wait as before
            // the first strike is needed.
            Assert.True(EngineLoop.RunUntil(() => bank.GetChild(0).gameObject.activeSelf && bank.GetChild(0).localPosition.y < 1000, 5f));
            bank.GetChild(0).Find("AttackButton").GetComponent<Button>().onClick.Invoke();
            game.RunUntilReceived("attackbuildingtype");
            Assert.True(EngineLoop.RunUntil(() => island.Data.GetBuilding(BuildingType.Bank).level == 0, 5f));
            // The second strike on the damaged bank pays 10,000: 1000 + 5,000 + 10,000 = 16,000.
            Assert.Equal(1000 + 5000 + 10000, game.Forms.Gold);

            // The profile counts the two strikes.
            var profile = Profile(game);
            // One building damaged and one destroyed, with a total damage of 5,000 + 10,000 =
            // 15,000.
            Assert.Equal(new[] { "1", "1", "15,000$" }, new[] { "DamagedValue", "DestroyedValue", "TotalDamageValue" }.Select(name => GameSession.Text(profile.Find("MyAttacksPanel"), name)));
        }
    }

    [Fact]
    public void TheftFromTheRichestIslandPaysATenthOfItsGold()
    {
        using (var game = GameSession.Start())
        {
            GameSession.CompleteFirstTutorial();
            GameSession.LobbyScene("DragonViking_steal_ref", "confetti");
            Transform content = null;
            game.Lobby((root, frames) =>
            {
                content = GameSession.Node("Content", GameSession.Node("StealForm", root, typeof(Animator)).transform).transform;
                // One holder for each of the three islands the reply names. The first island's
                // steal button lands in holder_0.
                GameSession.Nodes(content, null, "holder_0", "holder_1", "holder_2", "TargetAvatarHolder");
                GameSession.Node("OkButton", content, typeof(Button), typeof(ScaleControlEffect));
                GameSession.Nodes(content, typeof(TextMeshProUGUI), "ResultText", "RibbonText", "RichestText", "NameText_tmpro", "ValueText");
                GameSession.Node("NameText_text", content, typeof(Text));
                GameSession.Node("AvatarRoot", GameSession.Node("BasePanel", content).transform);
                var panel = GameSession.Node("StealPanel", content, typeof(ScaleControlEffect)).transform;
                GameSession.Node("StealText", panel, typeof(TextMeshProUGUI));
                GameSession.Nodes(panel, typeof(Image), "Gold", "Spins");
                var infos = GameSession.Node("PersonStealInfos", content).transform;
                // One info panel for each island, for showing what its owner has.
                for (int i = 0; i < 3; i++)
                {
                    var info = GameSession.Node("PersonStealInfo_" + i, infos).transform;
                    GameSession.Node("AvatarInfoRoot", info);
                    var text = GameSession.Node("TextInfoPanel", info).transform;
                    GameSession.Node("StealText", text, typeof(TextMeshProUGUI));
                    GameSession.Nodes(text, typeof(Image), "Gold", "Spins");
                }

                var button = GameSession.Node("StealButtonFrame", frames, typeof(ScaleControlEffect)).transform;
                GameSession.Node("StealButton", button, typeof(Button));
                GameSession.Node("Glow", button, typeof(Image), typeof(FadeSpriteEffect));
                GameSession.Node("numberRoot", button, typeof(Image));
                AvatarFrames(frames);
                GameSession.SettingsMenu(root);
                GameSession.MessageBoxForm("MessageBox", root);
                GameSession.ProfileFrame(frames);
            });
            var player = game.Server.Players.Values.Single();

            // The spin stops on the gold theft sector: its reply names the three islands to rob.
            GameSession.Receive(game.Server.SectorTarget(player, (int)SectorType.StealGold).ToJsonString());
            var first = content.Find("holder_0");
            OpenScene(game, CameraPositions.Theft, "roulette_theft_start", "roulette_theft_end", content);
            Assert.Equal(1, first.childCount);
            // The richest island holds 90,000 gold. A tenth of that, 9,000, is the loot checked
            // below.
            Assert.Equal("90,000$", content.Find("ValueText").GetComponent<TextMeshProUGUI>().text);

            first.GetChild(0).Find("StealButton").GetComponent<Button>().onClick.Invoke();
            // Only the first island is robbed. The other two panels just show their owners' gold
            // before the dragon flies.
            game.RunUntilReceived("stealisland");

            // The other two islands show what their owners have, then the dragon flies to the
            // island picked and the loot is shown.
            var panel = content.Find("StealPanel");
            Assert.True(EngineLoop.RunUntil(() => panel.gameObject.activeSelf, 10f));
            Assert.Equal("9,000", panel.Find("StealText").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal("You stole 9,000 gold from Ann", content.Find("ResultText").GetComponent<TextMeshProUGUI>().text);
            // 1000 starting gold plus the 9,000 stolen gives 10,000.
            Assert.Equal(1000 + 9000, game.Forms.Gold);

            // The profile counts the theft.
            var profile = Profile(game);
            // One theft, and 9,000 stolen in all.
            Assert.Equal(new[] { "1", "9,000$" }, new[] { "TotalStealsValue", "TotalCashStoleValue" }.Select(name => GameSession.Text(profile.Find("MyStealsPanel"), name)));
        }
    }

    [Fact]
    public void ArenaFightOfThePickedDragonWinsGold()
    {
        using (var game = GameSession.Start())
        {
            GameSession.CompleteFirstTutorial();
            GameSession.LobbyScene("dragon_coliseum_enemy", "evildragon", "Referi", "Coliseum_fighting", "element_water", "element_ice", "building_shine", "confetti", "gerbPref");
            Transform content = null;
            game.Lobby((root, frames) =>
            {
                content = GameSession.Node("Content", GameSession.Node("AttackPVPForm", root, typeof(Animator)).transform).transform;
                GameSession.Nodes(content, null, "AvatarHolder", "EnemyAvatarHolder", "DragonAvatarHolder", "EnemyDragonAvatarHolder", "DragonHolder", "EnemyDragonHolder", "TargetAvatarHolder", "DragonGridPanel");
                GameSession.Node("OkButton", content, typeof(Button), typeof(ScaleControlEffect));
                GameSession.Node("ResultText", content, typeof(TextMeshProUGUI));
                var choose = GameSession.Node("ChoosePanel", content).transform;
                GameSession.Node("CloseButton", choose, typeof(Button));
                GameSession.Node("FrameRoot", GameSession.Node("RevengeItemsScroll", choose, typeof(ScrollRect)).transform, typeof(GridLayoutGroup));
                GameSession.Node("AvatarRoot", GameSession.Node("BasePanel", content).transform);
                // Nodes takes a single component type, so the Buttons are added on the next two
                // lines.
                GameSession.Nodes(content, typeof(ScaleControlEffect), "FightButton", "SkipButton");
                content.Find("FightButton").gameObject.AddComponent<Button>();
                content.Find("SkipButton").gameObject.AddComponent<Button>();
                GameSession.Node("VersusPanel", content, typeof(ScaleControlEffect), typeof(FadeSpriteEffect));

                var dragon = GameSession.Node("PVPDragonFrame", frames, typeof(Animator)).transform;
                GameSession.Node("Avatar", dragon, typeof(Image));
                GameSession.Node("Mirror", dragon);
                GameSession.Node("InfoPanel", dragon, typeof(ScaleControlEffect), typeof(MoveControlEffect), typeof(FadeSpriteEffect));
                GameSession.DragonItem("DragonItemFrame", frames);
                AvatarFrames(frames);
                GameSession.SettingsMenu(root);
            });
            // The arena must be registered before the scene opens, since the arena form asks for
            // its bundle when it starts.
            LoadArena();
            DragonsManager.Instance.RequestDragonsServerData();
            // The dragons' data must have arrived before the scene opens, because the form fills
            // DragonGridPanel from it when it shows.
            game.RunUntilReceived("getdragonsinfo");

            // The spin stops on the arena sector: the player's dragons are offered to fight.
            var grid = content.Find("DragonGridPanel");
            OpenScene(game, CameraPositions.PvP, "roulette_coliseum_start", "roulette_coliseum_end", content);
            // One grid item for each of the player's two dragons.
            Assert.Equal(2, grid.childCount);
            // The player's own avatar is shown once, however often Show runs.
            Assert.Equal(1, content.Find("BasePanel/AvatarRoot").childCount);

            // The first dragon is picked through its item's ClickHandler button. The reply names
            // the opponent.
            grid.GetChild(0).Find("ClickHandler").GetComponent<Button>().onClick.Invoke();
            game.RunUntilReceived("pvpgetargetinfo");

            // Both dragons fly in, then the fight button comes up.
            var fight = content.Find("FightButton");
            Assert.True(EngineLoop.RunUntil(() => fight.gameObject.activeSelf, 10f));
            fight.GetComponent<Button>().onClick.Invoke();
            game.RunUntilReceived("pvpattack");

            var result = content.Find("ResultText").GetComponent<TextMeshProUGUI>();
            // The fight's animations run before the result is written, so the wait allows up to 20
            // s for any text to appear.
            Assert.True(EngineLoop.RunUntil(() => result.text.Length > 0, 20f));
            Assert.Equal("Your dragon won 10000 gold", result.text);
            // The win pays 10,000 on top of the starting 1000.
            Assert.Equal(1000 + 10000, game.Forms.Gold);
        }
    }
}

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class IslandTests
{
    private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

    /// <summary>
    /// Plays the engine's part in loading island 0's bundle, which is not in this build: the island
    /// with each building's models of its levels and the star's holder, registered as
    /// IslandCollection registers a main island from the bundle's prefab.
    /// </summary>
    private static void MainIsland()
    {
        var collection = IslandCollection.Instance;
        var pathBuilder = (IPathBuilder)typeof(IslandCollection).GetField("pathBuilder", Private).GetValue(collection);
        var go = GameSession.Node("island_0", GameObject.Find("main_root").transform);
        for (var type = BuildingType.Kingdom; type < BuildingType.Count; type++)
        {
            var building = GameSession.Node(pathBuilder.GetBuildingName(type), go.transform).transform;
            for (var level = 0; level <= 5; level++)
                GameSession.Node(pathBuilder.GetBuildingUniq(0, type, level), building);
        }
        GameSession.Node("star_holder", go.transform);
        var island = new Island(go.transform, pathBuilder, collection.fxManager) { Data = collection.islandDataList[0] };
        ((IDictionary)typeof(IslandCollection).GetField("mainIslandsList", Private).GetValue(collection)).Add(0, island);
    }

    /// <summary>
    /// The island shop lists each building's five levels with their prices; tapping the gun's next
    /// level sends the purchase, and the lobby's answer takes the price from the gold and ticks the
    /// level off, offering the one after it. The island then plays the build to its end: dust and
    /// the builder, the new level with its shine, and the medal.
    /// </summary>
    [Fact]
    public void BuyingABuildingsNextLevelPaysItsPriceAndTicksItOff()
    {
        using (var game = GameSession.Start())
        {
            GameSession.LobbyScene("building_dust", "builder", "building_shine", "get_medal");
            Transform slots = null;
            game.Lobby((root, frames) =>
            {
                GameSession.SettingsMenu(root);
                var content = GameSession.Node("Content", GameSession.Node("ShopForm", root).transform).transform;
                slots = GameSession.Node("ItemsBox", content).transform;
                GameSession.Node("Loading", content);

                GameSession.Node("ItemsGrid", GameSession.Node("SlotFrame", frames).transform);
                var item = GameSession.Node("SlotItemFrame", frames).transform;
                GameSession.Node("ImageRoot", item, typeof(Image));
                GameSession.Node("ClickHandler", item, typeof(Button));
                GameSession.Node("Tool", item, typeof(Image));
                GameSession.Node("Tick", item, typeof(Image));
                GameSession.Node("DisabledPriceText", item, typeof(TextMeshProUGUI));
                GameSession.Node("AvailablePriceText", item, typeof(TextMeshProUGUI));
            });
            GameSession.DropFormsNotInScene(game.Forms);
            // What island 0's bundle hands the shop once it has loaded: a picture of each building's levels.
            var pictures = new List<Sprite>();
            foreach (var building in new[] { "kingdom", "zappelin", "bank", "spin", "gun" })
                for (var level = 1; level <= 5; level++)
                    pictures.Add(new Sprite { name = building + "_" + level });
            game.Forms.SetUiIslandElements(0, pictures, new Material());
            // Shown as FormManager shows the island's forms; Show itself needs the island's 3D model.
            game.Forms.Get(FormType.ShopForm).ShowSimple();

            // The island list comes unasked, with the lobby's answer to a ping.
            Assert.True(EngineLoop.RunUntil(() => Price(slots, BuildingType.Gun, 1) != string.Empty, 15f));
            Assert.Equal("100", Price(slots, BuildingType.Gun, 1));
            MainIsland();

            Slot(slots, BuildingType.Gun, 1).Find("ClickHandler").GetComponent<Button>().onClick.Invoke();
            game.RunUntilReceived("buyitem");

            Assert.Equal(900, game.Forms.Gold);
            Assert.True(Slot(slots, BuildingType.Gun, 1).Find("Tick").GetComponent<Image>().enabled);
            Assert.Equal("300", Price(slots, BuildingType.Gun, 2));

            // The build plays: dust and the builder, then the gun's new level with its shine, and
            // the medal that flies to the player's stars.
            GetMedalFxBehaviour medal = null;
            Assert.True(EngineLoop.RunUntil(() => (medal = Object.FindObjectOfType<GetMedalFxBehaviour>()) != null, 5f));
            Assert.True(GameObject.Find("gun_1").activeSelf);
            Assert.True(EngineLoop.RunUntil(() => medal.IsFinished, 5f));
        }
    }

    /// <summary>
    /// The map opens on the island an evil dragon attacks, with an empty place for the player's
    /// defending dragon; the dragon picked in the defense form is sent there, and once the lobby
    /// has agreed the map shows it defending the island.
    /// </summary>
    [Fact]
    public void DragonPickedForTheAttackedIslandOnTheMapDefendsIt()
    {
        using (var game = GameSession.Start())
        {
            Transform defence = null;
            Transform dragons = null;
            game.Lobby((root, frames) =>
            {
                var content = GameSession.Node("Content", GameSession.Node("MapForm", root).transform).transform;
                GameSession.Node("Ribbon", content, typeof(FadeSpriteEffect));
                var scroll = GameSession.Node("ScrollBase", content, typeof(ScrollRect), typeof(ScrollSnapRect));
                scroll.GetComponent<ScrollRect>().content = GameSession.Node("MapItemsScroll", scroll.transform).GetComponent<RectTransform>();
                defence = GameSession.Node("DefenceGrid", GameSession.Node("DefencePanel", content, typeof(FadeSpriteEffect)).transform).transform;
                GameSession.Node("MapFrame", frames);

                var defenseForm = GameSession.Node("Content", GameSession.Node("DragonsDefenseForm", root).transform).transform;
                var list = GameSession.Node("DragonsItemsScroll", defenseForm, typeof(ScrollRect)).transform;
                dragons = GameSession.Node("DragonsItemsRoot", list, typeof(GridLayoutGroup)).transform;
                GameSession.Node("FriendsItemsRoot", list, typeof(GridLayoutGroup));
                var row = GameSession.Node("DragonDefenseFrame", frames).transform;
                GameSession.Node("DragonRoot", row);
                GameSession.Node("DefendButton", row, typeof(Button));
                DragonTile(frames);
            });
            // What the dragons box does to learn the dragons and the battles on the islands.
            DragonsManager.Instance.RequestDragonsServerData();
            Assert.True(EngineLoop.RunUntil(() => DragonsManager.Instance.GetBattleInfoByIslandId(0) != null, 5f));

            game.Forms.Get(FormType.MapForm).Show();
            var mine = defence.GetChild(0);
            Assert.True(mine.Find("AddLockDragon").gameObject.activeSelf);

            mine.Find("ClickHandler").GetComponent<Button>().onClick.Invoke();
            var water = Enumerable.Range(0, dragons.childCount).Select(dragons.GetChild)
                .Single(r => r.gameObject.activeSelf && r.GetComponentsInChildren<TextMeshProUGUI>(true).Any(t => t.name == "LevelText" && t.text == "1"));
            water.Find("DefendButton").GetComponent<Button>().onClick.Invoke();

            Assert.True(EngineLoop.RunUntil(() => mine.Find("Avatar").gameObject.activeSelf, 5f));
            Assert.Equal(0, DragonsManager.Instance.DragonPositions[Dragon.Element.Water]);
            Assert.False(mine.Find("AddLockDragon").gameObject.activeSelf);
            Assert.Equal("1", mine.Find("Level/LevelText").GetComponent<TextMeshProUGUI>().text);
        }
    }

    /// <summary>A dragon's tile, as DragonItemFrame looks it up.</summary>
    private static void DragonTile(Transform frames)
    {
        var item = GameSession.Node("DragonItemFrame", frames, typeof(FadeSpriteEffect), typeof(MoveControlEffect)).transform;
        GameSession.Node("Content", item, typeof(ScaleControlEffect));
        foreach (var image in new[] { "Avatar", "FrameOutline", "addLockDragonImage", "FrameGlowOutline", "Element" })
            GameSession.Node(image, item, typeof(Image));
        foreach (var panel in new[] { "YellowPlusDragon", "AvailableAbility", "AddLockDragon" })
            GameSession.Node(panel, item);
        var avatarDefault = GameSession.Node("AvatarDefaultContent", item).transform;
        GameSession.Node("backgroundWhite", avatarDefault, typeof(Image));
        GameSession.Node("AvatarDefault", avatarDefault, typeof(Image));
        foreach (var stat in new[] { "Level", "Defence", "Attack", "UnlockLevel" })
            GameSession.Node(stat + "Text", GameSession.Node(stat, item, typeof(ScaleControlEffect)).transform, typeof(TextMeshProUGUI));
        GameSession.Node("AbilityValuelText", item, typeof(TextMeshProUGUI));
        GameSession.Node("ClickHandler", item, typeof(Button));
        GameSession.Node("LevelUpText", item, typeof(TextMeshProUGUI), typeof(FadeSpriteEffect), typeof(ScaleControlEffect), typeof(MoveControlEffect));
    }

    private static Transform Slot(Transform slots, BuildingType building, int level)
    {
        return slots.GetChild((int)building).Find("ItemsGrid").GetChild(level - 1);
    }

    private static string Price(Transform slots, BuildingType building, int level)
    {
        return Slot(slots, building, level).Find("AvailablePriceText").GetComponent<TextMeshProUGUI>().text;
    }
}

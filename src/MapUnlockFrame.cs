/*
 * Shows the name and icon of the island that follows IslandCollection.LastIslandId. The content is
 * refilled on every Enable before the base class shows the frame, so it always matches the
 * collection's state at that moment.
 */
using UnityEngine.UI;
using UnityEngine;
using TMPro;

class MapUnlockFrame : GuiFrame {
    public MapUnlockFrame(FormManager formManager, LocalizationManager localizationManager) : base(formManager, localizationManager) {}

    public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } }

    public override string PrefabName { get { return "MapUnlockFrame"; } }

    private TextMeshProUGUI NameText;
    private Image IslandIcon;

    protected override void InitFormControls() {
        GuiControl NameTextController = RootControl.Find("NameText");
        if (NameTextController != null) {
            NameText = NameTextController.GetComponent<TextMeshProUGUI>();
        }

        GuiControl IslandIconController = RootControl.Find("IslandIcon");
        if (IslandIconController != null) {
            IslandIcon = IslandIconController.GetComponent<Image>();
        }
    }

    public override void Enable() {
        // Example: with LastIslandId 4, the text key is "island_5" and the sprite key is
        // "Island_5".
        int nextId = IslandCollection.Instance.LastIslandId + 1;

        if (NameText != null) NameText.text = localizationManager.Translate("island_" + nextId);

        if (IslandIcon != null) {
            IslandIcon.sprite = formManager.GetItemSprite("Island_" + nextId);
            // The icon is hidden when no sprite exists for that id.
            IslandIcon.enabled = IslandIcon.sprite != null;
            if (IslandIcon.enabled) {
                
                formManager.CorrectAlphaMaterial(IslandIcon);
                
                IslandIcon.SetNativeSize();
                RectTransform rect = IslandIcon.rectTransform;
                float width = rect.rect.width;
                float height = rect.rect.height;
                // Without HD resources the native size is doubled, as on the map tiles.
                int scale = formManager.guiResHD ? 1 : 2;

                IslandIcon.rectTransform.sizeDelta = new Vector2(width * scale, height * scale);

            }
        }

        base.Enable();
    }
}

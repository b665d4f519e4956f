/*
 * Draws one island tile on the lobby map. Setting Id runs Refresh, which compares that id with
 * IslandCollection's LastAvailableIslandId and CurrentIslandId to choose the title colour, the
 * lock icon, the island sprite, the build or repair marker, the unlock panel and the
 * current-island marker. A click on the island raises OnIslandClick with the id unless the
 * tutorial blocks map changes. AlphaShow fades the whole tile and stores the visibility that
 * Refresh uses for the title alpha, and IsIslandShow dims the icon, marker and title.
 */
using UnityEngine.UI;
using UnityEngine;
using TMPro;

class MapFrame : GuiFrame {
    /// <summary>
    /// 24-bit RGB values; Utils.HexToColor receives the alpha as a separate argument.
    /// </summary>
    private const uint YELLOW_COLOR = 0xFFDB08;
    private const uint WHITE_COLOR = 0xFFFFFF;
    /// <summary>
    /// Alpha used by IsIslandShow for the dimmed state.
    /// </summary>
    private const float ALPHA_ELEMENTS_MIN = 0.3f;

    public delegate void IslandClickDelegate(int id);
    public event IslandClickDelegate OnIslandClick;
    /// <summary>
    /// Last value passed to AlphaShow. Refresh gives the title alpha 1 when it is true and 0 when
    /// it is false, so a Refresh before AlphaShow(true) leaves the title transparent.
    /// </summary>
    private bool isShow;

    public MapFrame(FormManager formManager, LocalizationManager localizationManager) : base(formManager, localizationManager) {}
    
    /// <summary>
    /// -1 until assigned. The setter refreshes on every assignment, even when the value does not
    /// change.
    /// </summary>
    private int id = -1;
    public int Id
    {
        get { return id; }
        set {
            id = value;
            Refresh();
        }
    }

    public bool Enabled {
        // Reports whether the Content child is active, not the frame itself, and returns false
        // when no Content child exists.
        get { return Content != null && Content.gameObject.activeSelf; }
    }

    public RectTransform RectTransform {
        get { return RootControl.RectTransform; }
    }

    public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } }

    public override string PrefabName { get { return "MapFrame"; } }
    
    private Image IslandIcon;
    private Image IslandIconLock;
    private Button IslandButton;
    private Image NeedRepair;
    private Image NeedBuild;
    private TextMeshProUGUI IslandTitle;
    private FadeSpriteEffect FadeEffect;
    private GuiControl Content;
    private GuiControl CurrentIslandPanel;
    private GuiControl LockPanel;
    private GuiControl BackBlack;
    
    private Button CloseButton;
    private Button LockButton;

    private FadeSpriteEffect fadeIslandIcon;
    private FadeSpriteEffect fadeIslandTitle;
    private FadeSpriteEffect fadeIslandMarker;
    
    protected override void InitFormControls() {
        FadeEffect = RootControl.GetComponent<FadeSpriteEffect>();
        // The tile starts fully transparent and becomes visible only through AlphaShow.
        if (FadeEffect != null) FadeEffect.SetAlpha(0);

        GuiControl IslandIconController = RootControl.Find("IslandIcon");
        if (IslandIconController != null) {
            IslandIcon = IslandIconController.GetComponent<Image>();
            fadeIslandIcon = IslandIconController.GetComponent<FadeSpriteEffect>();
            IslandButton = IslandIconController.GetComponent<Button>();
            // A Button is expected on the IslandIcon object whenever that object exists.
            IslandButton.onClick.AddListener(onIslandButtonClick);
        }
        IslandIconLock = RootControl.FindComponent<Image>("IslandIconLock");
        NeedRepair = RootControl.FindComponent<Image>("NeedRepair");
        NeedBuild = RootControl.FindComponent<Image>("NeedBuild");

        GuiControl islandTitle = RootControl.Find("IslandTitle");
        if (islandTitle != null)
        {
            IslandTitle = islandTitle.GetComponent<TextMeshProUGUI>();
            fadeIslandTitle = islandTitle.GetComponent<FadeSpriteEffect>();
        }
        CurrentIslandPanel = RootControl.Find("CurrentIslandPanel");
        if (CurrentIslandPanel != null) {
            CurrentIslandPanel.gameObject.SetActive(false);
            fadeIslandMarker = CurrentIslandPanel.GetComponent<FadeSpriteEffect>();
        }

        LockPanel = RootControl.Find("LockPanel");
        if (LockPanel != null) {
            GuiControl LockButtonControl = LockPanel.Find("LockButton");
            if (LockButtonControl != null) {
                LockButton = LockButtonControl.GetComponent<Button>();
                // The lock button opens the MapUnlock message box.
                if (LockButton != null) LockButton.onClick.AddListener(() => {
                    formManager.OpenMessageBox(MessageBoxType.MapUnlock);
                });
            }
            LockPanel.gameObject.SetActive(false);
        }

        BackBlack = RootControl.Find("Back");
        if (BackBlack != null) BackBlack.gameObject.SetActive(false);

        Content = RootControl.Find("Content");
    }

    private void onIslandButtonClick() {
        // While the advertising tutorial runs, clicks are ignored unless map changes are allowed.
        if (formManager.isAdvTutorialActive && !formManager.isCanUseChangeMap) {
            return;
        }

        if (OnIslandClick != null) OnIslandClick(Id);
    }

    private bool isBackShow;
    public bool IsBackShow {
        get { return isBackShow; }
        set {
            // Assigning the same value changes nothing, so the backdrop is toggled only on a real
            // change.
            if (isBackShow == value) return;
            isBackShow = value;
            if (BackBlack != null) BackBlack.gameObject.SetActive(value);
        }        
    }

    private bool isIslandShow = true;

    public bool IsIslandShow {
        get { return isIslandShow; }
        set {
            isIslandShow = value;
            // Requires the icon, marker and title objects to carry a FadeSpriteEffect. Dimmed
            // elements use alpha 0.3 and shown elements 1.
            fadeIslandIcon.SetAlpha(value ? 1 : ALPHA_ELEMENTS_MIN);
            fadeIslandMarker.SetAlpha(value ? 1 : ALPHA_ELEMENTS_MIN);
            fadeIslandTitle.SetAlpha(value ? 1 : ALPHA_ELEMENTS_MIN);
        }
    }

    public void Refresh() {
        if (IslandTitle != null) {
            IslandTitle.text = localizationManager.Translate("island_" + id);
            // Example: with LastAvailableIslandId 3, tile 3 is drawn yellow and every other tile
            // white.
            IslandTitle.color = Utils.HexToColor(IslandCollection.Instance.LastAvailableIslandId == id? YELLOW_COLOR : WHITE_COLOR, isShow ? 1 : 0);
        }

        if (IslandIconLock != null)
            IslandIconLock.enabled = id > IslandCollection.Instance.LastAvailableIslandId;

        if (IslandIcon != null) {
            IslandIcon.sprite = formManager.GetItemSprite("Island_" + id);
            // Locked tiles still receive a sprite, but the icon is hidden.
            IslandIcon.enabled = id <= IslandCollection.Instance.LastAvailableIslandId;
            if (IslandIcon.enabled) {
                if (IslandIcon.sprite != null) {
                    formManager.CorrectAlphaMaterial(IslandIcon);
                }
                
                IslandIcon.SetNativeSize();
                RectTransform rect = IslandIcon.rectTransform;
                float width = rect.rect.width;
                float height = rect.rect.height;
                // Without HD resources the native size is doubled, so a 100x80 sprite becomes
                // 200x160.
                int scale = formManager.guiResHD ? 1 : 2;
                
                IslandIcon.rectTransform.sizeDelta = new Vector2(width * scale, height * scale);
            }
        }

        if (NeedBuild != null) {
            // The hammer sprite is loaded only once, on the first Refresh.
            if (NeedBuild.sprite == null) {
                NeedBuild.sprite = formManager.GetItemSprite("icon_hammer");
                formManager.CorrectAlphaMaterial(NeedBuild);
            }
            // The build marker shows only on islands before the last available one that report
            // something to build. An id missing from islandDataList gives false.
            bool showBuild = id < IslandCollection.Instance.LastAvailableIslandId;
            bool hasBuildingToBuild = false;
            IslandData dataForShowing;
            if (IslandCollection.Instance.islandDataList.TryGetValue(id, out dataForShowing))
                hasBuildingToBuild = dataForShowing.HasBuildingToBuild();
            NeedBuild.enabled = showBuild && hasBuildingToBuild;
        }

        if (NeedRepair != null) {
            if (NeedRepair.sprite == null) {
                NeedRepair.sprite = formManager.GetItemSprite("icon_spanner");
                NeedRepair.material = null;
            }
            // The build marker takes priority. NeedBuild must be updated before this block,
            // because the repair marker shows only when the build marker is hidden, the island is
            // unlocked and something needs repair.
            bool showBuild = NeedBuild != null && NeedBuild.enabled;
            bool showRepair = id <= IslandCollection.Instance.LastAvailableIslandId;
            bool hasBuildingToRepair = false;
            IslandData dataForShowing;
            if (IslandCollection.Instance.islandDataList.TryGetValue(id, out dataForShowing))
                hasBuildingToRepair = dataForShowing.HasBuildingToRepair();
            NeedRepair.enabled = !showBuild && showRepair && hasBuildingToRepair;
        }


        // Only the first locked island gets the unlock panel. For example, with
        // LastAvailableIslandId 3, only tile 4 shows it.
        if (LockPanel != null) LockPanel.gameObject.SetActive(id == IslandCollection.Instance.LastAvailableIslandId + 1);
        if (CurrentIslandPanel != null) CurrentIslandPanel.gameObject.SetActive(id == IslandCollection.Instance.CurrentIslandId);
    }

    public void ActivateContent(bool isActive) {
        // Does nothing without a Content child, and calls SetActive only when the state actually
        // changes.
        if (Content == null) return;
        if (isActive) {
            if (!Content.gameObject.activeSelf) Content.gameObject.SetActive(true);
        } else {
            if (Content.gameObject.activeSelf) Content.gameObject.SetActive(false);
        }
    }

    public override void Enable() {
        // Switches swipe handling on the map form back on before the frame is shown.
        formManager.SetMapFormIgnoreSwipe(false);
        base.Enable();
    }

    public void AlphaShow(bool isShow, float time) {
        if (FadeEffect != null) FadeEffect.AlphaShow(isShow, time);

        // Stored so that later Refresh calls give the title the matching alpha.
        this.isShow = isShow;

    }

    public override void Dispose() {
        // Clears every click listener on the island button, including onIslandButtonClick.
        if (IslandButton != null) IslandButton.onClick.RemoveAllListeners();
        base.Dispose();
    }
}

/*
 * A numbered steal button built on AttackButtonFrame. Its "StealButton" child is wired to the
 * inherited click handler, and its "Glow" fade effect is started at alpha 0. SetData gives the
 * button an id and marks it as a clickable, active attack button. It then shows the matching
 * number sprite and enables the frame.
 */
using UnityEngine.UI;
using UnityEngine;

class StealButtonFrame : AttackButtonFrame
{
    private Image numberRoot;
    /// <summary>
    /// Stays -1 until SetData assigns an id.
    /// </summary>
    public int Id = -1;

    public StealButtonFrame(FormManager formManager, IslandBuildingManager islandBuildingManager)
        : base(formManager, null)
    {

    }

    public override GuiSceneType Scene
    {
        get
        {
            return GuiSceneType.Lobby;
        }
    }

    public override string PrefabName
    {
        get
        {
            return "StealButtonFrame";
        }
    }

    protected override void InitFormControls()
    {
        GuiControl attackButton = RootControl.Find("StealButton");
        if (attackButton != null)
        {
            this.attackButton = attackButton.GetComponent<Button>();
            this.attackButton.onClick.AddListener(OnAttackButtonClick);
        }

        GuiControl glow = RootControl.Find("Glow");
        if (glow != null)
        {
            fadeEffect = glow.GetComponent<FadeSpriteEffect>();
            // The glow begins fully transparent.
            fadeEffect.SetAlpha(0f);
        }

        GuiControl numberRoot = RootControl.Find("numberRoot");
        if (numberRoot != null)
        {
            this.numberRoot = numberRoot.GetComponent<Image>();
        }

        scaleEffect = RootControl.GetComponent<ScaleControlEffect>();
    }

    public void SetData(int id)
    {
        Id = id;
        attackButtonType = AttackButtonType.Attack;
        CanClick = true;
        IsActive = true;

        if (numberRoot != null)
        {
            // The sprite name is "icon_0" followed by id + 1, so id 0 gives "icon_01" and id 2
            // gives "icon_03".
            numberRoot.sprite = formManager.GetItemSprite(string.Concat("icon_0", id + 1));
            numberRoot.SetNativeSize();
            // Clearing the material makes the Image fall back to the default UI material.
            numberRoot.material = null;

            RectTransform tr = numberRoot.rectTransform;
            float w = tr.rect.width;
            float h = tr.rect.height;
            // Same sizing rule as elsewhere: native pixel size, doubled when the GUI is not HD.
            int k = (formManager.guiResHD) ? (1) : (2);
            numberRoot.rectTransform.sizeDelta = new Vector2(w * k, h * k);
        }

        Enable();
    }
}

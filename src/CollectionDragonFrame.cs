using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One dragon of the collection: its picture and name. A dragon not yet in the collection shows
/// as a dark silhouette without its name.
/// </summary>
internal class CollectionDragonFrame : GuiFrame
{
    private Image dragonImage;
    private TextMeshProUGUI nameText;
    private bool visible;

    public CollectionDragonFrame(FormManager formManager, LocalizationManager localizationManager) : base(formManager, localizationManager)
    {
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override string PrefabName
    {
        get { return "CollectionDragonFrame"; }
    }

    public bool Visible
    {
        get { return visible; }
        set
        {
            visible = value;
            if (dragonImage != null)
            {
                dragonImage.color = visible ? Color.white : Color.black;
            }

            if (nameText != null)
            {
                nameText.enabled = visible;
            }
        }
    }

    protected override void InitFormControls()
    {
        dragonImage = RootControl.FindComponent<Image>("DragonImage");
        nameText = RootControl.FindComponent<TextMeshProUGUI>("NameText");
    }

    /// <summary>
    /// level is the dragon's level for the player's dragons and the picture's view for the enemies.
    /// </summary>
    public void SetData(Dragon.Element element, int level, bool active, bool isEnemy)
    {
        if (dragonImage != null)
        {
            dragonImage.sprite = isEnemy ? formManager.GetEvilDragonSprite(element, level) : formManager.GetDragonSprite(element, level, false);
        }

        if (nameText != null)
        {
            nameText.text = localizationManager.Translate(string.Format("element_{0}", (int)element));
        }

        Visible = active;
    }
}

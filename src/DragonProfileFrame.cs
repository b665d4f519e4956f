/*
 * Shows a dragon's avatar in a lobby frame, or a default placeholder panel when no dragon is set.
 * InitFormControls looks up the placeholder and the avatar image under the root control, and must
 * run before SetData or SetEmptyDragonImage, which switch between the two.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

internal class DragonProfileFrame : GuiFrame
{
	private const string DRAGON_ICON_MASK = "Dragon_{0}{1}";

	private Image avatarImage;

	private GuiControl avatarDefaultGui;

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
			return "DragonProfileFrame";
		}
	}

	public DragonProfileFrame(FormManager formManager, LocalizationManager localizationManager) :
	base(formManager, localizationManager)
	{
	}

	protected override void InitFormControls()
	{
		this.avatarDefaultGui = this.RootControl.Find("AvatarDefaultPanel");
		GuiControl guiControl = this.RootControl.Find("Avatar");
		if (guiControl != null)
		{
			this.avatarImage = guiControl.GetComponent<Image>();
		}
	}

	public void SetData(Dragon.DragonData data)
	{
		this.avatarDefaultGui.enabled = false;
		this.avatarImage.enabled = true;
		// The sprite is resolved from the dragon's element and level on every call.
		this.avatarImage.sprite = this.GetDragonSprite(data.Element, data.Level);
		
		this.formManager.CorrectAlphaMaterial(this.avatarImage);
    }

	public void SetEmptyDragonImage()
	{
		this.avatarDefaultGui.enabled = true;
		this.avatarImage.enabled = false;
	}

	/// <summary>
	/// Level maps to a sprite stage capped at 4, except that level 10 becomes stage 5; e.g. level 7
	/// gives stage 4 and the key is "Dragon_" plus the element name plus "4". A missing sprite
	/// falls back to the "ability" item sprite.
	/// </summary>
	private Sprite GetDragonSprite(Dragon.Element element, int level)
	{
		int stage = Mathf.Min(level, 4);
		if (level == 10)
		{
			stage = 5;
		}
		Sprite sprite = this.formManager.GetItemSprite(string.Format("Dragon_{0}{1}", element.ToString(), stage.ToString()));
		if (sprite == null)
		{
			sprite = this.formManager.GetItemSprite("ability");
		}
		return sprite;
	}
}

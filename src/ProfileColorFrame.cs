using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Class of the color profile frame.
/// Used to select base dragon color on Player Profile form.
/// </summary>
internal class ProfileColorFrame : GuiFrame
{
	private Button Button;
	private Image Select;
	private Image IconImage;
	private Image DragonImage;

	public ProfileColorFrame(FormManager formManager, LocalizationManager localizationManager) : base(formManager, localizationManager) { }

	/// <summary>
	/// Gets the identifier.
	/// </summary>
	public int   Id            { get; private set; }
	/// <summary>
	/// Gets the color of the body parts.
	/// </summary>
	public Color IconColor     { get; private set; }
	/// <summary>
	/// Gets the color of the dragon.
	/// </summary>
	public Color DragonColor   { get; private set; }

	public override GuiSceneType Scene      { get { return GuiSceneType.Lobby;        } }
	public override string       PrefabName { get { return "ProfileColorFrame";  }   }

	/// <summary>
	/// On click color frame delegate.
	/// </summary>
	/// <param name="id">Index of picked color.</param>
	public delegate void FrameClick(int id);

	/// <summary>
	/// Needs a subscriber before the button is clicked, because it is invoked without a null check.
	/// </summary>
	public event FrameClick OnClick;

	protected override void InitFormControls()
	{
		Button = RootControl.GetComponent<Button>();
		if (Button != null)
		{
			// Reads Id at click time, so it reflects the latest SetData.
			Button.onClick.AddListener(() => OnClick(Id));
		}

		GuiControl iconImage = RootControl.Find("IconImage");
		if (iconImage != null)
		{
			IconImage = iconImage.GetComponent<Image>();
		}
		
		GuiControl dragonImage = RootControl.Find("DragonImage");
		if (dragonImage != null)
		{
			DragonImage = dragonImage.GetComponent<Image>();
		}
		
		GuiControl select = RootControl.Find("Select");
		if (select != null)
		{
			Select = select.GetComponent<Image>();
		}
	}

	/// <summary>
	/// Sets a value indicating whether this <see cref="ProfileColorFrame"/> is selected.
	/// </summary>
	/// <param name="value"><see cref="int" /> - index of color.</param>
	public void SetSelected(int value)
	{
		if (Select != null)
		{
			// Selection is matched by color index.
			Select.enabled = value == Id;
		}
	}

	/// <summary>
	/// Sets content.
	/// </summary>
	/// <param name="id">Identifier of dragon color.</param>
	public void SetData(int id, DragonColorDescription colorDescription)
	{
		// A null description leaves the previous Id and colors unchanged.
		if(colorDescription == null)
			return;

		Id = id;
		IconColor = colorDescription.BaseColor;
		DragonColor = colorDescription.AdditionalColor;
		// DragonImage is set only when IconImage exists, so both children must be present
		// together.
		if (IconImage != null)
		{
			IconImage.color = IconColor;
			// An image without a sprite is hidden rather than shown as a plain tinted block.
			IconImage.enabled = IconImage.sprite != null;

			DragonImage.color = DragonColor;
			DragonImage.enabled = DragonImage.sprite != null;
		}
	}
}

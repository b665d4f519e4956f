using UnityEngine.UI;

/// <summary>
/// Class of the avatar profile frame.
/// Used to select the avatar on Player Profile form
/// </summary>
internal class ProfileAvatarFrame : GuiFrame
{
	private Button Button;
	private Image Avatar;
	private Image Select;
	private UrlImageLoader AvatarLoader;

	public ProfileAvatarFrame(FormManager formManager, LocalizationManager localizationManager) : base(formManager, localizationManager) { }

	/// <summary>
	/// On click on avatar frame delegate.
	/// </summary>
	/// <param name="id">Identifier of picked avatar frame.</param>
	public delegate void FrameClick(string id);

	/// <summary>
	/// Needs a subscriber before the button is clicked, because it is invoked without a null check.
	/// </summary>
	public event FrameClick OnClick;

	/// <summary>
	/// Gets the avatar url.
	/// </summary>
	public string  Url   { get; private set; }

	public override GuiSceneType Scene      { get { return GuiSceneType.Lobby;               } }
	public override string       PrefabName { get { return "ProfileAvatarFrame";             } }

	protected override void InitFormControls()
	{
		Button = RootControl.GetComponent<Button>();
		if (Button != null)
		{
			Button.onClick.AddListener(() => OnClick(Url));
		}

		GuiControl avatar = RootControl.Find("Avatar");
		if (avatar != null)
		{
			Avatar = avatar.GetComponent<Image>();
			AvatarLoader = avatar.gameObject.GetComponent<UrlImageLoader>();
			if (AvatarLoader == null)
			{
				// Added when the prefab has none, so URL avatars can still load.
				AvatarLoader = avatar.gameObject.AddComponent<UrlImageLoader>();
			}
		}

		GuiControl select = RootControl.Find("Select");
		if (select != null)
		{
			Select = select.GetComponent<Image>();
		}
	}

	/// <summary>
	/// Sets a value indicating whether this <see cref="ProfileAvatarFrame"/> is selected.
	/// </summary>
	/// <param name="value"><see cref="string" /> of avatar identifier.</param>
	public void SetSelected(string value)
	{
		if (Select != null)
		{
			// Selection is matched by the avatar string, not by reference.
			Select.enabled = value == Url;
		}
	}

	public void SetData(string url)
	{
		Url = url;

		int id;
		// A numeric value is a built-in avatar id; for example, "12" loads sprite 12. Anything
		// else is loaded as a URL.
		if (int.TryParse(Url, out id))
		{
			if (Avatar != null)
			{
				Avatar.sprite = formManager.GetAvatarSprite(id);
				// Hidden when no sprite exists for the id.
				Avatar.enabled = Avatar.sprite != null;
			}
		}
		else
		{
			if (AvatarLoader != null)
			{
				AvatarLoader.Url = Url;
			}
		}
	}
}

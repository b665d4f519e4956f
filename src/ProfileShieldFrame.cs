/*
 * Lobby widget showing one shield sprite picked by an integer id, plus a selection highlight.
 * SetData stores the id and loads sprite and material from the form manager. SetSelected shows the
 * highlight only when its argument equals that id. A click raises OnClick with the id.
 * InitFormControls must run first, since both setters skip work while their image is missing.
 */
using UnityEngine.UI;

class ProfileShieldFrame  : GuiFrame {

	Button Button;
    Image Select;
    Image Shield;

    public delegate void FrameClick(int id);

	public event FrameClick OnClick;

	public int Id {get;private set;}

	public override GuiSceneType Scene
	{
		get { return GuiSceneType.Lobby; }
	}

	public override string PrefabName
	{
		get { return "ProfileShieldFrame"; }
	}

	public ProfileShieldFrame(FormManager formManager, LocalizationManager localizationManager) : base(formManager, localizationManager)
	{
	}

    protected override void InitFormControls()
    {
		// кнопка
        Button = RootControl.GetComponent<Button>();
        if (Button != null)
        {
            Button.onClick.AddListener(() => { OnClick(Id); });
        }

        GuiControl child = RootControl.Find("Shield");
        if (child != null)
        {
            Shield = child.GetComponent<Image>();
        }

        child = RootControl.Find("Select");
        if (child != null)
        {
            Select = child.GetComponent<Image>();
        }
    }

    public void SetSelected(int value)
    {
		if(Select != null)
		{
			Select.enabled = (value == Id);
		}
    }

    public void SetData(int id)
    {
        Id = id;
		
		if(Shield != null)
		{
			Shield.sprite = formManager.GetShieldSprite(Id);
			Shield.material = formManager.GetShieldMaterial();
			// When the form manager has no sprite for this id, the image is hidden instead of
			// showing an empty graphic.
			Shield.enabled = (Shield.sprite != null);
		}
    }
}

using UnityEngine;
using TMPro;

/// <summary>
///.Provides a form with a title and a message text.
/// </summary>
internal class TextMessageBoxFrame : GuiFrame
{
    private TextMeshProUGUI TitleText;
    private TextMeshProUGUI MessageText;

    private MessageBox messageBox;
    
    private string title = string.Empty;

    private string text = string.Empty;
    
    /// <summary>
    ///.Create a instance of TextMessageBoxFrame class.
    /// </summary>
    /// <param name="formManager">A reference to the FormManager class.</param>
    /// <param name="localizationManager">A reference to the LocalizationManager class.</param>
    /// <param name="messageBox">A reference to the MessageBox class.</param>
    public TextMessageBoxFrame(FormManager formManager, LocalizationManager localizationManager, MessageBox messageBox)
        : base(formManager, localizationManager)
    {
        this.messageBox = messageBox;
    }

    /// <summary>
    ///.Gets the GUI scene to which this frame belongs.
    /// </summary>
    public override GuiSceneType Scene
    {
        get
        {
            return GuiSceneType.Lobby;
        }
    }

    /// <summary>
    ///.Gets the name of the prefab from which this frame is built.
    /// </summary>
    public override string PrefabName
    {
        get
        {
            return "TextMessageBoxFrame";
        }
    }

    /// <summary>
    ///.Gets references to the frame controls.
    /// </summary>
    protected override void InitFormControls()
    {
        // The control names must match the child names in the TextMessageBoxFrame prefab; a
        // missing child leaves its field null.
        GuiControl titleText = this.RootControl.Find("TitleText");

        if (titleText != null)
        {
            this.TitleText = titleText.GetComponent<TextMeshProUGUI>();
        }
        
        GuiControl messageText = this.RootControl.Find("MessageText");

        if (messageText != null)
        {
            this.MessageText = messageText.GetComponent<TextMeshProUGUI>();
        }
    }

    /// <summary>
    ///.Enable frame for use.
    /// </summary>
    public override void Enable()
    {
        base.Enable();

        // Both texts are set only when at least two args exist; with fewer, the frame keeps the
        // title and text it held before, which start as empty strings.
        if (messageBox.args.Length > 1)
        {
            // The "as" cast yields null rather than throwing when an argument is not a string.
            this.title = messageBox.args[0] as string;
            this.text = messageBox.args[1] as string;
            
        }

        // These fields stay null if InitFormControls found no matching control, so the assignments
        // here depend on the prefab containing both TitleText and MessageText.
        this.TitleText.text = this.title;
        this.MessageText.text = this.text;
    }
}

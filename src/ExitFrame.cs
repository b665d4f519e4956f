/*
 * Asks whether to leave the game from the lobby. The exit button quits the application, and the
 * play button plays a tap sound and hides the message box. Enable turns off the effects camera
 * that was found at init, and Disable turns it back on, so those two calls must stay paired.
 */
using UnityEngine;
using UnityEngine.UI;

class ExitFrame : GuiFrame
{
    private Button exitButton;
    private Button playButton;
    private GameObject effectCamera;

    MessageBox messageBox;

    public ExitFrame(FormManager formManager, LocalizationManager localizationManager, MessageBox messageBox) : base(formManager, localizationManager)
    {
        this.messageBox = messageBox;
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override string PrefabName
    {
        get { return "ExitFrame"; }
    }

    protected override void InitFormControls()
    {
        GuiControl exitButtonControl = RootControl.Find("ExitButton");
        if (exitButtonControl != null)
        {
            exitButton = exitButtonControl.GetComponent<Button>();
            exitButton.onClick.AddListener(OnExitButton);
        }

        GuiControl playButtonControl = RootControl.Find("PlayButton");
        if (playButtonControl != null)
        {
            playButton = playButtonControl.GetComponent<Button>();
            playButton.onClick.AddListener(OnCloseClick);
        }

        // The camera is looked up once here. Enable and Disable use it directly, so it must exist
        // when this frame is built.
        effectCamera = Utils3D.FindFxCamera();
    }

    private void OnExitButton()
    {
        formManager.QuitApplication();
    }

    private void OnCloseClick()
    {
        formManager.PlaySound("tap");
        messageBox.Hide();
    }

    public override void Enable()
    {
        base.Enable();

        // Only the sound is guarded against a missing form manager; the camera line below runs in
        // either case.
        if (formManager != null)
            formManager.PlaySound("exit");

        effectCamera.gameObject.SetActive(false); 
    }

    public override void Disable() 
    {        
        base.Disable(); 
        effectCamera.gameObject.SetActive(true); 
    }

    public override void Dispose()
    {
        // The button references are dropped before the base dispose, but their click listeners are
        // not removed here.
        exitButton = null;
        playButton = null;
        base.Dispose();
    }
}

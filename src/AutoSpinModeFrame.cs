/*
 * Shows a lobby message box whose only wired control is the OK button, which asks the form manager
 * to hide the current message box.
 */
using TMPro;
using UnityEngine.UI;
using UnityEngine;

internal class AutoSpinModeFrame : GuiFrame
{
    private Button okButton;

    private ScaleControlEffect scaleEffect;

    private bool isButtonClicked;

    private TextMeshProUGUI TimerText;

    private TimerController timerController;

    private TextMeshProUGUI MessageText;
    private TextMeshProUGUI ButtonText;

    public AutoSpinModeFrame(FormManager formManager, LocalizationManager localizationManager)
        : base(formManager, localizationManager)
    {
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override string PrefabName
    {
        get { return "AutoSpinModeFrame"; }
    }

    protected override void InitFormControls()
    {
        GuiControl okControl = RootControl.Find("OkButton");
        if (okControl != null)
        {
            // Without an OkButton child, no click handler is attached.
            okButton = okControl.GetComponent<Button>();
            okButton.onClick.AddListener(OnOkButtonClick);
        }
    }

    private void OnOkButtonClick()
    {
        // Closing goes through the form manager, not through this frame's Disable.
        formManager.HideMessageBox();
    }

    public override void Disable()
    {
        base.Disable();
    }

    public override void Dispose()
    {
        // Drops the button reference before the base dispose runs; the click listener added in
        // InitFormControls is left attached.
        okButton = null;
        base.Dispose();
    }
}

using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Notice of the reward given for an ad: the reward text and up to two icons, opened over the lobby
/// by FormManager.ShowNotifyForm and closed by its button.
/// </summary>
internal class NotifyForm : GuiForm
{
    private Button closeButton;
    private TextMeshProUGUI rewardText;
    private Image icon;
    private Image icon2;

    public NotifyForm(FormManager formManager, LocalizationManager localizationManager)
        : base(formManager, localizationManager)
    {
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override FormType Type
    {
        get { return FormType.NotifyForm; }
    }

    public override string PrefabName
    {
        get { return "NotifyForm"; }
    }

    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);
        // Without a root the controls stay null and SetData changes nothing.
        if (Root == null || RootControl == null)
            return;

        InitControls();
    }

    public void InitControls()
    {
        GuiControl _closeButton = RootControl.Find("CloseButton");
        if (_closeButton != null)
        {
            closeButton = _closeButton.GetComponent<Button>();
            if (closeButton != null)
            {
                closeButton.onClick.AddListener(this.CloseButtonClick);
            }
        }

        rewardText = RootControl.FindComponent<TextMeshProUGUI>("RewardText");
        icon = RootControl.FindComponent<Image>("Icon");
        icon2 = RootControl.FindComponent<Image>("Icon2");
    }

    /// <summary>
    /// The icons are sprite names of the loaded atlases; an empty name, or one with no sprite,
    /// hides that icon.
    /// </summary>
    public void SetData(string reward, string iconName, string icon2Name)
    {
        if (rewardText != null)
        {
            rewardText.text = reward;
        }

        SetIcon(icon, iconName);
        SetIcon(icon2, icon2Name);
    }

    private void SetIcon(Image image, string spriteName)
    {
        if (image == null)
            return;

        image.sprite = string.IsNullOrEmpty(spriteName) ? null : formManager.GetItemSprite(spriteName);
        formManager.CorrectAlphaMaterial(image);
        image.gameObject.SetActive(image.sprite != null);
    }

    public override void Show()
    {
        formManager.PlaySound("open_menu");
        base.Show();
    }

    private void CloseButtonClick()
    {
        if (formManager != null)
        {
            formManager.PlaySound("tap");
        }
        Hide();
    }
}

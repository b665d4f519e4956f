/// <summary>
/// Works like MessageBox but reports FormType.MessageBoxSmall and loads the MessageBoxSmall prefab;
/// since its Type differs, showing and hiding it never touches the roulette graphic.
/// </summary>
internal class MessageBoxSmall : MessageBox
{
    public MessageBoxSmall(FormManager formManager, LocalizationManager localizationManager, AppConfig config, FxManager fxManager, IPathBuilder pathBuilder) : base(formManager, localizationManager, config, fxManager, pathBuilder)
    {
    }

    public override FormType Type
    {
        get
        {
            return FormType.MessageBoxSmall;
        }
    }

    public override string PrefabName
    {
        get
        {
            return "MessageBoxSmall";
        }
    }

    public override void Show()
    {
        base.Show();
    }
}

/// <summary>
/// A DragonItemFrame that keeps all its behaviour but loads the DragonItemCentralFrame prefab.
/// </summary>
internal class DragonItemCentralFrame : DragonItemFrame
{
    public override string PrefabName => "DragonItemCentralFrame";
    public DragonItemCentralFrame(FormManager formManager, LocalizationManager localizationManager)
        : base(formManager, localizationManager)
    {
    }
}

/// <summary>
/// Dragon colour ids 0 to 23 from cfg/dragon_color.xml and the server's "color"; the code
/// casts ids straight to this type, so only the default colour is named here.
/// </summary>
public enum DragonColorType
{
    LemonLime = 0
}

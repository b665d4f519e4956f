/// <summary>
/// Tab of the dragon defense form.
/// </summary>
public enum DragonDefenseType
{
    Dragons,
    Friends
}

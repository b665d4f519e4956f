/// <summary>
/// What a bonus button shows and does: its kind, the count on it and the action of a click.
/// </summary>
public class BonusButtonData
{
    public BonusButtonType type;
    public int value;
    public System.Action onClick;
}

/// <summary>
/// Holds what one dragon item slot displays: a dragon or an ability, a position, and display
/// states. Assigning Dragon or Ability through their private setters resets IconState and sets
/// AbilityUnlockLevel to 0; this happens in the constructors, AddDragon and RemoveDragonData. The
/// reset gives a locked icon when a value is present and an empty icon for null. Callers that need
/// another icon state, such as DragonIcon, must set it afterwards. The parameterless constructor
/// assigns nothing. CENTRAL_POSITION is -1, the position the frames above pass.
/// </summary>
public class DragonsFrameItemData
{
	public const int CENTRAL_POSITION = -1;

	private Dragon.DragonData _dragon;

	private Dragon.AbilityData _ability;

	public Dragon.DragonData Dragon
	{
		get
		{
			return _dragon;
		}
		private set
		{
			_dragon = value;
			SetDefaultStateDragon();
		}
	}

	public Dragon.AbilityData Ability
	{
		get
		{
			return _ability;
		}
		private set
		{
			_ability = value;
			SetDefaultStateAbility();
		}
	}

	public int Position { get; private set; }

	public int AbilityUnlockLevel { get; set; }

	public DragonItemFrameState FrameState { get; set; }

	public DragonItemIconState IconState { get; set; }

	public DragonItemVisibleState VisibilityState { get; set; }

    public DragonsFrameItemData(Dragon.DragonData dragon, int position)
    {
        Dragon = dragon;
        Position = position;
    }

    public DragonsFrameItemData(Dragon.AbilityData ability, int position)
    {
        Ability = ability;
        Position = position;
    }

    public DragonsFrameItemData()
    {
    }

    public void AddDragon(Dragon.DragonData newDragon)
	{
        this.Dragon = newDragon;
    }

    public Dragon.DragonData RemoveDragonData()
    {
        Dragon.DragonData lDragon = this.Dragon;
        this.Dragon = null;
        return lDragon;
    }

    private void SetDefaultStateDragon()
	{
        IconState = ((Dragon == null) ? DragonItemIconState.EmptyDragon : DragonItemIconState.LockDragonIcon);
        AbilityUnlockLevel = 0;
    }

    private void SetDefaultStateAbility()
    {
        IconState = ((Ability != null) ? DragonItemIconState.LockAbilityIcon : DragonItemIconState.EmptyAbility);
        AbilityUnlockLevel = 0;
    }
}

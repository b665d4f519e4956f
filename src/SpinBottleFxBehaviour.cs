/// <summary>
/// The bottle of free spins offered for watching a video; it stays while shown.
/// </summary>
class SpinBottleFxBehaviour : FxBehaviour
{
    public bool isShowed;

    public void ShowBottle()
    {
        isShowed = true;
        SetTrigger("show");
    }

    public void HideBottle()
    {
        isShowed = false;
        SetTrigger("hide");
    }
}

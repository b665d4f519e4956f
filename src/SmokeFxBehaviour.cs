/// <summary>
/// Smoke over a broken building; it plays until the building stops it.
/// </summary>
class SmokeFxBehaviour : FxBehaviour
{
}

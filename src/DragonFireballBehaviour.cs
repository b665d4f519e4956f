/// <summary>
/// The fireball of a dragon's attack; it plays for its life time from fx.xml.
/// </summary>
class DragonFireballBehaviour : FxBehaviour
{
}

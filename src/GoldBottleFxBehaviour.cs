/// <summary>
/// The gold bottle of the roulette; it plays for its life time from fx.xml.
/// </summary>
class GoldBottleFxBehaviour : FxBehaviour
{
}

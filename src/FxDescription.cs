/// <summary>
/// One "effect" entry of cfg/fx.xml: the prefab name, how long it lives (-1 when not given), the
/// FxBehaviour to attach, the layer to draw on and whether it is placed in the scene.
/// </summary>
public class FxDescription
{
    public FxDescription(string name, float lifeTime, string behaviourName, string layerName, bool inScene)
    {
        Name = name;
        LifeTime = lifeTime;
        BehaviourName = behaviourName;
        LayerName = layerName;
        InScene = inScene;
    }

    public string Name { get; private set; }
    public float LifeTime { get; private set; }
    public string BehaviourName { get; private set; }
    public string LayerName { get; private set; }
    public bool InScene { get; private set; }
}

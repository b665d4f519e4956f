using UnityEngine;

/// <summary>
/// Bends the text on this object along an arc while enabled; CurveScale is how strongly. The
/// engine stand-in draws no text, so the value is only kept.
/// </summary>
internal class VertexAttributeUIModifier : MonoBehaviour
{
    public float CurveScale;
}

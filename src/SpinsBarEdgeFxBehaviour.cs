using UnityEngine;

/// <summary>
/// The glowing edge of the spins bar, placed where the bar's fill ends.
/// </summary>
class SpinsBarEdgeFxBehaviour : FxBehaviour
{
    /// <summary>
    /// angle is in radians about the z axis; blend is written into the materials' _Blend.
    /// </summary>
    public void SetParams(Vector3 position, float blend, float angle)
    {
        transform.position = position;
        transform.localRotation = Quaternion.Euler(0f, 0f, angle * Mathf.Rad2Deg);

        foreach (Material m in Materials)
        {
            m.SetFloat("_Blend", blend);
        }
    }
}

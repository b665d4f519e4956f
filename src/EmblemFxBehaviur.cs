using UnityEngine;

/// <summary>
/// A player's crest standing on an island; SetImage picks the shield image it shows.
/// </summary>
class EmblemFxBehaviur : FxBehaviour
{
    private int shieldId = -1;

    public void Reset()
    {
        ResetPositionAndScale();
        transform.localRotation = Quaternion.identity;
    }

    public void ResetPositionAndScale()
    {
        transform.localPosition = Vector3.zero;
        transform.localScale = Vector3.one;
    }

    public void SetImage(int shieldId)
    {
        this.shieldId = shieldId;
        SetTrigger("show");
    }

    /// <summary>
    /// The crest leaves its island for its first parent, so it outlives the island, and is stopped.
    /// </summary>
    public void StopEmblem()
    {
        if (originalParent != null)
        {
            SetParent(originalParent);
        }
        Stop();
    }
}

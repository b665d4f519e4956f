using UnityEngine;

/// <summary>
/// The push notice service. Instance is the one in the scene; Init applies the player's
/// notification settings again after they change.
/// </summary>
internal abstract class IPushManager : MonoBehaviour
{
    public static IPushManager Instance { get; protected set; }

    public abstract void Init();
}

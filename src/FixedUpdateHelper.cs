using System;
using UnityEngine;

/// <summary>
/// Raises OnFixedUpdate on each fixed step of the engine, for code that is not a MonoBehaviour.
/// </summary>
class FixedUpdateHelper : MonoBehaviour
{
    public event EventHandler OnFixedUpdate;

    private void FixedUpdate()
    {
        if (OnFixedUpdate != null)
        {
            OnFixedUpdate(this, EventArgs.Empty);
        }
    }
}

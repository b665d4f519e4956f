/*
 * Relays Unity's Update, OnEnable and OnDisable callbacks to C# events, so plain objects can
 * follow the frame loop and activation changes.
 */
using UnityEngine;

using System;

internal class RootGuiControl : MonoBehaviour
{
    public event EventHandler OnUpdate;
    public event EventHandler OnEnabled;
    public event EventHandler OnDisabled;

    void Update()
    {
        if (OnUpdate != null) OnUpdate(this, EventArgs.Empty);
    }

    private void OnEnable()
    {
        if (OnEnabled != null) OnEnabled.Invoke(this, EventArgs.Empty);
    }

    private void OnDisable()
    {
        if (OnDisabled != null) OnDisabled.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Drops the subscribers of all three events; the Unity callbacks still run afterwards but
    /// raise nothing.
    /// </summary>
    public void RemoveListeners()
    {
        OnUpdate = null;
        OnDisabled = null;
        OnEnabled = null;
    }
}

using System;
using UnityEngine;

/// <summary>
/// Native dialogs of the device. The device's dialog is not part of this build: Show logs the
/// request, and onClose gets the answer when the player presses a button.
/// </summary>
internal static class GUIUtils
{
    public static class NativeConfirmUpdatePopup
    {
        public static void Show(Action<bool> onClose)
        {
            Debug.Log("Native update popup: a new version of the app is required");
        }
    }
}

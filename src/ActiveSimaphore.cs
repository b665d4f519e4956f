using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Reports a pointer entering this object, e.g. a touch on an input field.
/// </summary>
internal class ActiveSimaphore : MonoBehaviour, IPointerEnterHandler
{
    public event EventHandler OnPointerEnterEvent;

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (OnPointerEnterEvent != null)
        {
            OnPointerEnterEvent(this, EventArgs.Empty);
        }
    }
}

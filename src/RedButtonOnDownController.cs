using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The roulette's spin button. It tells whether it is held down, which RouletteForm uses to turn
/// a long press into auto-spin, and shows its pressed sprite while held or while the wheel turns.
/// While auto-spin runs it stays down on release (CanUnpress false).
/// </summary>
internal class RedButtonOnDownController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    /// <summary>
    /// Raised when a press ends by release or by the pointer leaving the button.
    /// </summary>
    public event EventHandler OnButtonExit;

    public bool CanUnpress = true;

    public bool IsAutoSpinActive;

    /// <summary>
    /// While set, presses are ignored.
    /// </summary>
    public bool InTutorialLock;

    private bool spinning;
    private bool shownDown;
    private Sprite upSprite;

    public bool IsPressed { get; private set; }

    /// <summary>
    /// Keeps the button down while the wheel turns.
    /// </summary>
    public void SetParams(bool wheelSpinning)
    {
        spinning = wheelSpinning;
        ShowDown(spinning || IsPressed);
    }

    /// <summary>
    /// Presses or releases the button from code, as auto-spin does.
    /// </summary>
    public void OnDownEvent(bool down)
    {
        IsPressed = down;
        ShowDown(spinning || IsPressed);
    }

    /// <summary>
    /// While auto-spin keeps it down, the button clicks itself every frame; the roulette takes a
    /// click only once the wheel is idle again.
    /// </summary>
    private void Update()
    {
        if (IsAutoSpinActive && IsPressed)
        {
            GetComponent<Button>().onClick.Invoke();
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!InTutorialLock)
        {
            OnDownEvent(true);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        Release();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Release();
    }

    private void Release()
    {
        if (!IsPressed || !CanUnpress)
        {
            return;
        }

        OnDownEvent(false);
        if (OnButtonExit != null)
        {
            OnButtonExit(this, EventArgs.Empty);
        }
    }

    private void ShowDown(bool down)
    {
        Button button = GetComponent<Button>();
        if (button == null || button.image == null || down == shownDown)
        {
            return;
        }

        if (down)
        {
            upSprite = button.image.sprite;
            button.image.sprite = button.spriteState.pressedSprite;
        }
        else
        {
            button.image.sprite = upSprite;
        }

        shownDown = down;
    }
}

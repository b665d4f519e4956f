using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Grows the control a little while a pointer presses it and shrinks it back on release. It is
/// switched off with SetActive(false) while the control is hidden or animated by other means.
/// </summary>
internal class HoverEffect : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    private const float PRESSED_SCALE = 1.1f;
    private const float SCALE_SPEED = 2f;

    private bool active = true;
    private bool pressed;
    private bool animating;

    public void SetActive(bool value)
    {
        active = value;
        if (!active)
        {
            SkipAnimation();
        }
    }

    /// <summary>
    /// Ends a running grow or shrink at once, back at scale 1.
    /// </summary>
    public void SkipAnimation()
    {
        pressed = false;
        if (animating)
        {
            animating = false;
            transform.localScale = Vector3.one;
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (active && enabled)
        {
            pressed = true;
            animating = true;
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        pressed = false;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        pressed = false;
    }

    private void Update()
    {
        if (!animating)
        {
            return;
        }

        Vector3 target = pressed ? new Vector3(PRESSED_SCALE, PRESSED_SCALE, 1f) : Vector3.one;
        transform.localScale = Vector3.MoveTowards(transform.localScale, target, SCALE_SPEED * Time.deltaTime);
        if (!pressed && transform.localScale == Vector3.one)
        {
            animating = false;
        }
    }
}

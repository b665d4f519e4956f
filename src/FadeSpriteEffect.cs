/*
 * Fades the alpha of every UI Graphic (including TextMeshPro text), SpriteRenderer and RawImage
 * found under the GuiControl on this GameObject, active or not. AlphaShow sets the starting alpha
 * (0 to show, 1 to hide) and stores the fade time, direction and loop count. Update then adds a
 * per-frame alpha step until the fade time has passed. At that point it snaps to the end alpha,
 * reverses direction, restarts the timer and counts down the loops. OnFadeFinish is raised when
 * the count reaches zero. Reset and Dispose put everything back to full opacity.
 */
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[Obfuscation(Exclude = true, ApplyToMembers = false)]
internal class FadeSpriteEffect : MonoBehaviour
{
    public event EventHandler OnFadeFinish;

    private GuiControl RootControl;
    /// <summary>
    /// Remaining fades: each finished fade takes one off, 0 leaves Update idle, and -1 makes the
    /// fade reverse without end.
    /// </summary>
    private int loopCount;

    /// <summary>
    /// Used as a running clock: Update adds deltaTime to it and compares it with finishTime.
    /// </summary>
    private float startTime = -1;
    private float finishTime = -1;

    /// <summary>
    /// +1 while fading in, -1 while fading out; it is the sign of the per-frame alpha step.
    /// </summary>
    private int transitionState = 1;
    
    /// <summary>
    /// Seconds per fade. With 0, the first Update already reaches finishTime, so the snap happens
    /// without the division being reached.
    /// </summary>
    private float transitionTime = 1;

    public void Start()
    {
        RootControl = gameObject.GetComponent<GuiControl>();
    }
    
    public void SetAlpha(float alpha)
    {
        // Fetched lazily because AlphaShow can run before Start on this component.
        if (RootControl == null)
        {
            RootControl = gameObject.GetComponent<GuiControl>();
        }
        
        if (RootControl != null)
        {
            // The true argument includes inactive children, so objects switched on later already
            // have the right alpha.
            Graphic[] childs = RootControl.GetComponentsInChildren<Graphic>(true);
            for (var i = 0; i < childs.Length; i++)
            {
                if (childs[i] is TextMeshProUGUI)
                {
                    var color = (childs[i] as TextMeshProUGUI).color;
                    (childs[i] as TextMeshProUGUI).color = new Color(color.r, color.g, color.b, alpha);
                }
                else
                {
                    // Only alpha is replaced; RGB tints set elsewhere are kept.
                    childs[i].color = new Color(childs[i].color.r, childs[i].color.g, childs[i].color.b, alpha);    
                }
                
            }

            SpriteRenderer[] spriteRenderers = RootControl.GetComponentsInChildren<SpriteRenderer>(true);
            for (var i = 0; i < spriteRenderers.Length; i++)
            {
                spriteRenderers[i].color = new Color(spriteRenderers[i].color.r, spriteRenderers[i].color.g, spriteRenderers[i].color.b, alpha);
            }
            
            var rawImages = RootControl.GetComponentsInChildren<RawImage>(true);
            for (var i = 0; i < rawImages.Length; i++)
            {
                rawImages[i].color = new Color(rawImages[i].color.r, rawImages[i].color.g, rawImages[i].color.b, alpha);    
            }
        }
    }

    /// <summary>
    /// Alpha is not clamped here; overshoot past 0 or 1 is corrected by the snap in Update when the
    /// fade ends.
    /// </summary>
    private void AddAlpha(float alpha)
    {
        // Unlike SetAlpha this does not fetch the control; it is only reached from Update, which
        // already requires it.
        if (RootControl == null)
        {
            return;
        }
        
        if (RootControl != null)
        {
            Graphic[] childs = RootControl.GetComponentsInChildren<Graphic>(true);
            for (var i = 0; i < childs.Length; i++)
            {
                if (childs[i] is TextMeshProUGUI)
                {
                    var color = (childs[i] as TextMeshProUGUI).color;
                    (childs[i] as TextMeshProUGUI).color = new Color(color.r, color.g, color.b, color.a + alpha);
                }
                else
                {
                    childs[i].color = new Color(childs[i].color.r, childs[i].color.g, childs[i].color.b, childs[i].color.a + alpha);    
                }
                
            }
            
            SpriteRenderer[] spriteRenderers = RootControl.GetComponentsInChildren<SpriteRenderer>(true);
            for (var i = 0; i < spriteRenderers.Length; i++)
            {
                spriteRenderers[i].color = new Color(spriteRenderers[i].color.r, spriteRenderers[i].color.g, spriteRenderers[i].color.b, spriteRenderers[i].color.a + alpha);
            }
            
            var rawImages = RootControl.GetComponentsInChildren<RawImage>(true);
            for (var i = 0; i < rawImages.Length; i++)
            {
                rawImages[i].color = new Color(rawImages[i].color.r, rawImages[i].color.g, rawImages[i].color.b, rawImages[i].color.a + alpha);    
            }
        }
    }
    
    public void AlphaShow(bool show, float time)
    {
        AlphaShow(show, time, 1);
    }
    
    /// <summary>
    /// Example: AlphaShow(true, 0.5f, 2) sets alpha to 0, fades in over 0.5 s, fades back out over
    /// 0.5 s, then raises OnFadeFinish.
    /// </summary>
    public void AlphaShow(bool show, float time, int loop)
    {
        if (RootControl == null)
        {
            RootControl = gameObject.GetComponent<GuiControl>();
        }
        if (RootControl != null)
        {
            transitionTime = time;
            loopCount = loop;
            transitionState = show ? 1 : -1;
            
            // The start value is the opposite of the target, so the fade always covers the full 0
            // to 1 range.
            SetAlpha(show ? 0 : 1);
                        
            startTime = Time.time;
            finishTime = Time.time + transitionTime;
        }
    }

    private void Update()
    {
        if (RootControl == null || loopCount == 0)
        {
            return;
        }
        
        startTime += Time.deltaTime;
        if (startTime >= finishTime)
        {
            // Snaps to the exact end value so frame-time rounding cannot leave alpha at, say,
            // 0.98.
            if (transitionState == 1)
            {
                SetAlpha(1);
            }
            else
            {
                SetAlpha(0);
            }

            // Endless mode: the count stays -1, so the event below is never raised.
            if (loopCount == -1)
            {
                transitionState *= -1;
                
                startTime = Time.time;
                finishTime = Time.time + transitionTime;    
            }
            else
            {
                loopCount--;
                transitionState *= -1;
                
                startTime = Time.time;
                finishTime = Time.time + transitionTime;
            }
            
            if (loopCount == 0 && OnFadeFinish != null)
            {
                // The sender is null, not this component.
                OnFadeFinish(null, EventArgs.Empty);
            }
        }
        else
        {
            // At 60 fps with transitionTime 0.5 the step is about 0.0167 / 0.5 ≈ 0.033, so roughly
            // 30 frames per fade.
            AddAlpha(transitionState * Time.deltaTime / transitionTime);
        }
    }

    public void Reset()
    {
        if (RootControl != null)
        {        
            SetAlpha(1);
            // Setting the count to 0 makes Update return early, which halts any running fade.
            loopCount = 0;
        }
    }

    public void Dispose()
    {
        if (RootControl != null)
        {
            SetAlpha(1);
        }
        
        // With no control, Update stays idle until AlphaShow fetches it again.
        RootControl = null;
    }

    internal void RemoveAllListeners()
    {
        OnFadeFinish = null;
    }
}

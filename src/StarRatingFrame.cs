/*
 * Shows a single star icon in the lobby that can be scaled in, pulsed, faded, moved to a point and
 * spun. InitFormControls caches the scale, fade, move and rotate effects from the root control,
 * and the Image under "iconImage". The other methods then drive those cached references, so they
 * are meant to run after initialization. MoveToPoint subscribes to the move effect's finish event.
 * OnFrameMoveFinish removes that subscription and re-raises it as onMoveFinish with this frame as
 * sender.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

class StarRatingFrame : GuiFrame
{
    /// <summary>
    /// Raised from OnFrameMoveFinish once a move started by MoveToPoint completes.
    /// </summary>
    public event EventHandler onMoveFinish;

    private ScaleControlEffect scaleEffect;
    private FadeSpriteEffect fadeEffect;
    private MoveControlEffect moveEffect;
    private RotateControlEffect rotateEffect;

    private Image iconImage;

    public StarRatingFrame(FormManager formManager)
        : base(formManager, null)
    {

    }

    public override GuiSceneType Scene
    {
        get
        {
            return GuiSceneType.Lobby;
        }
    }

    public override string PrefabName
    {
        get
        {
            return "StarRatingFrame";
        }
    }

    protected override void InitFormControls()
    {
        scaleEffect = RootControl.GetComponent<ScaleControlEffect>();
        fadeEffect = RootControl.GetComponent<FadeSpriteEffect>();
        moveEffect = RootControl.GetComponent<MoveControlEffect>();
        rotateEffect = RootControl.GetComponent<RotateControlEffect>();

        GuiControl iconImage = RootControl.Find("iconImage");
        if (iconImage != null)
        {
            this.iconImage = iconImage.GetComponent<Image>();
        }
    }

    public void SetIcon(string name)
    {
        if (iconImage != null)
        {
            // The sprite is fetched by item name and its alpha material corrected before sizing.
            iconImage.sprite = formManager.GetItemSprite(name);
            formManager.CorrectAlphaMaterial(iconImage);
            // SetNativeSize sets the rect to the sprite's pixel size, which the next lines then
            // scale.
            iconImage.SetNativeSize();
            RectTransform tr = iconImage.rectTransform;
            float w = tr.rect.width;
            float h = tr.rect.height;
            // The factor is 1 on HD GUI and 2 otherwise, so a 64x64 sprite becomes 128x128 on
            // non-HD.
            int k = (formManager.guiResHD) ? (1) : (2);
            iconImage.rectTransform.sizeDelta = new Vector2(w * k, h * k);
        }
    }

    public Vector3 GetScreenPos()
    {
        if (RootControl != null)
            return RootControl.transform.localPosition;
        return Vector3.zero;
    }

    public void SetScreenPos(Vector3 pos)
    {
        if (RootControl != null)
            RootControl.transform.localPosition = pos;
    }

    public void PlayScaleAnim()
    {
        // Starting at 10x makes the first step a drop from 10 to 1, followed by an overshoot to
        // 1.2 and 1.1 that settles back at 1.
        scaleEffect.transform.localScale = new Vector3(10, 10, 10);

        List<Vector3> scales = new List<Vector3>
        {
            Vector3.one,
            new Vector3(1.2f, 1.2f, 1),
            Vector3.one,
            new Vector3(1.1f, 1.1f, 1),
            Vector3.one
        };
        // Five durations match the five scale targets above and add up to 0.65 seconds.
        List<float> times = new List<float> { 0.2f, 0.15f, 0.1f, 0.1f, 0.1f };
        scaleEffect.Scale(scales, times);

        // Alpha is forced to 0 first so a replay fades in from invisible, even if the star was
        // already showing.
        fadeEffect.SetAlpha(0f);
        fadeEffect.AlphaShow(true, 0.3f);
    }

    public void PlayQuakeAnim()
    {
        // The size is reset to 1 so the pulse goes 1 to 1.5 and back to 1, even if another scale
        // animation left it elsewhere.
        scaleEffect.transform.localScale = Vector3.one;

        List<Vector3> scales = new List<Vector3>
        {
            new Vector3(1.5f, 1.5f, 1),
            Vector3.one,
        };
        List<float> times = new List<float> { 0.2f, 0.1f };
        scaleEffect.Scale(scales, times);
    }

    public void MoveToPoint(Vector3 pos, float time)
    {
        if (moveEffect != null)
        {
            moveEffect.Move(pos, time);
            // Each call adds one subscription, and OnFrameMoveFinish removes one when the move
            // ends.
            moveEffect.OnMoveFinish += new EventHandler(OnFrameMoveFinish);
        }
    }

    void OnFrameMoveFinish(object sender, EventArgs e)
    {
        if (moveEffect != null)
        {
            // Unsubscribing before forwarding keeps this handler from firing again on the next,
            // unrelated move.
            moveEffect.OnMoveFinish -= new EventHandler(OnFrameMoveFinish);

            if (onMoveFinish != null)
                onMoveFinish(this, EventArgs.Empty);
        }
    }

    public void StartRotate(float speed)
    {
        if (rotateEffect != null)
            rotateEffect.Rotate(Vector3.forward, speed);
    }

    public void StopRotate()
    {
        if (rotateEffect != null)
            rotateEffect.Stop();
    }

    public override void Dispose()
    {
        scaleEffect = null;
        fadeEffect = null;
        base.Dispose();
    }
}

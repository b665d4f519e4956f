/*
 * Plays a one-shot burst effect. PlayAnim schedules a start time and waits in an update handler.
 * At the start, the content scales up in steps and fades in while the left and right holders slide
 * apart. When the scaling ends, a final scale step and a fade-out run. When the fade ends, the
 * frame resets and raises onEffectFadeFinish. Reset cancels any stage by unsubscribing every
 * handler and restoring positions and alpha.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

class RouletteAutoSpinFrame : GuiFrame
{
    private MoveControlEffect moveEffectLeft;
    private MoveControlEffect moveEffectRight;

    private ScaleControlEffect scaleEffect;
    private FadeSpriteEffect fadeEffect;

    /// <summary>
    /// True from PlayAnim until Reset. A new PlayAnim call checks it so that handlers don't stack.
    /// </summary>
    private bool isInTransition;

    private float startAnimTime;
    private float moveOffsetX;

    public event EventHandler onEffectFadeFinish;

    public RouletteAutoSpinFrame(FormManager formManager) : base(formManager, null)
    {
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override string PrefabName
    {
        get { return "RouletteAutoSpinFrame"; }
    }

    protected override void InitFormControls()
    {
        GuiControl child = RootControl.Find("ContentHolder");

        if (child != null)
        {
            scaleEffect = child.GetComponent<ScaleControlEffect>();
            fadeEffect = child.GetComponent<FadeSpriteEffect>();
        }


        child = RootControl.Find("LeftHolder");
        if (child != null)
        {
            moveEffectLeft = child.GetComponent<MoveControlEffect>();
        }

        child = RootControl.Find("RightHolder");
        if (child != null)
        {
            moveEffectRight = child.GetComponent<MoveControlEffect>();
        }
    }

    void onUpdate(object sender, EventArgs e)
    {
        // PlayAnim(0.5f, 100f) called at t=10 starts the burst on the first update after t=10.5.
        // The handler unsubscribes first, so the burst starts only once.
        if(Time.time > startAnimTime)
        {
            RootGuiControl.OnUpdate -= onUpdate;
            scaleEffect.transform.localScale = Vector3.one;
            scaleEffect.OnScaleFinish += onScaleFinish;

            // Each size is paired with the duration at the same position: 1 over 0.2 s, then 1.1
            // and 1.2 over 0.5 s each.
            var listSizes = new List<Vector3> { Vector3.one, new Vector3(1.1f, 1.1f, 1f), new Vector3(1.2f, 1.2f, 1f) };
            var listTimes = new List<float> { 0.2f, 0.5f, 0.5f };
            scaleEffect.Scale(listSizes, listTimes);

            fadeEffect.SetAlpha(0f);
            fadeEffect.AlphaShow(true, 0.4f);

            // With moveOffset 100, the left holder moves to x=-100 and the right holder to x=100,
            // both over 1.8 s.
            MoveToPoint(new Vector3(-moveOffsetX, 0, 0), 1.8f, moveEffectLeft);
            MoveToPoint(new Vector3(moveOffsetX, 0, 0), 1.8f, moveEffectRight);
        }
    }

    public Vector3 GetScreenPos()
    {
        if (RootControl != null)
        {
            return RootControl.transform.localPosition;
        }
        return Vector3.zero;
    }

    public void SetScreenPos(Vector3 pos)
    {
        if (RootControl != null)
        {
            RootControl.transform.localPosition = pos;
        }
    }

    public void PlayAnim(float timeOffset, float moveOffset)
    {
        if(isInTransition)
        {
            // Restarting mid-animation first cancels the running stages and clears offsets and
            // alpha.
            Reset();
        }
        isInTransition = true;
        startAnimTime = Time.time + timeOffset;
        moveOffsetX = moveOffset;
        RootGuiControl.OnUpdate += onUpdate;
    }

    void onScaleFinish(object sender, EventArgs e)
    {
        scaleEffect.OnScaleFinish -= onScaleFinish;

        // The scale stays at 1.2 for 0.5 s while the content fades out over the same time.
        var listSizes = new List<Vector3> { new Vector3(1.2f, 1.2f, 1f) };
        var listTimes = new List<float> { 0.5f };
        scaleEffect.Scale(listSizes, listTimes);

        fadeEffect.AlphaShow(false, 0.5f);
        fadeEffect.OnFadeFinish += onFadeFinish;
    }

    public void MoveToPoint(Vector3 pos, float time, MoveControlEffect moveEffect)
    {
        if (moveEffect != null)
            moveEffect.Move(pos, time);
    }

    void onFadeFinish(object sender, EventArgs e)
    {
        // Reset runs before the event, so a listener can call PlayAnim again and will find
        // isInTransition false.
        Reset();
        if (onEffectFadeFinish != null)
        {
            onEffectFadeFinish(this, EventArgs.Empty);
        }
    }

    public void Reset()
    {
        isInTransition = false;
        RootGuiControl.OnUpdate -= onUpdate;

        scaleEffect.OnScaleFinish -= onScaleFinish;
        scaleEffect.Reset();

        // The holders return to the origin so the next burst slides out from the center again.
        moveEffectLeft.transform.localPosition = Vector3.zero;
        moveEffectLeft.Reset();

        moveEffectRight.transform.localPosition = Vector3.zero;
        moveEffectRight.Reset();

        fadeEffect.OnFadeFinish -= onFadeFinish;
        fadeEffect.SetAlpha(0f);
    }

    public override void Dispose()
    {
        // Unsubscribes from every event before the effects are released, so no callback runs on a
        // null effect.
        RootGuiControl.OnUpdate -= onUpdate;

        scaleEffect.OnScaleFinish -= onScaleFinish;

        fadeEffect.OnFadeFinish -= onFadeFinish;

        scaleEffect = null;
        fadeEffect = null;
        moveEffectLeft = null;
        moveEffectRight = null;
        base.Dispose();
    }
}

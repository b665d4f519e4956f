/*
 * Bobs an arrow image up and down in bursts. Each burst plays four moves of MOVE_TIME through
 * MoveControlEffect, flipping the offset's sign after each move. Then it snaps the arrow back to
 * its start and waits ANIMATION_PAUSE_TIME before the per-frame update starts the next burst.
 * OnUpdate and the finish handler share isInAnimation and waitTime, which keep a new burst from
 * starting while one is running. Disable resets the position and the offset so that the next
 * enable starts from the original state.
 */
using UnityEngine;
using UnityEngine.UI;

internal class ArrowFrame : GuiFrame
{
    private const float MOVE_TIME = 0.5f;
    private const float ANIMATION_PAUSE_TIME = 2f; // 2sec
    /// <summary>
    /// Sign flip applied to moveButton between moves.
    /// </summary>
    private const int MULTIPLIER = -1;
    private const int ANIMATION_CYCLE_COUNT = 4;

    private int arrowMoveCount;
    private float waitTime;
    private bool isInAnimation;
    private Image arrowImage;
    private Vector3 moveButton = new Vector3(0, -20f, 0);
    private Vector3 arrowOriginPosition = Vector3.zero;
    private MoveControlEffect arrowMoveEffect;

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override string PrefabName
    {
        get { return "ArrowFrame"; }
    }

    public ArrowFrame(FormManager formManager)
        : base(formManager, null)
    {
    }

    protected override void InitFormControls()
    {
        GuiControl arrowControl = RootControl.Find("arrowImage");
        if (arrowControl != null)
        {
            arrowImage = arrowControl.GetComponent<Image>();
            arrowOriginPosition = arrowImage.transform.localPosition;
            arrowMoveEffect = arrowControl.GetComponent<MoveControlEffect>();
        }

        arrowMoveEffect.OnMoveFinish += ArrowMoveFinish;
        RootGuiControl.OnUpdate += OnUpdate;
    }

    private void OnUpdate(object sender, System.EventArgs e)
    {
        // waitTime starts at 0, so the first burst begins on the first update.
        if (waitTime < Time.time && !isInAnimation)
        {
            arrowMoveCount = 0;
            // Disable drops the finish handler, so it is attached again before each burst.
            arrowMoveEffect.OnMoveFinish -= ArrowMoveFinish;
            arrowMoveEffect.OnMoveFinish += ArrowMoveFinish;
            // Flips (0,-20) to (0,20), so each burst moves up, down, up, down and ends back at the
            // start.
            moveButton *= MULTIPLIER;
            PlayArrowMoveAnimation();
        }
    }

    public void PlayArrowMoveAnimation()
    {
        if (arrowMoveCount < ANIMATION_CYCLE_COUNT)
        {
            // The target is relative to the current position, so the moves add up rather than
            // aiming at fixed points.
            arrowMoveEffect.Move(arrowImage.transform.localPosition + moveButton, MOVE_TIME);
            isInAnimation = true;
        }
    }

    void ArrowMoveFinish(object sender, System.EventArgs e)
    {
        moveButton *= MULTIPLIER;
        arrowMoveCount++;
        if (arrowMoveCount < ANIMATION_CYCLE_COUNT)
        {
            PlayArrowMoveAnimation();
        }
        else
        {
            // Schedules the next burst and frees OnUpdate to start it.
            waitTime = Time.time + ANIMATION_PAUSE_TIME;
            isInAnimation = false;
            arrowMoveEffect.Stop();
            arrowImage.transform.localPosition = arrowOriginPosition;
            // Undoes the flip made at the top of this handler, leaving (0,-20) for the next
            // burst's first flip.
            moveButton *= MULTIPLIER;
        }
    }

    public override void Disable()
    {
        arrowMoveEffect.Reset();
        arrowMoveEffect.OnMoveFinish -= ArrowMoveFinish;
        isInAnimation = false;
        arrowImage.transform.localPosition = arrowOriginPosition;
        moveButton = new Vector3(0, -20f, 0);
        base.Disable();
    }

    public override void Dispose()
    {
        if (arrowMoveEffect != null)
        {
            arrowMoveEffect.OnMoveFinish -= ArrowMoveFinish;
            arrowMoveEffect = null;
        }

        // Removes both subscriptions made in InitFormControls.
        RootGuiControl.OnUpdate -= OnUpdate;
    }
}

/*
 * Drives a pointing hand in the lobby: it places or moves the frame, fades it in and out, and
 * plays a pulse on the hand image. Each fade adds a handler to the fade effect's finish event that
 * removes itself when it runs, and MoveTo passes the move effect's finish on through onMoveFinish.
 * Enable returns the fade effect to full opacity with no pending listeners.
 */
using System;

using UnityEngine;

class HandFrame : GuiFrame
{
	ScaleControlEffect handScale;

	MoveControlEffect moveFx;

	FadeSpriteEffect fadeFx;

    public HandFrame (FormManager formManager, LocalizationManager localizationManager) : base(formManager, localizationManager)
	{

	}

	/// <summary>
	/// Raised with the move effect's sender and arguments each time a MoveTo finishes.
	/// </summary>
	public event EventHandler onMoveFinish;

    protected override void InitFormControls()
	{
		GuiControl hand = this.RootControl.Find("HandImage");
		if (hand != null)
		{
			this.handScale = hand.GetComponent<ScaleControlEffect>();
		}
		this.moveFx = this.RootControl.GetComponent<MoveControlEffect>();
		this.fadeFx = this.RootControl.GetComponent<FadeSpriteEffect>();
	}

    public override void Enable()
    {
        base.Enable();

        // Dropping pending listeners means a hide fade cut short by re-enabling cannot later reach
        // onAlphaHideComplete and disable the frame.
        this.fadeFx.RemoveAllListeners();
        this.fadeFx.Reset();
        this.fadeFx.SetAlpha(1f);
    }

    public void SetPosition(Vector3 pos)
	{
		this.RootControl.transform.localPosition = pos;
	}

    public bool Opened
    {
        get
        {
            return this.IsOpen;
        }
    }

	public void FadeShow()
	{
		this.Enable();

		// Starting at alpha 0 after Enable forces it to 1 makes the 0.5-second fade actually
		// visible.
		this.fadeFx.SetAlpha(0);
		this.fadeFx.OnFadeFinish += this.onAlphaShowComplete;
		this.fadeFx.AlphaShow(true, 0.5f);
	}

	private void onAlphaShowComplete(object obj, EventArgs args)
	{
		this.fadeFx.OnFadeFinish -= this.onAlphaShowComplete;
		this.fadeFx.Reset();
	}

	public void FadeHide()
	{
		this.fadeFx.Reset();

		this.fadeFx.OnFadeFinish += this.onAlphaHideComplete;
		this.fadeFx.AlphaShow(false, 1f);
	}

	private void onAlphaHideComplete(object obj, EventArgs args)
	{
		// Alpha goes back to 1 after disabling, so the next plain Enable shows the hand at once.
		this.Disable();
		this.fadeFx.OnFadeFinish -= this.onAlphaHideComplete;
		this.fadeFx.Reset();
		this.fadeFx.SetAlpha(1f);
	}

	public void MoveTo(Vector3 pos, float time)
	{
		// Removing before adding keeps repeated MoveTo calls from stacking the handler, so each
		// move raises onMoveFinish only once.
		this.moveFx.OnMoveFinish -= this.onMoveComplete;
		this.moveFx.OnMoveFinish += this.onMoveComplete;
		this.moveFx.Move(pos, time);
	}

	private void onMoveComplete(object obj, EventArgs args)
	{
		if (this.onMoveFinish != null)
		{
			this.onMoveFinish (obj, args);
		}
	}

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

	public override string PrefabName
	{
		get { return "HandFrame"; }
	}

	public void PlayHandScale()
	{
		this.handScale.Reset();
		// The scale is reset to one first, so a pulse that was cut short does not become the base
		// of the next one.
		this.handScale.transform.localScale = Vector3.one;
		this.handScale.DefaultScaleAnim();
	}
}

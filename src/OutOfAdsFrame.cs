/*
 * Shows a waiting message box when no ad is available and closes it either when the ads manager
 * reports any result or about 2.5 seconds after opening. Enable and Disable add and remove the ads
 * handler, so they must be called in pairs to avoid duplicate handlers.
 */
using UnityEngine;

internal class OutOfAdsFrame : GuiFrame
{
	const int ROTATE_ANGLE = -240;
	private RotateControlEffect waitingConnectEffect;

	public OutOfAdsFrame(FormManager formManager, LocalizationManager localizationManager) : base(formManager, localizationManager)
	{
	}

	private void OnAds(AdsShowResult result)
	{
		formManager.HideMessageBox();
	}

	public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } }
	public override string PrefabName { get { return "OutOfAdsFrame"; } }

	protected override void InitFormControls()
	{
		GuiControl control = RootControl.Find("LoadingIndicator");
		if (control != null)
		{
			waitingConnectEffect = control.GetComponent<RotateControlEffect>();

			if (waitingConnectEffect != null)
			{
				waitingConnectEffect.Stop();
				// The indicator is stopped and then rotated by ROTATE_ANGLE around the forward
				// axis.
				waitingConnectEffect.Rotate(Vector3.forward, ROTATE_ANGLE);
			}
		}
	}

	public override void Enable()
	{
		base.Enable();
		formManager.Adsmanager.OnAds += OnAds;
		// The delayed close checks IsOpen, so it does nothing if the frame closed earlier.
		StartGameManager.Instance.StartCoroutine(Utils.Waiting(2.5f, () => { if (IsOpen) formManager.HideMessageBox(); }));
	}

	public override void Disable()
	{
		formManager.Adsmanager.OnAds -= OnAds;
		base.Disable();
	}

	public override void Dispose()
	{
		waitingConnectEffect = null;
		base.Dispose();
	}
}

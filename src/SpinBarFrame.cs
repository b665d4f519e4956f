/*
 * Draws the circular spin counter. A cropped radial fill tracks the spin count, a frost overlay
 * and cold bar fade in as spins run low, and an edge effect sits at the end of the fill.
 * SetSpinCount updates the text, fill amount, hot/cold visibility and frost alpha on every call.
 * It triggers SetSpinsBarEdgeEffect only when the count drops after the first call. That method
 * places the edge control on a radius-500 circle at the fill's angle and spawns a new effect
 * there, oriented toward the crop centre.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

internal class SpinBarFrame : GuiFrame
{
	#region Static & Const
	private const float MAX_ANG = 360;
	private const float MAX_CROP_LIMIT = 0.5805f;
	private const float MIN_CROP_LIMIT = 0.4190f;
	#endregion

	#region Private Fields

	private Image cropImage;
	private GuiControl cropCenter;
	private Image spinsBarHot;
	private Image spinsBarCold;
	private TextMeshProUGUI textSpins;
	private FadeSpriteEffect frostFadeEffect;
	private FadeSpriteEffect spinsBarColdFadeEffect;
	private GuiControl spinsBarEdge;
	private SpinsBarEdgeFxBehaviour spinsBarEdgeEffect;

	public int SpinCount;
	private int PrevSpinCount;
	private float radialSpriteInterval;
	private AppConfig config;
	private Vector3 worldPos = Vector3.zero;
	private float lineProgress;
	private float edgeEffectBlend;
	private bool firstShow = true;
	#endregion

	public SpinBarFrame(FormManager formManager, LocalizationManager localizationManager, AppConfig config) : base(formManager, localizationManager)
	{
		this.config = config;
	}

	public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } }
	public override string PrefabName { get { return "SpinBarFrame"; } }

	protected override void InitFormControls()
	{
		var cropPanel = RootControl.Find("CropPanel");
		if (cropPanel != null)
		{
			cropImage = cropPanel.GetComponent<Image>();
		}

		cropCenter = RootControl.Find("CropCenter");
		spinsBarEdge = RootControl.Find("SpinsBarEdge");

		var frost = RootControl.Find("FrostImage");
		if (frost != null)
		{
			frostFadeEffect = frost.GetComponent<FadeSpriteEffect>();
			frostFadeEffect.SetAlpha(0);
		}

		var spinsHot = RootControl.Find("SpinsBarHot");
		if(spinsHot != null)
		{
			spinsBarHot = spinsHot.GetComponent<Image>();
		}

		var spinsCold = RootControl.Find("SpinsBarCold");
		if (spinsCold != null)
		{
			spinsBarCold = spinsCold.GetComponent<Image>();
			spinsBarColdFadeEffect = spinsCold.GetComponent<FadeSpriteEffect>();
			spinsBarColdFadeEffect.SetAlpha(0);
		}

		var text = RootControl.Find("CountText");
		if(text != null)
		{
			textSpins = text.GetComponent<TextMeshProUGUI>();
		}
		// The initial effect is created far away at 3000 on every axis with blend 0.
		spinsBarEdgeEffect = formManager.CreateEffect("spin2", new Vector3(3000, 3000, 3000)) as SpinsBarEdgeFxBehaviour;
		spinsBarEdgeEffect.SetParams(new Vector3(3000, 3000, 3000), 1f, 0f);
	}

	public void SetSpinCount(int spinCount, int maxSpinCount)
	{
		SpinCount = spinCount;
		if(textSpins != null)
		{
			// The text shows at most max/max, while the fill below still uses the unclamped count.
			if (spinCount > maxSpinCount)
			{
				textSpins.text = maxSpinCount + "/" + maxSpinCount;
			}
			else
			{
				textSpins.text = spinCount + "/" + maxSpinCount;
			}
		}
		// The fill only covers the range between MIN_CROP_LIMIT and MAX_CROP_LIMIT. For example,
		// with 25 of 50 spins, interval = 0.1615 / 50 = 0.00323 and progress = 0.4190 + 0.08075 ≈
		// 0.49975.
		radialSpriteInterval = (MAX_CROP_LIMIT - MIN_CROP_LIMIT) / maxSpinCount;
		var progress = MIN_CROP_LIMIT + (radialSpriteInterval * spinCount);
		cropImage.fillAmount = progress;
		lineProgress = (float)spinCount / (float)maxSpinCount;

		var maxSpinsUnderHot = (int)(maxSpinCount * 0.5f);
		edgeEffectBlend = 1f;
		if (spinCount <= maxSpinsUnderHot)
		{
			// At or below half of max, the cold alpha falls from 2 toward 0 as spins rise, and
			// values of 1 or more are clamped. With max 50 (half 25, step 0.08), 5 spins gives
			// 1.6, clamped to 1 with the hot bar hidden. 20 spins gives 0.4, the hot bar shown and
			// an edge blend of 0.6.
			var step = 2f / maxSpinsUnderHot;
			var alpha = ((2f - (step * spinCount)));
			if(alpha < 0) alpha = 0;
			if (alpha >= 1f)
			{
				if (spinsBarHot.gameObject.activeSelf)
					spinsBarHot.gameObject.SetActive(false);
				alpha = 1;
			}
			else
			{
				if (!spinsBarHot.gameObject.activeSelf)
					spinsBarHot.gameObject.SetActive(true);
			}

			frostFadeEffect.SetAlpha(alpha);
			if (!spinsBarCold.gameObject.activeSelf)
				spinsBarCold.gameObject.SetActive(true);
			spinsBarColdFadeEffect.SetAlpha(alpha);
			edgeEffectBlend = 1f - alpha;
		}
		else
		{
			if (!spinsBarHot.gameObject.activeSelf)
				spinsBarHot.gameObject.SetActive(true);
			frostFadeEffect.SetAlpha(0);
			spinsBarColdFadeEffect.SetAlpha(0);
		}

		// The first call only records the count, so opening the bar never plays the edge effect.
		if (firstShow)
		{
			firstShow = false;
			PrevSpinCount = spinCount;
			return;
		}

		// The effect plays only when spins are spent, and not when the count rises or overflows
		// past max.
		if (spinCount < PrevSpinCount)
		{
			if (lineProgress <= 1f)
			{
				SetSpinsBarEdgeEffect(progress, edgeEffectBlend);
			}
		}
		PrevSpinCount = spinCount;
	}

	void SetSpinsBarEdgeEffect(float progress, float blend)
	{
		// The negated angle maps progress 0 to the top of the circle (0, 500). Progress 0.5 gives
		// −180°, so (0, −500) at the bottom.
		float ang = (-MAX_ANG * progress);
		double radianAng = ((ang * Math.PI) / 180);
		float cosAng = (float)Math.Cos(radianAng);
		float sinAng = (float)Math.Sin(radianAng);
		Vector3 localPos = new Vector3(500 * sinAng, 500 * cosAng, 0);
		spinsBarEdge.transform.localPosition = localPos;
		worldPos = Utils.GetGuiWorldPosition(spinsBarEdge.transform, config);
		Vector3 center = Utils.GetGuiWorldPosition(cropCenter.transform, config);
		spinsBarEdgeEffect = formManager.CreateEffect("spin2", worldPos) as SpinsBarEdgeFxBehaviour;
		Quaternion look = Quaternion.LookRotation(center - worldPos, Vector3.forward);
		look.x = 0f;
		look.y = 0f;
		spinsBarEdge.transform.localRotation = look;
		float corectionDegree = 58.140003f;
		// Zero at half progress. With lineProgress 1 the value is −29.07 degrees, which is
		// converted to radians for the effect.
		var correctedProgress = (lineProgress - 0.5f) * -corectionDegree;
		var rad = (float)((correctedProgress * Math.PI) / 180);
		spinsBarEdgeEffect.SetParams(worldPos, blend, rad);
	}

	/// <summary>
	/// Subtracts 360 until the value is at most 360, so 750 becomes 30. Negative inputs are
	/// returned unchanged.
	/// </summary>
	private float GetAngle(float input)
	{
		float ang = input;
		while (ang > MAX_ANG)
		{
			ang -= MAX_ANG;
		}
		return ang;
	}

	public override void Dispose()
	{
		// The root is hidden and detached from its parent before the base dispose runs.
		if(Root != null)
		{
			Root.SetActive(false);
			Root.transform.SetParent(null);
		}
		base.Dispose();
	}
}

/*
 * Builds one lobby button for an offer wall provider. A fixed table maps six AdsManagerType values
 * to a color, a label and an icon name. SetData applies the matching entry to whichever controls
 * InitFormControls found. A click is forwarded through OnOfferButtonHandler with the stored Type,
 * so the owner learns which provider was picked. A type missing from the table blanks the button
 * instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class OfferButtonData
{
	/// <summary>
	/// Packed color value that SetData turns into a Unity Color through Utils.HexToColor.
	/// </summary>
	public uint ButtonColor = 0xFFFFFFFF;
	public string ButtonText = string.Empty;
	public string IconName = string.Empty;

	public OfferButtonData(uint color, string text, string icon)
	{
		this.ButtonColor = color;
		this.ButtonText = text;
		this.IconName = icon;
	}
}

class OfferButtonFrame : GuiFrame
{
	private Image image;
	private Button button;
	private Image icon;
	private TextMeshProUGUI text;

	public delegate void OfferButtonHandler(AdsManagerType type);
	public event OfferButtonHandler OnOfferButtonHandler;
	/// <summary>
	/// The value a click reports; the owning wall also compares it with the wanted type to decide
	/// whether SetData must run again.
	/// </summary>
	public AdsManagerType Type;
	private readonly Dictionary<AdsManagerType, OfferButtonData> offers;

	public OfferButtonFrame(FormManager formManager, LocalizationManager localizationManager)
		: base(formManager, localizationManager)
	{
		offers = new Dictionary<AdsManagerType, OfferButtonData>()
		{
			{ AdsManagerType.Fyber, new OfferButtonData(0xFF37B8FF, "Fyber", "offer_fyber") 				},
			{ AdsManagerType.TapJoy, new OfferButtonData(0xFFDC2625, "TapJoy", "offer_tap_joy") 			},
			{ AdsManagerType.IronSource, new OfferButtonData(0xFF4C58B1, "IronSrc", "offer_iron_source") 	},
			{ AdsManagerType.NativeX, new OfferButtonData(0xFF97FF00, "NativeX", "offer_nativex") 			},
			{ AdsManagerType.LeadBolt, new OfferButtonData(0xFF376782, "LeadBlt", "offer_leadbolt") 		},
			{ AdsManagerType.SuperRewards, new OfferButtonData(0xFF8A8A8A, "SupRew", "offer_super_rewards") }
		};
	}

	public override GuiSceneType Scene
	{
		get { return GuiSceneType.Lobby; }
	}

	public override string PrefabName
	{
		get { return "OfferButtonFrame"; }
	}

	/// <summary>
	/// Any of these controls may be absent from the prefab, so every later use checks for null, and
	/// the click listener is attached only when a Button exists.
	/// </summary>
	protected override void InitFormControls()
	{
		button = RootControl.GetComponent<Button>();
		if (button != null)
			button.onClick.AddListener(OnButtonClick);

		image = RootControl.GetComponent<Image>();
		icon = RootControl.FindComponent<Image>("Icon");
		text = RootControl.FindComponent<TextMeshProUGUI>("Text");
	}

	private void OnButtonClick()
	{
		if (OnOfferButtonHandler != null)
			OnOfferButtonHandler(Type);
	}

	public void SetData(AdsManagerType type)
	{
		OfferButtonData data = null;
		if (offers.TryGetValue(type, out data))
		{
			if (image != null)
				image.color = Utils.HexToColor (data.ButtonColor);

			if (icon != null)
			{
				icon.sprite = formManager.GetItemSprite(data.IconName);
				formManager.CorrectAlphaMaterial(icon);
			}
				
			if (text != null)
				text.text = data.ButtonText;

			// Type changes only after a successful lookup, so the label, icon and reported type
			// always match the same table entry.
			Type = type;
		}
		else Reset();
	}

	private void Reset()
	{
		// Appodeal has no entry in the table, so the reset Type names a type that SetData would
		// itself treat as unknown.
		Type = AdsManagerType.Appodeal;
		if (image != null) image.color = Color.white;
		if (icon != null) icon.sprite = null;
		if (text != null) text.text = string.Empty;
	}
}

/*
 * Shows one purchasable shop entry and starts its purchase. InitFormControls first looks up the
 * child controls of the prefab (buy button, price, ribbons, marker lines, icon, value text) and
 * caches them in fields. Assigning Data then fills those cached controls from a ShopPointItem:
 * price text, discount ribbon, a marker line with its color, the icon and the value. The setter
 * reads ShopType, so ShopType must already be set when Data is assigned. A click on the buy button
 * plays a sound and hands the current Data to the in-app manager.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

internal class ShopItemFrame: GuiFrame
{
	public ShopType ShopType {get; set;}

	#region Static & Const

	/// <summary>
	/// TextMeshPro rich-text template. Argument 0, the old price, is drawn struck through, yellow
	/// and four points smaller. Argument 1, the current price, goes on the line below.
	/// </summary>
	private const string PRICE_TEMP = "<color=yellow><size=-4><s>{0}</s></size></color>\n{1}";
	private const uint CONTENT_COLOR_BROWN = 0xFFAA8F6C;
	private const uint CONTENT_COLOR_PINK = 0xFFEE8B96;
	private const uint CONTENT_COLOR_VIOLET = 0xFF856CAA;
	private const uint CONTENT_COLOR_GOLD = 0xAAFFDD41;
	private const uint RIBBON_COLOR_RED = 0xFFFF0303;
	private const uint RIBBON_COLOR_PURPLE = 0xFFED2370;
	private const uint RIBBON_COLOR_GREEN = 0xFF91E903;
	private const uint RIBBON_COLOR_BLUE = 0xFF248DEF;
	private Button BuyButton;
	public ShopItemFrame(FormManager formManager, LocalizationManager localizationManager, AppConfig cfg)
		: base(formManager, localizationManager)
	{
		this.cfg = cfg;
	}
	public override GuiSceneType Scene{ get{ return GuiSceneType.Lobby;} }
	public override string PrefabName{get{return "ShopItemFrame";}}

	/// <summary>
	/// Each lookup is guarded, so a missing child leaves its field null. The Data setter later uses
	/// these fields without checks, so the prefab must contain every child that setter touches.
	/// </summary>
	protected override void InitFormControls()
	{
		var buyButton = RootControl.Find("BuyButton");
		if(buyButton != null)
		{
			BuyButton = buyButton.GetComponent<Button>();
			if (BuyButton != null)
			{
				BuyButton.onClick.AddListener(OnBuyButtonClick);
			}
			var priceText = buyButton.Find("PriceText");
			if(priceText != null) PriceText = priceText.GetComponent<TextMeshProUGUI>();
			var mixiIcon = buyButton.Find("MixiIcon");
			// The icon is only ever switched on here, and only for that one configured network
			// type. It is never switched off.
			if(mixiIcon != null && cfg.NetworkType == SocialNetworks.Mixi)
			{
				mixiIcon.gameObject.SetActive(true);
			}
		}
		var content = RootControl.Find("Content");
		if(content != null)
		{
			ContentImage = content.GetComponent<Image>();
		}
		var discount = RootControl.Find("DiscountRibbon");
		if(discount != null)
		{
			DiscountRibbon = discount.GetComponent<Image>();
			var discountText = discount.Find("DiscountRibbonText");
			if(discountText != null)
			{
				DiscountRibbonText = discountText.GetComponent<TextMeshProUGUI>();
			}
		}

		var itemIcon = RootControl.Find("ItemIcon");
		if (itemIcon != null)
		{
			ItemIcon = itemIcon.GetComponent<Image>();
		}

		var specialLine = RootControl.Find("SpecialLine");
		if(specialLine != null)
		{
			SpecialLine = specialLine.GetComponent<Image>();
			var specialLineText = specialLine.Find("SpecialLineText");
			if(specialLineText != null)
			{
				SpecialLineText = specialLineText.GetComponent<TextMeshProUGUI>();
			}
		}

		var specialLineEgg = RootControl.Find("SpecialLineEgg");
		if(specialLineEgg != null)
		{
			SpecialLineEgg = specialLineEgg.GetComponent<Image>();
			var specialLineEggText = specialLineEgg.Find("SpecialLineEggText");
			if(specialLineEggText != null)
			{
				SpecialLineEggText = specialLineEggText.GetComponent<TextMeshProUGUI>();
			}
		}

		var valueText = RootControl.Find("ValueText");
		if(valueText != null)
		{
			ValueText = valueText.GetComponent<TextMeshProUGUI>();
		}
	}

	ShopPointItem data = null;
	public ShopPointItem Data
	{
		get { return data; }
		// Only a non-null value refreshes the controls. Assigning null clears the field but leaves
		// the last item's visuals on screen.
		set
		{			
			data = value;
			if(data != null)
			{
				PriceText.text = string.Format(PRICE_TEMP, data.FormattedOldPrice, data.FormattedPrice);
				// The content color is reset to brown before the marker branches run. A marker
				// that none of the branches recognise therefore keeps the brown background.
				ContentImage.color = Utils.HexToColor(CONTENT_COLOR_BROWN);
				// The ribbon is hidden when the item is not on sale, but its text below is written
				// in both cases.
				DiscountRibbon.gameObject.SetActive(data.IsAction);
				DiscountRibbonText.text = string.Format("{0}\n{1}", data.PointBonus, localizationManager.Translate("off"));
				// When PointMarker is non-empty, exactly one of the two lines is shown: the egg
				// line for the Egg shop and the plain line for every other shop type. When the
				// marker is empty, both lines are hidden.
				SpecialLine.gameObject.SetActive(!string.IsNullOrEmpty(data.PointMarker) && ShopType != ShopType.Egg);
				SpecialLineEgg.gameObject.SetActive(!string.IsNullOrEmpty(data.PointMarker) && ShopType == ShopType.Egg);
				if (ShopType == ShopType.Egg) {
					if (data.PointMarker == "violet1") {
						SpecialLineEgg.color = Utils.HexToColor(RIBBON_COLOR_PURPLE);
						SpecialLineEggText.text = localizationManager.Translate("violet_dragon_gift_1");
						ContentImage.color = Utils.HexToColor(CONTENT_COLOR_VIOLET);
					} else if (data.PointMarker == "black1") {
						SpecialLineEgg.color = Utils.HexToColor(RIBBON_COLOR_BLUE);
						SpecialLineEggText.text = localizationManager.Translate("black_dragon_gift_1");
						ContentImage.color = Utils.HexToColor(CONTENT_COLOR_GOLD);
					} else if (data.PointMarker == "black3") {
						SpecialLineEgg.color = Utils.HexToColor(RIBBON_COLOR_GREEN);
						SpecialLineEggText.text = localizationManager.Translate("black_dragon_gift_3");
						ContentImage.color = Utils.HexToColor(CONTENT_COLOR_PINK);
					}
				} else {
					if (data.PointMarker == "hit") {
						SpecialLine.color = Utils.HexToColor(RIBBON_COLOR_RED);
						SpecialLineText.text = localizationManager.Translate("best_seller");
						ContentImage.color = Utils.HexToColor(CONTENT_COLOR_VIOLET);
					} else if(data.PointMarker == "profit") {					
						SpecialLine.color = Utils.HexToColor(RIBBON_COLOR_GREEN);
						SpecialLineText.text = localizationManager.Translate("best_value");
						ContentImage.color = Utils.HexToColor(CONTENT_COLOR_PINK);
					}
				}
				ItemIcon.sprite = formManager.GetShopItemIcon(data.IconId);
				formManager.CorrectAlphaMaterial(ItemIcon);
				// A missing sprite turns the image fully transparent, so no blank white rectangle
				// is drawn.
				ItemIcon.color = ItemIcon.sprite == null ? Color.clear : Color.white;
				ValueText.text = data.FormattedValue;
			}
		}
	}

	#endregion

	#region Private Fields
	private TextMeshProUGUI PriceText;
	private Image ContentImage;
	private Image DiscountRibbon;
	private TextMeshProUGUI DiscountRibbonText;
	private Image ItemIcon;
	private Image SpecialLine;
	private Image SpecialLineEgg;
	private TextMeshProUGUI SpecialLineText;
	private TextMeshProUGUI SpecialLineEggText;

	private TextMeshProUGUI ValueText;

	private AppConfig cfg;
	#endregion

	#region Private Methods

	/// <summary>
	/// Passes whatever data is assigned at the time of the click to the purchase call.
	/// </summary>
	private void OnBuyButtonClick()
	{		
		if(formManager != null)
		{
			formManager.PlaySound("buy");			
			formManager.InAppManager.BuyPPoint(data);
		}
	}
	#endregion
}

/*
 * Offers the smallest gold pack that covers a shortfall. The required amount is the first argument
 * of the shared message box, and the pack list is read once when the controls are initialized.
 * Enable picks the pack and fills in its value and price, the buy button purchases that pack, and
 * Disable resets the choice to an empty item.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using TMPro;

internal class OutOfGoldFrame : GuiFrame
{
	private Button buyButton;
	private TextMeshProUGUI goldCountText;
	private TextMeshProUGUI buyButtonText;

	private List<ShopPointItem> goldPackList = new List<ShopPointItem>();
	private MessageBox messageBox;
	private AppConfig config;

	public OutOfGoldFrame(FormManager formManager, LocalizationManager localizationManager, MessageBox messageBox, AppConfig config) : base(formManager, localizationManager)
	{
		this.messageBox = messageBox;
		this.config = config;
	}

	public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } }
	public override string PrefabName { get { return "OutOfGoldFrame"; } }

	protected override void InitFormControls()
	{
		GuiControl control = RootControl.Find("BuyButton");

		if (control != null)
		{
			buyButton = control.GetComponent<Button>();
			buyButton.onClick.AddListener(BuyButtonClick);
		}

		control = RootControl.Find("GoldCountText");

		if (control != null)
		{
			goldCountText = control.GetComponent<TextMeshProUGUI>();
		}

		control = RootControl.Find("buyButtonText");

		if (control != null)
		{
			buyButtonText = control.GetComponent<TextMeshProUGUI>();
		}

		goldPackList = formManager.InAppManager.GetPaymentPointList(ShopType.Gold);

		control = RootControl.Find("MixiIcon");

		if (control != null)
		{
			// The icon is only switched on for that network and is never switched off here.
			if (config.NetworkType == SocialNetworks.Mixi)
			{
				control.gameObject.SetActive(true);
			}
		}
	}

	private ShopPointItem nearestPaymentPoint;

	private void SetData()
	{
		nearestPaymentPoint = GetNearestPaymentPoint();
		goldCountText.text = nearestPaymentPoint.FormattedValue;
		buyButtonText.text = nearestPaymentPoint.FormattedPrice;

    string aaAction = "BuyGold";

		AnalyticsManager.instance.SendCallToAction(true, "NotEnoughGold", aaAction);
	}

	private void BuyButtonClick()
	{
		formManager.PlaySound("tap");
		formManager.InAppManager.BuyPPoint(nearestPaymentPoint);

		AnalyticsManager.instance.SendCallToAction(false,"NotEnoughGold","BuyGold");
		formManager.HideMessageBox();
	}

	/// <summary>
	/// Returns the first pack in list order whose PointSumm plus current gold reaches the required
	/// amount, and otherwise the last pack. For example, with 30 gold, a need of 100 and packs of
	/// 50 and 100: 50+30=80 falls short, and 100+30=130 picks the second pack. An empty list makes
	/// Last throw InvalidOperationException.
	/// </summary>
	private ShopPointItem GetNearestPaymentPoint()
	{
		for (int i = 0; i < goldPackList.Count; i++)
		{
			if (goldPackList[i].PointSumm + formManager.Gold >= Convert.ToInt32(messageBox.args.First()))
			{
				return goldPackList[i];
			}
		}

		return goldPackList.Last();
	}

	public override void Enable()
	{
		// Runs before base.Enable, so the texts are filled in before the frame shows.
		SetData();
		base.Enable();
	}

	public override void Disable()
	{
		nearestPaymentPoint = ShopPointItem.EmptyShopPointItem();
		base.Disable();
	}

	public override void Dispose()
	{
		if (goldPackList != null)
		{
			goldPackList.Clear();
		}

		buyButton = null;
		goldCountText = null;
		buyButtonText = null;
		messageBox = null;
		base.Dispose();
	}
}

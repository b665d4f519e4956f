/*
 * Shows the attack-pack sale: a banner loaded from a fixed banner path, and a Buy Now button that
 * starts the attack offer purchase directly. Setting saleType to Attacks makes SaleFrame.Enable
 * skip its common-sale branch, so the Enable here does the image loading and the analytics itself.
 * The empty OnBuyCancelled override drops the base behaviour of re-enabling the sale button.
 */
using UnityEngine;
using UnityEngine.UI;

class SaleAttacksFrame : SaleFrame 
{
    private IPathBuilder pathBuilder;

    public SaleAttacksFrame(FormManager formManager, LocalizationManager localizationManager, IPathBuilder pathBuilder, AppConfig config) 
        : base(formManager, localizationManager, pathBuilder, config)
    {
        this.pathBuilder = pathBuilder;
        // Must be set before Enable runs, because the base Enable handles only CommonSales.
        saleType = SaleType.Attacks;
    }
    
    protected override void OnBuyNowClick()
    {
        formManager.PlaySound("tap");
        formManager.HideMessageBox();
        // Buys the attack offer by its base id from InAppManager instead of going through
        // SaleManager as the base click does.
        formManager.InAppManager.BuyPPoint(formManager.InAppManager.GetAttackOfferBaseId);

        formManager.CheckGameBonusButtons();

        string analyticsName = "attacks";

        MonoSingleton<AnalyticsManager>.instance.SendCallToAction(false, "SaleForm_" + analyticsName, "BuyNow");
    }

    protected override void OnBuyCancelled()
    {
    }

    public override void Enable()
    {
        base.Enable();

        // Loads the banner only while a load is running or no sprite is set yet. A banner that has
        // already loaded is kept on later Enable calls.
        if (imageLoader.InProgress || imgSale.sprite == null)
        {
            loadingEffect.gameObject.SetActive(true);
            loadingEffect.Rotate(-240.0f);
            
            if(string.IsNullOrEmpty(saleImageURL))
            {
                saleImageURL = formManager.GetBannerImagePath("safe_attacks");
            }
            
            imageLoader.Url = saleImageURL;
        }

        string analyticsName = "attacks";
        string callName = "BuyNow";
        MonoSingleton<AnalyticsManager>.instance.SendCallToAction(true, "SaleForm_" + analyticsName, callName);
    }
}

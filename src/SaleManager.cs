/*
 * Tracks the current in-app sale offer and the unlimited-spin offer in static state, filled from
 * server "ppoints" commands and read by UI code. Start registers OnPaymentReceived with the
 * transport; each received body describes either a starter pack or an "offer" table, and the
 * handler stores the offer's id, type and banner, opens the sale message box and then raises
 * OnPaymentPointParsed. The static click handlers buy using the stored ids and turn the sale off
 * once a purchase has been started.
 */
using System;
using System.Collections;
using UnityEngine;

internal class SaleManager : IGameManager
{
    /// <summary>
    /// Raised only when parsing reaches the end of OnPaymentReceived; the early returns for a
    /// missing body or missing offer skip it.
    /// </summary>
    public static event Action OnPaymentPointParsed;

    private AppConfig config;
    private PathBuilder pathBuilder;

    private static int saleItemId;

    public static int InfinitySpinSaleId;

    private static string pointItem;
    private static int pointSum;
    private float nextRefreshTime = float.PositiveInfinity;
    private static float timerStartTime = 0;

    public static string PointItem { get { return pointItem; } }
    public static string SaleImageUrl { get; private set; }

    public static string InfinitySpinsImageUrl { get; private set; }

    public static bool SaleEnabled { get; private set; }

    public static string SaleType { get; private set; }

    public static bool InfinitySaleActive { get; private set; }

    public static bool IsStarterPackAvailable { get; private set; }

    public SaleManager(ILogger logger, AppConfig config, PathBuilder pathBuilder) : base(logger)
    {
        this.config = config;
        this.pathBuilder = pathBuilder;
        SaleEnabled = false;
    }

    public static int SaleItemId
    {
        get
        {
            return saleItemId;
        }
        set
        {
            saleItemId = value;
        }
    }

    public override void Start()
    {
        ClientTransportManager.Instance.Transport.AddCallback("ppoints", OnPaymentReceived);
    }

    public static void OnBuyNowClick()
    {
        FormManager.Instance.PlaySound("buy");
        // A non-positive id means no offer was parsed, so the shop form is closed instead of
        // buying.
        if (SaleManager.saleItemId <= 0)
        {
            FormManager.Instance.HideSceneForms(FormType.SpinGoldShop);
        }
        else
        {
            // Starter packs are bought by the base id held by InAppManager, not by saleItemId.
            if (IsStarterPackAvailable)
            {
                FormManager.Instance.InAppManager.BuyPPoint(FormManager.Instance.InAppManager.GetStarterPackBaseId);
                SaleManager.SaleEnabled = false;
                FormManager.Instance.SaleButtonEnable(SaleEnabled);
                FormManager.Instance.CheckGameBonusButtons();
            }
            else
            {
                FormManager.Instance.InAppManager.BuyPPoint(saleItemId);
                SaleEnabled = false;
                FormManager.Instance.SaleButtonEnable(SaleEnabled);
                FormManager.Instance.CheckGameBonusButtons();
            }
        }
        
    }

    public static void OnBuyInfinitySpinsClick()
    {
        FormManager.Instance.PlaySound("buy");
        // InfinitySpinSaleId is -1 when the server omitted the offer id, so a purchase is
        // attempted only while the active flag is set.
        if (InfinitySaleActive)
        {
            FormManager.Instance.InAppManager.BuyPPoint(InfinitySpinSaleId);
        }
    }

    public static void SetSale(bool enable)
    {
        SaleEnabled = enable;
    }

    ~SaleManager()
    {
        ILogger.Instance.Send("~SaleManager");
    }

    private void OnPaymentReceived(Command cmd)
    {
        Hashtable refreshedData = cmd.Body as Hashtable;
        // Every exit of this handler sets IsMessageBoxReady, so the form manager is not left
        // waiting when the body is not a Hashtable.
        if (refreshedData == null)
        {
            FormManager.Instance.IsMessageBoxReady = true;
            return;
        }
        Hashtable offer = null;
        if (refreshedData != null)
        {
            InfinitySaleActive = refreshedData.TryGet("unlimitedSpinActive", false);
            string infinitySpinImagePath = refreshedData.TryGet("infinitySpinImageURL", string.Empty);
            InfinitySpinsImageUrl = FormManager.Instance.GetBannerImagePath(infinitySpinImagePath);
            InfinitySpinSaleId = refreshedData.TryGet("unlimitedSpinOfferBaseId", -1);
        }

        // Reset first so that a missing flag counts as no starter pack rather than keeping the
        // previous answer's value.
        IsStarterPackAvailable = false;
        if (refreshedData != null)
        {
            IsStarterPackAvailable = refreshedData.TryGet("starterPack", false);
        }

        if (!IsStarterPackAvailable)
        {
            if (!refreshedData.ContainsKey("offer"))
            {
                FormManager.Instance.IsMessageBoxReady = true;
                return;
            }

            offer = refreshedData["offer"] as Hashtable;
            if (offer == null)
            {
                FormManager.Instance.IsMessageBoxReady = true;
                return;
            }

            // TimeSec arrives as a double and is truncated when dispatched, so 59.9 seconds is
            // sent as 59.
            double time = offer.TryGet("TimeSec", 0.0);
            saleItemId = offer.TryGet("PointId", 0);
            SaleType = offer.TryGet("type", string.Empty);
            // Either a positive id or a non-empty type enables the offer, so PointId 0 with type
            // "x" still counts as a sale.
            SaleEnabled = (saleItemId > 0 || !string.IsNullOrEmpty(SaleType));
            pointItem = offer.TryGet("PointItem", string.Empty);
            pointSum = offer.TryGet("PointSumm", 0);

            string imagePath = offer.TryGet("ImageUrl", string.Empty);
            SaleImageUrl = FormManager.Instance.GetBannerImagePath(imagePath);
            // The raw path, not the resolved URL, is the key given to SetBannerImagePriority.
            FormManager.Instance.SetBannerImagePriority(imagePath, 10);
            FormManager.Instance.OpenMessageBox(MessageBoxType.Sale);
            FormManager.Instance.IsMessageBoxReady = true;
            Events.EventDispatcher.Send(Events.EventId.SaleInfoReceived, (int)time);
        }
        else
        {
            saleItemId = refreshedData.TryGet("starterPackBaseId", 0);
            SaleType = "starter_pack";
            SaleEnabled = true;

            // The starter pack banner is looked up by the literal type string rather than by a
            // path sent from the server.
            SaleImageUrl = FormManager.Instance.GetBannerImagePath(SaleType);
            FormManager.Instance.SetBannerImagePriority(SaleType, 10);
            FormManager.Instance.OpenMessageBox(MessageBoxType.Sale);
            FormManager.Instance.IsMessageBoxReady = true;
        }

        if (OnPaymentPointParsed != null)
        {
            OnPaymentPointParsed();
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The shop's payment points, as the game server lists them in its "ppoints" reply, and buying
/// them from the Google Play store. A paid purchase's receipt goes to the payment server through
/// AndroidPayWebRequest; only the store's answer decides whether a purchase was paid.
/// </summary>
internal class InAppPurchaseManager : IGameManager
{
    private const string STORE_KEY = "YOUR_GOOGLE_PLAY_LICENSE_KEY";
    private const int DAILY_BONUS_KEYS_BASE_ID = 31;

    /// <summary>
    /// Raised with the whole list each time a "ppoints" reply has been read.
    /// </summary>
    public event Action<List<ShopPointItem>> OnShopPoints;

    /// <summary>
    /// Raised with the store's product id when the store reports the purchase paid.
    /// </summary>
    public event Action<string> OnPurchaseSucceeded;

    public event Action OnPurchaseFailed;

    private readonly AppConfig config;
    private readonly List<ShopPointItem> paymentPoints = new List<ShopPointItem>();
    private int attackOfferBaseId;
    private int spinOfferBaseId;
    private int starterPackBaseId;
    private ShopPointItem buying;

    public InAppPurchaseManager(ILogger logger, AppConfig config) : base(logger)
    {
        this.config = config;
    }

    public override void Start()
    {
        AndroidPayWebRequest.instance.Init(Logger, config);
        AndroidInAppPurchaseManager.ActionProductPurchased += OnProductPurchased;
        AndroidInAppPurchaseManager.instance.Connect(STORE_KEY);
        ClientTransportManager.Instance.Transport.AddCallback("ppoints", OnPaymentPoints);
    }

    public override void Dispose()
    {
        AndroidInAppPurchaseManager.ActionProductPurchased -= OnProductPurchased;
    }

    /// <summary>
    /// The points whose item is the shop tab's: "gold", "spin" or "egg".
    /// </summary>
    public List<ShopPointItem> GetPaymentPointList(ShopType type)
    {
        string item = type.ToString().ToLowerInvariant();
        return paymentPoints.FindAll(point => point.PointItem == item);
    }

    public ShopPointItem GetDailyBonusKeysBaseId { get { return FindByBase(DAILY_BONUS_KEYS_BASE_ID); } }

    public ShopPointItem GetAttackOfferBaseId { get { return FindByBase(attackOfferBaseId); } }

    public ShopPointItem GetStarterPackBaseId { get { return FindByBase(starterPackBaseId); } }

    public ShopPointItem GetSpinOfferItem { get { return FindByBase(spinOfferBaseId); } }

    /// <summary>
    /// Buys the point with this base id.
    /// </summary>
    public void BuyPPoint(int basePointId)
    {
        BuyPPoint(FindByBase(basePointId));
    }

    /// <summary>
    /// Asks the store for the point's product (its ExternPoint). A point not in the list fails
    /// at once.
    /// </summary>
    public void BuyPPoint(ShopPointItem point)
    {
        if (point == null)
        {
            Logger.Send("InAppPurchaseManager :: BuyPPoint, no such payment point", ErrorLevel.warning);
            if (OnPurchaseFailed != null)
            {
                OnPurchaseFailed();
            }
            return;
        }

        Logger.Send("InAppPurchaseManager :: BuyPPoint " + point);
        buying = point;
        AndroidInAppPurchaseManager.instance.Purchase(point.ExternPoint);
    }

    private ShopPointItem FindByBase(int basePointId)
    {
        return paymentPoints.Find(point => point.PointBase == basePointId);
    }

    /// <summary>
    /// The reply lists the points under "points", and the base ids of the attack offer, the
    /// spin offer and the starter pack.
    /// </summary>
    private void OnPaymentPoints(Command cmd)
    {
        Hashtable data = cmd.Body as Hashtable;
        if (data == null || !(data["points"] is ArrayList))
        {
            return;
        }

        paymentPoints.Clear();
        foreach (object point in (ArrayList)data["points"])
        {
            paymentPoints.Add(new ShopPointItem(point as Hashtable));
        }
        attackOfferBaseId = data.TryGet("attackOfferBaseId", 0);
        spinOfferBaseId = data.TryGet("spinOfferBaseId", 0);
        starterPackBaseId = data.TryGet("starterPackBaseId", 0);

        if (OnShopPoints != null)
        {
            OnShopPoints(paymentPoints);
        }
    }

    private void OnProductPurchased(BillingResult result)
    {
        ShopPointItem point = buying;
        buying = null;

        if (!result.IsSuccess)
        {
            Logger.Send("InAppPurchaseManager :: purchase not paid: " + result.Message, ErrorLevel.warning);
            if (OnPurchaseFailed != null)
            {
                OnPurchaseFailed();
            }
            return;
        }

        Hashtable receipt = new Hashtable();
        receipt["loginId"] = PlayerData.loginId;
        receipt["pointId"] = point != null ? point.PointId : 0;
        receipt["receipt"] = result.Purchase.OriginalJson;
        receipt["signature"] = result.Purchase.Signature;
        AndroidPayWebRequest.instance.SendRequest(JSON.JsonEncode(receipt));

        if (OnPurchaseSucceeded != null)
        {
            OnPurchaseSucceeded(result.Purchase.SKU);
        }
    }
}

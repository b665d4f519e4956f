/*
 * Holds one shop offer read from a JSON Hashtable and derives display strings from it. The
 * constructor reads each field only when its key is present. Numbers must arrive as double and are
 * truncated to int, and other values become strings through ToString. The Formatted properties
 * build price, old price, amount and name text, using LocalizationManager.Instance for the
 * currency and unit words.
 */
using System.Collections;

public class ShopPointItem
{
    public int PointId { get; private set; }

    public int PointRealId
    {
        get
        {
            // Keeps the low 8 bits of PointId; for example 4611 (0x1203) gives 3.
            return PointId & 255;
        }
    }

    public int PointBase { get; private set; }

    public int PointSumm { get; private set; }

    public string PointItem { get; private set; }

    public string PointOldValue { get; set; }

    public string PointPrice { get; set; }

    public string PointBonus { get; private set; }

    public string PointMarker { get; private set; }

    public string PointCurrency { get; set; }

    public string PointClientCurrency { get; set; }

    public string PointName { get; private set; }

    public string PointImage { get; private set; }

    public string PointType { get; private set; }

    public string ExternPoint { get; set; }

    public string PointAction { get; private set; }

    public int IconId
    {
        // Maps the real id into 0..14; for example 17 gives 2.
        get { return PointRealId % 15; }
    }

    public string FormattedPrice
    {
        // Price followed by the currency text; with PointPrice "4.99", a pointCurrency of "usd"
        // and no client currency, this gives "4.99 USD".
        get { return string.Format("{0} {1}", PointPrice, FormattedCurrency); }
    }

    public string FormattedOldPrice
    {
        // Empty when there is no old value; otherwise it is formatted like FormattedPrice.
        get { return string.IsNullOrEmpty(PointOldValue) ? string.Empty : string.Format("{0} {1}", PointOldValue, FormattedCurrency); }
    }
    
    public string FormattedValue
    {
        // The amount goes through Utils.GetFormattedPrice and is followed by the unit word for the
        // item type.
        get { return string.Format("{0} {1}", Utils.GetFormattedPrice(PointSumm), FormattedValueCurrency); }
    }

    public string FormattedValueCurrency
    {
        get
        {
            // "gold" gives "$", while "spin" and "egg" give translated words. Any other item,
            // including null, gives an empty unit.
            if(PointItem == "gold")
            {
                return "$";
            }
            else if (PointItem == "spin")
            {
                return LocalizationManager.Instance.Translate("energy");
            }
            else if (PointItem == "egg")
            {
                return LocalizationManager.Instance.Translate("egg");
            }

            return string.Empty;
        }
    }

    public string FormattedCurrency
    {
        get
        {
            // A client currency is treated as a translation key; without one, the server currency
            // code is upper-cased.
            if (string.IsNullOrEmpty(PointClientCurrency))
            {
                return PointCurrency.ToUpper();
            }

            return LocalizationManager.Instance.Translate(PointClientCurrency);
        }
    }

    public string FormattedName
    {
        // "{{" and "}}" are replaced by "!_" and "_!" before translating; "{{gold}} pack" becomes
        // "!_gold_! pack".
        get { return LocalizationManager.Instance.FormattedTranslate(PointName.Replace("{{", "!_").Replace("}}", "_!")); }
    }

	public bool IsAction
	{
		// An offer is an action only when both the action and the bonus are non-empty.
		get { return !string.IsNullOrEmpty(PointAction) && !string.IsNullOrEmpty(PointBonus); }
	}

    public ShopPointItem(Hashtable json)
    {
        // With null json every int stays 0 and every string stays null.
        if (json != null)
        {
            if (json.Contains("pointId"))
            {
                var pointIdValue = json["pointId"];
                // Values that are not double are ignored and leave 0; a cast such as 12.9 gives
                // 12.
                if (pointIdValue is double)
					PointId = (int)(double)pointIdValue;
            }
            if (json.Contains("pointBase"))
            {
                var pointBaseValue = json["pointBase"];
                if (pointBaseValue is double)
					PointBase = (int)(double)pointBaseValue;
            }
            if (json.Contains("pointSumm"))
            {
                var pointSummValue = json["pointSumm"];
                if (pointSummValue is double) PointSumm = (int)(double)pointSummValue;
            }
            if (json.Contains("pointItem")) PointItem = json["pointItem"].ToString();
            if (json.Contains("pointPrice")) PointPrice = json["pointPrice"].ToString();
            if (json.Contains("pointOldValue")) PointOldValue = json["pointOldValue"].ToString();
            if (json.Contains("pointBonus")) PointBonus = json["pointBonus"].ToString();
            if (json.Contains("pointMarker")) PointMarker = json["pointMarker"].ToString();
            if (json.Contains("pointCurrency")) PointCurrency = json["pointCurrency"].ToString();
            if (json.Contains("pointClientCurrency")) 
                PointClientCurrency = json["pointClientCurrency"].ToString();
            if (json.Contains("pointName")) PointName = json["pointName"].ToString();
            if (json.Contains("pointImage")) PointImage = json["pointImage"].ToString();
            if (json.Contains("pointType")) PointType = json["pointType"].ToString();
            if (json.Contains("externPoint")) ExternPoint = json["externPoint"].ToString();
            if (json.Contains("pointAction")) PointAction = json["pointAction"].ToString();
        }
    }

    public static ShopPointItem EmptyShopPointItem()
    {
        // Placeholder offer with item "gold" and amount 1; every other field keeps its default.
        ShopPointItem point = new ShopPointItem(null);
        point.PointItem = "gold";
        point.PointSumm = 1;
        return point;
    }

    public override string ToString()
    {
        // Lists a subset of fields: PointBase, PointMarker, PointImage, PointType, PointAction and
        // PointClientCurrency are not included.
        return string.Format("[ShopPointItem PointId: {0}, PointSumm: {1}, PointItem: {2}, PointOldValue: {3}, PointPrice: {4}, PointBonus: {5}, PointCurrency: {6}, PointName: {7}, ExternPoint: {8}]", PointId, PointSumm, PointItem, PointOldValue, PointPrice, PointBonus, PointCurrency, PointName, ExternPoint);
    }
}

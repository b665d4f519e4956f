/*
 * Holds one payment event's values as strings and flattens them into a dictionary for sending.
 * GameAnalytics fills an instance through SetAutoPaymentData, and GetDictionary then reads the
 * current field values.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Class contains params for payment events that you want send to server
/// </summary>
class PaymentEventParams
{

	/// <summary>
	/// GetDictionary reuses and returns this one dictionary, so each call overwrites the values in
	/// any dictionary returned earlier.
	/// </summary>
	Dictionary<string, string> param;
	
	public string LoginId = string.Empty;
	public string VirtualCurrencyAmount = string.Empty;
	public string GameCurrencyType = string.Empty;
	public string Source = string.Empty;
	public string PaymentType = string.Empty;
	public string Revenue = string.Empty;
	public string RevenueCurrency = string.Empty;
	public string Payout = string.Empty;
	public string PayoutCurrency = string.Empty;
	
	public string IsFreeAction = string.Empty;
	
	public string GameItem = string.Empty;
	public string ProductId = string.Empty;
	
	public PaymentEventParams()
	{
		param = new Dictionary<string, string>();
	}
	
	public Dictionary<string, string> GetDictionary() 
	{
		
		param["LoginId"] = LoginId;
		param["VirtualCurrencyAmount"] = VirtualCurrencyAmount;
		param["GameCurrencyType"] = GameCurrencyType;
		param["Source"] = Source;
		param["PaymentType"] = PaymentType;
		param["Revenue"] = Revenue;
		param["RevenueCurrency"] = RevenueCurrency;
		param["Payout"] = Payout;
		param["PayoutCurrency"] = PayoutCurrency;
		param["IsFreeAction"] = IsFreeAction;
		param["GameItem"] = GameItem;
		param["ProductId"] = ProductId;
		
		return param;
	}
	
	public void SetAutoPrice(float price)
	{
		// Both values are stored as text. Payout is 70% of the price: a price of 10 gives Revenue
		// "10" and Payout "7".
		Revenue = price.ToString();
		float payout = (float)(price * 0.7f);
		Payout = payout.ToString();
	}
}

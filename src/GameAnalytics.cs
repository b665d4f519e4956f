using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Net.NetworkInformation;

using System.Security.Cryptography;


[System.Reflection.ObfuscationAttribute(Exclude =true, ApplyToMembers =false)]
class GameAnalytics : MonoBehaviour 
{
	public enum EventTypes: int
	{
		Ping = 1,	// периодически в случае простоя
		Session = 2,// данные об устройстве
		Event = 3,	// игровые события
	};
	/// <summary>
	/// The start time is taken from Time.time when tracking is set, and is consumed by the next
	/// SendEvent with the same name.
	/// </summary>
	class EventTimeTrack
	{
		public float time = 0f;
		public string timePropertyName = string.Empty;
	}
	
	/// <summary>
	/// The request stays null while queued. Update creates it only when this track reaches the head
	/// of the queue.
	/// </summary>
	class SendingTrackData
	{
		public EventTypes eventType;
		public Dictionary<string, string> properties;
		
		public WWW request = null;
		
	}
	
	/// <summary>
	/// A ping is queued once sixty seconds pass without a request starting or a ping being queued;
	/// _prevSendTime is reset at both.
	/// </summary>
	const float _PING_SEND_TIMEOUT = 60f;
	/// <summary>
	/// This value is appended to the unescaped parameter string before hashing, so the server must
	/// sign the same text.
	/// </summary>
	const string _SESSION_HASH = "<SESSION_SIGN_SALT>";
	string _url;
	string _sessionId;
	
	ILogger _logger;
	float _prevSendTime;
	bool _startPinging;
	
	Dictionary<string, EventTimeTrack> _eventTimeTraks = new Dictionary<string, EventTimeTrack>();
	List<SendingTrackData> _watingTraks = new List<SendingTrackData>();
	SendingTrackData _curentSendingTrack = null;
	
	string _localIp;
	
	bool _eneable = false;
	
	MD5 _md5 = new MD5CryptoServiceProvider();
	Encoding _encoding = new UTF8Encoding();
	
	string _loginId = string.Empty;
	
	PaymentEventParams paymentsParams;
	
	string DEFAULT_TYPE_VIRTUAL_CUR = "1";
	
	/// <summary>
	/// The object is created on first access, so LoginId and PaymentType are set only once. A later
	/// change to _loginId does not reach an existing instance.
	/// </summary>
	public PaymentEventParams GetPaymetEventParams
	{
		get
		{
			if(paymentsParams == null)
			{
				paymentsParams = new PaymentEventParams();
				paymentsParams.LoginId = _loginId;
				//оплата внутриигровой валюты
				paymentsParams.PaymentType = "117";
			}
			
			return paymentsParams;
		}
	}
	
	/// <summary>
	/// Insteads of using "InAppPandingManager.GetPaymetEventParams"
	/// to get values of "VirtualCurrencyAmount", "GameCurrencyType", "Source", "PaymentType", "PaymentFromType", "Revenue", "RevenueCurrency", "Payout" and "PayoutCurrency"
	/// be carefull when using "SetEventParams" because it clears some values related with payment
	/// </summary>
	public void SetAutoPaymentData(string VirtualCurrencyAmount,string Source,float Revenue,string RevenueCurrency,string GameItem)
	{
		// Reading the property guarantees paymentsParams is non-null, so paymentData and
		// paymentsParams are the same object.
		PaymentEventParams paymentData = GetPaymetEventParams;
		
		paymentsParams.VirtualCurrencyAmount = VirtualCurrencyAmount;
		paymentsParams.GameCurrencyType = DEFAULT_TYPE_VIRTUAL_CUR;
		paymentsParams.Source = Source;
		paymentsParams.SetAutoPrice(Revenue);
		paymentsParams.RevenueCurrency = RevenueCurrency;
		paymentsParams.PayoutCurrency = RevenueCurrency;
		// Only a Revenue of exactly zero counts as free.
		if(Revenue == 0)
		{
			//Бесплатная покупка
			paymentsParams.IsFreeAction = "True";
		}
		else
		{
			paymentsParams.IsFreeAction = "False";
		}
		
		paymentData.GameItem = GameItem;
		
	}
	
	
	/// <summary>
	/// Производит инициализацию системы аналитики: 
	/// 1. создает сессию и получает id сессии в ответ.
	/// 2. в дальнейшем поддерживает пинг таймера сессии чтобы ее не тухнула
	/// <param name="config">конфигураци</param>
	/// <param name="logger">логгер для записи отправляемых событий</param>
	/// </summary>
	public void Init (AppConfig config, ILogger logger, string loginId, bool loginNew) 
	{
		
		_url = config.AnalyticsUrl;
		_logger = logger;
		_sessionId = config.AnalyticsSession;
		_localIp = config.LocalIP;
		_eneable = config.AnalyticsEnable;
		_loginId = loginId;
		string version = config.Version.Trim();
		var initParams = AnalyticsManager.GetInitParams(config.AnalyticsProjectKey, config.Version, loginId, loginNew);
		
		if(_logger != null)
		{
			_logger.Send(string.Format("GameAnalytics->Init. url = {0}, sessionId = {1}, projectKey = {2}, version = {3}, platform = {4}", 
						_url, _sessionId, config.AnalyticsProjectKey, version, Application.platform.ToString()));	
			
		}
		
		//first step is open session
		sendEvent(EventTypes.Session, initParams);
		
		// Pinging starts only after the session request is queued, so the first ping follows it.
		_startPinging = true;
	}
	
	/// <summary>
	/// Обновляет параметры сессии на сервере аналитики
	/// </summary>
	/// <param name="sessionParams">параметры сессии</param>
	public void UpdateSessionInfo(Dictionary<string, string> sessionParams)
	{
		sendEvent(EventTypes.Session, sessionParams);	
	}
	
	
	/// <summary>
	/// Requests go out one at a time in queue order. A new one starts only after WaitForRequest
	/// clears _curentSendingTrack.
	/// </summary>
	void Update()
	{
		//if queue has waiting tracks and no has been started sending to server
		if(_watingTraks.Count > 0 && _curentSendingTrack == null)
		{
			//get first
			_curentSendingTrack = _watingTraks[0];
			
			//create request
			_curentSendingTrack.request = generateRequest(_url, _curentSendingTrack.eventType, _curentSendingTrack.properties);
			
			//remove from waiting list
			_watingTraks.RemoveAt(0);
			
			//execute 
			StartCoroutine(WaitForRequest());
			
			
			
			// Every send, pings included, restarts the sixty-second ping window.
			_prevSendTime = Time.time;
		}
		
		if(_startPinging && Time.time - _prevSendTime > _PING_SEND_TIMEOUT)
		{
			sendEvent(EventTypes.Ping, null);
			_prevSendTime = Time.time;
		}
		
	}
	
	/// <summary>
	/// Установить отслеживание времени наступления события <paramref name="targetEventName"/> и добавить как свойство <see cref="properties"/>SendEvent с ключом <paramref name="timePropertyName"/>
	/// 
	/// В момент передачи события <paramref name="targetEventName"/> в свойство <see cref="properties"/>SendEvent в поле <paramref name="timePropertyName"/> будет вставлено затраченное
	/// время не переходящее двадцать четыре часа
	/// </summary>
	/// <param name='targetEventName'>
	/// название отслеживаемого события
	/// </param>
	/// <param name='timePropertyName'>
	/// название свойства (параметра) которая будет иметь значением затраченное времяю
	/// </param>
	public void SetTimeTrackForEvent(string targetEventName, string timePropertyName)
	{
		// A second call for the same event replaces the earlier start time.
		_eventTimeTraks[targetEventName] = new EventTimeTrack(){time = Time.time, timePropertyName = timePropertyName};
	}
	
	public void SendEvent(string eventName)
	{	
		SendEvent(eventName, null);
	}
	
	public void SendEvent(string eventName, Dictionary<string, string> properties)
	{	
		if (properties == null)
		{	
			properties = new Dictionary<string, string>();
		}		
		
		// The caller's dictionary is modified in place, and any existing "eventKey" is
		// overwritten.
		properties["eventKey"] = eventName;
		if(_eventTimeTraks.ContainsKey(eventName))
		{
			EventTimeTrack tt = _eventTimeTraks[eventName];
			// Elapsed seconds are truncated to whole seconds, e.g. 12.8 becomes "12". Add throws
			// if the caller already supplied this key.
			properties.Add(tt.timePropertyName, ((int)(Time.time - tt.time)).ToString());
			// Tracking is one-shot, so it must be set again to time the next occurrence.
			_eventTimeTraks.Remove(eventName);
		}
		//===============================================================
		// logging
		
		if (_logger != null)
		{	
			if (properties.Count > 0)
			{	
				System.Text.StringBuilder propertiesListBuider = ObjectPoolSB.GetObject();
				
				int index = 0;
				foreach(KeyValuePair<string, string> property in properties)
				{	
					// The last pair gets no trailing separator, giving "a:1, b:2".
					if (index < properties.Count - 1)
					{
						propertiesListBuider.AppendFormat("{0}:{1}, ", 
						             property.Key.ToString(),
						             property.Value.ToString());
					}
					else 
					{
						propertiesListBuider.AppendFormat("{0}:{1}", 
						             property.Key.ToString(),
						             property.Value.ToString());
					}
					
					index++;
				}
				
				_logger.Send("GameAnalytics: event - " + eventName + " [ Session Id = " + _sessionId + ":" + propertiesListBuider.ToString() + " ]", ErrorLevel.debug);
				
				ObjectPoolSB.Back(propertiesListBuider);
				
			}
			else 
			{	
				_logger.Send("GameAnalytics: event - " + eventName + "[ Session Id = " + _sessionId + " ]", ErrorLevel.debug);
			}
		}	
		
		//=================================================================
		// end logging
		
		sendEvent(EventTypes.Event, properties);	
	}

	private void sendEvent(EventTypes eType,Dictionary<string, string> properties)
	{	
		// Events raised while the component is disabled are dropped, not queued.
		if(!this.enabled || !_eneable)
		{
			return;
		}
		
		if (properties == null)
		{	
			properties = new Dictionary<string, string>();
		}		
		
		_watingTraks.Add(new SendingTrackData
						{eventType = eType,
						properties = properties, 
						request = null});

	}
	
	WWW generateRequest(string url, EventTypes eType, Dictionary<string, string> properties)
	{
		// The session id is added at send time, so events queued before the session reply carry
		// whatever id is current when they leave.
		if(!string.IsNullOrEmpty(_sessionId))
		{
			properties["sessionId"] = _sessionId;	
		}
		
		
		string urlStr = _url;
		switch(eType)
		{
		case EventTypes.Ping:		urlStr += "/ping?";		break;
		case EventTypes.Event:		urlStr += "/events?";	break;
		case EventTypes.Session:	urlStr += "/session?";	break;
		}
		
		System.Text.StringBuilder sb1 = new System.Text.StringBuilder();
		
		System.Text.StringBuilder sb2 = new System.Text.StringBuilder();
		
		
		
		
		foreach(KeyValuePair<string, string> property in properties)
		{	
			// sb1 keeps raw values for signing, while sb2 holds URL-escaped values for the query.
			sb1.AppendFormat("{0}={1}&", property.Key, property.Value);
			sb2.AppendFormat("{0}={1}&", property.Key, WWW.EscapeURL(property.Value));
		}
		
		string rowParamsString = sb1.ToString();
		string urlParamsString = sb2.ToString();
		
		if(eType == EventTypes.Session)
		{
			// The hash covers the raw string with its trailing '&', e.g. "a=1&sessionId=x&" plus
			// the salt. The sign is appended last.
			string md5 = calculateMD5Hash(rowParamsString + _SESSION_HASH);
			urlParamsString += "sign=" + md5;
		}
		
		urlStr += urlParamsString;
		
		return new WWW(urlStr);
		
	}
	
	/// <summary>
	/// Any successful reply containing "sessionId" replaces the current id. Failed requests are
	/// logged and never re-queued.
	/// </summary>
	IEnumerator WaitForRequest()
	{	
		
		WWW request = _curentSendingTrack.request;
		yield return request;
		
		if (string.IsNullOrEmpty(request.error))
		{
			Hashtable result = JSON.JsonDecode(request.text) as Hashtable;
			
			if (result != null && result.ContainsKey("sessionId"))
			{	
				if(_logger != null)
				{
					_logger.Send("GameAnalytics processed event, eType = " + _curentSendingTrack.eventType.ToString());
				}
				_sessionId = result["sessionId"].ToString();
			}
			else 
			{	if (_logger != null)
				{
					_logger.Send("GameAnalytics returned error for eType = "  + _curentSendingTrack.eventType.ToString());	
				}
			}
			
			
		}
		else
		{
			if(_logger != null)
			{
				_logger.Send("GameAnalytics request error: " + request.error);
			}
			
		}
		request.Dispose();	
		
		// Clearing this lets Update start the next queued track.
		_curentSendingTrack = null;
	}
	
	/// <summary>
	/// This returns the first resolved address, or an empty string on failure. Only SocketException
	/// is caught.
	/// </summary>
	string GetLocalIP()
	{
		try 
		{
			if(!string.IsNullOrEmpty(System.Net.Dns.GetHostName()))
			{
				System.Net.IPAddress[] addresses = System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName());
				
				if(addresses.Length > 0)
				{	
					return addresses[0].ToString();
				}
			}
		} 
		catch(SocketException ex)
		{	
			if(_logger != null)
			{	
				_logger.Send("GameAnalytics->GetLocalIP: " + ex.Message, ErrorLevel.error);
			}
		}
		return string.Empty;
	}
	
	string calculateMD5Hash(string input)
	{
		// step 1, calculate MD5 hash from input
		MD5 md5 = System.Security.Cryptography.MD5.Create();
		// ASCII encoding turns non-ASCII characters into '?' before hashing.
		byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
		byte[] hash = md5.ComputeHash(inputBytes);
 
		// step 2, convert byte array to hex string
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < hash.Length; i++)
		{
			// Each byte becomes two lowercase hex digits, giving 32 characters.
			sb.Append(hash[i].ToString("x2"));
		}
		return sb.ToString();
	}
}

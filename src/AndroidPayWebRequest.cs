using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;


/// <summary>
/// Класс для своевременной отправки сгенерированной покупки на сервер. Отправляет json запрос каждые N секунд.
/// Все пакеты без ответа от сервера сохраняются локально.
/// </summary>
class AndroidPayWebRequest : MonoSingleton<AndroidPayWebRequest>
{
	public delegate void RequestHandler(string text);
	
	
	public event RequestHandler OnRequest;
	
	private const string INAPP_UNVERIFIED_RECEIPTS_DATE = "INAPP_UNVERIFIED_RECEIPTS_DATE";
	private const string INAPP_UNVERIFIED_RECEIPTS = "INAPP_UNVERIFIED_RECEIPTS";
	/// <summary>
	/// Each retry round lengthens the wait by this step, giving gaps of 30, 150, 270 seconds and so
	/// on.
	/// </summary>
	private const float PENDING_TIME_STEP = 120f; // 2 minutes
	private const char DELIMITER = '|';
	
	private bool inProcess = false;
	private int pendingRequestsCount = 0;
	
	private ILogger logger;
	private AppConfig cfg;
	
	private float timeSpent = 0;
	
	private readonly Queue<string> requestPool = new Queue<string>();
	
	/// <summary>
	/// The tick count is held as a float, so dates compare only to within roughly two hours.
	/// </summary>
	private readonly float WIPE_PENDING_PURCHASES_PERIOD = (new TimeSpan(30, 0, 0, 0)).Ticks; // 1 month
	private float PENDING_TIME = 30f;
	
	
	public void Init(ILogger logger, AppConfig cfg)
	{
		this.logger = logger;
		this.cfg = cfg;
		EnqueueCachedPendingRequests();
	}
	
	/// <summary>
	/// Добавляет запрос в пул на отправку.
	/// По умолчанию отсылает запрос в течении 10 секунд.
	/// </summary>
	public void SendRequest(string json)
	{
		requestPool.Enqueue(json);
			
	}
	
	/// <summary>
	/// Only one request is in flight at a time, since inProcess blocks both the pending check and
	/// new sends.
	/// </summary>
	private void Update()
	{
		if (inProcess)
		{
			return;
		}
		
		CheckPending();
		
		
		if (requestPool.Count > 0)
		{
			// execute the first request
			StartCoroutine(GetWWW());
		}
	}
	
	private IEnumerator GetWWW()
	{
		string url = cfg.PaymentUrl;
		
		// The request is peeked rather than dequeued, so it stays at the head until its outcome is
		// known.
		string requestJson = requestPool.Peek();
		
		if (logger != null)
		{
			logger.Send("InApp ~ Payment URL = " + url + ", json = " + requestJson);
		}
		
		inProcess = true;
		
		// The JSON is escaped and posted as the form field "json".
		WWW www = new WWW(url, Encoding.UTF8.GetBytes(string.Format("json={0}", WWW.EscapeURL(requestJson))));
		float timer = 0f;
		float timeOut = 10f;//Коннет к серверу должен занимать не более 10 секунд
		
		bool failed = false;
		while(!www.isDone)
		{//Находимся в цикле пока не произойдет ответ или не сработает таймаут

			// The timer advances by scaled frame time.
			if(timer > timeOut)
			{
				failed = true;
				break;
			}
		
			timer += Time.deltaTime;
			yield return null;
		}
		
		if (failed || !string.IsNullOrEmpty(www.error))
		{
			// some error occured, we will cache this receipt locally for future processing
			if (logger != null)
			{
				logger.Send("InApp ~ Payment error = " + www.error, ErrorLevel.warning);
			}
			
			if (this.requestPool.Count > 0)
			{
				// A failed receipt leaves the queue and is kept only in the persistent cache.
				MoveToPending(this.requestPool.Dequeue());
			}

			www.Dispose();
		}
		else
		{
			if (OnRequest != null)
			{
				OnRequest(www.text);
			}

			if (requestPool.Count > 0)
			{
				requestPool.Dequeue();
			}

			// This runs for every success, but it only changes the cache when the exact string was
			// stored.
			RemoveFromPendingCache(requestJson);

			if (logger != null)
			{
				logger.Send("InApp ~ Payment response = " + www.text);
			}
		}
		
		inProcess = false;
		
		yield return 0;
	}
	
	/// <summary>
	/// Отправляет неудавшийся запрос в пендинг кеш
	/// </summary>
	private void MoveToPending(string request)
	{
		// Restarting the countdown makes a failed retry wait the current, already-lengthened
		// period.
		timeSpent = PENDING_TIME;
		AddToPendingCache(request);
		
		MonoSingleton<AnalyticsManager>.instance.SendGoogleEvent("Purchase", "SendProductToServerFailed", request, 0L);
		
	}

	/// <summary>
	/// Проверяет очередь пендинга. 
	/// Если по истечении выделенного PENDING_TIME времени покупки все еще не дошли до сервера, берем по очереди.
	/// </summary>
	private void CheckPending()
	{
		// The count is set only by AddToPendingCache and RemoveFromPendingCache, so receipts
		// loaded at Init do not arm this timer.
		if (pendingRequestsCount < 1)
		{
			return;
		}

		timeSpent -= Time.deltaTime;
		if (timeSpent <= 0)
		{
            EnqueueCachedPendingRequests();
			
			PENDING_TIME += PENDING_TIME_STEP;

		}    
	}

    /// <summary>
    /// Используется для хранения пендинг покупок(goto это происходит не только в андроиде, ios тоже использует этот метод).
    /// Вызывается каждый старт игры.
    /// </summary>
	private void EnqueueCachedPendingRequests()
    {
        // Entries are split on '|', so a receipt containing that character is stored and read back
        // as several entries.
        HashSet<string> pendings = null;

        string prefsString = PlayerPrefs.GetString(INAPP_UNVERIFIED_RECEIPTS, string.Empty);
        pendings = new HashSet<string>();

        if(string.IsNullOrEmpty(prefsString) == false)
        {
            string[] tmp = prefsString.Split(DELIMITER);
            if (tmp != null && tmp.Length > 0)
            {
                foreach (var item in tmp)
                {
                    pendings.Add(item);
                }
            }
        }


        logger.Send("InApp ~ AndroidPayWebRequest, EnqueueCachedPendingRequests. cache size = " + pendings.Count + ", reciepts = " + prefsString);

        foreach (var pending in pendings)
        {
            // Cached receipts stay stored while queued and are removed only after a successful
            // send.
            this.requestPool.Enqueue(pending);	
        }

        float pendings_time = PlayerPrefs.GetFloat(INAPP_UNVERIFIED_RECEIPTS_DATE, 0);
        
        // The date is that of the oldest pending failure. Already queued receipts are still sent
        // this time, and only the stored copy is cleared.
        if(pendings_time + WIPE_PENDING_PURCHASES_PERIOD < DateTime.Now.Ticks)
        {
            // просрок покупки, сбрасываем
            PlayerPrefs.SetString(INAPP_UNVERIFIED_RECEIPTS, string.Empty);
        }
    }
	
	/// <summary>
	/// Добавляет данные о сгенерированной покупке в кэш для последующей повторной отправки.
	/// </summary>
	private void AddToPendingCache(string request)
	{
		// The set drops duplicate receipts, so a resent receipt is stored once.
		HashSet<string> pendings = null;
		
		// check for cached requests(android in_app_store can return receipts multiple times until it's confirmed)
		string prefsString = PlayerPrefs.GetString(INAPP_UNVERIFIED_RECEIPTS, string.Empty);
		
		if (!string.IsNullOrEmpty(prefsString))
		{
			// deserialize to hashset
			pendings = new HashSet<string>(prefsString.Split(DELIMITER));
		}
		else
		{
			pendings = new HashSet<string>();
		}
		
		
		
		// add a new record
		pendings.Add(request);
		
		pendingRequestsCount = pendings.Count;
		
		string allPendings = String.Join(DELIMITER.ToString(), pendings.ToArray());
		
		
		PlayerPrefs.SetString(INAPP_UNVERIFIED_RECEIPTS, allPendings);
		
		float pendings_time = PlayerPrefs.GetFloat(INAPP_UNVERIFIED_RECEIPTS_DATE, 0);
		// Zero means no date is stored, so the thirty days run from the first receipt still
		// pending.
		if(pendings_time < 1)
		{
			PlayerPrefs.SetFloat(INAPP_UNVERIFIED_RECEIPTS_DATE, DateTime.Now.Ticks);
		}

		PlayerPrefs.Save();
	}

	
	/// <summary>
	/// Удаляет данные о покупке из хранилища после успешной верификации.
	/// </summary>
	private void RemoveFromPendingCache(string request)
	{
		HashSet<string> pendings = null;
		
		// Until a failure in this run sets the count, the stored cache is left untouched.
		if (pendingRequestsCount < 1)
		{
			return;
		}	
		
		// check for already cached requests
		string prefsString = PlayerPrefs.GetString(INAPP_UNVERIFIED_RECEIPTS, string.Empty);
		
		if (!string.IsNullOrEmpty(prefsString))
		{
			// deserialize to hashset
			pendings = new HashSet<string>(prefsString.Split(DELIMITER));
		}
		else
		{
			pendings = new HashSet<string>();
		}
		
        if (pendings.Remove(request))
        {
            pendingRequestsCount = pendings.Count;
            string allPendings = String.Join(DELIMITER.ToString(), pendings.ToArray());
      
            PlayerPrefs.SetString(INAPP_UNVERIFIED_RECEIPTS, allPendings);

            if (pendingRequestsCount < 1)
            {
                // Resetting the date to zero lets the next failure start a fresh thirty-day
                // window.
                PlayerPrefs.SetFloat(INAPP_UNVERIFIED_RECEIPTS_DATE, 0);
            }

            PlayerPrefs.Save();
        }
        else
        {
            logger.Send("InApp ~ AndroidPayWebRequest, RemoveFromPendingCache failed for reciept: " + request, ErrorLevel.warning);
        }
	}
}

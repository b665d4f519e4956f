/*
 * Bridges Unity code and the hosting web page. Outgoing calls go through Application.ExternalCall,
 * and incoming replies arrive as one "name;arg;arg" string in ExternalFunction, which finds the
 * registered callback by name and passes it the arguments. Calls whose JSON third argument holds a
 * "prefix" are timed, and Update answers that prefix's callback with a timeout result if no reply
 * arrives within ten seconds. Calls and registrations are ignored until Start has run, and Init
 * supplies an optional logger.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Reflection;

[Obfuscation(Exclude = true, ApplyToMembers = false)]
class ExternalInterface : MonoBehaviour
{
    private const float TIME_OUT = 10.0f;
    /// <summary>
    /// Maps a reply prefix to the Time.time at which its call was sent; a reply for that prefix
    /// removes the entry.
    /// </summary>
    private Dictionary<string, float> externalCalls = new Dictionary<string, float>();

    private ILogger logger;

    bool _isAvailable;
	Dictionary<string, ExternalInterfaceCallback> _callbacks = new Dictionary<string, ExternalInterfaceCallback>();

    public ExternalInterface()
	{
		_isAvailable = false;
    }

    public delegate void ExternalInterfaceCallback(params object[] args);

    public void Init(ILogger logger)
    {
        this.logger = logger;
    }

    // Use this for initialization
    void Start()
    {
        _isAvailable = true;
    }

    // Update is called once per frame
    void Update()
    {
        if (externalCalls.Count > 0)
        {
            foreach (var item in externalCalls)
            {
                // For example, a call sent at t=5 times out once Time.time passes 15.
                if (item.Value + TIME_OUT < Time.time)
                {
                    // Builds the same string a page reply would have, so the prefix's callback
                    // receives the timeout JSON as its single argument.
                    ExternalFunction(string.Format("{0};{1}", item.Key, "{\"result\":\"timeout\"}"));
                    // ExternalFunction removes the entry from the dictionary being enumerated, so
                    // the loop must stop here, and at most one timeout is reported per frame.
                    break;
                }
            }
        }
    }

    public bool IsAvailable
	{
		get{
			return _isAvailable;
		}
	}

    public void CallExternalFunctionWithTimeOut(string functionName, params object[] args)
    {
        if (_isAvailable && args.Length>0)
        {
            if (logger != null)
            {
                string items = args[0].ToString();
                for (int i = 1; i < args.Length; ++i)
                {
                    items += "; " + args[i];
                }
                items += "; t = " + Time.time;

                logger.Send(string.Format("ExternalInterface: CallExternalFunctionWithTimeOut, {0} - {1}", functionName, items));
            }

            // Only the three-argument form is timed; its third argument is parsed as JSON, and
            // "prefix" names the callback expected to answer.
            if (args.Length == 3)
            {
                var obj = JSON.JsonDecode(args[2].ToString()) as System.Collections.Hashtable;
                if (obj != null)
                {
                    string prefix = obj.TryGet("prefix", string.Empty);
                    if (!string.IsNullOrEmpty(prefix))
                    {
                        // Calling again with a prefix that is still pending restarts its timer.
                        if (externalCalls.ContainsKey(prefix))
                        {
                            externalCalls.Remove(prefix);
                        }

                        externalCalls.Add(prefix, Time.time);
                    }
                }
            }

            Application.ExternalCall(functionName, args);
        }
    }

    public void CallExternalFunction(string functionName, params object[] args)
    {
        if (_isAvailable && args.Length > 0)
        {
            if (logger != null)
            {
                string items = args[0].ToString();
                for (int i = 1; i < args.Length; ++i )
                {
                    items += "; "+ args[i];
                }
                items += "; t = " + Time.time;

                logger.Send(string.Format("ExternalInterface: CallExternalFunction, {0} - {1}", functionName, items));
            }

            Application.ExternalCall(functionName, args);
        }
    }

	public void RegisterCallback(string callbackName, ExternalInterfaceCallback callback)
	{
		// A second registration under an existing name is ignored, and the first callback stays.
		if(_isAvailable && !_callbacks.ContainsKey(callbackName))
		{
			_callbacks.Add(callbackName, callback);
		}
	}
	
	public void UnRegisterCallback(string callbackName)
	{
		if(_isAvailable)
		{
			_callbacks.Remove(callbackName);
		}
	}

    [Obfuscation(Exclude = true)]
    void ExternalFunction(string args)
	{
        try
        {
            if (logger != null)
            {
                logger.Send("ExternalInterface: ExternalFunction, args - " + args + "; t = " + Time.time);
            }

            // For example, "onLogin;ok;;42" gives the name onLogin and the arguments ok and 42,
            // because empty pieces are dropped.
            string[] funcArgs = args.Split(';');
            string funcName = funcArgs[0];
            List<string> arguments = new List<string>();
            for (int i = 1; i < funcArgs.Length; ++i)
            {
                if (string.IsNullOrEmpty(funcArgs[i]))
                {
                    continue;
                }

                arguments.Add(funcArgs[i]);
            }

            // Any reply, including a synthesized timeout, stops the timer for that prefix.
            if (externalCalls.ContainsKey(funcName))
            {
                externalCalls.Remove(funcName);
            }

            // An unknown name makes the dictionary indexer throw; the catch below logs that
            // exception.
            var functor = _callbacks[funcName];
            if (functor == null)
            {
                if (logger != null)
                {
                    logger.Send("ExternalInterface: No callback for function " + funcName, ErrorLevel.error);
                }
                
                return;
            }

            functor(arguments.ToArray());
        }
        catch (System.Exception ex)
        {
            if (logger != null)
            {
                logger.Send(ex.ToString(), ErrorLevel.error);
            }
        }
	}
}

/*
 * Sends commands to the lobby server as WWW POSTs with the ticket and command name in headers and
 * a bracketed parameter list as body, and turns each response into queued Commands. Update drains
 * that queue into callbacks registered by name. Once the first command has gone out, it pings
 * every PING_TIME seconds and tracks health from a deadline that each response pushes
 * CONNECT_WAIT_TIME ahead. A lapsed deadline or failed send queues "connectionLost" and parks
 * later sends by command name. Recovery abandons in-flight requests and resends parked ones. Init
 * must come before any send, since each request reads the login data.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Events;

internal class Command
{
	public Command(string name, string json)
	{
		Name = name;
		Json = json;
	}

	public string Name { get; private set; }
	/// <summary>
	/// Decodes Json on every read, so each access parses again.
	/// </summary>
	public object Body {
		get { return JSON.JsonDecode(Json); }
	}
	public string Json { get; private set; }
}

#region Network methods of client

internal class CommandCallback
{
	public CommandHandler Callback;
}

internal class Transport : MonoBehaviour
{
	private const float PING_TIME = 5.0f;
    private const float CONNECT_WAIT_TIME = 10.0f;
	private ILogger _logger;
	private PlayerLoginData _login;

	private Queue<Command> commandQueue;
    /// <summary>
    /// Keyed by command name, so only the latest payload of each command is kept for resending.
    /// </summary>
    private Dictionary<string, byte[]> failedCommandList = new Dictionary<string, byte[]>();
    /// <summary>
    /// Maps each in-flight request to its command name and body, so Update can park it if the
    /// request is abandoned.
    /// </summary>
    private Dictionary<WWW, KeyValuePair<string, byte[]>> pendingSends = new Dictionary<WWW, KeyValuePair<string, byte[]>>();

	/// <summary>
	/// -1 means "not yet". last_received_command holds a deadline, not a timestamp.
	/// </summary>
	private float last_command = -1.0f;
	private float last_received_command = -1.0f;
	private float last_ping = -1.0f;

    private bool isConnect = true;
    private bool sendCommandError;

	private Dictionary<string, CommandCallback> Callbacks;

	public Transport()
	{
		commandQueue = new Queue<Command>();

		Callbacks = new Dictionary<string, CommandCallback>();
	}

	public void Init(ILogger logger, PlayerLoginData login, string replaceLoginId)
	{
		_logger = logger;
		_login = login;

        SendCommand("login", replaceLoginId);
	}

	private void CommandHandlerUpdate()
	{
		while (commandQueue != null && commandQueue.Count > 0)
		{
			var cmd = commandQueue.Dequeue();
			CommandCallback cmdCB;
			// A name that was never registered is dropped silently. A name registered but with no
			// handlers left after RemoveCallback is logged.
			if (cmd == null || cmd.Name == null || Callbacks == null || !Callbacks.TryGetValue(cmd.Name, out cmdCB))
				continue;

			if (cmdCB != null && cmdCB.Callback != null)
			{
				cmdCB.Callback(cmd);
			}
			else
			{
				if (_logger != null)
					_logger.Send("{" + cmd.Name + "} Callback not found", ErrorLevel.info);
			}
		}
	}

	private CommandCallback GetCallback(string cmdName)
	{
		CommandCallback cmdCB;
		if (!Callbacks.TryGetValue(cmdName, out cmdCB))
		{
			cmdCB = new CommandCallback();
			Callbacks[cmdName] = cmdCB;
		}

		return cmdCB;
	}

    /// <summary>
    /// GetCallback creates the entry on first use, so several handlers combine into one multicast
    /// delegate per name.
    /// </summary>
    public void AddCallback(string cmdName, CommandHandler callback)
    {
        CommandCallback cmdCB = GetCallback(cmdName);
        cmdCB.Callback += callback;
    }

    public void RemoveCallback(string cmdName, CommandHandler callback)
    {
        CommandCallback cmdCB = GetCallback(cmdName);
        cmdCB.Callback -= callback;
    }

	void Update()
	{
		CommandHandlerUpdate();

		// Do not process if have not send  first request
		if (last_command == -1)
		{
			return;
		}

	    // The first pass only starts the ping clock. Example: last_ping is -1, so once Time.time
	    // passes 4 it is set to that time without pinging, and the first ping follows about five
	    // seconds later.
	    if (Time.time - last_ping > PING_TIME)
	    {
	        if (last_ping == -1)
	        {
	            last_ping = Time.time;
	        }
            else
            {
                last_ping = Time.time;
                SendPing();
            }
	    }
		if (last_received_command < 0)
		{ 
			// Do not process incoming commands check if have not received first 
			return;
		}

	    // Passing the deadline or a failed send marks the connection lost once, queuing
	    // connectionLost for the callbacks.
	    if (Time.time > last_received_command || sendCommandError)
	    {
	        if (isConnect)
	        {
	            isConnect = false;
                commandQueue.Enqueue(new Command("connectionLost", "Connect lost"));
                ILogger.Instance.Send("Connection lost", ErrorLevel.warning);
	        }
	    }
	    // Needs a fresh deadline and a cleared error flag, and only a successful ping clears the
	    // flag. Stopped requests are parked unless a payload for that name is already parked, then
	    // everything parked is resent.
	    if (Time.time < last_received_command && !isConnect && !sendCommandError)
	    {
	        isConnect = true;
            commandQueue.Enqueue(new Command("connectionEstablish", "Connect establish"));
            StopAllCoroutines();
            foreach (var pending in pendingSends)
            {
                if (!failedCommandList.ContainsKey(pending.Value.Key))
                    failedCommandList[pending.Value.Key] = pending.Value.Value;
                pending.Key.Dispose();
            }
            pendingSends.Clear();
            ResendFailedCommand();
	    }
	}

	/// <summary>
	/// Parameters are joined with ToString and commas, unquoted. Example: (3, "x") gives [3,x].
	/// While disconnected, the body replaces any parked one of the same name.
	/// </summary>
	public void SendCommand(string command, params object[] param)
	{
		var request = new Dictionary<string, string>();
		request["ticket"] = _login.LobbyTicket;
		request["command"] = command;

		var data = new StringBuilder();
		data.Append("[");
		for (int i = 0; i < param.Length; i++)
		{
			if (i < param.Length - 1)
			{
				data.AppendFormat("{0},", param[i].ToString());
			}
			else
			{
			    data.Append(param[i].ToString());
			}
		}
		data.Append("]");

	    if (isConnect)
	    {
	        StartCoroutine(SendWWW(Encoding.UTF8.GetBytes(data.ToString()), request));
	    }
	    else
	    {
            failedCommandList[request["command"]] = Encoding.UTF8.GetBytes(data.ToString());
	    }
	}

	private IEnumerator SendWWW(byte[] post, Dictionary<string, string> header)
	{
		var www = new WWW(_login.ServerUrl, post, header);
		// Registered before the first yield, so StopAllCoroutines in Update can still find and
		// park this request.
		pendingSends[www] = new KeyValuePair<string, byte[]>(header["command"], post);

		if (_logger != null)
			_logger.Send("[<-] " + header["command"], Encoding.UTF8.GetString(post), ErrorLevel.info);

		last_command = Time.time;

		// Stops waiting once the error flag is set, treating the unfinished request as failed.
		while (!www.isDone && !sendCommandError)
		{
			yield return null;
		}
	    if (!string.IsNullOrEmpty(www.error) || sendCommandError)
	    {
	        if (_logger != null)
	        {
                _logger.Send("!!! " + www.error, ErrorLevel.info);
	        }
            failedCommandList[header["command"]] = post;
            sendCommandError = true;
	    }
	    else
	    {
            AddToQueue(www.text);
	    }

		pendingSends.Remove(www);
		www.Dispose();
	}

	/// <summary>
	/// Pushes the deadline forward, then makes one command from each key of each object in the
	/// response array. Example: [{"a":1,"b":[2]}] yields commands "a" and "b".
	/// </summary>
	private void AddToQueue(string json)
	{
		last_received_command = Time.time + CONNECT_WAIT_TIME;

		var obj = JSON.JsonDecode(json);

		var arr = obj as ArrayList;
		if (arr == null)
		{
			return;
		}

		if (arr.Count == 0)
		{
			return;
		}

		foreach (var item in arr)
		{
			var hash = item as Hashtable;
			if (hash == null)
				continue;

			foreach (DictionaryEntry dataItem in hash)
			{
				var name = dataItem.Key.ToString();
				var body = JSON.JsonEncode(dataItem.Value);

				if (_logger != null)
					_logger.Send("[->] " + name, body, ErrorLevel.info);

				var cmd = new Command(name, body);
				if (commandQueue != null)
				{ 
					commandQueue.Enqueue(cmd);
				}
			}
		}
	}

    /// <summary>
    /// Resends each parked body with the current ticket, then clears the list.
    /// </summary>
    private void ResendFailedCommand()
    {
        foreach (var command in failedCommandList)
        {
            var request = new Dictionary<string, string>();
            request["ticket"] = _login.LobbyTicket;
            request["command"] = command.Key;
            StartCoroutine(SendWWW(command.Value, request));
        }
        failedCommandList.Clear();
    }

    /// <summary>
    /// Pings bypass pendingSends and failedCommandList, so a failed ping is never retried; it only
    /// sets the error flag.
    /// </summary>
    public void SendPing()
    {
        var request = new Dictionary<string, string>();
        request["ticket"] = _login.LobbyTicket;
        request["command"] = "ping";
        StartCoroutine(SendPingWWW(Encoding.UTF8.GetBytes("[]"), request));
    }

    private IEnumerator SendPingWWW(byte[] post, Dictionary<string, string> header)
    {
        var www = new WWW(_login.ServerUrl, post, header);

        if (_logger != null)
            _logger.Send("[<-] " + header["command"], Encoding.UTF8.GetString(post), ErrorLevel.info);

        last_ping = Time.time;

        while (!www.isDone)
        {
            yield return null;
        }
        if (!string.IsNullOrEmpty(www.error))
        {
            if (_logger != null)
            {
                _logger.Send("!!! " + www.error, ErrorLevel.info);
            }
            sendCommandError = true;
        }
        else
        {
            ProcessPing(www.text);
            sendCommandError = false;
        }

        www.Dispose();
    }
    private void ProcessPing(string json)
    {
        last_received_command = Time.time + CONNECT_WAIT_TIME;

        var obj = JSON.JsonDecode(json);

        var arr = obj as ArrayList;
        if (arr == null)
        {
            return;
        }

        if (arr.Count == 0)
        {
            return;
        }

        foreach (var item in arr)
        {
            var hash = item as Hashtable;
            if (hash == null)
                continue;

            foreach (DictionaryEntry dataItem in hash)
            {
                var name = dataItem.Key.ToString();
                var body = JSON.JsonEncode(dataItem.Value);

                if (_logger != null)
                    _logger.Send("[->] " + name, body, ErrorLevel.info);

                var cmd = new Command(name, body);
                if (commandQueue != null)
                {
                    commandQueue.Enqueue(cmd);
                }
            }
        }
    }

    ~Transport()
    {
        ILogger.Instance.Send("~Transport");
    }
}

#endregion Network methods of client

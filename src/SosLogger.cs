/*
 * Forwards log messages to the Sos client, mapping each ErrorLevel to the matching Sos call.
 * Nothing is sent over the network until Init runs with a config that enables Sos; Init also hooks
 * Unity's own log stream into this logger.
 */
using System;
using UnityEngine;

class SosLogger : ILogger
{
	private AppConfig config;

	public SosLogger(AppConfig config)
		: base()
	{
		this.config = config;
	}

	public override void Init()
	{
		// A null config or disabled flag leaves Sos off and the Unity log callback unregistered.
		if (config != null && config.SosEnabled)
		{
			Sos.SetOn(config.SosIp, config.SosPort);
			Application.logMessageReceived += new Application.LogCallback(LogCallback);
		}
	}

	/// <summary>
	/// Only Unity errors and exceptions are forwarded, with the condition as the title (prefixed
	/// "EXCEPTION: ") and the stack trace as the body, at exception level.
	/// </summary>
	void LogCallback(string condition, string stackTrace, LogType logType)
	{
		if (logType == LogType.Exception || logType == LogType.Error)
		{
			Send(string.Format("EXCEPTION: {0}", condition), stackTrace, ErrorLevel.exception);
		}
	}

	public override void Send(string message)
	{
		// Messages without a level are sent as debug.
		Send(message, ErrorLevel.debug);
	}

	public override void Send(string message, ErrorLevel level)
	{
		// info maps to Sos.Transport and exception to Sos.Fatal; any other unlisted level is
		// dropped silently.
		switch (level)
		{
			case ErrorLevel.info:
				Sos.Transport(message);
				break;
			case ErrorLevel.debug:
				Sos.Debug(message);
				break;
			case ErrorLevel.error:
				Sos.Error(message);
				break;
			case ErrorLevel.exception:
				Sos.Fatal(message);
				break;
			case ErrorLevel.trace:
				Sos.Trace(message);
				break;
			case ErrorLevel.warning:
				Sos.Warning(message);
				break;
			default:
				break;
		}
	}

	public override void Send(string title, string message, ErrorLevel level)
	{
		switch (level)
		{
			case ErrorLevel.info:
				Sos.Transport(title, message);
				break;
			case ErrorLevel.debug:
				Sos.Debug(title, message);
				break;
			case ErrorLevel.error:
				Sos.Error(title, message);
				break;
			case ErrorLevel.exception:
				Sos.Fatal(title, message);
				break;
			case ErrorLevel.trace:
				Sos.Trace(title, message);
				break;
			case ErrorLevel.warning:
				Sos.Warning(title, message);
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// AddExtra and AddTag do nothing in this logger.
	/// </summary>
	public override void AddExtra(string title, string value)
	{
	}

	public override void AddTag(string title, string value)
	{
	}
}

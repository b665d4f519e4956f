/*
 * Writes every message to the Unity console through Debug.Log, whatever its level. The one- and
 * two-argument Send overloads funnel into the three-argument one, with default level debug and an
 * empty title.
 */
using System;
using UnityEngine;

class UnityLogger : ILogger
{
	public UnityLogger() : base() { }

	public override void AddExtra(string title, string value)
	{
	}

	public override void AddTag(string title, string value)
	{
	}

	public override void Init()
	{
	}

	public override void Send(string message)
	{
		Send(message, ErrorLevel.debug);
	}

	public override void Send(string message, ErrorLevel level)
	{
		Send(string.Empty, message, level);
	}

	public override void Send(string title, string message, ErrorLevel level)
	{
		// With an empty title, Trim removes the leading space, so only the message is printed.
		Debug.Log((title + " " + message).Trim());
	}
}

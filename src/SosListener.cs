using System;
using UnityEngine;
using System.Net.Sockets;
using System.Text;

internal class SosListener
{
	// SOS listener
	private Socket client = null;

	// Event handlers, etc.
	private EventHandler onConnected = null;
	
	// Buffer
	private byte[] lostData = null;

	public SosListener()
	{
	}

	// Connect to host
	public void Connect(String host, Int32 port, EventHandler onConnected)
	{
		// Handlers
		this.onConnected = onConnected;
		
		// Connection errors are swallowed, leaving the listener unconnected and silent.
		try
		{
			// Create TCP/IP Socket
			client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			
			// Keep the connection alive
			client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
					
            // Init connection
			client.BeginConnect(host, port, new AsyncCallback(ConnectCallback), client);
		} catch(Exception) { /* Connection problems :(*/ }
	}

	// Connect callback
	private void ConnectCallback(IAsyncResult ar)
	{
		// The socket comes from the state passed to BeginConnect. EndConnect throws on failure, in
		// which case onConnected is not raised.
		Socket clientLocal = (Socket)ar.AsyncState;
		try
		{
			clientLocal.EndConnect(ar);
		}
		catch (Exception)
		{
			clientLocal.Close();
			return;
		}

		if (onConnected != null)
			onConnected(null, EventArgs.Empty);
	}

	// Write to client
	// Always returns 0
	public int WriteLine(string message)
	{
		// Any socket error, including a call before Connect has created the socket, is swallowed
		// and reported as 0.
		try
		{
			Int32 wrote = 0;
			byte[] data;
			
			if(lostData != null)
			{
				byte[] toSend = System.Text.Encoding.UTF8.GetBytes(message);
				// Each outgoing message is prefixed with the bytes left unsent by the previous
				// call, so the stream stays in order.
				data = new byte[lostData.Length + toSend.Length + 1];
				
				Array.Copy(lostData, 0, data, 0, lostData.Length);
				Array.Copy(toSend, 0, data, lostData.Length, toSend.Length);
				
				// Every message ends with a single zero byte, which marks where one log line stops
				// on the receiving side.
				data[data.Length - 1] = 0;
				
				// Write data
				wrote = client.Send(data);
			}
			else
			{
				// Sends are non-blocking so a slow log viewer cannot stall the game thread; a
				// short send is caught below.
				if(client.Blocking == true)
					client.Blocking = false;
				
				// Message
				byte[] toSend = System.Text.Encoding.UTF8.GetBytes(message);
				data = new byte[toSend.Length + 1];
				
				// Converting
				toSend.CopyTo(data, 0);
				data[data.Length - 1] = 0;
				
				// Write data
				wrote = client.Send(data);
			}
			
			// Keep unsent data or clear lost data buffer
			if(wrote < data.Length)
			{
				lostData = new byte[data.Length - wrote];
				Array.Copy(data, wrote, lostData, 0, data.Length - wrote);
			}
			else
				lostData = null;
			
			
			// Both branches return 0, so this poll does not change the result.
			if (client.Poll(1, SelectMode.SelectRead) && client.Available == 0)
				return 0;
			
			return 0;
		}
		catch
		{
			// Lost connection(
			return 0;
		}
	}
}

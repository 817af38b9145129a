/*
 * Opens a TCP connection asynchronously: the constructor starts the connect, and the callback
 * receives this object as state, ends the connect and signals ConnectionDone. A caller waits on
 * that event, checks client.Connected and may keep the client. Dispose then closes the socket only
 * when it never connected, and drops its own references either way.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace GalvoRia.BaseClient
{
	public class BaseClient : IDisposable
	{
		public BaseClient(string ipAddress, int ControlPort)
		{
			this.ipAddress = ipAddress;
			this.ControlPort = ControlPort;
			try
			{
				client.BeginConnect(ipAddress, ControlPort, ConnectCallback, this);
			}
			catch
			{

			}
		}
		internal string ipAddress;
		internal int ControlPort;
		internal TcpClient client = new TcpClient();
		internal ManualResetEvent ConnectionDone = new ManualResetEvent(false);
		/// <summary>
		/// Set is reached only when EndConnect returns without throwing, so a failed connect leaves
		/// ConnectionDone unsignalled and a waiter runs to its timeout.
		/// </summary>
		private static void ConnectCallback(IAsyncResult ar)
		{
			try
			{
				BaseClient state = (BaseClient)ar.AsyncState;
				if (state == null)
					return;
				if (state.client != null)
					state.client.EndConnect(ar);
				if (state.ConnectionDone != null)
					state.ConnectionDone.Set();
			}
			catch
			{

			}
		}
		/// <summary>
		/// Выполняет определяемые приложением задачи, связанные с удалением, высвобождением или сбросом неуправляемых ресурсов.
		/// </summary>
		public void Dispose()
		{
			ipAddress = "";
			if (!client.Connected)
			{
				client.Client.Close();
				client.Client.Dispose();
				client.Client = null;
				client.Close();
			}
			client = null;
			ConnectionDone.Close();
			ConnectionDone.Dispose();
			ConnectionDone = null;
		}
	}
}

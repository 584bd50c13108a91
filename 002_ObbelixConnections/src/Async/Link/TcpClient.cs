/*
 * Opens a TCP connection asynchronously and reports Connecting while the attempt is pending. The
 * nested Connector reconnects its client whenever the client is found disconnected, and spaces
 * those retries through a SmoothEvent.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Obbelix.Helpers;

namespace Obbelix.Connections.Async.Link
{
	public sealed class TcpClient : TcpSocket
	{
		public sealed class Connector
		{
			public Connector()
			{
				this.endPoint = new IPEndPoint(IPAddress.Loopback, 1024);
				this.smoothEvent = new SmoothEvent { Delay = 500 };
				this.smoothEvent.Execute += StateCheck;
			}
			private TcpClient client;
			public TcpClient Client
			{
				get { return client; }
				set
				{
					if (client == value)
						return;
					if (client != null)
						client.StateChanged -= StateChanged;
					client = value;
					if (client != null)
						client.StateChanged += StateChanged;
					StateCheck();
				}
			}
			private IPEndPoint endPoint;
			public IPEndPoint EndPoint
			{
				get { return endPoint; }
				set
				{
					if (value == null)
						throw new ArgumentNullException(nameof(endPoint));
					endPoint = value;
				}
			}
			private readonly SmoothEvent smoothEvent;
			public int Delay { get { return smoothEvent.Delay; } set { smoothEvent.Delay = value; } }

			private bool IsConnectAllowed
			{
				get { return Client != null && Client.State == TcpSocketState.Disconnected; }
			}
			/// <summary>
			/// Runs both when Client is assigned and when the smoothed event fires, and checks the
			/// state again because it may have changed during the delay.
			/// </summary>
			private void StateCheck()
			{
				if (IsConnectAllowed)
					Client.Connect(EndPoint);
			}
			private void StateChanged()
			{
				if (IsConnectAllowed)
					smoothEvent.Request();
			}
		}

		public override TcpSocketState State
		{
			get
			{
				if (Socket != null)
					return base.State;
				// The pending socket field is non-null only between its creation in Connect and
				// the finally block, so it alone marks an attempt in progress.
				if (socket != null)
					return TcpSocketState.Connecting;
				return base.State;
			}
		}

		private Socket socket;
		public async Task Connect(IPEndPoint endPoint)
		{
			if (endPoint == null)
				throw new ArgumentNullException(nameof(endPoint));
			if (State != TcpSocketState.Disconnected)
				throw new InvalidOperationException();
			socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			try
			{
				// Raised after the pending socket is set, so handlers already read Connecting.
				DoStateChanged();
				await Task.Yield();
				await Task.Factory.FromAsync(socket.BeginConnect(endPoint.Address, endPoint.Port, null, null), ar => socket.EndConnect(ar));
				// Once the socket is handed to the base, State comes from base.State after finally
				// clears the pending field.
				Socket = socket;
				return;
			}
			catch (Exception ex)
			{
				CheckSocketException(ex);
				socket.Dispose();
			}
			finally
			{
				socket = null;
			}
			DoStateChanged();
		}
		public void ConnectCancel()
		{
			if (State != TcpSocketState.Connecting)
				throw new InvalidOperationException();
			// Disposing the pending socket makes the awaited connect throw, so Connect takes its
			// failure path, clears the field and raises DoStateChanged.
			socket.Dispose();
		}
	}
}

using System;
using System.Net;
using System.Net.Sockets;

namespace was.network
{
	/// <summary>
	/// Captures the IPv4 TCP packets that reach PCEndPoint's address through a raw socket (root is
	/// needed) and raises OnPacketReceivedEvent once per packet, IP header included.
	/// </summary>
	public class PortSniffer
	{
		#region Events

		public event TraceReceivedEventHandler OnPacketReceivedEvent;

		#endregion

		#region member variables

		private IPEndPoint _pcEndPoint;
		private IPEndPoint _zgEndPoint;
		private Socket _socket;
		private byte[] _buffer;
		private bool _monitoring;

		#endregion

		#region Properties

		public IPEndPoint PCEndPoint
		{
			get { return _pcEndPoint; }
			set { _pcEndPoint = value; }
		}

		public IPEndPoint ZGEndPoint
		{
			get { return _zgEndPoint; }
			set { _zgEndPoint = value; }
		}

		#endregion

		public PortSniffer()
		{
			_buffer = new byte[65535];
		}

		public void StartReceiveMonitor()
		{
			_socket = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Tcp);
			_socket.Bind(new IPEndPoint(_pcEndPoint.Address, 0));
			_monitoring = true;
			_socket.BeginReceive(_buffer, 0, _buffer.Length, SocketFlags.None, new AsyncCallback(_onReceive), null);
		}

		public void StopReceiveMonitor()
		{
			_monitoring = false;
		}

		public void Shutdown()
		{
			_monitoring = false;
			if (_socket != null)
				_socket.Close();
			_socket = null;
		}

		private void _onReceive(IAsyncResult ar)
		{
			Socket socket = _socket;
			int size;

			try
			{
				size = socket.EndReceive(ar);
			}
			catch (Exception)
			{
				// The socket was shut down.
				return;
			}

			if (!_monitoring)
				return;

			byte[] packet = new byte[size];
			Array.Copy(_buffer, packet, size);
			if (OnPacketReceivedEvent != null)
				OnPacketReceivedEvent(this, new CPayloadReceivedEventArgs(DateTime.Now, packet));

			try
			{
				if (_monitoring)
					socket.BeginReceive(_buffer, 0, _buffer.Length, SocketFlags.None, new AsyncCallback(_onReceive), null);
			}
			catch (Exception)
			{
			}
		}
	}
}

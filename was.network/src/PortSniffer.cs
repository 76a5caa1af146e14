using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

namespace was.network
{
	/// <summary>
	/// Captures the IPv4 packets that pass the adapter holding PCEndPoint's address, in both
	/// directions, through a libc packet socket (root is needed), and raises OnPacketReceivedEvent
	/// once per packet, IP header first.
	/// </summary>
	public class PortSniffer
	{
		#region Events

		public event TraceReceivedEventHandler OnPacketReceivedEvent;

		#endregion

		#region libc

		private const int AF_PACKET = 17;
		private const int SOCK_DGRAM = 2;
		private const short ETH_P_ALL = 0x0003;
		private const int SOL_SOCKET = 1;
		private const int SO_RCVTIMEO = 20;

		[DllImport("libc", SetLastError = true)]
		private static extern int socket(int domain, int type, int protocol);

		[DllImport("libc", SetLastError = true)]
		private static extern int bind(int fd, byte[] address, int length);

		[DllImport("libc", SetLastError = true)]
		private static extern int setsockopt(int fd, int level, int name, IntPtr[] value, int length);

		[DllImport("libc", SetLastError = true)]
		private static extern IntPtr recv(int fd, [Out] byte[] buffer, IntPtr length, int flags);

		[DllImport("libc")]
		private static extern int close(int fd);

		[DllImport("libc")]
		private static extern int if_nametoindex(string name);

		#endregion

		#region member variables

		private IPEndPoint _pcEndPoint;
		private IPEndPoint _zgEndPoint;
		private int _socket = -1;
		private Thread _receiveThread;
		private byte[] _buffer;
		private bool _monitoring;
		private object _lock = new object();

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
			// 65535 is the largest IPv4 total length.
			_buffer = new byte[65535];
		}

		public void StartReceiveMonitor()
		{
			int index = _adapterIndex(_pcEndPoint.Address);
			if (index == 0)
				throw new SocketException((int)SocketError.AddressNotAvailable);

			// SOCK_DGRAM drops the link-layer header, so each buffer starts at the IP header. The
			// protocol goes in network order (0x0003 becomes 0x0300).
			_socket = socket(AF_PACKET, SOCK_DGRAM, IPAddress.HostToNetworkOrder(ETH_P_ALL));
			if (_socket < 0)
				throw new SocketException(Marshal.GetLastWin32Error());

			// sockaddr_ll: family, protocol in network order, then the interface index.
			byte[] address = new byte[20];
			// BitConverter writes host order. Only the protocol is swapped; the family and index
			// stay in host order. 20 bytes is the size of sockaddr_ll.
			BitConverter.GetBytes((short)AF_PACKET).CopyTo(address, 0);
			BitConverter.GetBytes(IPAddress.HostToNetworkOrder(ETH_P_ALL)).CopyTo(address, 2);
			BitConverter.GetBytes(index).CopyTo(address, 4);
			// A receive time-out of 200 ms lets the thread see that monitoring stopped.
			IntPtr[] timeout = new IntPtr[] { IntPtr.Zero, new IntPtr(200000) };
			if (bind(_socket, address, address.Length) < 0 || setsockopt(_socket, SOL_SOCKET, SO_RCVTIMEO, timeout, IntPtr.Size * 2) < 0)
			{
				// Read the error before close can overwrite it. Closing here keeps a failed start
				// from leaking the descriptor.
				int error = Marshal.GetLastWin32Error();
				close(_socket);
				_socket = -1;
				throw new SocketException(error);
			}

			_monitoring = true;
			_receiveThread = new Thread(new ThreadStart(_receiveLoop));
			_receiveThread.IsBackground = true;
			_receiveThread.Name = "portsniffer_receive";
			_receiveThread.Start();
		}

		public void StopReceiveMonitor()
		{
			lock (_lock)
				_monitoring = false;
		}

		public void Shutdown()
		{
			StopReceiveMonitor();
			if (_receiveThread != null)
				_receiveThread.Join();
			_receiveThread = null;
			if (_socket >= 0)
				close(_socket);
			_socket = -1;
		}

		/// <summary>
		/// The index of the interface that holds the address, or 0 when none does.
		/// </summary>
		private static int _adapterIndex(IPAddress address)
		{
			foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
			{
				foreach (UnicastIPAddressInformation unicast in n.GetIPProperties().UnicastAddresses)
				{
					if (unicast.Address.Equals(address))
						return if_nametoindex(n.Name);
				}
			}
			return 0;
		}

		private void _receiveLoop()
		{
			int socket = _socket;

			while (_monitoring)
			{
				int size = (int)recv(socket, _buffer, new IntPtr(_buffer.Length), 0);

				// A time-out, or a frame that isn't IPv4 (IPv6, ARP).
				if (size <= 0 || (_buffer[0] >> 4) != 4)
					continue;

				// Copy out because the next recv reuses _buffer.
				byte[] packet = new byte[size];
				Array.Copy(_buffer, packet, size);
				// This lock is shared with StopReceiveMonitor, so no handler starts after it
				// returns.
				lock (_lock)
				{
					if (_monitoring && OnPacketReceivedEvent != null)
						OnPacketReceivedEvent(this, new CPayloadReceivedEventArgs(DateTime.Now, packet));
				}
			}
		}
	}
}

using System;

namespace was.network
{
	/// <summary>
	/// The protocol byte of an IPv4 header, numbered as on the wire.
	/// </summary>
	public enum Protocol
	{
		TCP = 6
	}

	/// <summary>
	/// Reads an IPv4 header from a captured packet.
	/// </summary>
	public class IPHeader
	{
		private Protocol _protocol;
		private byte[] _data;

		public Protocol ProtocolType
		{
			get { return _protocol; }
		}

		/// <summary>
		/// The bytes after the header, up to the packet's total length.
		/// </summary>
		public byte[] Data
		{
			get { return _data; }
		}

		public IPHeader(byte[] buffer, int size)
		{
			int headerLength = (buffer[0] & 0x0F) * 4;
			int totalLength = (buffer[2] << 8) | buffer[3];

			_protocol = (Protocol)buffer[9];

			// The total length can't run past the bytes received.
			if (totalLength > size || totalLength < headerLength)
				totalLength = size;
			_data = new byte[totalLength - headerLength];
			Array.Copy(buffer, headerLength, _data, 0, _data.Length);
		}
	}
}

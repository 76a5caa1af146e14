using System;

namespace was.network
{
	/// <summary>
	/// Reads a TCP header from the data of an IP packet.
	/// </summary>
	public class TCPHeader
	{
		private byte[] _data;

		/// <summary>
		/// The bytes after the header, as its data offset gives it.
		/// </summary>
		public byte[] Data
		{
			get { return _data; }
		}

		/// <summary>
		/// size may exceed the buffer: URLDetection passes the whole packet's size, so the
		/// buffer's own length bounds the data.
		/// </summary>
		public TCPHeader(byte[] buffer, int size)
		{
			int headerLength = (buffer[12] >> 4) * 4;
			int end = Math.Min(size, buffer.Length);

			if (headerLength > end)
				headerLength = end;
			_data = new byte[end - headerLength];
			Array.Copy(buffer, headerLength, _data, 0, _data.Length);
		}
	}
}

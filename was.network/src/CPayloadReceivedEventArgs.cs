/*
 * Carries a received byte payload and its timestamp as event data, and gives the bytes after the
 * first 16 as a new array.
 */
namespace was.network
{
    using System;


    public class CPayloadReceivedEventArgs : EventArgs
    {
        #region MEMBERS

        private DateTime _timeStamp;
        public DateTime TimeStamp { get { return this._timeStamp; } }

        private byte[] _payload;
        public byte[] Payload { get { return this._payload; } }

        public byte[] TracePayload
        {
            get
            {
                // With 16 bytes or fewer the result is empty; 20 bytes gives 4 bytes, copied from
                // index 16 to 19.
                if (this._payload.Length <= 16)
                    return new byte[0];

                byte[] res = new byte[this._payload.Length - 16];

                Array.Copy(this._payload, 16, res, 0, this._payload.Length - 16);

                return res;
            }
        }

        #endregion


        #region METHODS

        public CPayloadReceivedEventArgs(DateTime dt, byte[] payload)
        {
            this._timeStamp = dt;
            // The array is kept by reference, so later changes by the caller show through Payload.
            this._payload = payload;
        }

        #endregion
    }
}

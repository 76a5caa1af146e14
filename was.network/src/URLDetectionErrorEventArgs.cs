/*
 * Read-only event data for a detection failure: an EErrorCodes value plus an optional exception,
 * which may be null when only the code applies.
 */
using System;

namespace was.network
{
	public class URLDetectionErrorEventArgs : EventArgs
	{
		private EErrorCodes _errorCode;
		private Exception _exceptionInfo;

		public EErrorCodes ErrorCode
		{
			get { return _errorCode; }
		}

		public Exception Exception
		{
			get { return _exceptionInfo; }
		}

		public URLDetectionErrorEventArgs(EErrorCodes ErrorCode, Exception exception)
		{
			_errorCode = ErrorCode;
			_exceptionInfo = exception;
		}
	}
}

using System.Runtime.InteropServices;

namespace DSGraphLibs
{
	internal class CStringManipulation
	{
		public CStringManipulation() : base()
		{
		}

		/// <summary>
		/// Returns a pointer to unmanaged memory from StringToHGlobalAuto; the caller owns it and
		/// must release it with Marshal.FreeHGlobal, or it leaks.
		/// </summary>
		public static unsafe char* ConvertStringToLPCTSTR(string sString)
		{
			return ((char*)Marshal.StringToHGlobalAuto(sString));
			// Allocate a buffer big enough to hold the string.
			// return the address of the buffer
		}

		/// <summary>
		/// The appended "\0" gives the buffer an extra terminator on top of the one
		/// StringToHGlobalUni writes; "ab" becomes three UTF-16 chars plus the terminator, 8 bytes.
		/// The caller must free the result with Marshal.FreeHGlobal.
		/// </summary>
		public static unsafe char* ConvertStringToLPCWSTR(string sString)
		{
		    sString += "\0";
			return ((char*)Marshal.StringToHGlobalUni(sString));
		}
	}
}

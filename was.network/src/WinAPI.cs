/*
 * Closes a window by sending it WM_CLOSE through SendMessage, which waits until the window's
 * thread has handled the message.
 */
using System;
using System.Runtime.InteropServices;

namespace was.network
{
	public class WinAPI
	{
		const int WM_CLOSE = 0x0010;

		[DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
		public static extern int SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

		public static void CloseWindowFromHandle(IntPtr handle)
		{
			SendMessage(handle, WM_CLOSE, 0,0);
		}
	}
}

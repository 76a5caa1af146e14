/*
 * Hosts a WebBrowser control in a form and empties the local Internet cache before each page load.
 * DeleteCache offers two ways to clear that cache. clearIECache walks the InternetCache folder and
 * deletes its files. ClearCache enumerates WinINet cache entries through P/Invoke and deletes each
 * by source URL, skipping entries whose local file name contains "cookie".
 * FlashBrowser.LoadAddress calls ClearCache, navigates and forces a full refresh; when the control
 * reports a finished document, the form raises OnPageLoadComplete to its subscribers.
 */
using System;
using System.Windows.Forms;
using mshtml;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace was.network
{
	public static class DeleteCache
	{
		/// <summary>
		/// ClearCache calls only the entry functions; the group functions declared here are not
		/// called by the methods in this class.
		/// </summary>
		[DllImport(@"wininet", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "FindFirstUrlCacheGroup", CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr FindFirstUrlCacheGroup(int dwFlags, int dwFilter, IntPtr lpSearchCondition, int dwSearchCondition, ref long lpGroupId, IntPtr lpReserved);

		[DllImport(@"wininet", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "FindNextUrlCacheGroup", CallingConvention = CallingConvention.StdCall)]
		public static extern bool FindNextUrlCacheGroup(IntPtr hFind, ref long lpGroupId, IntPtr lpReserved);

		[DllImport(@"wininet", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "DeleteUrlCacheGroup", CallingConvention = CallingConvention.StdCall)]
		public static extern bool DeleteUrlCacheGroup(long GroupId, int dwFlags, IntPtr lpReserved);

		/// <summary>
		/// The ANSI entry points are bound, which is why ClearCache reads the returned structure's
		/// strings with PtrToStringAnsi.
		/// </summary>
		[DllImport(@"wininet", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "FindFirstUrlCacheEntryA", CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr FindFirstUrlCacheEntry([MarshalAs(UnmanagedType.LPTStr)] string lpszUrlSearchPattern, IntPtr lpFirstCacheEntryInfo, ref int lpdwFirstCacheEntryInfoBufferSize);

		[DllImport(@"wininet", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "FindNextUrlCacheEntryA", CallingConvention = CallingConvention.StdCall)]
		public static extern bool FindNextUrlCacheEntry(IntPtr hFind, IntPtr lpNextCacheEntryInfo, ref int lpdwNextCacheEntryInfoBufferSize);

		[DllImport(@"wininet", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "DeleteUrlCacheEntryA", CallingConvention = CallingConvention.StdCall)]
		public static extern bool DeleteUrlCacheEntry(IntPtr lpszUrlName);

		[DllImport(@"wininet", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "FindCloseUrlCache", CallingConvention = CallingConvention.StdCall)]
		public static extern bool FindCloseUrlCache(IntPtr hEnumHandle);

		/// <summary>
		/// Deletes files under the InternetCache special folder recursively, as a file-system route
		/// separate from the WinINet enumeration in ClearCache.
		/// </summary>
		public static void clearIECache()
		{
			ClearFolder(new System.IO.DirectoryInfo(System.Environment.GetFolderPath(System.Environment.SpecialFolder.InternetCache)));
		}

		/// <summary>
		/// Exceptions are caught per folder level. A failure on any file stops the rest of that
		/// folder and all of its subfolders, and control returns to the parent, which goes on with
		/// its next subfolder.
		/// </summary>
		private static void ClearFolder(System.IO.DirectoryInfo folder)
		{
			try
			{
				foreach (System.IO.FileInfo file in folder.GetFiles())
				{
					// This is an equality test, so a file is skipped only when ReadOnly or System
					// is its sole attribute; a file marked ReadOnly plus Archive does not match
					// and is passed to Delete.
					if (file.Attributes == System.IO.FileAttributes.ReadOnly ||
							file.Attributes == System.IO.FileAttributes.System)
						continue;

					file.Delete();
				}

				foreach (System.IO.DirectoryInfo subfolder in folder.GetDirectories())
				{
					ClearFolder(subfolder);
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e.ToString());
			}
		}

		/// <summary>
		/// Uses the two-call pattern: the first call, with no buffer, reports the needed size in
		/// cacheEntrySize. A buffer of that size is then allocated and the enumeration restarts
		/// into it. The loop exits only when FindNextUrlCacheEntry fails with error 259
		/// (ERROR_NO_MORE_ITEMS); after that the find handle is closed and the buffer freed.
		/// </summary>
		public static void ClearCache()
		{
			int cacheEntrySize = 0;
			int bufferSize = 0;
			IntPtr hEntry = IntPtr.Zero;
			INTERNET_CACHE_ENTRY_INFOA struEntry;
			IntPtr ptrEntry = IntPtr.Zero;
			bool found = false;

			// Start by getting the size of the entry being returned.
			ptrEntry = FindFirstUrlCacheEntry(null, IntPtr.Zero, ref cacheEntrySize);

			// An empty cache yields 259 on the very first call, so no buffer is allocated and
			// there is no find handle to close.
			if ((IntPtr.Zero == ptrEntry) &&
			   (259 == Marshal.GetLastWin32Error()))    // ENUM completed!
			{
				return;
			}

			bufferSize = cacheEntrySize;
			hEntry = Marshal.AllocHGlobal(bufferSize);
			ptrEntry = FindFirstUrlCacheEntry(null, hEntry, ref cacheEntrySize);
			while (true)
			{
				// The fixed header is copied out, but its string pointers still point into hEntry,
				// so they must be read before the next Find call overwrites that buffer.
				struEntry = (INTERNET_CACHE_ENTRY_INFOA)Marshal.PtrToStructure(
							 hEntry, typeof(INTERNET_CACHE_ENTRY_INFOA));

				// Resize the buffer to meet the requirement of the API
				cacheEntrySize = bufferSize;

				string filename = Marshal.PtrToStringAnsi(struEntry.lpszLocalFileName);

				// Entries with no local file give null and are deleted directly; names containing
				// "cookie" in any letter case are left in place and logged.
				if (filename != null)
				{
					if (filename.ToLower().Contains("cookie") == false)
					{
						found = DeleteUrlCacheEntry(struEntry.lpszSourceUrlName);
					}
					else
					{
						found = false;
						Console.WriteLine("Cookie skipped :" + filename);
					}
				}
				else
				{
					found = DeleteUrlCacheEntry(struEntry.lpszSourceUrlName);
				}

				// retrieve the next entry
				if (!found)
				{
					// The next entry is fetched only when found is false, meaning the delete
					// failed or a cookie was skipped. cacheEntrySize was reset to bufferSize above
					// so that this call is told the real buffer length.
					found = FindNextUrlCacheEntry(ptrEntry, hEntry, ref cacheEntrySize);
					if (!found)
					{
						// Exit when no more cache entries are found
						if (259 == Marshal.GetLastWin32Error()) break;
					}
				}

				// resize the buffer if needed
				if (!found)
				{
					// When a fetch fails because the buffer is too small, the API writes the
					// required size into cacheEntrySize. For example, a 600-byte need against a
					// 512-byte buffer grows hEntry to 600 and retries the same fetch.
					if (cacheEntrySize > bufferSize)
					{
						// the buffer is resized to meet the requirement of the API
						bufferSize = cacheEntrySize;
						hEntry = Marshal.ReAllocHGlobal(hEntry, (IntPtr)bufferSize);
						found = FindNextUrlCacheEntry(ptrEntry,
						   hEntry, ref cacheEntrySize);
					}
				}
				continue;
			}
			FindCloseUrlCache(ptrEntry);
			Marshal.FreeHGlobal(hEntry);
		}

		/// <summary>
		/// The explicit offsets lay out the native ANSI entry structure with 4-byte pointers, as in
		/// a 32-bit process. Size = 80 ends right after the last field at offset 76 plus 4.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Size = 80)]
		public struct INTERNET_CACHE_ENTRY_INFOA
		{
			[FieldOffset(0)]
			public uint dwStructSize;
			[FieldOffset(4)]
			public IntPtr lpszSourceUrlName;
			[FieldOffset(8)]
			public IntPtr lpszLocalFileName;
			[FieldOffset(12)]
			public uint CacheEntryType;
			[FieldOffset(16)]
			public uint dwUseCount;
			[FieldOffset(20)]
			public uint dwHitRate;
			[FieldOffset(24)]
			public uint dwSizeLow;
			[FieldOffset(28)]
			public uint dwSizeHigh;
			[FieldOffset(32)]
			public System.Runtime.InteropServices.FILETIME LastModifiedTime;
			[FieldOffset(40)]
			public System.Runtime.InteropServices.FILETIME ExpireTime;
			[FieldOffset(48)]
			public System.Runtime.InteropServices.FILETIME LastAccessTime;
			[FieldOffset(56)]
			public System.Runtime.InteropServices.FILETIME LastSyncTime;
			[FieldOffset(64)]
			public IntPtr lpHeaderInfo;
			[FieldOffset(68)]
			public uint dwHeaderInfoSize;
			[FieldOffset(72)]
			public IntPtr lpszFileExtension;
			[FieldOffset(76)]
			public uint dwReserved;
			/// <summary>
			/// dwReserved and dwExemptDelta share offset 76, reproducing the native union.
			/// </summary>
			[FieldOffset(76)]
			public uint dwExemptDelta;
		}
	}

	/// <summary>
	/// Callers navigate by calling LoadAddress and learn of finished documents by subscribing to
	/// OnPageLoadComplete.
	/// </summary>
	public class FlashBrowser : Form
	{
		#region Events

		public event WebPageLoadCompleteEventHandler OnPageLoadComplete;

		#endregion

		#region member variables

		private WebBrowser _webBrowser;
		private IHTMLDocument2 _htmlIDoc;
		private ShockwaveFlashObjects.ShockwaveFlash _shockwaveFlash;
		private bool _foundFlashControl;

		#endregion

		#region properties

		public ShockwaveFlashObjects.ShockwaveFlash FlashObject
		{
			get { return _shockwaveFlash; }
		}

		#endregion

		#region Constructor
		
		/// <summary>
		/// The browser is added to the form here but is docked to fill it only once LoadAddress
		/// runs. With ScriptErrorsSuppressed false, page script errors are shown as dialogs.
		/// </summary>
		public FlashBrowser()
		{
			
			_webBrowser = new WebBrowser();
			_webBrowser.ObjectForScripting = true;
			_webBrowser.ScriptErrorsSuppressed = false;
			_webBrowser.DocumentCompleted +=new WebBrowserDocumentCompletedEventHandler(_webBrowser_DocumentCompleted);
			this.Controls.Add(_webBrowser);
		}

		#endregion

		#region Methods

		#region Public Methods

		/// <summary>
		/// The cache is emptied before Url is set, so entries left from earlier loads are gone
		/// before navigation starts. The Completely refresh then reloads the page in full.
		/// </summary>
		public void LoadAddress(Uri address)
		{
			DeleteCache.ClearCache();
			_webBrowser.Url = address;
			_webBrowser.Dock = DockStyle.Fill;
			_webBrowser.Refresh(WebBrowserRefreshOption.Completely);
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// DocumentCompleted can fire more than once per navigation, for instance once per frame,
		/// and each firing raises OnPageLoadComplete. The event carries an empty string and the
		/// current _foundFlashControl value.
		/// </summary>
		void _webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			if (OnPageLoadComplete != null)
			{
				OnPageLoadComplete(this, new WebPageLoadCompleteEventArgs("", _foundFlashControl));
			}
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// This hides Form.Dispose instead of overriding it, so it runs only when called through a
		/// FlashBrowser reference. It disposes the browser control first and then the form's own
		/// resources.
		/// </summary>
		public void Dispose()
		{
			
			_webBrowser.Dispose();
			base.Dispose(true);
		}

		#endregion

		#endregion
	}
}

using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.Collections;

namespace was.network
{
	/*
	 * 	Detect movie shared video url.
	 */
	public class URLDetection : IDisposable
	{
		#region Events

		/// <summary>
		/// These events are raised on worker threads: the queue thread or timer threads, save the
		/// timeout's error, which comes on the browser form's thread. Handlers must marshal to the
		/// UI thread before touching controls.
		/// </summary>
		public event URLDetectedEventHandler OnURLFound;
		public event URLBufferSizeIndicationEventHandler OnBufferSizeIndicator;
		public event URLDetectionErrorEventHandler OnErrorEvent;

		#endregion

		#region Properties

		/// <summary>
		/// Set to true to display the debug browser window
		/// </summary>
		public bool Show
		{
			set { _showBrowser = value; }
		}

		/// <summary>
		/// Array of strings the url must contain to be considered a valid video url.
		/// You must append the protocol to the strings, "http://" or "ftp://".
		/// </summary>
		public string[] URLMustContain
		{
			set { _vidURLMustContain = value; }
		}

		#endregion

		#region member variables

		private DataCache _dc;
		protected System.Net.WebClient _client = null;
		private Queue<byte[]> _dataQueue;
		private Thread _queueProcessThread;
		private PortSniffer _ps;
		private bool _processing;
		private bool _showBrowser;
		private FlashBrowser _flashBrowser;
		private string _url;
		private System.Timers.Timer _timeOutTimer;
		private string[] _vidURLMustContain;
		private IntPtr _browserhandle;
		private string _previousFLVURL;
		private bool _isRolling;
		private System.Timers.Timer _bufferSizeIndicationTimer;
		private System.Timers.Timer _timerExcessBufferRemoval;

		#endregion

		#region Constructor

		public URLDetection()
		{
			_dataQueue = new Queue<byte[]>();

			_dc = new DataCache();

			// Five seconds. It is armed only by the first page-load completion. When it fires, it
			// reports TIMEOUT_SEEKING_FLV_URL and ends detection.
			_timeOutTimer = new System.Timers.Timer(5000);
			_timeOutTimer.Elapsed += new System.Timers.ElapsedEventHandler(_timeOutTimer_Elapsed);
			_timeOutTimer.Enabled = false;

			// Once a second, this reports how many captured packets are still waiting in the
			// queue.
			_bufferSizeIndicationTimer = new System.Timers.Timer(1000);
			_bufferSizeIndicationTimer.Elapsed += new System.Timers.ElapsedEventHandler(_bufferSizeIndicationTimer_Elapsed);

			// 500 ms. Every packet restarts it, so it only elapses after half a second with no
			// traffic, and its handler then just stops it.
			_timerExcessBufferRemoval = new System.Timers.Timer(500);
			_timerExcessBufferRemoval.Elapsed += new System.Timers.ElapsedEventHandler(_timerExcessBufferRemoval_Elapsed);
			
			_vidURLMustContain = null;

			_flashBrowser = new FlashBrowser();
			// Reading Handle creates the window handle if it does not exist yet, so _closeBrowser
			// has a window to send WM_CLOSE to.
			_browserhandle = _flashBrowser.Handle;
			// The timeout ends detection, which closes and disposes the form, so it is raised on
			// the form's thread.
			_timeOutTimer.SynchronizingObject = _flashBrowser;
			_flashBrowser.OnPageLoadComplete += new WebPageLoadCompleteEventHandler(_flashBrowser_OnPageLoadComplete);

			_previousFLVURL = "";
			// Rolling unless BeginDetection(uri) names a target.
			_isRolling = true;
		}

		#endregion

		#region Methods

		#region Event Handlers

		void _timerExcessBufferRemoval_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			_timerExcessBufferRemoval.Enabled = false;
		}

		/// <summary>
		/// We have been trying to connect for a while, and it's seemingly not happening
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void _timeOutTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			if (OnErrorEvent != null)
				OnErrorEvent(this, new URLDetectionErrorEventArgs(EErrorCodes.TIMEOUT_SEEKING_FLV_URL, null));

			EndDetection();
		}

		void _bufferSizeIndicationTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			if (OnBufferSizeIndicator != null && _dataQueue != null)
				OnBufferSizeIndicator(this, _dataQueue.Count);
		}	

		#endregion

		public void BeginDetection(System.Uri TargetAddress)
		{
			int index;

			// With no target the detection is rolling and keeps reporting after each match.
			// Otherwise it stops at the first URL found.
			if (TargetAddress != null)
				_isRolling = false;
			else
				_isRolling = true;

			if (_showBrowser && _flashBrowser != null)
			{
				_flashBrowser.Show();
			}

			// This is set to the page of the Flash Video container, so if our FLV/Get Video detection fails, we can reload the page.
			if (TargetAddress != null)
			{
				_url = TargetAddress.AbsoluteUri.Replace("http://", "");
				index = _url.IndexOf("/");
				if (index > 0)
					_url = _url.Substring(0, index);
				_url = "http://" + _url;

				_flashBrowser.LoadAddress(TargetAddress);
			}

			// This will start monitoring before the flash blip hits the page.
			BeginDetection();
		}

		void _flashBrowser_OnPageLoadComplete(object sender, WebPageLoadCompleteEventArgs wplcea)
		{
			// The handler detaches itself, so later DocumentCompleted events, such as those from
			// frames, never re-arm the timeout.
			if (_url == null || _url == "")
				_timeOutTimer.Enabled = true;
			_flashBrowser.OnPageLoadComplete -= new WebPageLoadCompleteEventHandler(_flashBrowser_OnPageLoadComplete);
		}

		public void BeginDetection()
		{
			// Clearing first keeps packets from an earlier run from being parsed in this one.
			ClearCache();
			_url = "";
			_startDetectionThreads();			
			_bufferSizeIndicationTimer.Enabled = true;
		}

		public void EndDetection()
		{
			// The queue loop exits at its next check of this flag.
			_processing = false;
			_timeOutTimer.Enabled = false;

			if (_ps != null)
			{
				_ps.StopReceiveMonitor();
				_ps.Shutdown();
			}

			ClearCache();

			if (_flashBrowser != null)
				_closeBrowser();

			_bufferSizeIndicationTimer.Enabled = false;
			// This disposes the browser form, so call it last.
			Dispose();
		}

		public void ClearCache()
		{
			// Exceptions while clearing are swallowed so that shutdown carries on.
			try
			{
				if (_dataQueue != null)
					lock (_dataQueue)
						_dataQueue.Clear();
			}
			catch (Exception)
			{
			}
		}

		private void _startDetectionThreads()
		{
			// The flag is set before the thread starts; otherwise the loop could see false and
			// exit at once.
			_processing = true;
			
			_queueProcessThread = new Thread(new ThreadStart(_dataQueueProcessLoop));
			_queueProcessThread.Priority = ThreadPriority.BelowNormal;
			_queueProcessThread.Name = "websniff_dataqueueprocess";
			_queueProcessThread.Start();

			_ps = new PortSniffer();

			// Check to see if there is a network adapter.  If not, kick out an error and bail.
			byte[] bIPAddress = CSystemNetInfo.IPAddress();

			// With no address, the error is raised but the queue thread keeps idling until
			// EndDetection.
			if (bIPAddress == null)
			{
				if (OnErrorEvent != null)
				{
					OnErrorEvent(this, new URLDetectionErrorEventArgs(EErrorCodes.NO_NETWORK_FOUND, null));
				}
			}
			else
			{
				// Port 0 means any port. Both endpoints use the local address.
				_ps.PCEndPoint = new IPEndPoint(new IPAddress(CSystemNetInfo.IPAddress()), 0);
				_ps.ZGEndPoint = new IPEndPoint(new IPAddress(CSystemNetInfo.IPAddress()), 0);
				_ps.OnPacketReceivedEvent += new TraceReceivedEventHandler(_ps_OnPacketReceivedEvent);
				_ps.StartReceiveMonitor();
			}

		}

		private void _ps_OnPacketReceivedEvent(object sender, CPayloadReceivedEventArgs prea)
		{			
			// A copy is queued, so later changes to the event's buffer cannot alter queued data.
			lock (_dataQueue)
				_dataQueue.Enqueue((byte[])prea.Payload.Clone());

			// Disabling and then enabling restarts the 500 ms countdown.
			_timerExcessBufferRemoval.Enabled = false;
			_timerExcessBufferRemoval.Enabled = true;
		}

		private void _closeBrowser()
		{
			WinAPI.CloseWindowFromHandle(_browserhandle);
		}

		private void _dataQueueProcessLoop()
		{
			try
			{
				while (_processing)
				{
					while (_dataQueue.Count != 0 && _processing)
					{
						byte[] buffer;
						// ClearCache may have emptied the queue since the count was read.
						lock (_dataQueue)
							buffer = _dataQueue.Count != 0 ? _dataQueue.Dequeue() : null;

						if (buffer != null)
							_parseData(buffer, buffer.Length);
					}
					// The 2 ms sleep keeps an empty queue from spinning a core.
					Thread.Sleep(2);
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e.ToString());
				// Any exception ends the loop for good and is reported as OTHER.
				if (OnErrorEvent != null)
					OnErrorEvent(this, new URLDetectionErrorEventArgs(EErrorCodes.OTHER, null));
			}
		}

		/// <summary>
		/// Deals with the IP Header.  Based on the type of incoming packet, determine
		/// how to proceed.  Scrape the required URL. Test it.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="size"></param>
		private void _parseData(byte[] data, int size)
		{			
			try
			{
				_url = null;

				IPHeader ipHeader = new IPHeader(data, size);

				switch (ipHeader.ProtocolType)
				{
					#region Transmission Control. Use this one as it works more often.

					case Protocol.TCP:
						TCPHeader tcpheader = new TCPHeader(ipHeader.Data, size);
						string strTcpData = System.Text.Encoding.UTF8.GetString(tcpheader.Data);

						if (strTcpData.ToLower().Contains("flv") || strTcpData.ToLower().Contains("get_video") || strTcpData.ToLower().Contains("videodownload?"))
						{
							// seperate out the tcp data.
							string[] strTcpLines = strTcpData.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

							// trim incase there are odd spaces at the end or beginning.
							for (int i = 0; i < strTcpLines.Length; i++)						
								strTcpLines[i] = strTcpLines[i].Trim();

							Hashtable tcpHeaders = new Hashtable();
							// use the hashtable to clean the tcp headers.
							foreach (string strTcpHeaderLines in strTcpLines)
							{
								// Each line splits on spaces, and the first token, lowercased,
								// becomes the key. "GET /v.flv HTTP/1.1" gives "get" → "/v.flv",
								// and "Host: example.com" gives "host:" → "example.com". The first
								// occurrence wins.
								string[] keyval = strTcpHeaderLines.Split(' ');

								if (keyval.Length < 2) // Not one of our guys.
									continue;

								if (!tcpHeaders.ContainsKey(keyval[0].ToLower()))
									tcpHeaders.Add(keyval[0].ToLower(), keyval[1]);
							}

							string realurl = "http://";
							if (tcpHeaders.ContainsKey("host:"))
							{
								realurl += tcpHeaders["host:"].ToString();
								Console.WriteLine ("HOST:" + realurl);
							}
							else
								realurl = _url;
							if (tcpHeaders.ContainsKey("get") && realurl != null)
							{
								realurl += tcpHeaders["get"].ToString();
								Console.WriteLine("get:" + tcpHeaders["get"].ToString());
								_url = realurl;
							}

							if (_url != null)
							{
								if (_passesURLChecks(_url))
								{
									_processFoundVidURL(_url);
									return;
								}
							}
						}

						// This is the fallback when the headers give no usable URL. It searches
						// the raw text for ".flv", case-sensitive.
						if (strTcpData.Contains(".flv"))
						{
							_url = _stripURL(ref strTcpData, ".flv");
							
							// This path makes a real HTTP request before accepting the URL.
							if (_isURLValid(_url))
							{
								if (_passesURLChecks(_url))
								{
									_processFoundVidURL(_url);
									return;
								}
							}
						}
						break;
					#endregion
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("_parseData :" + e.ToString());
			}
		}

		/// <summary>
		/// Just checking for some odd looking urls and returning false, as well as urls
		/// that can't actually be called from youtube.
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		private bool _passesURLChecks(string url)
		{
			// The function is only called with _url, so the lengths taken from _url below match
			// url. A URL shorter than 5 characters throws, and _parseData catches it. Examples:
			// "…/a.flv" passes, "…/a.mp4" fails (not flv), "…/a.jpeg" fails (dot 5 from the end),
			// "…/a.js" fails (dot 3 from the end).
			if (url.ToLower().Contains("flvplayer.swf?"))
				return false;

			if (url.ToLower().Contains(".php?"))
				return false;

			if (url.ToLower().Contains(".asp?"))
				return false;

			if (url.ToLower().Contains(".html?"))
				return false; 
			
			if (url.Substring(_url.Length - 4, 1) == ".")
			{
				string strExt = _url.Substring(_url.Length - 3);
				if (strExt.ToLower() != "flv")
					return false;
			}
			if ((url.Substring(_url.Length - 5, 1) == "."))
				return false;

			if ((url.Substring(_url.Length - 3, 1) == "."))
				return false;

			return true;
		}

		private void _processFoundVidURL(string url)
		{
			// In rolling mode every match is reported, repeats included. Otherwise the loop and
			// the timeout stop after the first match.
			if (!_isRolling)
			{
				_processing = false;
				_timeOutTimer.Enabled = false;
				ClearCache();
			}

			_previousFLVURL = url;

			Console.WriteLine(url);

			if (OnURLFound != null)
				OnURLFound(this, new URLDetectedEventArgs(url, ""));
		}

		/// <summary>
		/// Since the source of this url is from intercepting tcp transmission - it could possibly
		/// contain some data we are not aware of. So, we use a HttpWebRequest to check it.  This
		/// custom method will check the StatusDescription - if it contains an "OK", we obviously got
		/// the file and we know it exists.
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		private bool _isURLValid(string url)
		{
			bool valid;

			if (url == null)
				return false;
			// HTML-encoded quotes mean the text came from markup rather than from a request line.
			if (url.Contains("&quot;"))
				return false;

			Uri uri = null;

			try
			{
				uri = new Uri(url);
			}
			catch (Exception)
			{
				valid = false;
			}

			if (uri == null)
				return false;

			// The request is synchronous, on the queue thread. GetResponse throws WebException for
			// error statuses, _parseData catches it, and the URL is rejected.
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(uri);
			HttpWebResponse resp = (HttpWebResponse)req.GetResponse();

			if (resp.StatusDescription.ToLower().Contains("ok"))
				valid = true;
			else
				valid = false;

			resp.Close();
			return valid;
		}

		/// <summary>
		/// Not used yet.
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		private bool _urlPassesContentComparisonCheck(string url)
		{
			string strSource = _url.ToLower().Replace("http", "");
			strSource = strSource.Replace("://", "");
			strSource = strSource.Replace("%3a%2f%2f", "");
			strSource = strSource.Substring(0, strSource.IndexOf("/"));

			bool blUrlWasFound = false;

			foreach (string strTestAgainstURL in _vidURLMustContain)
			{
				if (strTestAgainstURL.StartsWith("!"))
				{
					string ex = strTestAgainstURL.Trim('!');
					if (_url.ToLower().Contains(ex.ToLower()) == true)
					{
						blUrlWasFound = false;
						break;
					}
				}
			}

			if (blUrlWasFound)
			{
				foreach (string strTestAgainstURL in _vidURLMustContain)
				{
					if (strSource.ToLower().Contains(strTestAgainstURL.ToLower()) == true)
					{
						blUrlWasFound = true;
						break;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Given a string of tcp data, strip out the url. 
		/// </summary>
		/// <param name="dataStr"></param>
		/// <param name="key"></param>
		/// <returns></returns>
		private string _stripURL(ref string dataStr, string key)
		{
			int endpos = dataStr.IndexOf(key) + key.Length;
			int iter = endpos;
			string urlEnd = "";
			string urlStart = "";
			
			if (dataStr.StartsWith("http://") && dataStr.EndsWith(".flv"))
				return dataStr;

			do
			{
				iter--;

				// Both substrings need room, so the 13-character test governs.
				if ((iter + 7) < dataStr.Length && (iter + 13) < dataStr.Length)
				{
					if (dataStr.Substring(iter, 7) == "http://" ||
						dataStr.Substring(iter, 13) == "http%3a%2f%2f")
					{
						break;
					}
				}
			}
			while (iter > 0);

			// An iter of 0 returns null.
			if (iter == 0)
				return null;

			urlStart = "";
			try
			{
				urlStart = dataStr.Substring(iter, (endpos - iter));
			}
			catch (Exception e)
			{
				Console.WriteLine(e.ToString());
			}

			urlStart = urlStart.Trim();

			// This drops the method when the match came from a request line.
			if (urlStart.StartsWith("GET"))
				urlStart = urlStart.Substring(3);

			urlStart = urlStart.Trim();

			string rest = dataStr.Substring(endpos);
			urlEnd = _toEndOfLine(ref rest).Trim();
			urlEnd = urlEnd.TrimEnd();
			urlEnd = urlEnd.TrimEnd('\"');

			return urlStart + urlEnd;
		}

		/// <summary>
		/// This returns the text before the first terminator character. If none is found it returns
		/// the whole text, and an empty string gives "".
		/// </summary>
		private string _toEndOfLine(ref string data)
		{
			int pos = 0;
			string r = "";

			while (pos < data.Length)
			{
				r = data.Substring(pos, 1);
				if (r == "\r" || r == "\n" || r == " " ||
					r == "\\" || r == "\"" || r == "]" ||
					r == "<" || r == "\'" || r == "&")
				{
					return data.Substring(0, pos);
				}
				pos++;
			}
			return data;
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			// This does not stop the sniffer; EndDetection does that.
			_processing = false;
			_flashBrowser.Dispose();
		}

		#endregion
	}
}

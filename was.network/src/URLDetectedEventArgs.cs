/*
 * Event data pairing a detected URL with its parent page title; both strings are set at
 * construction and are read-only afterwards.
 */
using System;

namespace was.network
{
	public class URLDetectedEventArgs : EventArgs
	{
		private string _url;
		private string _pageTitle;

		public string Address
		{
			get { return _url; }
		}

		public string ParentPageTitle
		{
			get { return _pageTitle; }
		}

		public URLDetectedEventArgs(string url, string pageTitle)
		{		
			_url = url;
			_pageTitle = pageTitle;		
		}
	}
}

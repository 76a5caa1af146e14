using System;
namespace was.network
{
    /// <summary>
    /// Custom event arg type that contains the additional data needed for this app:
    /// the title of the fetched document and whether a flash control is on the page.
    /// </summary>
	public class WebPageLoadCompleteEventArgs : EventArgs
	{
        #region Class Vars...
        /// <summary>
        /// Set only in the constructor and exposed through get-only properties, so handlers always
        /// see the values the event was created with.
        /// </summary>
        string  _title;
        bool    _flashOnPage;
        #endregion

        /// <summary>
        /// Returns the Title property of the 'Fetched' URL.
        /// </summary>

        public string Title
        {
            get { return _title; }
        }

        /// <summary>
        /// Returns whether a flash control was found on the page.
        /// </summary>
        public bool FlashControlOnPage
        {
            get { return _flashOnPage; }
        }

        /// <summary>
        /// Default class constructor.
        /// </summary>
        /// <param name="title">
        /// COM document title property
        /// </param>
        /// <param name="flashOnPage">
        /// Whether a flash control is on the page
        /// </param>
        public WebPageLoadCompleteEventArgs(string title, bool flashOnPage)
        {
            // Stored exactly as passed, with no null or empty check, so Title returns whatever the
            // caller supplied, including null.
            _title = title;
            _flashOnPage = flashOnPage;
        }
	}
}

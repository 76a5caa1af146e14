namespace was.network
{
	public delegate void URLDetectionErrorEventHandler(object sender, URLDetectionErrorEventArgs eea);
	/// <summary>
	/// This is raised on the browser form's thread, from DocumentCompleted.
	/// </summary>
	public delegate void WebPageLoadCompleteEventHandler(object sender, WebPageLoadCompleteEventArgs dcea);
	/// <summary>
	/// This is raised on the sniffer's receive thread, once per captured packet.
	/// </summary>
	public delegate void TraceReceivedEventHandler(object sender, CPayloadReceivedEventArgs e);
}

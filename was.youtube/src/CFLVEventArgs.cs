/*
 * Event argument classes and matching delegate types for three notifications: contacting a video
 * page (success flag, title, mature-content flag), a finished download (title, save path, error
 * flag defaulting to false, server message) and download progress (total and current byte counts).
 * Only the progress class does not derive from EventArgs.
 */
using System;

namespace was.youtube
{
  public class CFLVDownloadProgressEventArgs
  {
    public long TotalBytes;

    public long CurrentBytes;
  }

  public class CFLVContactCompleteEventArgs : EventArgs
  {
    public CFLVContactCompleteEventArgs(bool status, string title, bool mature)
    {
      this.ContactOK = status;
      this.Title = title;
      this.IsMatureContent = mature;
    }
    
    public bool ContactOK;

    public string Title;

    public bool IsMatureContent;
  }

  public delegate void OnFLVContactCompleteEventHandler(object sender, CFLVContactCompleteEventArgs ytccea);

  public class CFLVDownloadCompleteEventArgs : EventArgs
  {
    public string VideoTitle;
    public string VideoSavePath;
    public bool ErrorReceived = false;
    public string ServerMessage;
  }

  public delegate void OnFLVDownloadCompleteEventHandler(object sender, CFLVDownloadCompleteEventArgs ytdcea);

  public delegate void OnFLVDownloadProgressEventHandler(object sender, CFLVDownloadProgressEventArgs ytdpea);

}

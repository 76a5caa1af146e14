using System;
using System.IO;
using System.Net;

namespace was.youtube
{
  /// <summary>
  /// Base of the video site fetchers: Contact reads the watch page and finds the video id,
  /// Download then saves the video as a .flv file named from the page's title.
  /// </summary>
  public abstract class CFLVGet : CWebPageTitle
  {
    public event OnFLVContactCompleteEventHandler OnFLVContactComplete;
    public event OnFLVDownloadCompleteEventHandler OnFLVDownloadComplete;
    public event OnFLVDownloadProgressEventHandler OnFLVDownloadProgress;

    protected string _watchAddress;
    protected string _tempSaveRoot;
    protected string _html;
    protected string _title;
    protected bool _htmlReadStatus;
    protected bool _isAdult;
    protected string _videoID;
    private string _urlPrefix;

    /// <summary>
    /// The address the video id is appended to for the download.
    /// </summary>
    public string URLPrefix
    {
      get { return _urlPrefix; }
      set { _urlPrefix = value; }
    }

    public CFLVGet()
    {
    }

    public CFLVGet(string WatchURL, string tempSaveRoot)
    {
      _watchAddress = WatchURL;
      _tempSaveRoot = tempSaveRoot;
    }

    /// <summary>
    /// Reads the watch page into _html, sets _htmlReadStatus and calls _postLoadHTMLOperations.
    /// </summary>
    protected abstract void _loadHTML();

    /// <summary>
    /// Finds the video id in _html; false when there is none.
    /// </summary>
    protected abstract bool _getVideoID(ref string ID);

    /// <summary>
    /// Reads the watch page; OnFLVContactComplete tells whether the video id was found.
    /// </summary>
    public void Contact()
    {
      _loadHTML();
    }

    protected void _postLoadHTMLOperations()
    {
      bool found = false;

      _videoID = null;
      if (_htmlReadStatus)
        found = _getVideoID(ref _videoID);

      if (OnFLVContactComplete != null)
        OnFLVContactComplete(this, new CFLVContactCompleteEventArgs(_htmlReadStatus && found, _title, _isAdult));
    }

    /// <summary>
    /// Downloads URLPrefix + the video id found by Contact into the save folder, raising
    /// OnFLVDownloadProgress as it goes and OnFLVDownloadComplete at the end.
    /// </summary>
    public void Download()
    {
      CFLVDownloadCompleteEventArgs completeArgs = new CFLVDownloadCompleteEventArgs();
      CFLVDownloadProgressEventArgs progressArgs = new CFLVDownloadProgressEventArgs();
      HttpWebResponse response = null;
      FileStream file = null;

      completeArgs.VideoTitle = _title;
      try
      {
        HttpWebRequest request = GenerateWebRequest(URLPrefix + _videoID, "GET", null);
        response = (HttpWebResponse)request.GetResponse();
        Stream responseStream = response.GetResponseStream();

        string fileName = _title + ".flv";
        foreach (char c in Path.GetInvalidFileNameChars())
          fileName = fileName.Replace(c, '_');
        completeArgs.VideoSavePath = Path.Combine(_tempSaveRoot, fileName);
        file = new FileStream(completeArgs.VideoSavePath, FileMode.Create, FileAccess.Write);

        progressArgs.TotalBytes = response.ContentLength;
        byte[] buffer = new byte[8192];
        int count;
        while ((count = responseStream.Read(buffer, 0, buffer.Length)) > 0)
        {
          file.Write(buffer, 0, count);
          progressArgs.CurrentBytes += count;
          if (OnFLVDownloadProgress != null)
            OnFLVDownloadProgress(this, progressArgs);
        }
      }
      catch (Exception e)
      {
        Console.WriteLine(e.ToString());
        completeArgs.ErrorReceived = true;
        completeArgs.ServerMessage = e.Message;
      }
      finally
      {
        if (file != null) file.Close();
        if (response != null) response.Close();
      }

      if (OnFLVDownloadComplete != null)
        OnFLVDownloadComplete(this, completeArgs);
    }
  }
}

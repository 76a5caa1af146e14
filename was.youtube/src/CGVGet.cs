/*
 * Specializes the inherited page-download flow. _loadHTML fetches the watch page with GET into
 * _html, sets _htmlReadStatus, and then calls _postLoadHTMLOperations even when the read failed.
 * _getVideoID parses the loaded _html, so the page must be loaded first. It also sets URLPrefix
 * alongside the token it returns.
 */
using System;
using System.IO;
using System.Net;

namespace was.youtube
{
  public class CGVGet : CFLVGet
  {
    public CGVGet()
    {
    }

    public CGVGet(string WatchURL, string tempSaveRoot) : base(WatchURL, tempSaveRoot)
    {
    }


    protected override void _loadHTML()
    {
      Stream stream = null;
      StreamReader streamReader = null;
      Stream responseStream = null;

      // Starts true; only an exception during the fetch or read turns it false.
      _htmlReadStatus = true;

      try
      {
        HttpWebRequest myRequest = GenerateWebRequest(_watchAddress, "GET", null);
        myRequest.CookieContainer = new CookieContainer();
        HttpWebResponse myResponse = (HttpWebResponse)myRequest.GetResponse();
        _isAdult = false;
        responseStream = myResponse.GetResponseStream();
        
        streamReader = new StreamReader(responseStream);
        _html = streamReader.ReadToEnd();
        
        responseStream.Close();
        streamReader.Close();
      }
      catch (Exception e)
      {
        Console.WriteLine(e.ToString());
        _htmlReadStatus = false;
      }
      finally
      {
        if (stream != null) stream.Close();
        if (streamReader != null) streamReader.Close();
      }

      _postLoadHTMLOperations();
    }


    protected override bool _getVideoID(ref string ID)
    {
      URLPrefix = "http://vp.video.google.com/videodownload?version=0&secureurl=";

      try
      {
        string findIndicator = "<title>";
        string videoElement = "";
        // A missing <title> leaves _title untouched. A missing </title> makes Substring receive -1
        // and throw, so the method returns false.
        int indexStart = _html.IndexOf(findIndicator);
        if (indexStart >= 0)
        {          
          videoElement = _html.Substring(indexStart + findIndicator.Length);
          videoElement = videoElement.Substring(0, videoElement.IndexOf("</title>"));
          _title = videoElement;
          _title = _title.Replace(".MP4", "");
          _title = _title.Replace("- Google Video", "");
          _title = _title.Trim();
        }

        // Example: "secureurl%3Dabc%3D%26x&next" yields "abc=&x", cut at the first raw & and then
        // with %3D and %26 decoded.
        findIndicator = "secureurl%3D";

        indexStart = _html.IndexOf(findIndicator);
        if (indexStart < 0)
          return false;


        indexStart += findIndicator.Length;
        videoElement = _html.Substring(indexStart);
        // If no & follows the token, IndexOf returns -1 and Substring throws, which ends in a
        // false return.
        videoElement = videoElement.Substring(0, videoElement.IndexOf("&"));
        videoElement = videoElement.Replace("%3D", "=");
        videoElement = videoElement.Replace("%26", "&");

        // ID changes only on success; a false return leaves the caller's value as it was.
        ID = videoElement;
      }
      catch (Exception e)
      {
        Console.WriteLine(e.ToString());
        return false;
      }

      return true;
    }
  }
}

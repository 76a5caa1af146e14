/*
 * Command-line example that prints a watch page's title, then asks CGVGet whether the page holds a
 * video and, if it does, downloads it into the given folder. The event handlers print the title,
 * progress and result, and they set the found and saved flags. Those flags decide whether Download
 * runs and what the exit code is: 2 for wrong arguments, 0 when saved, otherwise 1.
 */
using System;
using was.youtube;

namespace was.example
{
  /// <summary>
  /// Fetches the video of a Google Video watch page into a folder:
  /// mono example.exe WATCH_URL FOLDER
  /// </summary>
  class Program
  {
    static int Main(string[] args)
    {
      if (args.Length != 2)
      {
        Console.WriteLine("usage: mono example.exe WATCH_URL FOLDER");
        return 2;
      }

      Console.WriteLine("Page title: " + CWebPageTitle.GetURLTitle(args[0]));

      bool found = false;
      bool saved = false;
      CGVGet fetch = new CGVGet(args[0], args[1]);
      fetch.OnFLVContactComplete += delegate(object sender, CFLVContactCompleteEventArgs e)
      {
        found = e.ContactOK;
        Console.WriteLine("Video title: " + e.Title + (found ? " (video found)" : " (no video found)"));
      };
      fetch.OnFLVDownloadProgress += delegate(object sender, CFLVDownloadProgressEventArgs e)
      {
        Console.WriteLine("Downloaded " + e.CurrentBytes + " of " + e.TotalBytes + " bytes");
      };
      fetch.OnFLVDownloadComplete += delegate(object sender, CFLVDownloadCompleteEventArgs e)
      {
        saved = !e.ErrorReceived;
        Console.WriteLine(saved ? "Saved to " + e.VideoSavePath : "Download failed: " + e.ServerMessage);
      };

      fetch.Contact();
      if (found)
        fetch.Download();
      return saved ? 0 : 1;
    }
  }
}

/*
 * Fetches a page with a GET request and returns the text between its first <title> and </title>
 * tags, matched without regard to case. GenerateWebRequest builds the request and can also send
 * POST form data. Any failure is printed to the console and the default title is kept.
 */
using System;
using System.Text;
using System.Net;
using System.IO;

namespace was.youtube
{
  /// <summary>
  /// Utility class that downloads a web page to find its title
  /// </summary>
  public class CWebPageTitle
  {
    /// <summary>
    /// Given a web page URL, returns the title embeded on it.
    /// </summary>
    /// <param name="url">web page url</param>
    /// <returns>webpage's title</returns>
    public static string GetURLTitle(string url)
    {
      Stream stream = null;
      StreamReader streamReader = null;
      Stream responseStream = null;
      // Default result when the request fails or no <title> tag exists.
      string html, title = "No Title Found", searchTitle = "";
      HttpWebRequest myRequest;
      HttpWebResponse myResponse;

      try
      {
        myRequest = GenerateWebRequest(url, "GET", null);
        myRequest.CookieContainer = new CookieContainer();
        myResponse = (HttpWebResponse)myRequest.GetResponse();
        responseStream = myResponse.GetResponseStream();
        streamReader = new StreamReader(responseStream);
        html = streamReader.ReadToEnd();
        responseStream.Close();
        streamReader.Close();
        
        // process html to find title...
        int startIndex = html.ToLower().IndexOf("<title>");
        int endIndex = 0;
        if (startIndex >= 0)
        {
          searchTitle = html.Substring(startIndex + "<title>".Length);
          endIndex = searchTitle.ToLower().IndexOf("</title>");
          // Without a closing tag, everything after <title> is kept.
          if (endIndex >= 0) searchTitle = searchTitle.Substring(0, endIndex);
          title = searchTitle;
        }

      }
      catch (Exception e)
      {
        Console.WriteLine(e.ToString());
      }
      finally
      {
        if (stream != null) stream.Close();
        if (streamReader != null) streamReader.Close();
      }
      
      // Surrounding whitespace is dropped, e.g. "<title>\n News \n</title>" yields "News".
      return title.Trim();
    }

    /// <summary>
    /// Generate http/s web request
    /// </summary>
    protected static HttpWebRequest GenerateWebRequest(string url, string method, string postData)
    {
      // Any other method, in any casing, falls back to GET.
      if (method.ToUpper() != "GET" && method.ToUpper() != "POST")
        method = "GET";

      HttpWebRequest request = null;  

      // A relative or malformed url throws here; GetURLTitle catches it and returns the default
      // title.
      Uri uri = new Uri(url);

      // generate request object
      request = (HttpWebRequest)WebRequest.Create(uri);
      request.Method = method;
      request.UserAgent = @"Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.0; )";
      request.CookieContainer = new CookieContainer();

      // if POST method, send post parameters...
      if (method.ToUpper() == "POST")
      {
        // The ASCII body is written now, with ContentLength first set to its byte count, so the
        // returned request only needs GetResponse.
        byte[] data = System.Text.ASCIIEncoding.ASCII.GetBytes(postData);
        request.ContentType = "application/x-www-form-urlencoded";
        request.ContentLength = data.Length;
        Stream reqStream = request.GetRequestStream();
        reqStream.Write(data, 0, data.Length);
        reqStream.Flush();
        reqStream.Close();
      }

      return request;
    }

  }
}

/*
 * Downloads a text resource over HTTP and returns its body decoded as ASCII, or null if creating,
 * sending or reading the request throws. The body is read in chunks until the stream reports no
 * more data.
 */
namespace was.updatecheck
{
    using System;
    using System.Net;
    using System.Text;
    using System.IO;

    internal class CObtainCurrentVersion
    {
        public static string FetchCurrentVersionString()
        {
            string checkLocationSource;
            byte[] buffer;
            Stream stream;
            string outputStr;
            int count;

            checkLocationSource = "http://updates.example/versioning/evtevo/currentversion.txt";
            StringBuilder sbOutput = new StringBuilder();
            // Each Read may fill less than the full 8192 bytes, so only the first count bytes are
            // decoded and appended.
            buffer = new byte[8192];
            try
            {
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(checkLocationSource);
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                stream = response.GetResponseStream();
                outputStr = null;
                count = 0;
                do
                {
                    count = stream.Read(buffer, 0, buffer.Length);
                    // A count of 0 marks the end of the stream, skips the append and ends the
                    // loop.
                    if (count != 0)
                    {
                        outputStr = Encoding.ASCII.GetString(buffer, 0, count);
                        sbOutput.Append(outputStr);
                    }
                }
                while (count > 0);
                response.Close();
            }
            catch (Exception)
            {
                // The null result is what UpdateAvailable treats as no update available.
                return null;
            }
            return sbOutput.ToString();
        }
    }
}

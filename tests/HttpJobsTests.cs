/*
 * Tests the update check, the page-title reader and the Google Video fetcher against a local HTTP
 * server. The server is also set as the default web proxy, so requests to the fixed hosts in the
 * code land on it and are recorded in Requests. Each test gets a fresh server, and Dispose
 * restores the saved proxy and stops the server.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Threading;
using was.updatecheck;
using was.youtube;
using Xunit;

namespace was.tests
{
    public class HttpJobsTests : IDisposable
    {
        private readonly LocalHttpServer _server = new LocalHttpServer();
        private readonly IWebProxy _savedProxy = WebRequest.DefaultWebProxy;

        public HttpJobsTests()
        {
            // The fixed hosts in the code are reached through the proxy setting, never directly.
            WebRequest.DefaultWebProxy = new WebProxy(_server.Url("/"));
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = _savedProxy;
            _server.Dispose();
        }

        /// <summary>
        /// Builds an in-memory assembly carrying only the given version, for UpdateAvailable to
        /// compare against.
        /// </summary>
        private static Assembly AssemblyOfVersion(string version)
        {
            AssemblyName name = new AssemblyName("app") { Version = new Version(version) };
            return AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Run);
        }

        // Each answer comes from a server of its own, which a null answer shuts down first.
        private static bool UpdateAvailableWhenServerSays(string answer)
        {
            using (LocalHttpServer server = new LocalHttpServer())
            {
                WebRequest.DefaultWebProxy = new WebProxy(server.Url("/"));
                if (answer == null)
                    server.Dispose();
                else
                    server.Answer("/versioning/evtevo/currentversion.txt", answer);
                bool available = UpdateCheck.UpdateAvailable(AssemblyOfVersion("1.5"));
                // Unless the server was stopped, the version file must have been requested from
                // the fixed host through the proxy.
                Assert.True(answer == null || server.Requests.Contains("http://updates.example/versioning/evtevo/currentversion.txt"));
                return available;
            }
        }

        [Fact]
        public void UpdateAvailableComparesTheServersVersion()
        {
            // 1.07 counts as newer than 1.5 because the parts compare as numbers, 7 against 5, not
            // as decimals. 1.05 has the same minor part and so is not newer, and text or no answer
            // gives false.
            Assert.True(UpdateAvailableWhenServerSays("1.07"));
            Assert.False(UpdateAvailableWhenServerSays("1.05"));
            Assert.False(UpdateAvailableWhenServerSays("no number"));
            Assert.False(UpdateAvailableWhenServerSays(null));

            // The server's dot-formatted version reads the same where the comma is the decimal separator.
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.True(UpdateAvailableWhenServerSays("2.0"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        [Fact]
        public void GetURLTitleFindsTheTitleOrSaysNone()
        {
            // The tag is found in any letter case, and its text is trimmed of spaces and line
            // breaks.
            _server.Answer("/a", "<HTML><TITLE>\r\n  My Page Title \r\n</TITLE></HTML>");
            // A title that is never closed runs to the end of the page.
            _server.Answer("/open", "<html><title> Open ended");
            _server.Answer("/none", "<html><body>no title</body></html>");

            Assert.Equal("My Page Title", CWebPageTitle.GetURLTitle(_server.Url("/a")));
            Assert.Equal("Open ended", CWebPageTitle.GetURLTitle(_server.Url("/open")));
            Assert.Equal("No Title Found", CWebPageTitle.GetURLTitle(_server.Url("/none")));
            int port = _server.Port;
            // Once the server has stopped, the unreachable page gives the same text as a page
            // without a title.
            _server.Dispose();
            Assert.Equal("No Title Found", CWebPageTitle.GetURLTitle("http://127.0.0.1:" + port + "/a"));
        }

        /// <summary>
        /// Holds what each event delivered; the assertions read it as soon as Run returns, so they
        /// rely on the events having fired by then.
        /// </summary>
        private class Fetch
        {
            public CFLVContactCompleteEventArgs Contact;
            public CFLVDownloadCompleteEventArgs Complete;
            public List<long> Progress = new List<long>();
            public long Total;
        }

        private Fetch Run(string page, string folder, bool download)
        {
            Fetch fetch = new Fetch();
            CGVGet get = new CGVGet(_server.Url(page), folder);
            get.OnFLVContactComplete += delegate(object sender, CFLVContactCompleteEventArgs e) { fetch.Contact = e; };
            get.OnFLVDownloadProgress += delegate(object sender, CFLVDownloadProgressEventArgs e) { fetch.Progress.Add(e.CurrentBytes); fetch.Total = e.TotalBytes; };
            get.OnFLVDownloadComplete += delegate(object sender, CFLVDownloadCompleteEventArgs e) { fetch.Complete = e; };
            get.Contact();
            if (download)
                get.Download();
            return fetch;
        }

        [Fact]
        public void GoogleVideoContactAndDownload()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            try
            {
                byte[] video = new byte[20000];
                // The fixed seed makes the video bytes the same on every run.
                new Random(7).NextBytes(video);
                // The encoded player link carries secureurl=clip=42&sig=9f, and the fetcher
                // rebuilds the download request on the fixed video host with version=0 in front,
                // as the Requests check below confirms.
                _server.Answer("/watch", "<html><title>My Clip - Google Video</title>"
                    + "<embed src=\"/player.swf?videoUrl=http%3A%2F%2Fvp%2Fvideodownload%3Fsecureurl%3Dclip%3D42%26sig%3D9f&amp;autoplay\"></html>");
                _server.Answer("/videodownload?version=0&secureurl=clip=42&sig=9f", "200 OK", video);

                Fetch fetch = Run("/watch", folder, true);
                Assert.True(fetch.Contact.ContactOK);
                // The " - Google Video" suffix is cut from the page title.
                Assert.Equal("My Clip", fetch.Contact.Title);
                Assert.False(fetch.Complete.ErrorReceived);
                // The file is named after the title with .flv added, holds exactly the served
                // bytes, and the last progress report equals the total of 20000.
                Assert.Equal(Path.Combine(folder, "My Clip.flv"), fetch.Complete.VideoSavePath);
                Assert.Equal(video, File.ReadAllBytes(fetch.Complete.VideoSavePath));
                Assert.Equal(video.Length, fetch.Total);
                Assert.Equal(video.Length, fetch.Progress[fetch.Progress.Count - 1]);
                Assert.Contains("http://vp.video.google.com/videodownload?version=0&secureurl=clip=42&sig=9f", _server.Requests);

                _server.Answer("/plain", "<html><title>Plain - Google Video</title></html>");
                // A page with no secureurl marker reports no video.
                Assert.False(Run("/plain", folder, false).Contact.ContactOK);

                _server.Answer("/gone", "<html><title>Gone</title>secureurl%3Dgone%3D1&amp;</html>");
                // The marker alone is enough for contact to succeed, but no answer is set for its
                // download, so the server's 404 comes back as an error whose message carries that
                // status.
                fetch = Run("/gone", folder, true);
                Assert.True(fetch.Contact.ContactOK);
                Assert.True(fetch.Complete.ErrorReceived);
                Assert.Contains("404", fetch.Complete.ServerMessage);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}

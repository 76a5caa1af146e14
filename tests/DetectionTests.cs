/*
 * Drives URLDetection against real traffic. Each Get opens a TCP connection to the outside
 * listener, sends a bare HTTP GET, reads one reply and waits so the detector can report. Reported
 * addresses are gathered through OnURLFound into a list and compared with URLs built from the
 * listener's host and port. Other tests check the adapter description and the payload offset.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using was.network;
using Xunit;

namespace was.tests
{
    /// <summary>
    /// Run as root inside the network namespace that the test command makes; WAS_NETNS_ADDRESS
    /// is the address of its adapter, and WAS_NETNS_LISTENER the HTTP listener that the test
    /// command starts outside it, on the veth pair's other end, so every request leaves the adapter.
    /// </summary>
    [Trait("Category", "NetNs")]
    public class DetectionTests
    {
        private readonly IPAddress _address = IPAddress.Parse(Environment.GetEnvironmentVariable("WAS_NETNS_ADDRESS"));
        private readonly Uri _listener = new Uri(Environment.GetEnvironmentVariable("WAS_NETNS_LISTENER"));
        /// <summary>
        /// Added to from the event handler under a lock, since the handler is called from the
        /// detector's side.
        /// </summary>
        private readonly List<string> _found = new List<string>();

        private string Base
        {
            get { return "http://" + _listener.Authority; }
        }

        private void Get(string path)
        {
            using (TcpClient client = new TcpClient())
            {
                client.Connect(_listener.Host, _listener.Port);
                byte[] request = Encoding.ASCII.GetBytes("GET " + path + " HTTP/1.1\r\nHost: " + _listener.Authority + "\r\n\r\n");
                client.GetStream().Write(request, 0, request.Length);
                // One read shows the listener answered; the reply itself is not checked.
                client.GetStream().Read(new byte[4096], 0, 4096);
            }
            // Leaves the queue thread time to parse what the sniffer caught.
            Thread.Sleep(1000);
        }

        private URLDetection NewDetection()
        {
            URLDetection detection = new URLDetection();
            detection.OnURLFound += delegate(object sender, URLDetectedEventArgs e) { lock (_found) _found.Add(e.Address); };
            return detection;
        }

        [Fact]
        public void RollingDetectionReportsEachVideoRequestUntilEnded()
        {
            URLDetection detection = NewDetection();
            // A null target starts rolling detection: both .flv requests are reported, page.html
            // is not, and after.flv is not once detection has ended.
            detection.BeginDetection(null);
            Get("/clip.flv");
            Get("/page.html");
            Get("/second.flv");
            detection.EndDetection();
            Get("/after.flv");
            Assert.Equal(new string[] { Base + "/clip.flv", Base + "/second.flv" }, _found.ToArray());
        }

        [Fact]
        public void TargetedDetectionEndsAtTheFirstVideo()
        {
            URLDetection detection = NewDetection();
            // With a target page, detection stops after the first video, so second.flv goes
            // unreported even before EndDetection.
            detection.BeginDetection(new Uri(Base + "/watch.html"));
            Get("/first.flv");
            Get("/second.flv");
            detection.EndDetection();
            Assert.Equal(new string[] { Base + "/first.flv" }, _found.ToArray());
        }

        [Fact]
        public void URLChecksTurnAwayScriptsAndOtherFiles()
        {
            URLDetection detection = NewDetection();
            detection.BeginDetection();
            Get("/player.php?file=clip.flv");
            Get("/get_video.mp4");
            Get("/videodownload?id=7.jpeg");
            Get("/get_video?video_id=7");
            detection.EndDetection();
            // Only get_video with a query passes; the .php script, the .mp4 file and the .jpeg
            // query value are all turned away.
            Assert.Equal(new string[] { Base + "/get_video?video_id=7" }, _found.ToArray());
        }

        [Fact]
        public void NetworkInfoDescribesTheAdapter()
        {
            // The address must match the namespace's adapter byte for byte, and that adapter
            // counts as Ethernet.
            Assert.Equal(_address.GetAddressBytes(), CSystemNetInfo.IPAddress());
            Assert.Equal(NetworkAdaptorTypes.ETHERNET, CSystemNetInfo.GetConnectedAdaptortype());
        }
    }

    public class PayloadTests
    {
        [Fact]
        public void TracePayloadIsWhatFollowsTheFirstSixteenBytes()
        {
            byte[] payload = new byte[20];
            for (int i = 0; i < payload.Length; i++)
                payload[i] = (byte)i;
            // Bytes 0 to 19 leave 16, 17, 18 and 19 once the first 16 are skipped.
            Assert.Equal(new byte[] { 16, 17, 18, 19 }, new CPayloadReceivedEventArgs(DateTime.Now, payload).TracePayload);
        }
    }
}

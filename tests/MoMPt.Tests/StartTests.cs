/*
 * Tests against the shared host. They cover the XML-RPC ping and name, the fault for an unknown
 * method, and the file server on port 5680: its status codes, MIME types and how it handles the
 * connection. They also check the files the plugin leaves in momptServer: the XMLTV channel list,
 * the download and streaming RSS feeds, and the vcfg services. Get goes through WebRequest and
 * also returns error statuses. Send writes raw bytes over TCP, so it sees exactly what the server
 * sends and when it closes.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using Xunit;

namespace Mompt.Tests
{
    [Collection("host")]
    public class StartTests
    {
        private readonly HostFixture host;

        public StartTests(HostFixture host)
        {
            this.host = host;
        }

        [Fact]
        public void PingAndServerNameAnswer()
        {
            Assert.True(host.Server.Ping());
            Assert.Equal("MoMPt", host.Server.TvServerName());
        }

        [Fact]
        public void UnknownMethodAnswersAFault()
        {
            // Posts raw XML so that a name no interface declares can be sent. The server turns the
            // failed lookup into a fault whose message carries the name, "Unknown XML-RPC method:
            // no.such_method", which is why the name appears in the response.
            string response = new WebClient().UploadString(HostFixture.Url,
                "<?xml version=\"1.0\"?><methodCall><methodName>no.such_method</methodName><params/></methodCall>");
            Assert.Contains("<fault>", response);
            Assert.Contains("no.such_method", response);
        }

        [Fact]
        public void FileServerGivesAFileWithItsMimeTypeOr404()
        {
            HttpStatusCode status;
            string type;
            Assert.Equal("second!", Get("/second.asf", out status, out type));
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal("video/x-ms-asf", type);
            // A 404 arrives as a WebException; Get takes the response from it.
            Get("/missing.asf", out status, out type);
            Assert.Equal(HttpStatusCode.NotFound, status);

            // the type comes from the name's last extension
            File.WriteAllText(Path.Combine(HostFixture.RunFolder, "momptServer", "Mr.Bean.asf"), "bean");
            // The name has two dots, and the type still comes from .asf.
            Assert.Equal("bean", Get("/Mr.Bean.asf", out status, out type));
            Assert.Equal("video/x-ms-asf", type);

            // the server ends the connection after a folder it does not know, and goes on after a HEAD and a request without an HTTP version
            Assert.StartsWith("HTTP/1.1 404 Not Found", Send("GET /folder/second.asf HTTP/1.1\r\n\r\n"));
            // An empty string means the server closed without sending anything. The Get that
            // follows checks that it still serves files afterwards.
            Assert.Equal("", Send("HEAD /second.asf HTTP/1.1\r\n\r\n"));
            Assert.Equal("", Send("GET /second.asf\r\n\r\n"));
            Assert.Equal("second!", Get("/second.asf", out status, out type));
        }

        [Fact]
        public void VideoCenterFilesListChannelsAndTranscodedRecordings()
        {
            XmlDocument xmltv = Load("MoMPtVC.xml");
            Assert.Equal(2, xmltv.SelectNodes("/tv/channel").Count);
            XmlNode news = xmltv.SelectSingleNode("/tv/channel[display-name='News 24']");
            // The stream URL is port 5680, then the channel id, then ".asf". The id is looked up
            // through ChannelId because the host assigns ids as it loads the data.
            Assert.Equal("http://127.0.0.1:5680/" + host.ChannelId("News 24") + ".asf", news["stream-url"].InnerText);
            Assert.Equal("video/x-ms-asf", news["stream-url"].GetAttribute("type"));

            XmlDocument downloads = Load("MoMPtVoDDl.xml");
            // These are the two files the fixture leaves in momptServer, first.asf and second.asf.
            Assert.Equal(2, downloads.SelectNodes("/rss/item").Count);
            XmlElement second = (XmlElement)downloads.SelectSingleNode("/rss/item[title='second.asf']/enclosure");
            Assert.Equal("http://127.0.0.1:5680/second.asf", second.GetAttribute("url"));
            // 7 is the byte length of "second!".
            Assert.Equal("7", second.GetAttribute("length"));
            Assert.Null(downloads.DocumentElement.Attributes["url"]);

            // The Service elements are found by their namespace as well as their name.
            XmlNodeList services = Load("MoMPt.vcfg").GetElementsByTagName("Service", "www.nokia.com/multimedia/video-service");
            Assert.Equal(2, services.Count);
            // written at start, on the 24-hour clock
            DateTime written = File.GetLastWriteTime(Path.Combine(HostFixture.RunFolder, "momptServer", "MoMPt.vcfg"));
            foreach (XmlElement service in services)
                Assert.InRange(DateTime.ParseExact(service.GetAttribute("Timestamp").Substring(0, 19), "yyyy-MM-ddTHH:mm:ss", null), written.AddMinutes(-1), written);
            Assert.Equal("MoMPt Recordings Streamings", Load("MoMPtVoDSt.xml").SelectSingleNode("/rss/channel/title").InnerText);
        }

        private static XmlDocument Load(string name)
        {
            XmlDocument document = new XmlDocument();
            document.Load(Path.Combine(HostFixture.RunFolder, "momptServer", name));
            return document;
        }

        // what the file server answers to a request sent as it is
        private static string Send(string request)
        {
            // 5680 is the file server's port, the same one used in the stream and enclosure URLs.
            using (TcpClient client = new TcpClient("127.0.0.1", 5680))
            {
                client.ReceiveTimeout = 10000;
                byte[] bytes = Encoding.ASCII.GetBytes(request);
                client.GetStream().Write(bytes, 0, bytes.Length);
                // ReadToEnd waits for the server to close. If the server keeps the connection
                // open, the 10-second ReceiveTimeout makes the read throw instead.
                return new StreamReader(client.GetStream()).ReadToEnd();
            }
        }

        // a file of the file server: its body, status and type
        internal static string Get(string path, out HttpStatusCode status, out string type)
        {
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)WebRequest.Create("http://127.0.0.1:5680" + path).GetResponse();
            }
            catch (WebException ex)
            {
                // For an error status, the exception holds the response with its status, type and
                // body.
                response = (HttpWebResponse)ex.Response;
            }
            using (response)
            {
                status = response.StatusCode;
                type = response.ContentType;
                return new StreamReader(response.GetResponseStream()).ReadToEnd();
            }
        }
    }
}

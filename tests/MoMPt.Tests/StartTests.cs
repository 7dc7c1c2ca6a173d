using System;
using System.IO;
using System.Net;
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
            string response = new WebClient().UploadString(HostFixture.Url,
                "<?xml version=\"1.0\"?><methodCall><methodName>no.such_method</methodName><params/></methodCall>");
            Assert.Contains("<fault>", response);
            Assert.Contains("no.such_method", response);
        }

        [Fact]
        public void FileServerGivesAFileWithItsMimeTypeOr404()
        {
            HttpWebResponse found = Get("/second.asf");
            Assert.Equal(HttpStatusCode.OK, found.StatusCode);
            Assert.Equal("video/x-ms-asf", found.ContentType);
            Assert.Equal("second!", new StreamReader(found.GetResponseStream()).ReadToEnd());
            Assert.Equal(HttpStatusCode.NotFound, Get("/missing.asf").StatusCode);
        }

        [Fact]
        public void VideoCenterFilesListChannelsAndTranscodedRecordings()
        {
            XmlDocument xmltv = Load("MoMPtVC.xml");
            Assert.Equal(2, xmltv.SelectNodes("/tv/channel").Count);
            XmlNode news = xmltv.SelectSingleNode("/tv/channel[display-name='News 24']");
            Assert.Equal("http://127.0.0.1:5680/" + host.ChannelId("News 24") + ".asf", news["stream-url"].InnerText);
            Assert.Equal("video/x-ms-asf", news["stream-url"].GetAttribute("type"));

            XmlDocument downloads = Load("MoMPtVoDDl.xml");
            Assert.Equal(2, downloads.SelectNodes("/rss/item").Count);
            XmlElement second = (XmlElement)downloads.SelectSingleNode("/rss/item[title='second.asf']/enclosure");
            Assert.Equal("http://127.0.0.1:5680/second.asf", second.GetAttribute("url"));
            Assert.Equal("7", second.GetAttribute("length"));
            Assert.Null(downloads.DocumentElement.Attributes["url"]);

            Assert.Equal(2, Load("MoMPt.vcfg").GetElementsByTagName("Service", "www.nokia.com/multimedia/video-service").Count);
            Assert.Equal("MoMPt Recordings Streamings", Load("MoMPtVoDSt.xml").SelectSingleNode("/rss/channel/title").InnerText);
        }

        private static XmlDocument Load(string name)
        {
            XmlDocument document = new XmlDocument();
            document.Load(Path.Combine(HostFixture.RunFolder, "momptServer", name));
            return document;
        }

        internal static HttpWebResponse Get(string path)
        {
            try
            {
                return (HttpWebResponse)WebRequest.Create("http://127.0.0.1:5680" + path).GetResponse();
            }
            catch (WebException ex)
            {
                return (HttpWebResponse)ex.Response;
            }
        }
    }
}

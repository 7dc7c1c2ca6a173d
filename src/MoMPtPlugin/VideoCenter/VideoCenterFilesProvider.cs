/*
 * Writes the XML files that describe this server to a mobile video client. These are a service
 * provider file listing a live TV service and a recordings download service, an XMLTV channel
 * list, and two RSS feeds. Each public generate method deletes the target file, creates an
 * XmlProvider for it, sets the root element, adds sections built as string dictionaries, and
 * saves. Every URL points at the local IP and the RecordingsServer port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mompt;
using System.Collections;
using TvDatabase;
using System.Runtime.Remoting.Channels;

namespace Mompt
{
    public class VideoCenterFilesProvider
    {
        string ip;
        int port;
        string ID = "MOMPT_LIVE";
        string ID_DL = "MOMPT_DL";
        Config config = Mompt.Config.GetInstance();
        string encapsulation;
        /// <summary>
        /// The default MIME type; the constructor replaces it only when the encapsulation is asf.
        /// </summary>
        string mimeType = "video/ogg";

        string icon = "none";

        /// <summary>
        /// The encapsulation is read from the MoMPt XML file and compared to "asf" ignoring case;
        /// any other value keeps video/ogg.
        /// </summary>
        public VideoCenterFilesProvider()
        {
            ip = Util.LocalIP().ToString();
            port = RecordingsServer.ServerPort();
            encapsulation = getEncapsulation();
            if (encapsulation.ToLower().Equals("asf"))
            {
                mimeType = "video/x-ms-asf";
            }
        }
 
        /// <summary>
        /// Adds the live TV service first and then the recordings service, both under a
        /// ServiceProvider root that uses the nv prefix.
        /// </summary>
        public void generateSPF(string fileName)
        {
            Util.DeleteFile(fileName);
            XmlProvider serviceProviderFile = new XmlProvider(fileName);
            Dictionary<string, string> attributes = new Dictionary<string,string>();
            attributes.Add("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
            attributes.Add("nv:schemaLocation", "www.forum.nokia.com/multimedia/video-service/IPTVProvSchema");
            attributes.Add("Version", "1.0");
            serviceProviderFile.SetRootElement("ServiceProvider", "nv", "www.nokia.com/multimedia/video-service", attributes);
    
            generateSPFLive(serviceProviderFile);
            generateSPFRecordingsDl(serviceProviderFile);
            serviceProviderFile.Save();
        }

        private void generateSPFLive(XmlProvider vcfgFile)
        {
            Dictionary<string, string> section = new Dictionary<string, string>();
            // count numbers the "section" keys (section0, section1, section2) so that they stay
            // distinct, because Dictionary.Add throws on a duplicate key.
            int count = 0;
            section.Add("section" + count, "Service");
            section.Add("Type", "LiveTV");
            section.Add("Protocol", "XMLTV");
            section.Add("ProviderID", ID);
            section.Add("Timestamp", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.OZ"));
            // Points the client at the XMLTV file name on the recordings server port.
            section.Add("entryServiceURI", "http://" + ip + ":" + port + "/" + config.XmlTvFile);
            section.Add("entryIconURI", icon);
            section.Add("section" + (++count), "ServiceDetails");
            section.Add("section" + (++count), "Text");
            section.Add("xml:lang", "en");
            section.Add("entryTitle", "MoMPt Live TV");
            section.Add("entryDescription", "Live TV streaming");
            vcfgFile.SetSection(section);
        }

        private void generateSPFRecordingsDl(XmlProvider vcfgFile)
        {
            Dictionary<string, string> section = new Dictionary<string, string>();
            int count = 0;
            section.Add("section" + count, "Service");
            section.Add("Type", "VC");
            section.Add("Protocol", "RSS2.0");
            section.Add("ProviderID", ID_DL);
            section.Add("Timestamp", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.OZ"));
            // Points the client at the downloading RSS file that generateRSSDl writes.
            section.Add("entryServiceURI", "http://" + ip + ":" + port + "/" + config.RSSDownloadingVCFile);
            section.Add("entryIconURI", icon);
            section.Add("section" + (++count), "ServiceDetails");
            section.Add("section" + (++count), "Text");
            section.Add("xml:lang", "en");
            section.Add("entryTitle", "MoMPt Recordings");
            section.Add("entryDescription", "Recordings downloading");
            vcfgFile.SetSection(section);
        }

         /*=======================================================================*/
        
        public void generateXmlTv(string fileName)
        {
            // Writes a "tv" root with no prefix or namespace, then one channel section for each
            // database channel.
            Util.DeleteFile(fileName);
            XmlProvider xmlTvFile = new XmlProvider(fileName);
            Dictionary<string, string> attributes = new Dictionary<string, string>();
            attributes.Add("generator-info-name", "XMLTV");
            attributes.Add("xmlns:livetv", "http://forum.nokia.com/");
            xmlTvFile.SetRootElement("tv", null, null, attributes);

            generateChannels(xmlTvFile);
            xmlTvFile.Save();
        }

 
        private void generateChannels(XmlProvider xmlTvFile)
        {
            MoMPtEPG momptEpg = new MoMPtEPG();
            ChannelInfo[] channels = momptEpg.GetChannelList();
            Dictionary<string, string> section;
            int count;

            foreach (ChannelInfo channel in channels)
            {
                // A new dictionary is made for every channel, so the same keys can be added again
                // for each one.
                section = new Dictionary<string, string>();
                count = 0;
                section.Add("section" + count, "channel");
                section.Add("id", "Channel " + channel.channel_ID);
                section.Add("entrydisplay-name", channel.channel_name);
                section.Add("entryicon", null);
                section.Add("src", channel.channel_icon);
                section.Add("entrystream-url", "http://" + ip + ":" + port + "/" + channel.channel_ID + "." + encapsulation);
                section.Add("type", mimeType);
                xmlTvFile.SetSection(section);
            }
        }
     
        
        private void generateProgrammes(XmlProvider xmlTvFile)
        {
            MoMPtEPG momptEpg = new MoMPtEPG();
            ProgramInfo[] program = null;
            Dictionary<string, string> section;
            int count;

            foreach (ProgramInfo prog in program)
            {
                section = new Dictionary<string, string>();
                count = 0;
                section.Add("section" + count, "programme");
                section.Add("source-data-url", "Channel " + prog.id_channel);
                section.Add("start", prog.start_time);
                section.Add("start", prog.end_time);
                section.Add("entrytitle", prog.title);
                section.Add("entrydesc", prog.description);
                xmlTvFile.SetSection(section);
            }
        }

        /// <summary>
        /// Reads the same vlc/encapsulation value that Config reads, straight from the MoMPt XML
        /// file.
        /// </summary>
        private string getEncapsulation()
        {
            XmlProvider mompt = new XmlProvider(Mompt.Config.GetInstance().MomptXml);
            Queue<string> requiredXpath = new Queue<string>();
            requiredXpath.Enqueue("vlc");
            requiredXpath.Enqueue("encapsulation");
            return mompt.GetValue(requiredXpath).ToString();
        }

        /*=======================================================================*/
        /*RSS*/

        public void generateRSSSt(string fileName)
        {
            // The streaming feed holds only the channel header and its image; no items are added.
            Util.DeleteFile(fileName);
            XmlProvider rssFile = new XmlProvider(fileName);
            Dictionary<string, string> attributes = new Dictionary<string, string>();
            attributes.Add("version", "2.0");
            attributes.Add("xmlns:media", "http://search.yahoo.com/mrss/");
            rssFile.SetRootElement("rss",null,null, attributes);

            Dictionary<string, string> section = new Dictionary<string, string>();

            int count = 0;
            section.Add("section" + count, "channel");
            section.Add("entrytitle", "MoMPt Recordings Streamings");
            section.Add("entrylink", "http://" + ip + ":" + port + "/");
            section.Add("entrydescription", "Recordings");
            section.Add("section" + (++count), "image");
            section.Add("entryurl", icon);
            section.Add("entryheight", "144");
            section.Add("entrywidth", "144");
            rssFile.SetSection(section);

            rssFile.Save();
        }

        /// <summary>
        /// Same header as the streaming feed, followed by one item for each recording file found by
        /// generateRecordings.
        /// </summary>
        public void generateRSSDl(string fileName)
        {
            Util.DeleteFile(fileName);
            XmlProvider rssFile = new XmlProvider(fileName);
            Dictionary<string, string> attributes = new Dictionary<string, string>();
            attributes.Add("version", "2.0");
            attributes.Add("xmlns:media", "http://search.yahoo.com/mrss/");
            rssFile.SetRootElement("rss", null, null, attributes);

            Dictionary<string, string> section = new Dictionary<string, string>();

            int count = 0;
            section.Add("section" + count, "channel");
            section.Add("entrytitle", "MoMPt Recordings Downloading");
            section.Add("entrylink", "http://" + ip + ":" + port + "/");
            section.Add("entrydescription", "Recordings");
            section.Add("section" + (++count), "image");
            section.Add("entryurl", icon);
            section.Add("entryheight", "144");
            section.Add("entrywidth", "144");
            rssFile.SetSection(section);
            generateRecordings(rssFile);

            rssFile.Save();
        }


        private void generateRecordings(XmlProvider xml)
        {
            string[] files = Util.Files(config.ServerRecordings);
            char[] separator = { Path.DirectorySeparatorChar };
            Dictionary<string, string> section;
            foreach (string file in files)
            {
                if (file.ToLower().EndsWith("." + encapsulation))
                {
                    // The last part after the directory separator is the bare file name that the
                    // recordings server serves.
                    string[] url = file.Split(separator);
                    section = new Dictionary<string, string>();
                    section.Add("section0", "item");
                    section.Add("entryenclosure", null);
                    section.Add("url", "http://" + ip + ":" + port + "/" + url[url.Length - 1]);
                    // The item's length attribute is the file size from Util.GetFileLength.
                    section.Add("length", Util.GetFileLength(file).ToString());
                    section.Add("type", mimeType);

                    section.Add("entrytitle", url[url.Length - 1]);
                    section.Add("entrylink", "http://" + ip + ":" + port + "/");
                    xml.SetSection(section);
                }
            }
        }         
        
      
    }
}

using MediaPortal.Profile;
using System;
using System.IO;

namespace Mompt
{
    public class Config
    {

        private string recordings;
        private string port;
        private string encapsulation;
        private string serviceFile;
        private string echange;
        private string propagator;
        private string xmlTV;
        private string rssDownloading;
        private string serverRecordings;

        private static Config instance = null;

        private Config()
        {

            MediaPortal.Profile.Settings xmlreader = new MediaPortal.Profile.Settings(MediaPortalDirs.Config + "MediaPortal.xml");
            recordings = xmlreader.GetValue("capture", "recordingpath");
            port = xmlreader.GetValue(mompt.element, "port"); 
            encapsulation = xmlreader.GetValue(mompt.section, mompt.entryEncapsulation); 
            serviceFile = xmlreader.GetValue(mompt.element, "serviceFile");
            echange = xmlreader.GetValue(mompt.element, "echange"); 
            propagator = xmlreader.GetValue(mompt.element, "propagator");
            xmlTV = xmlreader.GetValue(mompt.element, "xmlTV"); 
            rssDownloading = xmlreader.GetValue(mompt.element, "rssDownloading");
            serverRecordings = xmlreader.GetValue(mompt.element, "serverRecordings");
            
            Util.CreateDirectory(recordings);
            Util.CreateDirectory(serverRecordings);
            Util.CreateDirectory(serviceFile);
            Util.CreateDirectory(echange);
            Util.CreateDirectory(propagator);
            Util.CreateDirectory(xmlTV);
            Util.CreateDirectory(rssDownloading);


        }

        public static Config GetInstance()
        {

            if (instance == null)
                instance = new Config();
            return instance;
        }

        public string ServerRecordings
        {
            get
            {
                return serverRecordings;
            }// get
        }

        public int Port
        {
            get
            {

                return int.Parse(port);
            }
        }

        public String Encapsulation
        {
            get
            {

                return encapsulation;
            }
        }


        public string Recordings
        {
            get
            {

                return recordings;
            }
        }

        public string RecordingsFolder { 
            get {
                return Path.Combine(Recordings, "MoMPt");
            }// get
        }// RecordingsFolder

        public string ConfigFiles
        {
            get
            {
                return echange;
            }
        }


        public string ServiceFileVCPath
        {
            get
            {

                return Path.Combine(serviceFile, "serviceFile.spf");
            }
        }


        public string RSSDownloadingVCPath
        {
            get
            {

                return Path.Combine(rssDownloading, "Tasks.rss");
            }
        }


        public string XmlTVPath
        {
            get
            {

                return Path.Combine(xmlTV, "xmltv.xml");
            }
        }


        public string thumbExtension
        {
            get
            {

                return ".jpg";
            }
        }


        public string videoExtension
        {
            get
            {

                return ".ts";
            }
        }


        public string imgFolder
        {
            get
            {

                return Path.Combine(Directory.GetParent(MediaPortalDirs.Thumbs.ToString()).ToString(), "TVorg");
            }
        }


        public string logFileFullPath
        {
            get
            {

                return "/home/tvuser/metacafe/log.xml";
            }
        }
    }

}

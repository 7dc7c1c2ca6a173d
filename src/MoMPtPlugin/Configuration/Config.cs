/*
 * Creates one shared settings object on first use. It computes the server file paths under
 * Util.LocalPath and reads two values from two XML files: the remoting port and the streaming
 * encapsulation. GetInstance builds the object the first time it is called and returns that same
 * object on every later call. All path fields are computed once in the constructor from the
 * default names, so changing ServerName or Recordings afterwards does not update ServerRecordings,
 * RecordingsFolder or any of the file paths.
 */
using System;
using System.Collections.Generic;


namespace Mompt
{
    public class Config
    {
        /// <summary>
        /// The one instance that GetInstance returns; it stays null until a constructor call
        /// completes.
        /// </summary>
        private static Config singleton;
        private int port;
        private string serverName = "momptServer";
        private string recordings = "recordings";
        private string xmlName = "MoMPt.xml";
        private string configServerFile = "MoMPtPlugin.dll.config";
        private string xmltvFile = "MoMPtVC.xml";
        private string vodDlFile = "MoMPtVoDDl.xml";
        private string vodStFile = "MoMPtVoDSt.xml";
        private string encapsulation;
        private string serverRecordings;
        private string recordingsFolder;
        private string xmltvFilePath;
        private string vcfgFile;
        private string vodDlFilePath;
        private string vodStFilePath;

        static Config() { }

        /// <summary>
        /// Each derived path is the local path, a folder name, the separator and then a file name.
        /// For example, xmltvFilePath becomes Util.LocalPath + "momptServer" + Util.Separator +
        /// "MoMPtVC.xml".
        /// </summary>
        private Config() 
        {
            serverRecordings = Util.LocalPath + serverName + Util.Separator;
            Console.WriteLine(Util.LocalPath);
            recordingsFolder = Util.LocalPath + recordings + Util.Separator;
            xmltvFilePath = serverRecordings + xmltvFile;
            vcfgFile = serverRecordings + "MoMPt.vcfg";
            vodDlFilePath = serverRecordings + vodDlFile;
            vodStFilePath = serverRecordings + vodStFile;
            
            // Element names from the outermost inward, which GetAttribute uses to reach the
            // channel element whose port attribute is read.
            Queue<string> requiredXPATH = new Queue<string>();
            requiredXPATH.Enqueue("system.runtime.remoting");
            requiredXPATH.Enqueue("application");
            requiredXPATH.Enqueue("channels");
            requiredXPATH.Enqueue("channel");
            Console.WriteLine(Util.LocalPath);
            XmlProvider momptXml = new XmlProvider(configServerFile);
            Console.WriteLine(Util.LocalPath);
            // int.Parse throws if the attribute is not an integer. The exception leaves the
            // constructor, so GetInstance leaves singleton null and will try again on the next
            // call.
            port = int.Parse(momptXml.GetAttribute(requiredXPATH, "port").ToString());
            Console.WriteLine(Util.LocalPath);
            momptXml = new XmlProvider(xmlName);
            Console.WriteLine(Util.LocalPath);
            // A new queue is built for the second lookup, the vlc/encapsulation value in the MoMPt
            // XML file.
            requiredXPATH = new Queue<string>();
            requiredXPATH.Enqueue("vlc");
            requiredXPATH.Enqueue("encapsulation");
            // If GetValue yields null, ToString throws NullReferenceException. It is caught here,
            // so encapsulation stays null and construction still succeeds.
            try
            {
                encapsulation = momptXml.GetValue(requiredXPATH).ToString();
            }
            catch (NullReferenceException)
            { }
        }
        
        /// <summary>
        /// Lazy creation: the first caller pays for both XML reads, and every later caller shares
        /// the result.
        /// </summary>
        public static Config GetInstance()
        {
            if (singleton == null)
            {
                singleton = new Config();
            }
            return singleton;
        }
     
        public string Encapsulation
        {
            get { return encapsulation; }
            set { encapsulation = value; }
        }

        public int Port
        {
            get {return port;}
            set { port = value; }
        }
        public string ServerName
        {
            get { return serverName; }
            set { serverName = value; }
        }
        
        public string Recordings
        {
            get { return recordings; }
            set { recordings = value; }
        }

        /// <summary>
        /// These path properties are read-only because they are fixed when the constructor runs.
        /// </summary>
        public string RecordingsFolder
        {
            get { return recordingsFolder; }
        }

        public string ServerRecordings
        {
            get { return serverRecordings; }
        }

        public string MomptXml
        {
            get { return xmlName; }
            set { xmlName = value; }
        }
        public string ServerConfigFile
        {
            get { return configServerFile; }
            set { configServerFile = value; }
        }

        public string ServiceFileVCPath
        {
            get { return vcfgFile; }
        }

        public string XmlTVPath
        {
            get { return xmltvFilePath; }
        }

        public string XmlTvFile
        {
            get { return xmltvFile; }
        }

        public string RSSDownloadingVCPath
        {
            get { return vodDlFilePath; }
        }

        public string RSSDownloadingVCFile
        {
            get { return vodDlFile; }
        }

        public string RSSStreamingVCPath
        {
            get { return vodStFilePath; }
        }
        public string RSSStreamingVCFile
        {
            get { return vodStFile; }
        }

    }
}

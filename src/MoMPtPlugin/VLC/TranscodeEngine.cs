/*
 * Builds and launches a vlc.exe command line that reads the stream set through StreamURL. The
 * command can transcode video and/or audio and can send the output to an HTTP stream, a file in
 * the server recordings folder, or both. The constructors read the VLC folder and the
 * encapsulation from the MoMPt XML file and prepare one Process object without starting it.
 * StreamURL must be set before a Transcoding… call, because StartProcess puts it into the command.
 * Each public call returns the URL a client should open.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Mompt
{
    public class TranscodeEngine
    {

        private string vlcHome;
        private string input = " -vvv ";
        private string sout = " --sout ";

        private string rtspURL;

        private string codecVideo = "mp4v";
        private string codecAudio = "mp3";

        private string ip;

        /// <summary>
        /// The HTTP output port is one above the remoting port, for example 9000 becomes 9001.
        /// Field initialisers run before the constructor body, so Config is loaded first.
        /// </summary>
        private int port = Config.GetInstance().Port + 1;
        private string encapsulation = "asf";

        private Process proc;

        /// <summary>
        /// Maps a lower-cased encapsulation to { video codec, audio codec, whether scaling is
        /// allowed }, read by position through the index enum.
        /// </summary>
        Dictionary<String, String[]> streamOptions = new Dictionary<String, String[]>();

        /// <summary>
        /// Placed after the --sout option so that VLC's vlc:quit item ends the process once the
        /// input is done.
        /// </summary>
        string quit = " vlc:quit";
        private int audioChannels = 2;
        /// <summary>
        /// Created in an initialiser so that it exists before the constructors call InitHome and
        /// InitEncapsulation.
        /// </summary>
        XmlProvider xml = new XmlProvider(Config.GetInstance().MomptXml);

        public TranscodeEngine(string ip)
        {
          
            VlcUrl = InitHome();
            Ip = ip;
            InitStreamOptions();
            InitEncapsulation();
            CreateProcess();


        }

        public TranscodeEngine()
        {

            VlcUrl = InitHome();
            InitIp();
            InitStreamOptions();
            InitEncapsulation();
            CreateProcess();

        }

        public Process Proc
        {
            get { return proc; }
        }

        public string StreamURL
        {
            set { rtspURL = value; }
        }

        public string Encapsulation
        {
            set { encapsulation = value; }
        }


        /// <summary>
        /// HasExited throws InvalidOperationException when the process was never started. That case
        /// is caught, so calling this before any start does nothing.
        /// </summary>
        public void KillProcess()
        {
            try
            {
                if (!proc.HasExited)
                {
                    proc.Refresh();
                    proc.Kill();
                }
            }
            catch (InvalidOperationException)
            {

            }
        }


        /// <summary>
        /// The scale factor written into the transcode chain. GetConfiguration resets it to 1 for
        /// formats whose resize flag is "false", such as ogg.
        /// </summary>
        private double resolution = 1;


        /// <summary>
        /// VLC is started only if no earlier HTTP process is still running (see Transcoding). In
        /// either case the URL of the HTTP output is returned.
        /// </summary>
        public string TranscodingAndStream(double resolution, int kbVideo, int kbAudio, bool transcodeVideo, bool transcodeAudio)
        {
            this.resolution = resolution;
            Transcoding(kbVideo, kbAudio, transcodeVideo, transcodeAudio, "http", "");
            return "http://" + ip + ":" + port;
        }

        public string TranscodingAndSaving(double resolution, int kbVideo, int kbAudio, bool transcodeVideo, bool transcodeAudio, string fileName)
        {
            this.resolution = resolution;
            Transcoding(kbVideo, kbAudio, transcodeVideo, transcodeAudio, "file", fileName);
            return "http://" + ip + ":" + RecordingsServer.ServerPort() + "/" + fileName + "." + encapsulation.ToLower();
        }
        public string TranscodeSaveAndStream(double resolution, int kbVideo, int kbAudio, bool transcodeVideo, bool transcodeAudio, string fileName)
        {
            this.resolution = resolution;
            Transcoding(kbVideo, kbAudio, transcodeVideo, transcodeAudio, "file;http", fileName);
            return "http://" + ip + ":" + port;
        }

        private void InitStreamOptions()
        {
            streamOptions.Add("asf", new string[] { "mp4v", "mp3", "true" });
            streamOptions.Add("ogg", new string[] { "theo", "vorb", "false" });
        }

        /// <summary>
        /// Only an access string ending in "file" always starts VLC. "file;http" ends in "http", so
        /// like plain "http" it starts VLC only if the earlier process has exited, or was never
        /// started, in which case HasExited throws and the catch starts it. Returns the command, or
        /// "" when nothing was started.
        /// </summary>
        private string Transcoding(int kbVideo, int kbAudio, bool transcodeVideo, bool transcodeAudio, string access, string fileName)
        {
            string command = "";
            try
            {
                if (access.EndsWith("file"))
                {
                    command = StartProcess(kbVideo, kbAudio, transcodeVideo, transcodeAudio, access, fileName);
                }
                else
                    if (proc.HasExited)
                    {
                        command = StartProcess(kbVideo, kbAudio, transcodeVideo, transcodeAudio, access, fileName);
                    }

            }
            catch (InvalidOperationException)
            {
                command = StartProcess(kbVideo, kbAudio, transcodeVideo, transcodeAudio, access, fileName);
            }
            return command;
        }

        /// <summary>
        /// The result looks like ` -vvv "&lt;url&gt;" --sout "#transcode{...}:duplicate{...}"
        /// vlc:quit`. Inner quotes are removed from both the URL and the chain so that they cannot
        /// end the quoted arguments early.
        /// </summary>
        private string StartProcess(int kbVideo, int kbAudio, bool transcodeVideo, bool transcodeAudio, string access, string fileName)
        {
            string stream = StripQuotes(GetCommand(kbVideo, kbAudio, transcodeVideo, transcodeAudio, access, fileName));
            string command = input;
            command += "\"" + StripQuotes(rtspURL) + "\"";
            command += sout + "\"#" + stream + "\"" + quit;

            proc.StartInfo.Arguments = command;
            proc.Start();
            return command;
        }

        private static string StripQuotes(string value)
        {
            // A null value is returned unchanged.
            return value == null ? value : value.Replace("\"", "");
        }

        private void InitEncapsulation()
        {
            Queue<String> requiredXpath = new Queue<String>();
            requiredXpath.Enqueue("vlc");
            requiredXpath.Enqueue("encapsulation");
            encapsulation = xml.GetValue(requiredXpath).ToString();
            
        }

        /// <summary>
        /// GetConfiguration runs first so that codecs and resolution match the encapsulation; it
        /// throws MoMPtException for an unknown format. If neither flag is set, the chain is just
        /// the duplicate part with no transcode step.
        /// </summary>
        private string GetCommand(int kbVideo, int kbAudio, bool transcodeVideo, bool transcodeAudio, string access, string fileName)
        {
            GetConfiguration(encapsulation);
            string command = "";
            if ((transcodeAudio) && (transcodeVideo == true))
            {
                command = TranscodeVideoAndAudio(kbVideo, kbAudio) + ":";
            }
            else
                if (transcodeVideo)
                {

                    command = TranscodeVideo(kbVideo) + ":";
                }
                else
                    if (transcodeAudio)
                    {
                        command = TranscodeAudio(kbAudio) + ":";
                    }
            command += Stream(access, fileName);
            return command;
        }

        private void GetConfiguration(string streamOption)
        {
            if (streamOptions.ContainsKey(streamOption.ToLower()))
            {
                string[] option;
                streamOptions.TryGetValue(streamOption.ToLower(), out option);
                codecVideo = option[(int)index.video];
                codecAudio = option[(int)index.audio];
                if (option[(int)index.resize].Equals("false"))
                {
                    resolution = 1;
                }

            }
            else
            {
                throw new MoMPtException("Stream format not supported.");
            }
        }

        private string TranscodeVideo(int kb)
        {
            // The en-us culture forces a decimal point, and "0.##" keeps at most two decimals. For
            // example, 0.5 gives "0.5", 0.333 gives "0.33" and 1 gives "1".
            return "transcode{vcodec=" + codecVideo + ",vb=" + kb + ",scale=" + String.Format(new System.Globalization.CultureInfo("en-us"), "{0:0.##}", resolution) + "}";
        }

        private string TranscodeVideoAndAudio(int kbVideo, int kbAudio)
        {
            return "transcode{vcodec=" + codecVideo + ",vb=" + kbVideo + ",scale=" + String.Format(new System.Globalization.CultureInfo("en-us"), "{0:0.##}", resolution) + ",acodec=" + codecAudio + ",ab=" + kbAudio + ",channels=" + audioChannels + "}";
        }

        private string TranscodeAudio(int kbAudio)
        {
            return "transcode{acodec=" + codecAudio + ",ab=" + kbAudio + ",channels=" + audioChannels + "}";
        }


        /// <summary>
        /// "file;http" becomes duplicate{dst=std{access=file,...},dst=std{access=http,...}}. Only
        /// the first two parts of the access string are used.
        /// </summary>
        private string Stream(string access, string fileName)
        {
            string[] accessType = access.Split(';');
            string stream = GetStreamCommand(accessType[0], fileName);

            if (accessType.Length > 1)
            {
                stream += "," + GetStreamCommand(accessType[1], fileName);
            }

            return "duplicate{" + stream + "}";
        }

        /// <summary>
        /// A file output is written to ServerRecordings as fileName.&lt;encapsulation&gt;, and the
        /// folder is created first. An HTTP output listens on ip:port.
        /// </summary>
        private string GetStreamCommand(string access, string fileName)
        {
            string command = "";
            if (access.Equals("file"))
            {
                string recordingsDirectory = Config.GetInstance().ServerRecordings;
                Util.CreateDirectory(recordingsDirectory);
                command += "dst=std{access=" + access + ",mux=" + encapsulation.ToLower() + ",dst=" + recordingsDirectory + fileName + "." + encapsulation.ToLower() + "}";
            }
            else
                command += "dst=std{access=" + access + ",mux=" + encapsulation.ToLower() + ",dst=" + ip + ":" + port + "}";
            return command;
        }
        private void CreateProcess()
        {
            proc = new Process();
            // vlcHome comes from the vlc/uri value, and the backslash is added before vlc.exe.
            proc.StartInfo.FileName = vlcHome + @"\vlc.exe";

        }

        private string VlcUrl
        {
            set { vlcHome = value; }
        }
        private string Ip
        {
            set { ip = value; }
        }

        private string InitHome()
        {
            Queue<String> requiredXpath = new Queue<string>();
            requiredXpath.Enqueue("vlc");
            requiredXpath.Enqueue("uri");
            return xml.GetValue(requiredXpath).ToString();
        }

        private void InitIp()
        {
            Ip = Util.LocalIP().ToString();

        }
        /// <summary>
        /// Positions within each streamOptions array.
        /// </summary>
        enum index
        {
            video, audio, resize
        }
    }

}

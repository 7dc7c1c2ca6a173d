/*
 * Builds and launches a vlc.exe command line that transcodes an input and writes it to a file,
 * streams it over HTTP, or both. Construction reads the VLC folder and encapsulation from the XML
 * settings, sets the server IP and prepares an unstarted Process. Each public transcode method
 * stores the scale, then Transcoding assembles a --sout chain of a transcode block and a duplicate
 * block and starts the process. The encapsulation selects codecs from streamOptions and also names
 * the mux and file extension, and the methods return the URL where the result can be fetched.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

namespace Mompt
{
    public class VLC
    {
        private String vlcHome;
        private String rtspURL;
        private String ip;        
        private Process proc;
        private string input = " -vvv ";
        private string sout = " --sout ";
        private string codecVideo = "mp4v";
        private string codecAudio = "mp3";
        private int audioChannels = 2;
        /// <summary>
        /// HTTP live streams use this port; URLs for saved files use the next port up.
        /// </summary>
        private int port = 5679;
        private string encapsulation = "asf";
        /// <summary>
        /// Appended after the input so VLC quits once the input has been processed.
        /// </summary>
        private string quit = " vlc:quit";
        private double resolution = 1.0;
        private Dictionary< string, string[] > streamOptions = new Dictionary<string, string[]>();
        private XmlProvider xml = new XmlProvider(Util.XmlName);
        /// <summary>
        /// Positions within each streamOptions array: video codec, audio codec, and whether scaling
        /// is allowed.
        /// </summary>
        private enum index
        {
            video,
            audio,
            resize                       
        }

        public VLC(string ip)
        {            
            VlcUrl = InitHome();
            Ip = ip;
            InitStreamOptions();
            InitEncapsulation();
            CreateProcess();
        }

        public VLC()
        {
            // Order matters: CreateProcess needs vlcHome from InitHome, and streamOptions must be
            // filled before any command is built.
            VlcUrl = InitHome();
            InitIp();
            InitStreamOptions();
            InitEncapsulation();
            CreateProcess();
        }

        private string VlcUrl
        {
            set { this.vlcHome = value; }
        }

        private string Ip
        {
            set { this.ip = value; }
        }

        public Process Proc
        {
            get { return proc; }

        }

        public string StreamURL
        {
            set { this.rtspURL = value; }
        }

        public String Encapsulation
        {
            set { encapsulation = value; }
        }

        private string InitHome()
        {
            return xml.GetValue(Util.VlcSection, Util.UriVlcEntry).ToString();
        }

        private void InitIp()
        {
            Ip = Util.LocalIP().ToString();
        }
        
        public void KillProcess()
        {
            try
            {
                // HasExited throws InvalidOperationException when the process was never started;
                // that case is swallowed, so calling this before any transcode does nothing.
                if (!proc.HasExited)
                {
                    proc.Refresh();
                    proc.Kill();
                }
            }
            catch (System.InvalidOperationException ex)
            { 
            }
        }

        public String TranscodingAndStream(Double resolution, int kbVideo, int kbAudio, bool transcodeVideo, bool transcodeAudio)
        {                   
            this.resolution = resolution;
            Transcoding(kbVideo, kbAudio, transcodeVideo, transcodeAudio, "http", "");
            return "http://" + ip + ":" + port;
        }

        public String TranscodingAndSaving(Double resolution, int kbVideo, int kbAudio, bool transcodeVideo, bool transcodeAudio, string fileName)
        {
            this.resolution = resolution;
            Transcoding(kbVideo, kbAudio, transcodeVideo, transcodeAudio, "file", fileName);
            return "http://" + ip + ":" + (port + 1) + "/" + fileName + "." + encapsulation.ToLower();
        }

        public String TranscodeSaveAndStream(Double resolution, int kbVideo, int kbAudio, bool transcodeVideo, bool transcodeAudio, string fileName)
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

        private String Transcoding(int kbVideo, int kbAudio, bool transcodeVideo, bool transcodeAudio, String access, string fileName)
        {
            String result = "";
            try
            {
                // Only plain "file" starts VLC directly. "http" and "file;http" end otherwise, so
                // they read Responding, which throws InvalidOperationException when the Process
                // has not been started; the catch then starts it, and if the read succeeds nothing
                // new is started.
                if (!access.EndsWith("file"))
                {
                    bool responding = proc.Responding;
                }
                else
                    result = StartProcess(kbVideo, kbAudio, transcodeVideo, transcodeAudio, access, fileName);
            }
            catch (System.InvalidOperationException ex)
            {
                result = StartProcess(kbVideo, kbAudio, transcodeVideo, transcodeAudio, access, fileName);
            }

            return result;
        }

        private String StartProcess(int kbVideo, int kbAudio, bool transcodeVideo, bool transcodeAudio, String access, string fileName)
        {
            String arguments = "";
            String command = GetCommand(kbVideo, kbAudio, transcodeVideo, transcodeAudio, access, fileName);

            // The arguments take the form -vvv "input" --sout "#transcode{...}:duplicate{...}"
            // vlc:quit; the public methods ignore the returned string.
            arguments = input;
            arguments += "\"" + rtspURL + "\"";
            arguments += sout + "\"#" + command + "\"" + quit;
            proc.StartInfo.Arguments = arguments;

            proc.Start();
            return arguments;
        }

        private void InitEncapsulation()
        {
            encapsulation = xml.GetValue(Util.VlcSection, Util.EncapsulationEntry).ToString();
        }
        
        private String GetCommand(int kbVideo, int kbAudio, bool transcodeVideo, bool transcodeAudio, String access, string fileName)
        {
            // Sets the codecs and may reset resolution, so it must run after the public method
            // stored the scale and before the transcode block is formatted.
            GetConfiguration(encapsulation);
            
            String stream = "";

            // With neither flag set, no transcode block is emitted and the input goes straight
            // into duplicate{...}.
            if ((transcodeAudio == true) && (transcodeVideo == true))
                stream = TranscodeVideoAndAudio(kbVideo, kbAudio) + ":";
            else if (transcodeVideo)
                stream = TranscodeVideo(kbVideo) + ":";
            else if (transcodeAudio)
                stream = TranscodeAudio(kbAudio) + ":";

            stream += Stream(access, fileName);

            return stream;
        }

        private void GetConfiguration(String streamOption)
        {
            if (streamOptions.ContainsKey(streamOption.ToLower()))
            {
                string[] values;
                streamOptions.TryGetValue(streamOption.ToLower(), out values);
                this.codecVideo = values[(int)index.video];
                this.codecAudio = values[(int)index.audio];
                // Formats marked "false", such as ogg, are never scaled: a requested 0.5 becomes
                // 1.
                if (values[(int)index.resize].Equals("false"))
                    this.resolution = 1;
            }
            else
            {
                // Transcoding only catches InvalidOperationException, so this exception reaches
                // the caller of the public method.
                throw new MoMPtException("Stream format not supported.");
            }
        }

        private String TranscodeVideo(int kb)
        {
            // The en-US culture with 0.## keeps a dot as separator and at most two decimals: 0.5
            // gives "0.5", 1.0 gives "1", 0.333 gives "0.33".
            return "transcode{" + "vcodec=" + codecVideo + ",vb=" + kb + ",scale=" + string.Format(new System.Globalization.CultureInfo("en-us"), "{0:0.##}", resolution) + "}";
        }

        private String TranscodeVideoAndAudio(int kbVideo, int kbAudio)
        {
            return "transcode{" + "vcodec=" + codecVideo + ",vb=" + kbVideo
                + ",scale=" + string.Format(new System.Globalization.CultureInfo("en-us"), "{0:0.##}", resolution) + ",acodec=" + codecAudio + ",ab=" + kbAudio + ",channels=" + audioChannels + "}";
        }

        private String TranscodeAudio(int kbAudio)
        {
            return "transcode{" + "acodec=" + codecAudio + ",ab=" + kbAudio + ",channels=" + audioChannels + "}";
        }
        
        private String Stream(String access, string fileName)
        {
            String stream = "";
            // Only the first two ';'-separated parts are used; "file;http" yields a file
            // destination and an HTTP destination side by side in one duplicate block.
            String[] parsedAccess = access.Split(';');

            stream = GetStreamCommand(parsedAccess[0], fileName);
            if (parsedAccess.Length > 1)
                stream += "," + GetStreamCommand(parsedAccess[1], fileName);

            return "duplicate{" + stream + "}";
        }

        private string GetStreamCommand(string access, string fileName)
        {
            string stream = "";
            if (access.Equals("file"))
            {
                Util.CreateDirectory(Util.ServerRecordings);
                // Folder, name and extension are joined directly, so ServerRecordings must end
                // with a path separator; name rec with asf writes rec.asf there.
                stream += "dst=std{access=" + access + ",mux=" + encapsulation.ToLower() + ",dst=" + Util.ServerRecordings + fileName + "." + encapsulation.ToLower() + "}";
            }
            else
                stream += "dst=std{access=" + access + ",mux=" + encapsulation.ToLower() + ",dst=" + ip + ":" + port + "}";
            
            return stream;
        
        }

        private void CreateProcess()
        {
            proc = new Process();
            // The configured VLC folder is joined with a backslash and vlc.exe; the process is
            // only configured here, not started.
            proc.StartInfo.FileName = vlcHome + "\\vlc.exe";
        }
    }
}

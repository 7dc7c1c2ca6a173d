/*
 * Checks the transcoding and streaming jobs that the host runs by launching VLC processes.
 * Stopping a recording leaves a .ts file and later an .asf copy in the momptServer folder, which
 * is served over HTTP. TranscodeAndStreamRecording answers the copy's URL, or launches a VLC
 * stream when the copy is missing, or answers empty when the source is gone. Launched VLC
 * processes are found by reading "vlc[pid]: " lines from the host's output and checked against the
 * running process list.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Mompt.Tests
{
    [Collection("host")]
    public class VlcJobsTests
    {
        private readonly HostFixture host;

        public VlcJobsTests(HostFixture host)
        {
            this.host = host;
        }

        [Fact]
        public void RecorderStopSavesTranscodesAndServesTheRecording()
        {
            string url;
            string name = Record(out url);
            // The .ts file exists as soon as the stop returns, while the transcoded copy appears
            // later and must be waited for.
            Assert.True(File.Exists(Path.Combine(HostFixture.RunFolder, "recordings", name + ".ts")));
            HostFixture.WaitFor(() => File.Exists(Transcoded(name)));
            HttpStatusCode status;
            string type;
            // Only the path of the answered URL is requested, through the shared Get helper.
            string body = StartTests.Get(new Uri(url).AbsolutePath, out status, out type);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal("video/x-ms-asf", type);
            Assert.Equal(File.ReadAllText(Transcoded(name)), body);
        }

        [Fact]
        public void TranscodeAllGivesEachRecordingWithoutAFileOne()
        {
            string name = Record(out _);
            HostFixture.WaitFor(() => File.Exists(Transcoded(name)));
            // Removing the transcoded copy turns this recording into one that has no file yet.
            File.Delete(Transcoded(name));

            host.Server.TranscodeAllRecordings();
            HostFixture.WaitFor(() => File.Exists(Transcoded(name)));
            // The regenerated copy's text must equal the source .ts text.
            Assert.Equal(File.ReadAllText(Path.Combine(HostFixture.RunFolder, "recordings", name + ".ts")), File.ReadAllText(Transcoded(name)));
        }

        [Fact]
        public void RecordingTranscodeAndStreamStreamsServesOrAnswersEmpty()
        {
            string name = Record(out _);
            int id = host.Server.RecordingList().Single(r => r.fileName == name).idRecording;
            HostFixture.WaitFor(() => File.Exists(Transcoded(name)));
            // With the copy present the answer points straight at it, named name + ".asf".
            Assert.Equal("http://127.0.0.1:5680/" + name + ".asf", host.Server.TranscodeAndStreamRecording(id));

            File.Delete(Transcoded(name));
            // Without the copy a VLC stream is started instead and a new copy is produced; that
            // VLC is killed afterwards so it does not stay running for later tests.
            Assert.Equal("http://127.0.0.1:5679", host.Server.TranscodeAndStreamRecording(id));
            HostFixture.WaitFor(() => File.Exists(Transcoded(name)));
            Process.GetProcessById(Vlc("dst=std{access=http,mux=asf,dst=127.0.0.1:5679}", name + ".asf")).Kill();

            File.Delete(Path.Combine(HostFixture.RunFolder, "recordings", name + ".ts"));
            // With the source .ts gone there is nothing to stream, so the answer is empty.
            Assert.Equal("", host.Server.TranscodeAndStreamRecording(id));
        }

        [Fact]
        public void LiveTranscodingStartsVlcWithTheChainOfTheEncapsulationAndStopsIt()
        {
            // A random suffix makes the input unique in the output, and the space checks that it
            // reaches VLC as a single argument.
            string input = "rtsp://localhost/live " + Guid.NewGuid().ToString("N");
            Assert.Equal("http://127.0.0.1:5679", host.Server.TranscodeAndStream(input, 50, 512, 64, true, true));
            // For asf the chain uses mp4v and mp3 with scale 0.5, plus the 512 and 64 bitrates
            // passed above.
            int asf = Vlc(input, "#transcode{vcodec=mp4v,vb=512,scale=0.5,acodec=mp3,ab=64,channels=2}:duplicate{dst=std{access=http,mux=asf,dst=127.0.0.1:5679}}");
            Assert.Contains(input, File.ReadAllText("/proc/" + asf + "/cmdline").Split('\0')); // one argument, spaces and all
            // A second call while the stream runs answers the same URL.
            Assert.Equal("http://127.0.0.1:5679", host.Server.TranscodeAndStream(input, 50, 512, 64, true, true));
            host.Server.StopVLC();
            HostFixture.WaitFor(() => Stopped(asf));
            // Exactly one output line holds the input, so the second call did not launch another
            // VLC.
            Assert.Single(Regex.Matches(host.Output, Regex.Escape(input)).Cast<Match>());

            host.Server.SetEncapsulation("ogg");
            try
            {
                host.Server.TranscodeAndStream(input, 50, 512, 64, true, true);
                // For ogg the codecs change to theo and vorb and the scale to 1.
                Vlc(input, "#transcode{vcodec=theo,vb=512,scale=1,acodec=vorb,ab=64,channels=2}:duplicate{dst=std{access=http,mux=ogg,dst=127.0.0.1:5679}}");
                host.Server.StopVLC();

                host.Server.SetEncapsulation("mp4");
                // mp4 is not accepted as an encapsulation, so nothing is started and the answer is
                // empty.
                Assert.Equal("", host.Server.TranscodeAndStream(input, 50, 512, 64, true, true));
            }
            finally
            {
                // Restoring asf matters because the fixture is shared and the other tests expect
                // asf output.
                host.Server.SetEncapsulation("asf");
            }
        }

        // records a moment of live TV, stops the recording and answers its name and the URL that recorder.stop answered
        private string Record(out string url)
        {
            host.Server.StartTimeshift(host.ChannelId("Sport Plus"));
            Assert.True(host.Server.RecorderStart());
            url = host.Server.RecordingStop();
            host.Server.StopTimeshift();
            Assert.StartsWith("http://127.0.0.1:5680/mompt-", url);
            // The recording name is the last path segment of the URL without its extension.
            return Path.GetFileNameWithoutExtension(new Uri(url).AbsolutePath);
        }

        private static string Transcoded(string name)
        {
            // Transcoded copies sit in the momptServer folder under the run folder, named after
            // the recording with ".asf".
            return Path.Combine(HostFixture.RunFolder, "momptServer", name + ".asf");
        }

        // the process id of the running VLC stand-in whose printed command line holds both texts
        private int Vlc(string first, string second)
        {
            Match line = null;
            // The match is assigned inside the condition so it survives the wait; LastOrDefault
            // picks the most recent launch holding both texts, and group 1 captures the pid.
            HostFixture.WaitFor(() => (line = Regex.Matches(host.Output, @"vlc\[(\d+)\]: .*").Cast<Match>()
                .LastOrDefault(m => m.Value.Contains(first) && m.Value.Contains(second))) != null);
            int vlc = int.Parse(line.Groups[1].Value);
            // The matched process must still be running when it is returned.
            Assert.False(Stopped(vlc));
            return vlc;
        }

        private static bool Stopped(int processId)
        {
            // A process counts as stopped when no running process carries its id.
            return Process.GetProcesses().All(process => process.Id != processId);
        }
    }
}

/*
 * Gets a run folder ready and starts the plugin in it. It deletes the recordings folder, empties
 * momptServer, and writes two small .asf files and a data file of two channels and four programs.
 * It then starts TvService.exe under mono with the plugin and that data, and gathers everything
 * the host prints. Finally it builds an XML-RPC proxy for IServer and waits until Ping answers.
 * Through HostCollection, every test class in the "host" collection shares this one host, and
 * Dispose kills it once they are all done.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using CookComputing.XmlRpc;
using Mompt;
using Xunit;

namespace Mompt.Tests
{
    // The plugin started as the stand-in TV server starts it, in the tests' output (run) folder.
    public class HostFixture : IDisposable
    {
        /// <summary>
        /// The port 5678 here must match the port Config reads from the settings, which ConfigTests
        /// checks.
        /// </summary>
        public const string Url = "http://127.0.0.1:5678/gmediaportal.rem";
        /// <summary>
        /// The folder the test assembly runs from. TvService.exe, MoMPtPlugin.dll and
        /// XML_RPCClient.exe are started from it.
        /// </summary>
        public static readonly string RunFolder = AppDomain.CurrentDomain.BaseDirectory;
        private readonly Process host;
        private readonly StringBuilder output = new StringBuilder();

        public HostFixture()
        {
            string recordings = Path.Combine(RunFolder, "recordings");
            if (Directory.Exists(recordings))
                Directory.Delete(recordings, true);
            // Directory.GetFiles throws if momptServer does not exist, so the run folder must
            // already hold that folder.
            foreach (string file in Directory.GetFiles(Path.Combine(RunFolder, "momptServer")))
                File.Delete(file);
            File.WriteAllText(Path.Combine(RunFolder, "momptServer", "first.asf"), "first");
            // The text "second!" is 7 bytes long, which is the enclosure length StartTests expects
            // for this file.
            File.WriteAllText(Path.Combine(RunFolder, "momptServer", "second.asf"), "second!");
            // The fields follow the host's LoadData layout:
            // program;channel;title;start;end;genre;description. The channel lines come first
            // because each program line looks up its channel by name.
            File.WriteAllLines(Path.Combine(RunFolder, "tvdata.txt"), new[] {
                "channel;News 24",
                "channel;Sport Plus",
                "program;News 24;Early News;2026-12-11 06:00;2026-12-11 07:00;News;Headlines",
                "program;News 24;Weather;2026-12-11 07:00;2026-12-11 07:15;News;Forecast",
                "program;News 24;Late News;2026-12-11 22:00;2026-12-11 23:00;News;Night edition",
                "program;Sport Plus;Football;2026-12-11 06:30;2026-12-11 08:30;Sport;Live match" });

            host = new Process();
            host.StartInfo = new ProcessStartInfo("mono", "TvService.exe MoMPtPlugin.dll tvdata.txt")
            {
                WorkingDirectory = RunFolder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // Both handlers run on other threads while tests read Output, so every access takes
            // the lock. At end of stream e.Data is null, which appends an empty line.
            host.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            host.ErrorDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            host.Start();
            // The asynchronous reads keep the redirected pipes drained, so the host does not block
            // on a full pipe.
            host.BeginOutputReadLine();
            host.BeginErrorReadLine();

            // Url must be set before any call, because each proxy call posts to Url.
            Server = (IServer)XmlRpcProxyGen.Create(typeof(IServer));
            ((XmlRpcClientProtocol)Server).Url = Url;
            // Until the host listens, the call fails with a WebException, which counts as not
            // ready yet.
            WaitFor(() => { try { return Server.Ping(); } catch (WebException) { return false; } });
        }

        public IServer Server { get; private set; }

        // what the stand-in TV server and the VLC stand-ins printed
        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

        public int ChannelId(string name)
        {
            // Matches the channel by its exact name and takes the first match.
            return Array.Find(Server.ChannelList(), channel => channel.channel_name == name).channel_ID;
        }

        public static void WaitFor(Func<bool> condition)
        {
            // Tries up to 100 times, 200 ms apart, so about 20 seconds in all. It then asserts one
            // last evaluation, so the condition must be safe to evaluate again.
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(200);
            Assert.True(condition());
        }

        public void Dispose()
        {
            // Killing the host skips its Ctrl+C path, so the plugins' Stop never runs.
            host.Kill();
            host.WaitForExit();
        }
    }

    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<HostFixture>
    {
    }
}

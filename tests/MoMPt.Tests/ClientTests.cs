/*
 * Runs XML_RPCClient.exe under mono from the run folder, twice. Against the shared host it must
 * still be running after 3 seconds. Against a port where nothing listens it must end within 10
 * seconds with exit code 0. Joining the "host" collection means the fixture's server is up before
 * the first run.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Mompt.Tests
{
    [Collection("host")]
    public class ClientTests
    {
        [Fact]
        public void WatchdogKeepsPingingARunningServerAndExitsWhenNoneAnswers()
        {
            using (Process client = StartClient(HostFixture.Url))
            {
                Assert.False(client.WaitForExit(3000));
                client.Kill();
            }

            // Port 0 lets the system pick a free port. Stopping the listener at once leaves that
            // port with nothing behind it, so the client's pings are refused.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using (Process client = StartClient("http://127.0.0.1:" + port + "/gmediaportal.rem"))
            {
                Assert.True(client.WaitForExit(10000));
                Assert.Equal(0, client.ExitCode);
            }
        }

        private static Process StartClient(string url)
        {
            return Process.Start(new ProcessStartInfo("mono", "XML_RPCClient.exe " + url)
            {
                WorkingDirectory = HostFixture.RunFolder,
                UseShellExecute = false
            });
        }
    }
}

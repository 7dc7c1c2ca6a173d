using System.Runtime.Remoting;
using TvControl;
using TvEngine;

namespace Mompt
{
    /// <summary>
    /// The class the TV server loads: publishes the XML-RPC server through .NET Remoting
    /// </summary>
    public class MoMPtPlugin : ITvServerPlugin
    {
        private XML_RPCServer server;

        public string Name
        {
            get { return "MoMPt"; }
        }

        public void Start(IController controller)
        {
            RemotingConfiguration.Configure(Config.GetInstance().ServerConfigFile, false);
            server = new XML_RPCServer();
            server.TvServer = this;
            RemotingServices.Marshal(server, "gmediaportal.rem");
        }

        public void Stop()
        {
            RemotingServices.Disconnect(server);
            server.Stop();
        }
    }
}

using System;

using System.Threading;

using CookComputing.XmlRpc;
// see documentation.txt for more details
// http://xml-rpc.net/faq/


namespace Mompt
{
    class XML_RPCClient
    {
        private string serverURL;
        
        /// Set the URL of the XML-RPC server to connect to
        public XML_RPCClient(string serverUrl)
        {
            serverURL = serverUrl;
        }


        /// This method produces the connection with the server
        public void Run()
        {
          
            IServer proxy = (IServer)XmlRpcProxyGen.Create(typeof(IServer));
                ((XmlRpcClientProtocol)proxy).Url = serverURL;
                while (true)
                {
                    try
                    {
                        proxy.Ping();
                    }
                    catch (Exception)
                    {
                        //if the ping fails the MediaBox has been closed
                        //then it ends the XML-RPC client
                        Environment.Exit(0);
                    }
                    

                    System.Threading.Thread.Sleep(10 * 1000);
                }
             
                      }

        public void Stop()
        {
            Environment.Exit(0);
        }

     static void Main(string[] args)
        {
          
            XML_RPCClient client = new XML_RPCClient(args.Length > 0 ? args[0] : "http://192.168.1.156:5678/gmediaportal.rem");
            client.Run();
        }

    }
}

// Replacement for XML-RPC.NET: the server formatter for .NET Remoting's http channel. It decodes a
// methodCall, finds the method of the object published at the request's URI by the [XmlRpcMethod] names
// of its interfaces, dispatches it through the channel's next sink and writes the methodResponse.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using System.Xml;

namespace CookComputing.XmlRpc
{
    public class XmlRpcServerFormatterSinkProvider : IServerChannelSinkProvider
    {
        // The form .NET Remoting calls for a provider named in a configuration file.
        public XmlRpcServerFormatterSinkProvider(IDictionary properties, ICollection providerData)
        {
        }

        public IServerChannelSinkProvider Next { get; set; }

        public IServerChannelSink CreateSink(IChannelReceiver channel)
        {
            return new XmlRpcServerFormatterSink(Next == null ? null : Next.CreateSink(channel));
        }

        public void GetChannelData(IChannelDataStore channelData)
        {
        }
    }

    public class XmlRpcServerFormatterSink : IServerChannelSink
    {
        private readonly IServerChannelSink next;

        public XmlRpcServerFormatterSink(IServerChannelSink next)
        {
            this.next = next;
        }

        public IServerChannelSink NextChannelSink
        {
            get { return next; }
        }

        public IDictionary Properties
        {
            get { return new Hashtable(); }
        }

        public ServerProcessing ProcessMessage(IServerChannelSinkStack sinkStack, IMessage requestMsg, ITransportHeaders requestHeaders, Stream requestStream,
                                               out IMessage responseMsg, out ITransportHeaders responseHeaders, out Stream responseStream)
        {
            MemoryStream response = new MemoryStream();
            try
            {
                XmlDocument request = new XmlDocument();
                request.Load(requestStream);
                string uri = (string)requestHeaders[CommonTransportKeys.RequestUri];
                MethodInfo method = FindMethod(RemotingServices.GetServerTypeForUri(uri), request.SelectSingleNode("/methodCall/methodName").InnerText);
                ParameterInfo[] parameters = method.GetParameters();
                XmlNodeList values = request.SelectNodes("/methodCall/params/param/value");
                object[] args = new object[parameters.Length];
                for (int i = 0; i < args.Length; i++)
                {
                    args[i] = XmlRpcSerializer.ReadValue((XmlElement)values[i], parameters[i].ParameterType);
                }
                MethodCall call = new MethodCall(new Header[] {
                    new Header("__Uri", uri),
                    new Header("__MethodName", method.Name),
                    new Header("__TypeName", method.DeclaringType.AssemblyQualifiedName),
                    new Header("__MethodSignature", Array.ConvertAll(parameters, parameter => parameter.ParameterType)),
                    new Header("__Args", args) });
                next.ProcessMessage(sinkStack, call, requestHeaders, null, out responseMsg, out responseHeaders, out responseStream);
                IMethodReturnMessage result = (IMethodReturnMessage)responseMsg;
                if (result.Exception != null)
                {
                    throw result.Exception;
                }
                // a void method answers an empty string
                XmlRpcSerializer.WriteResponse(response, result.ReturnValue ?? "");
            }
            catch (Exception ex)
            {
                response = new MemoryStream();
                XmlRpcSerializer.WriteFault(response, ex.Message);
            }
            responseMsg = null;
            responseHeaders = new TransportHeaders();
            responseHeaders["Content-Type"] = "text/xml";
            response.Position = 0;
            responseStream = response;
            return ServerProcessing.Complete;
        }

        public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers, Stream stream)
        {
            throw new NotSupportedException();
        }

        public Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers)
        {
            return null;
        }

        private static MethodInfo FindMethod(Type type, string name)
        {
            foreach (Type itf in type.GetInterfaces())
            {
                InterfaceMapping map = type.GetInterfaceMap(itf);
                for (int i = 0; i < map.InterfaceMethods.Length; i++)
                {
                    XmlRpcMethodAttribute attribute = (XmlRpcMethodAttribute)Attribute.GetCustomAttribute(map.InterfaceMethods[i], typeof(XmlRpcMethodAttribute));
                    if (attribute != null && attribute.Method == name)
                    {
                        return map.TargetMethods[i];
                    }
                }
            }
            throw new MissingMethodException("Unknown XML-RPC method: " + name);
        }
    }
}

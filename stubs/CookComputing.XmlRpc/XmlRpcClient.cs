// Replacement for XML-RPC.NET: the method attribute and the client side (a proxy class made at run time
// for an interface, whose calls are posted as methodCalls to Url).
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Reflection.Emit;
using System.Xml;

namespace CookComputing.XmlRpc
{
    [AttributeUsage(AttributeTargets.Method)]
    public class XmlRpcMethodAttribute : Attribute
    {
        /// <summary>
        /// XML-RPC.NET also has a parameterless constructor that takes the method's own name; this
        /// stub has only the named form.
        /// </summary>
        public XmlRpcMethodAttribute(string method)
        {
            Method = method;
        }

        public string Method { get; private set; }
    }

    public class XmlRpcClientProtocol
    {
        public string Url { get; set; }

        protected object Invoke(string methodName, Type returnType, object[] args)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
            request.Method = "POST";
            request.ContentType = "text/xml";
            using (Stream stream = request.GetRequestStream())
            {
                XmlRpcSerializer.WriteRequest(stream, methodName, args);
            }
            XmlDocument response = new XmlDocument();
            using (WebResponse webResponse = request.GetResponse())
            {
                response.Load(webResponse.GetResponseStream());
            }
            return XmlRpcSerializer.ReadResponse(response, returnType);
        }
    }

    public static class XmlRpcProxyGen
    {
        // An object of a new class that derives from XmlRpcClientProtocol and implements the interface.
        public static object Create(Type itf)
        {
            AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(itf.Name + "XmlRpcProxy"), AssemblyBuilderAccess.Run);
            TypeBuilder proxy = assembly.DefineDynamicModule(itf.Name + "XmlRpcProxy")
                .DefineType(itf.Name + "XmlRpcProxy", TypeAttributes.Public | TypeAttributes.Class, typeof(XmlRpcClientProtocol), new Type[] { itf });
            MethodInfo invoke = typeof(XmlRpcClientProtocol).GetMethod("Invoke", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (MethodInfo method in itf.GetMethods())
            {
                ParameterInfo[] parameters = method.GetParameters();
                MethodBuilder call = proxy.DefineMethod(method.Name, MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.NewSlot | MethodAttributes.HideBySig,
                    method.ReturnType, Array.ConvertAll(parameters, parameter => parameter.ParameterType));
                ILGenerator il = call.GetILGenerator();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldstr, ((XmlRpcMethodAttribute)Attribute.GetCustomAttribute(method, typeof(XmlRpcMethodAttribute))).Method);
                il.Emit(OpCodes.Ldtoken, method.ReturnType);
                il.Emit(OpCodes.Call, typeof(Type).GetMethod("GetTypeFromHandle"));
                il.Emit(OpCodes.Ldc_I4, parameters.Length);
                il.Emit(OpCodes.Newarr, typeof(object));
                for (int i = 0; i < parameters.Length; i++)
                {
                    il.Emit(OpCodes.Dup);
                    il.Emit(OpCodes.Ldc_I4, i);
                    il.Emit(OpCodes.Ldarg, i + 1);
                    il.Emit(OpCodes.Box, parameters[i].ParameterType);
                    il.Emit(OpCodes.Stelem_Ref);
                }
                il.Emit(OpCodes.Call, invoke);
                if (method.ReturnType == typeof(void))
                {
                    il.Emit(OpCodes.Pop);
                }
                else
                {
                    il.Emit(OpCodes.Unbox_Any, method.ReturnType);
                }
                il.Emit(OpCodes.Ret);
                proxy.DefineMethodOverride(call, method);
            }
            return Activator.CreateInstance(proxy.CreateType());
        }
    }
}

// Replacement for XML-RPC.NET: reads and writes XML-RPC methodCall and methodResponse documents.
// Values: int/i4, boolean, string (also an untyped value), double, structs (public fields) and arrays.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

namespace CookComputing.XmlRpc
{
    /// <summary>
    /// Writes method calls, answers and faults as XML-RPC documents (UTF-8 without a byte order
    /// mark) and reads answers back by path from an XmlDocument, with structs mapped by name onto
    /// public instance fields only.
    /// </summary>
    internal static class XmlRpcSerializer
    {
        private struct Fault
        {
            public int faultCode;
            public string faultString;
        }

        public static void WriteRequest(Stream stream, string methodName, object[] args)
        {
            using (XmlWriter writer = CreateWriter(stream))
            {
                writer.WriteStartElement("methodCall");
                writer.WriteElementString("methodName", methodName);
                WriteParams(writer, args);
                writer.WriteEndElement();
            }
        }

        public static void WriteResponse(Stream stream, object result)
        {
            using (XmlWriter writer = CreateWriter(stream))
            {
                writer.WriteStartElement("methodResponse");
                WriteParams(writer, new object[] { result });
                writer.WriteEndElement();
            }
        }

        public static void WriteFault(Stream stream, string message)
        {
            using (XmlWriter writer = CreateWriter(stream))
            {
                writer.WriteStartElement("methodResponse");
                writer.WriteStartElement("fault");
                WriteValue(writer, new Fault { faultCode = 1, faultString = message });
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        // The answer of a methodResponse, or the fault's message thrown.
        public static object ReadResponse(XmlDocument response, Type type)
        {
            XmlElement fault = (XmlElement)response.SelectSingleNode("/methodResponse/fault/value");
            if (fault != null)
            {
                // A fault is thrown here as a plain Exception carrying only the fault string,
                // whereas XML-RPC.NET throws an XmlRpcFaultException that holds both the fault
                // code and the string.
                throw new Exception(((Fault)ReadValue(fault, typeof(Fault))).faultString);
            }
            return ReadValue((XmlElement)response.SelectSingleNode("/methodResponse/params/param/value"), type);
        }

        private static XmlWriter CreateWriter(Stream stream)
        {
            return XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) });
        }

        private static void WriteParams(XmlWriter writer, object[] args)
        {
            writer.WriteStartElement("params");
            foreach (object arg in args)
            {
                writer.WriteStartElement("param");
                WriteValue(writer, arg);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private static void WriteValue(XmlWriter writer, object value)
        {
            writer.WriteStartElement("value");
            if (value is int)
            {
                writer.WriteElementString("i4", value.ToString());
            }
            else if (value is bool)
            {
                writer.WriteElementString("boolean", (bool)value ? "1" : "0");
            }
            else if (value is double)
            {
                writer.WriteElementString("double", ((double)value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is string || value == null)
            {
                writer.WriteElementString("string", (string)value ?? "");
            }
            else if (value is Array)
            {
                writer.WriteStartElement("array");
                writer.WriteStartElement("data");
                foreach (object item in (Array)value)
                {
                    WriteValue(writer, item);
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            else
            {
                writer.WriteStartElement("struct");
                foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    writer.WriteStartElement("member");
                    writer.WriteElementString("name", field.Name);
                    WriteValue(writer, field.GetValue(value));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        // A <value> element as the given type: a struct's members fill its public fields of the same name.
        public static object ReadValue(XmlElement value, Type type)
        {
            XmlElement typed = value.SelectSingleNode("*") as XmlElement;
            if (typed == null)
            {
                return value.InnerText;
            }
            switch (typed.Name)
            {
                case "i4":
                case "int":
                    return int.Parse(typed.InnerText, CultureInfo.InvariantCulture);
                case "boolean":
                    return typed.InnerText.Trim() == "1";
                case "double":
                    return double.Parse(typed.InnerText, CultureInfo.InvariantCulture);
                case "string":
                    return typed.InnerText;
                case "array":
                    Type itemType = type.IsArray ? type.GetElementType() : typeof(object);
                    XmlNodeList items = typed.SelectNodes("data/value");
                    Array array = Array.CreateInstance(itemType, items.Count);
                    for (int i = 0; i < items.Count; i++)
                    {
                        array.SetValue(ReadValue((XmlElement)items[i], itemType), i);
                    }
                    return array;
                case "struct":
                    object result = Activator.CreateInstance(type);
                    foreach (XmlElement member in typed.SelectNodes("member"))
                    {
                        FieldInfo field = type.GetField(member["name"].InnerText);
                        if (field != null)
                        {
                            field.SetValue(result, ReadValue(member["value"], field.FieldType));
                        }
                    }
                    return result;
                default:
                    // dateTime.iso8601 and base64 values end up here and throw in this stub,
                    // though XML-RPC.NET reads both.
                    throw new NotSupportedException("XML-RPC type not supported: " + typed.Name);
            }
        }
    }
}

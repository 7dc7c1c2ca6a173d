using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Mompt
{
    public class Util
    {
        /// <summary>
        /// The folder the plugin runs in (the current directory), ending with a separator
        /// </summary>
        public static string LocalPath
        {
            get { return Environment.CurrentDirectory + Separator; }
        }

        public static char Separator
        {
            get { return Path.DirectorySeparatorChar; }
        }

        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Whether the folder holds a file of that name, without its extension
        /// </summary>
        public static bool ExistsFile(string folder, string name)
        {
            if (!Directory.Exists(folder))
                return false;
            foreach (string file in Directory.GetFiles(folder))
            {
                if (Path.GetFileNameWithoutExtension(file) == name)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// This machine's IPv4 address, found from its host name. Mono answers its own host name, spelt
        /// exactly, with its network interfaces' addresses without asking the resolver; in upper case it is
        /// the same name to the resolver, which Mono then asks.
        /// </summary>
        public static IPAddress LocalIP()
        {
            return Array.Find(Dns.GetHostAddresses(Dns.GetHostName().ToUpperInvariant()),
                              address => address.AddressFamily == AddressFamily.InterNetwork);
        }

        public static void DeleteFile(string path)
        {
            File.Delete(path);
        }

        public static string[] Files(string folder)
        {
            return Directory.GetFiles(folder);
        }

        public static long GetFileLength(string path)
        {
            return new FileInfo(path).Length;
        }
    }
}

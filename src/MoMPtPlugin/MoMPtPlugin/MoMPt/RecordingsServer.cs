using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Mompt
{
    /// <summary>
    /// A small HTTP server that serves the transcoded recordings
    /// </summary>
    class RecordingsServer
    {
        private TcpListener myListener;
        private Config config = Config.GetInstance();

        public RecordingsServer()
        {
            try
            {
                int serverPort = ServerPort();
                myListener = new TcpListener(Util.LocalIP(), serverPort);
                myListener.Start();
                Thread listenThread = new Thread(new ThreadStart(StartListen));
                listenThread.Start();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }//()

        public static int ServerPort()
        {
            return Config.GetInstance().Port + 2;
        }

        public string GetMimeType(string sRequestedFile)
        {
            StreamReader reader;
            String sLine = "";
            String sMimeType = "";
            String sFileExt = "";
            String sMimeExt = "";

            sRequestedFile = sRequestedFile.ToLower();
            int iStartPos = sRequestedFile.LastIndexOf(".");
            sFileExt = sRequestedFile.Substring(iStartPos);

            try
            {
                reader = new StreamReader(config.ServerRecordings + "Data" + Util.Separator + "Mime.Dat");
                while ((sLine = reader.ReadLine()) != null)
                {
                    sLine = sLine.Trim();
                    if (sLine.Length > 0)
                    {
                        sLine = sLine.ToLower();
                        String[] parts = sLine.Split(';');
                        sMimeExt = parts[0];
                        sMimeType = parts[1];
                        if (sMimeExt == sFileExt)
                            return sMimeType;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            return "";
        }//GetMimeType

        public string GetLocalPath(string sMyWebServerRoot, string sDirName)
        {
            StreamReader reader;
            String sLine = "";
            String sVirtualDir = "";
            String sRealDir = "";

            sDirName = sDirName.Trim();
            sDirName = sDirName.ToLower();
            sMyWebServerRoot = sMyWebServerRoot.ToLower();

            try
            {
                reader = new StreamReader(config.ServerRecordings + "Data\\Vdirs.Dat");
                while ((sLine = reader.ReadLine()) != null)
                {
                    sLine = sLine.Trim();
                    if (sLine.Length > 0)
                    {
                        sLine = sLine.ToLower();
                        String[] parts = sLine.Split(';');
                        sVirtualDir = parts[0];
                        sRealDir = parts[1];
                        if (sVirtualDir == sDirName)
                            return sRealDir;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            return "";
        }//GetLocalPath

        public void SendHeader(string sHttpVersion, string sMIMEHeader, long iTotBytes, string sStatusCode, ref Socket mySocket)
        {
            String sBuffer = "";

            if (sMIMEHeader.Length == 0)
            {
                sMIMEHeader = "text/html";
            }

            sBuffer = sBuffer + sHttpVersion + sStatusCode + "\r\n";
            sBuffer += "Server: cx1193719-b\r\n";
            sBuffer = sBuffer + "Content-Type: " + sMIMEHeader + "\r\n";
            sBuffer += "Accept-Ranges: bytes\r\n";
            sBuffer += "Connection: close\r\n"; // each answer ends its connection
            sBuffer = sBuffer + "Content-Length: " + iTotBytes + "\r\n\r\n";

            Byte[] bSendData = Encoding.ASCII.GetBytes(sBuffer);
            SendToBrowser(bSendData, ref mySocket);
        }//SendHeader

        public void SendToBrowser(String sData, ref Socket mySocket)
        {
            SendToBrowser(Encoding.ASCII.GetBytes(sData), ref mySocket);
        }

        public void SendToBrowser(Byte[] bSendData, ref Socket mySocket)
        {
            int numBytes = 0;
            try
            {
                if (mySocket.Connected)
                {
                    numBytes = mySocket.Send(bSendData, bSendData.Length, SocketFlags.None);
                }
            }
            catch (Exception ex)
            {
                Log.Print("No. of bytes: " + numBytes);
                Log.Exception(ex);
            }
        }//SendToBrowser

        public void StartListen()
        {
            int iStartPos = 0;
            String sRequest;
            String sDirName;
            String sRequestedFile;
            String sErrorMessage;
            String sLocalDir;
            String sMyWebServerRoot = config.ServerRecordings;
            String sPhysicalFilePath = "";

            while (true)
            {
                Socket mySocket = myListener.AcceptSocket();

                try
                {
                    if (mySocket.Connected)
                    {
                        Byte[] bReceive = new Byte[1024];
                        mySocket.Receive(bReceive, bReceive.Length, SocketFlags.None);
                        String sBuffer = Encoding.ASCII.GetString(bReceive);

                        // only the GET method is supported
                        if (sBuffer.Substring(0, 3) != "GET")
                        {
                            mySocket.Close();
                            continue;
                        }

                        iStartPos = sBuffer.IndexOf("HTTP", 1);
                        String sHttpVersion = sBuffer.Substring(iStartPos, 8);
                        sRequest = sBuffer.Substring(0, iStartPos - 1);
                        sRequest = sRequest.Replace("\\", "/");

                        if (sRequest.IndexOf(".") < 1 && !sRequest.EndsWith("/"))
                        {
                            sRequest = sRequest + "/";
                        }

                        iStartPos = sRequest.LastIndexOf("/") + 1;
                        sRequestedFile = sRequest.Substring(iStartPos);
                        sDirName = sRequest.Substring(sRequest.IndexOf("/"), sRequest.LastIndexOf("/") - 3);

                        if (sDirName == "/")
                            sLocalDir = sMyWebServerRoot;
                        else
                            sLocalDir = GetLocalPath(sMyWebServerRoot, sDirName);

                        if (sLocalDir.Length == 0)
                        {
                            sErrorMessage = "<H2>Error!! Requested Directory does not exists</H2><Br>";
                            SendError(sErrorMessage, sHttpVersion, ref mySocket);
                            mySocket.Close();
                        }
                        else if (sRequestedFile.Length == 0)
                        {
                            sErrorMessage = "<H2>Error!! No Default File Name Specified</H2>";
                            SendError(sErrorMessage, sHttpVersion, ref mySocket);
                            mySocket.Close();
                        }
                        else
                        {
                            String sMimeType = GetMimeType(sRequestedFile);
                            sPhysicalFilePath = sLocalDir + sRequestedFile;

                            if (!File.Exists(sPhysicalFilePath))
                            {
                                sErrorMessage = "<H2>404 Error! File Does Not Exists...</H2>";
                                SendError(sErrorMessage, sHttpVersion, ref mySocket);
                            }
                            else
                            {
                                FileStream fs = new FileStream(sPhysicalFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                                BinaryReader reader = new BinaryReader(fs);
                                byte[] bytes = new byte[65536];
                                SendHeader(sHttpVersion, sMimeType, fs.Length, " 200 OK", ref mySocket);
                                int read;
                                while ((read = reader.Read(bytes, 0, bytes.Length)) != 0)
                                {
                                    Array.Resize(ref bytes, read); // the last piece may be shorter
                                    SendToBrowser(bytes, ref mySocket);
                                }
                                reader.Close();
                                fs.Close();
                            }
                            mySocket.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                    mySocket.Close();
                }
            }//while
        }//StartListen

        private void SendError(String message, String httpVersion, ref Socket mySocket)
        {
            SendHeader(httpVersion, "", message.Length, " 404 Not Found", ref mySocket);
            SendToBrowser(message, ref mySocket);
        }
    }
}

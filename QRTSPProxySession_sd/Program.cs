/*
 * Runs one proxy session as a console process, driven by base64-encoded XML commands. The optional
 * start-up argument and every later standard-input line decode to a CQRTSPProxyCommand: OpenSource
 * configures and opens the source, Request hands a socket to the shared manager, and Remove drops
 * a target. Manager messages go back out on standard output as base64-encoded XML. Reading stops
 * on an empty line, end of input, "X" or "EXIT", and the manager is stopped after that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Xml;
using System.Net.Sockets;
using System.Net;
using System.IO;
using System.Xml.Serialization;
using QRTSPProxyComponent.Command;
using QRTSPProxyComponent;
using System.Runtime.CompilerServices;
using QNetwork.Protocol.RTSP;
using System.Globalization;

namespace QRTSPProxySession_sd
{
    class Program
    {
        /// <summary>
        /// Shared by the input loop and the output handler; it is created before any command is
        /// read.
        /// </summary>
        static CQRTSPManager_Proxy m_ProxyManager;
        static XmlSerializer m_Xml_OutMessgae;

        static void Main(string[] args)
        {
            // Web requests made in this process use no default proxy.
            WebRequest.DefaultWebProxy = null;
            // Logs exceptions that escape every handler.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            m_ProxyManager = new CQRTSPManager_Proxy();
            XmlSerializer xml = new XmlSerializer(typeof(CQRTSPProxyCommand));

            m_Xml_OutMessgae = new XmlSerializer(typeof(CQRTSPManager_Proxy_Messgae));

            
            try
            {
                var commandString = "";
                if (args.Length > 0)
                {
                    Trace.WriteLine(args[0]);
                    // The command is the third space-separated token; with fewer tokens the
                    // indexing throws, and the catch below logs it.
                    var tokens = args[0].Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    commandString = Encoding.UTF8.GetString(Convert.FromBase64String(tokens[2]));

                    Trace.WriteLine(commandString);
                }

                // With no argument the string stays empty, so Deserialize throws and is only
                // logged; the process still goes on to read standard input.
                var command = (CQRTSPProxyCommand)xml.Deserialize(new MemoryStream(Encoding.UTF8.GetBytes(commandString)));
                Trace.WriteLine(command);
                if (command.CommandType == CQRTSPProxyCommand.CommmandTypes.OpenSource && command.Param != null)
                {
                    // Output messages are wired only on this start-up path, before the source is
                    // opened.
                    m_ProxyManager.OnOutMessage += mm_OnOutMessage;
                    m_ProxyManager.Param = command.Param;
                    m_ProxyManager.OpenSource();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }


            while (true)
            {
                // ReadLine returns null at end of input, which IsNullOrEmpty treats as a stop.
                var line = Console.ReadLine();
                if (string.IsNullOrEmpty(line))
                {
                    break;
                }

                var code = line.ToUpperInvariant();
                if (code == "X" || code == "EXIT")
                {
                    break;
                }

                Socket socket = null;
                try
                {
                    var commandString = Encoding.UTF8.GetString(Convert.FromBase64String(line));
                    Trace.WriteLine(commandString);

                    using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(commandString)))
                    {
                        var command = (CQRTSPProxyCommand)xml.Deserialize(ms);
                        if (command.CommandType == CQRTSPProxyCommand.CommmandTypes.Request)
                        {
                            // Rebuilds a socket from the SocketInformation in the command, the
                            // form .NET produces when a socket is duplicated for another process.
                            socket = new Socket(command.ChildData.SocketInfo);
                            // A session is created and added as a target only when CheckHttpTarget
                            // returns false for the connection and its first received bytes.
                            if (!m_ProxyManager.CheckHttpTarget(socket, command.ChildData.Data, command.ChildData.Data.Length))
                            {
                                var client = new CQRTSPSession_Proxy(socket);
                                m_ProxyManager.AddTarget(client, command.ChildData.Data, command.ChildData.Data.Length);

                            }
                        }
                        else if (command.CommandType == CQRTSPProxyCommand.CommmandTypes.OpenSource)
                        {
                            m_ProxyManager.Param = command.Param;
                            m_ProxyManager.OpenSource();
                        }
                        else if (command.CommandType == CQRTSPProxyCommand.CommmandTypes.Remove)
                        {
                            m_ProxyManager.RemoveTarget(command.RemoveClientData);
                        }
                    }


                }

                catch (Exception exc)
                {
                    Trace.WriteLine(exc.Message);
                    Trace.WriteLine(exc.StackTrace);
                    // The socket is closed only when handling this line threw, so a failed line
                    // does not leave the rebuilt connection open.
                    if (socket != null)
                    {
                        socket.Close();
                    }
                }

            }

            // Runs once the loop has ended, whichever way it stopped.
            m_ProxyManager.Stop();
        }
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
        }
        private static void acceptargs_Completed(object sender, SocketAsyncEventArgs e)
        {
        }
        private static void client_OnOutMessgae(CQRTSPClinetMessgae msg)
        {
            Console.WriteLine(msg);
        }
        static bool m_FirstFrame = true;
        /// <summary>
        /// Logs one timestamp on the first frame only, then empties the frame buffers so they do
        /// not grow; audio size is logged only when audio is present.
        /// </summary>
        private static void client_OnGetRTPFrame(CQRTSPClient sender, MemoryStream video, bool key, MemoryStream audio)
        {
            if (m_FirstFrame)
            {
                m_FirstFrame = false;
                Trace.WriteLine(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff", DateTimeFormatInfo.InvariantInfo));
            }
            if (video != null)
            {
                video.SetLength(0);
            }

            if (audio != null && audio.Length > 0)
            {
                var msg = string.Format("audio size:{0}", audio.Length);
                Trace.WriteLine(msg);
                audio.SetLength(0);
            }

        }

        /// <summary>
        /// Serializes the manager message to XML and writes it as one base64 line, the same
        /// encoding the input loop reads.
        /// </summary>
        private static void mm_OnOutMessage(CQRTSPManager_Proxy_Messgae data)
        {
            using (var ms = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(ms))
                {
                    m_Xml_OutMessgae.Serialize(writer, data);
                    Trace.WriteLine(data.SourceMessage);
                    Console.WriteLine(Convert.ToBase64String(ms.ToArray()));
                }
            }
        }
    }
}

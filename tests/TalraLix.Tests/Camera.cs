/*
 * Serves a minimal HTTP/1.0 camera on a loopback port picked by the system. One accept thread
 * hands each connection to its own background thread, which reads the request line, skips the
 * headers, logs the unescaped path and writes one reply. Video.cgi gets a multipart stream of one
 * fixed 32x24 JPEG, Login.cgi reports the current Unlock value, and every other path gets "OK".
 * Tests query the shared Log through Saw and Count.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// Loopback camera stand-in on 127.0.0.1: Video.cgi streams 32x24 MJPEG frames for 30 s (none
/// while Dead), Login.cgi answers Supervisor-Covert-Unlock=Unlock (OFF), other CGIs "OK"; every
/// request path is logged unescaped. The FixedMonitor and AdvSeqControlBar tests link this file.
/// </summary>
public sealed class Camera : IDisposable
{
    private readonly TcpListener m_Listener = new TcpListener(IPAddress.Loopback, 0);
    public readonly ConcurrentQueue<string> Log = new ConcurrentQueue<string>();
    public readonly int Port;
    public volatile bool Dead;
    public string Unlock = "OFF";
    private volatile bool m_Closed;
    /// <summary>
    /// Built once for all instances from a blank 32x24 bitmap; the same bytes go out as every
    /// frame.
    /// </summary>
    private static readonly byte[] Jpeg = MakeJpeg();

    public Camera(bool bDead = false)
    {
        Dead = bDead;
        m_Listener.Start();
        Port = ((IPEndPoint)m_Listener.LocalEndpoint).Port;
        new Thread(Accept) { IsBackground = true }.Start();
    }

    public bool Saw(string strPart) { return Count(strPart) > 0; }

    /// <summary>
    /// Counts logged paths containing strPart as a substring, so "Video.cgi" matches every stream
    /// request whatever its query.
    /// </summary>
    public int Count(string strPart) { return Log.Count(p => p.Contains(strPart)); }

    private static byte[] MakeJpeg()
    {
        using (Bitmap bmp = new Bitmap(32, 24))
        using (MemoryStream ms = new MemoryStream())
        {
            bmp.Save(ms, ImageFormat.Jpeg);
            return ms.ToArray();
        }
    }

    private void Accept()
    {
        try
        {
            while (!m_Closed)
            {
                // Dispose stops the listener, which makes this call throw; the empty catch below
                // then ends the thread.
                TcpClient client = m_Listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }
        catch (Exception) { }
    }

    private void Serve(TcpClient client)
    {
        using (client)
        {
            try
            {
                NetworkStream s = client.GetStream();
                StreamReader reader = new StreamReader(s, Encoding.ASCII);
                // The path is the second space-separated token of the request line, unescaped so
                // that tests can match decoded query text.
                string strPath = Uri.UnescapeDataString(reader.ReadLine().Split(' ')[1]);
                while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                Log.Enqueue(strPath);
                if (strPath.Contains("Video.cgi"))
                {
                    Write(s, "HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=frame\r\n\r\n");
                    // 300 rounds of 100 ms keep a stream open for about 30 s. While Dead, the
                    // connection stays open but no frame is written; Dead is re-read each round,
                    // so flipping it takes effect mid-stream.
                    for (int i = 0; i < 300 && !m_Closed; i++)
                    {
                        if (!Dead)
                        {
                            Write(s, "--frame\r\nContent-Type: image/jpeg\r\nContent-Length: " + Jpeg.Length + "\r\n\r\n");
                            s.Write(Jpeg, 0, Jpeg.Length);
                            Write(s, "\r\n");
                        }
                        Thread.Sleep(100);
                    }
                }
                else
                {
                    string strBody = strPath.Contains("Login.cgi") ? "Supervisor-Covert-Unlock=" + Unlock + "\n" : "OK\n";
                    // Content-Length uses the string length, which equals the byte count because
                    // the body is ASCII.
                    Write(s, "HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + strBody.Length + "\r\n\r\n" + strBody);
                }
            }
            catch (Exception) { }
        }
    }

    private static void Write(Stream s, string str)
    {
        byte[] data = Encoding.ASCII.GetBytes(str);
        s.Write(data, 0, data.Length);
    }

    public void Dispose()
    {
        m_Closed = true;
        m_Listener.Stop();
    }
}

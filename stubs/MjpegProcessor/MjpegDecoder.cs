// Stand-in for the MjpegProcessor library, written from its callers: reads an MJPEG stream over
// HTTP (multipart/x-mixed-replace) and decodes each part into a Bitmap.
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace MjpegProcessor
{
    public class FrameReadyEventArgs : EventArgs
    {
        public Bitmap Bitmap { get; set; }
    }

    public class ErrorEventArgs : EventArgs
    {
        public string Message { get; set; }
        /// <summary>
        /// HTTP status code of the reply, or -1 when there was none.
        /// </summary>
        public int ErrorCode { get; set; }
    }

    /// <summary>
    /// Reads an MJPEG stream on a worker thread. FrameReady and Error are posted to the
    /// SynchronizationContext of the thread that made the decoder (the UI thread), so handlers
    /// may touch controls.
    /// </summary>
    public class MjpegDecoder
    {
        public event EventHandler<FrameReadyEventArgs> FrameReady;
        public event EventHandler<ErrorEventArgs> Error;

        private SynchronizationContext m_Context;
        private object m_Lock = new object();
        /// <summary>
        /// The stream being read; StopStream marks it stopped and aborts its request.
        /// </summary>
        private StreamState m_Current;

        private class StreamState
        {
            public volatile bool bStopped;
            public HttpWebRequest Request;
        }

        public MjpegDecoder()
        {
            m_Context = SynchronizationContext.Current;
        }

        /// <summary>
        /// Starts reading uri with Basic credentials; a stream already running is stopped first.
        /// </summary>
        public void ParseStream(Uri uri, string user, string password)
        {
            StopStream();
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            if (!string.IsNullOrEmpty(user) || !string.IsNullOrEmpty(password))
            {
                string strAuth = Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", user, password)));
                request.Headers.Add("Authorization", "Basic " + strAuth);
            }
            request.Timeout = 10000;
            request.ReadWriteTimeout = 10000;

            StreamState state = new StreamState { Request = request };
            lock (m_Lock)
                m_Current = state;
            Thread t = new Thread(() => ReadStream(state));
            t.IsBackground = true;
            t.Name = "MjpegDecoder " + uri.Authority;
            t.Start();
        }

        public void StopStream()
        {
            StreamState state;
            lock (m_Lock)
            {
                state = m_Current;
                m_Current = null;
            }
            if (state != null)
            {
                state.bStopped = true;
                try { state.Request.Abort(); }
                catch (Exception) { }
            }
        }

        private void ReadStream(StreamState state)
        {
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)state.Request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    byte[] boundary = Encoding.ASCII.GetBytes("--" + GetBoundary(response.ContentType));
                    ReadParts(state, stream, boundary);
                }
                if (!state.bStopped)
                    PostError(state, "The stream ended.", -1);
            }
            catch (WebException we)
            {
                HttpWebResponse response = we.Response as HttpWebResponse;
                PostError(state, we.Message, response != null ? (int)response.StatusCode : -1);
            }
            catch (Exception ex)
            {
                PostError(state, ex.Message, -1);
            }
        }

        private static string GetBoundary(string strContentType)
        {
            foreach (string strPart in (strContentType ?? "").Split(';'))
            {
                string strItem = strPart.Trim();
                if (strItem.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase))
                {
                    string strBoundary = strItem.Substring(9).Trim('"');
                    return strBoundary.StartsWith("--") ? strBoundary.Substring(2) : strBoundary;
                }
            }
            throw new InvalidDataException("Not a multipart stream: " + strContentType);
        }

        /// <summary>
        /// Splits the body at the boundary lines; each part's headers end at an empty line and
        /// its data (a JPEG image) runs up to the line break before the next boundary.
        /// </summary>
        private void ReadParts(StreamState state, Stream stream, byte[] boundary)
        {
            byte[] buffer = new byte[1024 * 1024];
            int iLength = 0;
            byte[] headerEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
            while (!state.bStopped)
            {
                int iStart = IndexOf(buffer, iLength, boundary, 0);
                int iHeaderEnd = iStart < 0 ? -1 : IndexOf(buffer, iLength, headerEnd, iStart);
                int iNext = iHeaderEnd < 0 ? -1 : IndexOf(buffer, iLength, boundary, iHeaderEnd + 4);
                if (iNext >= 0)
                {
                    int iDataStart = iHeaderEnd + 4;
                    int iDataEnd = iNext;
                    if (iDataEnd - 2 >= iDataStart && buffer[iDataEnd - 2] == '\r' && buffer[iDataEnd - 1] == '\n')
                        iDataEnd -= 2;
                    PostFrame(state, Decode(buffer, iDataStart, iDataEnd - iDataStart));
                    Buffer.BlockCopy(buffer, iNext, buffer, 0, iLength - iNext);
                    iLength -= iNext;
                    continue;
                }
                if (iLength == buffer.Length)
                {
                    if (iStart <= 0)
                        throw new InvalidDataException("MJPEG part larger than " + buffer.Length + " bytes.");
                    Buffer.BlockCopy(buffer, iStart, buffer, 0, iLength - iStart);
                    iLength -= iStart;
                }
                int iRead = stream.Read(buffer, iLength, buffer.Length - iLength);
                if (iRead <= 0)
                    return;
                iLength += iRead;
            }
        }

        private static Bitmap Decode(byte[] buffer, int iOffset, int iCount)
        {
            using (MemoryStream ms = new MemoryStream(buffer, iOffset, iCount))
            using (Image img = Image.FromStream(ms))
                return new Bitmap(img);
        }

        private static int IndexOf(byte[] buffer, int iLength, byte[] pattern, int iFrom)
        {
            for (int i = Math.Max(iFrom, 0); i <= iLength - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && buffer[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                    return i;
            }
            return -1;
        }

        private void PostFrame(StreamState state, Bitmap bmp)
        {
            Post(state, () =>
            {
                EventHandler<FrameReadyEventArgs> handler = FrameReady;
                if (handler != null)
                    handler(this, new FrameReadyEventArgs { Bitmap = bmp });
            });
        }

        private void PostError(StreamState state, string strMessage, int iCode)
        {
            Post(state, () =>
            {
                EventHandler<ErrorEventArgs> handler = Error;
                if (handler != null)
                    handler(this, new ErrorEventArgs { Message = strMessage, ErrorCode = iCode });
            });
        }

        /// <summary>
        /// Nothing is raised for a stream that was stopped, not even when it was stopped after
        /// the post.
        /// </summary>
        private void Post(StreamState state, Action action)
        {
            if (state.bStopped)
                return;
            SendOrPostCallback callback = o => { if (!state.bStopped) action(); };
            if (m_Context != null)
                m_Context.Post(callback, null);
            else
                callback(null);
        }
    }
}

// Stand-in for the Jacksonsoft WaitWindow library, written from its callers: shows a modal
// wait box on the calling thread while the worker runs on another thread, closes it when the
// worker returns, rethrows the worker's exception and returns its Result.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace Jacksonsoft
{
    public class WaitWindowEventArgs : EventArgs
    {
        public WaitWindowEventArgs(WaitWindow window, List<object> args)
        {
            Window = window;
            Arguments = args;
        }

        /// <summary>
        /// The wait window; its Message may be changed while the worker runs.
        /// </summary>
        public WaitWindow Window { get; private set; }
        public List<object> Arguments { get; private set; }
        /// <summary>
        /// Returned by WaitWindow.Show.
        /// </summary>
        public object Result { get; set; }
    }

    public class WaitWindow
    {
        private const string DefaultMessage = "Please wait...";

        private string m_Message = DefaultMessage;
        private Label m_Label;

        private WaitWindow()
        {
        }

        public string Message
        {
            get { return m_Message; }
            set
            {
                m_Message = value;
                Label label = m_Label;
                if (label != null && label.IsHandleCreated)
                    label.BeginInvoke(new MethodInvoker(() => label.Text = value));
            }
        }

        public static object Show(EventHandler<WaitWindowEventArgs> workerMethod)
        {
            return Show(workerMethod, DefaultMessage);
        }

        public static object Show(EventHandler<WaitWindowEventArgs> workerMethod, string message)
        {
            return Show(workerMethod, message, new object[0]);
        }

        public static object Show(EventHandler<WaitWindowEventArgs> workerMethod, string message, params object[] args)
        {
            WaitWindow window = new WaitWindow();
            window.m_Message = message ?? DefaultMessage;
            WaitWindowEventArgs e = new WaitWindowEventArgs(window, new List<object>(args ?? new object[0]));
            Exception error = null;

            using (Form form = window.CreateForm())
            {
                form.Shown += delegate
                {
                    Thread worker = new Thread(() =>
                    {
                        try
                        {
                            workerMethod(window, e);
                        }
                        catch (Exception ex)
                        {
                            error = ex;
                        }
                        finally
                        {
                            form.BeginInvoke(new MethodInvoker(form.Close));
                        }
                    });
                    worker.IsBackground = true;
                    worker.Start();
                };
                form.ShowDialog();
                window.m_Label = null;
            }

            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
            return e.Result;
        }

        private Form CreateForm()
        {
            m_Label = new Label();
            m_Label.Dock = DockStyle.Fill;
            m_Label.TextAlign = ContentAlignment.MiddleCenter;
            m_Label.Text = m_Message;

            Form form = new Form();
            form.FormBorderStyle = FormBorderStyle.FixedSingle;
            form.ControlBox = false;
            form.ShowInTaskbar = false;
            form.TopMost = true;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.Size = new Size(320, 90);
            form.Controls.Add(m_Label);
            return form;
        }
    }
}

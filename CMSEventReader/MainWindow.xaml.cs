using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

using WelviMex.Define;

namespace CMSEventReader
{
    /// <summary>
    /// Lists the events a CMS host returns for the given MAC addresses and time range.
    /// With arguments the fields are fixed and the read starts on Loaded; without, they are
    /// filled in by hand and Read starts it.
    /// </summary>
    public partial class MainWindow : Window
    {
        private Boolean m_IsReadOnLoaded = false;

        private BackgroundWorker m_ThreadRead = null;

        #region Initial
        public MainWindow()
        {
            InitializeComponent();

            txtHost.Text = "";
            txtPort.Text = "80";
            txtUser.Text = "admin";
            txtPassword.Text = "admin";
            txtMac.Text = "";
            txtStart.Text = "0001/01/01 00:00:00";
            txtEnd.Text = "0001/01/01 00:00:00";

            m_ThreadRead = new BackgroundWorker();
            m_ThreadRead.DoWork += new DoWorkEventHandler(m_ThreadRead_DoWork);
            m_ThreadRead.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_ThreadRead_RunWorkerCompleted);
        }

        public MainWindow(string host, string port, string user, string password, string macAddresses, string startTime, string endTime)
            : this()
        {
            txtHost.Text = host;
            txtPort.Text = port;
            txtUser.Text = user;
            txtPassword.Text = password;
            txtMac.Text = macAddresses;
            txtStart.Text = startTime;
            txtEnd.Text = endTime;

            txtHost.IsReadOnly = txtPort.IsReadOnly = txtUser.IsReadOnly = txtPassword.IsReadOnly = true;
            txtMac.IsReadOnly = txtStart.IsReadOnly = txtEnd.IsReadOnly = true;
            btnRead.Visibility = Visibility.Collapsed;
            m_IsReadOnLoaded = true;
        }
        #endregion Initial

        #region Read
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_IsReadOnLoaded)
                ReadEvents();
        }

        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            ReadEvents();
        }

        /// <summary>
        /// Builds the request from the fields and reads on m_ThreadRead. Times that do not parse
        /// are shown in the status text and nothing is sent.
        /// </summary>
        private void ReadEvents()
        {
            if (m_ThreadRead.IsBusy)
                return;

            CQRequest request = new CQRequest();
            try
            {
                request.BeginTime = Convert.ToDateTime(txtStart.Text);
                request.EndTime = Convert.ToDateTime(txtEnd.Text);
            }
            catch (Exception ex)
            {
                lblStatus.Text = ex.Message;
                return;
            }
            request.IP = txtHost.Text;
            request.Port = txtPort.Text;
            request.Account = txtUser.Text;
            request.Password = txtPassword.Text;
            request.MAC = txtMac.Text;

            lvEvents.ItemsSource = null;
            lblStatus.Text = "Reading...";
            btnRead.IsEnabled = false;
            m_ThreadRead.RunWorkerAsync(request);
        }

        void m_ThreadRead_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                e.Result = EventReader.Read((CQRequest)e.Argument);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
                e.Result = ex;
            }
        }

        /// <summary>
        /// Lists the events, or shows why they could not be read.
        /// </summary>
        void m_ThreadRead_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            btnRead.IsEnabled = true;
            if (e.Result is List<CQEventData>)
            {
                List<CQEventData> events = (List<CQEventData>)e.Result;
                lvEvents.ItemsSource = events;
                lblStatus.Text = events.Count + " events";
            }
            else if (e.Result is Exception)
            {
                lblStatus.Text = ((Exception)e.Result).Message;
            }
        }
        #endregion Read
    }
}

/*
 * Renders one device as a card: a header coloured by the device status, and a grid of channel
 * cells that each show the channel number, its status text and a background from the channel's
 * colour string. UpdateBlock builds the grid on its first call, while the grid has no children. On
 * later calls it only rewrites the texts and colours of the cells it built, using the four
 * parallel lists filled at creation. Hovering the header swaps its colour and then restores the
 * saved status colour, and clicking the header or the record button raises the events with the
 * device id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace HealthCheck
{
    public partial class Block : UserControl
    {

        public bool IsCMS;
        int Id; //DB Device_ID
        public int Chs;
        private string Stat;
        /// <summary>
        /// Header colour chosen by the last UpdateBlock, kept so MouseLeave can undo the hover
        /// colour.
        /// </summary>
        private Brush StatBackground;

        BrushConverter BrushConvert;
        /// <summary>
        /// The four lists are index-aligned: entry i of each belongs to the same channel cell, in
        /// the order the cells were created, row by row.
        /// </summary>
        public List<Border> ListBorder;
        List<StackPanel> ListPanel;
        public List<TextBlock> ListChNum;
        public List<TextBlock> ListChStat;

        /// <summary>
        /// Handlers receive the device id; for OnRecData it arrives as the sender, with the device
        /// name as the data.
        /// </summary>
        public delegate void BlockEventHandler(object sender, object data);
        public event BlockEventHandler OnClick;
        public event BlockEventHandler OnRecData;

        #region Block Constructor

        public Block(MainBlockData data)
        {
            InitializeComponent();
            // The converter must exist before UpdateBlock runs, because every colour there is
            // converted through this field.
            BrushConvert = new BrushConverter();
            UpdateBlock(data);
        }
        #endregion

        #region UpdateBlock
        public void UpdateBlock(MainBlockData data)
        {

            IsCMS = data.IsCMS;
            Id = data.Id;
            Stat = data.Stat;


            txtName.Text    = data.Name;
            txtIp.Text      = data.Ip;
            txtHdd.Text     = chkHddSizeInfo(data.Hdd);
            txtHddStat.Text = data.HddStat;
            txtPwrStat.Text = data.PwrStat;
            txtFanStat.Text = data.FanStat;



           // A status outside these four cases leaves the header background as it was, and that
           // colour is still saved below.
           switch (data.Stat)
            {

                case "Normal":
                    panelTop.Background = (Brush)BrushConvert.ConvertFrom("#FF333333");
                    break;

                case "Backup":
                    panelTop.Background = (Brush)BrushConvert.ConvertFrom("#FF1934BE");
                    break;

                case "Error":
                    panelTop.Background = (Brush)BrushConvert.ConvertFrom("#FFDD0000");
                    break;

                case "Offline":
                    panelTop.Background = (Brush)BrushConvert.ConvertFrom("#FF000000");
                    break;
            }
            StatBackground = panelTop.Background;



            int chNum = data.ListChannel.Count;
            Chs = chNum;

            // An empty grid means this is the first call, so rows, columns and cells are created;
            // afterwards the layout stays fixed even if the channel count changes.
            if (gridChannels.Children.Count == 0)
            {
                gridChannels.RowDefinitions.Add(new RowDefinition());
                // One row is always present, and a further row is added each time the count passes
                // another multiple of eight, up to eight rows. From the third row on, each extra
                // row adds 45 to the card and to the channel area. For example, 20 channels pass 8
                // and 16, giving three rows, a card of 185 and a channel area of 135. With 9 to 16
                // channels, two rows are made and neither height is set here.
                if (chNum > 8)
                {
                    gridChannels.RowDefinitions.Add(new RowDefinition());
                    if (chNum > 16)
                    {
                        gridChannels.RowDefinitions.Add(new RowDefinition());
                        gridBlock.Height    = 185;
                        rowChannels.Height  = new GridLength(135);
                    }
                    if (chNum > 24)
                    {
                        gridChannels.RowDefinitions.Add(new RowDefinition());
                        gridBlock.Height    = 230;
                        rowChannels.Height  = new GridLength(180);
                    }
                    if (chNum > 32)
                    {
                        gridChannels.RowDefinitions.Add(new RowDefinition());
                        gridBlock.Height    = 275;
                        rowChannels.Height  = new GridLength(225);
                    }
                    if (chNum > 40)
                    {
                        gridChannels.RowDefinitions.Add(new RowDefinition());
                        gridBlock.Height    = 320;
                        rowChannels.Height  = new GridLength(270);
                    }

                    if (chNum > 48)
                    {
                        gridChannels.RowDefinitions.Add(new RowDefinition());
                        gridBlock.Height    = 365;
                        rowChannels.Height  = new GridLength(315);
                    }
                    if (chNum > 56)
                    {
                        gridChannels.RowDefinitions.Add(new RowDefinition());
                        gridBlock.Height    = 410;
                        rowChannels.Height  = new GridLength(360);
                    }
                }
                else
                {
                    // Up to eight channels fit in one row, so the card uses its smallest height.
                    gridBlock.Height    = 95;
                    rowChannels.Height  = new GridLength(45);
                }

                for (int i = 0; i < 4; i++)
                {
                    gridChannels.ColumnDefinitions.Add(new ColumnDefinition());
                }

                // More than four channels use eight columns; four or fewer keep four columns and a
                // fixed width of 220.
                if (chNum > 4)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        gridChannels.ColumnDefinitions.Add(new ColumnDefinition());
                    }
                }
                else
                {
                    gridBlock.Width     = 220;
                    gridBlock.MinWidth  = 220;
                }


                ListBorder 		    = new List<Border>();
                ListPanel 	        = new List<StackPanel>();
                ListChNum           = new List<TextBlock>();
                ListChStat          = new List<TextBlock>();
                

                // cnt walks the channels in row-major order, so with eight columns channel index
                // 10 lands in row 1, column 2; cells past the channel count stay empty.
                int cnt             = 0;
                for (var i = 0; i < gridChannels.RowDefinitions.Count; i++)
                {
                    for (var j = 0; j < gridChannels.ColumnDefinitions.Count; j++)
                    {
                        if (cnt < chNum)
                        {
                            TextBlock txtChNum = new TextBlock();
                            txtChNum.Foreground = (Brush)BrushConvert.ConvertFrom("#FF304468");
                            txtChNum.FontWeight = FontWeights.Bold;
                            txtChNum.Text = data.ListChannel[cnt].Ch.ToString();
                            ListChNum.Add(txtChNum);


                            TextBlock txtChStat = new TextBlock();
                            txtChStat.Foreground = (Brush)BrushConvert.ConvertFrom("#FF304468");

                            // An offline channel shows no status text and puts its status in the
                            // tooltip; otherwise the status is shown and the channel name becomes
                            // the tooltip.
                            if (data.ListChannel[cnt].Stat == "Offline")
                            {
                                txtChStat.Text    = "";
                                txtChStat.ToolTip = data.ListChannel[cnt].Stat;
                            }
                            else
                            {
                                txtChStat.Text    = data.ListChannel[cnt].Stat;
                                txtChStat.ToolTip = data.ListChannel[cnt].Name;
                            }
                            ListChStat.Add(txtChStat);



                            StackPanel panel        = new StackPanel();
                            panel.Orientation       = Orientation.Vertical;
                            panel.Children.Add(txtChNum);
                            panel.Children.Add(txtChStat);
                            ListPanel.Add(panel);



                            Border border           = new Border();
                            border.Margin           = new Thickness(2);
                            border.Padding          = new Thickness(5);
                            border.CornerRadius     = new CornerRadius(3);
                            // Light is parsed by the BrushConverter as a colour string for the
                            // cell background.
                            border.Background       = (Brush)BrushConvert.ConvertFrom(data.ListChannel[cnt].Light);
                            border.Child            = panel;
                            ListBorder.Add(border);


                            Grid.SetColumn(border, j);
                            Grid.SetRow(border, i);
                            gridChannels.Children.Add(border);
                            cnt++;
                        }
                    }
                }
            }
            else
            {
                // Only the cells made at creation are updated (at most 8 rows of 8).
                for (int i = 0; i < chNum && i < ListBorder.Count; i++)
                {
                    // Cells are matched to channels by index, so the channel at position i updates
                    // the i-th cell built on the first call.
                    ListChNum[i].Text = data.ListChannel[i].Ch.ToString();


                    if (data.ListChannel[i].Stat == "Offline")
                    {
                        ListChStat[i].Text    = "";
                        ListChStat[i].ToolTip = data.ListChannel[i].Stat;
                    }
                    else
                    {
                        ListChStat[i].Text    = data.ListChannel[i].Stat;
                        ListChStat[i].ToolTip = data.ListChannel[i].Name;
                    }
                    ListBorder[i].Background = (Brush)BrushConvert.ConvertFrom(data.ListChannel[i].Light);
                }
            }

            // The record button and right status panel are only made visible here, when IsCMS is
            // set; a false value does not hide them again.
            if (IsCMS)
            {
                btnRecData.Visibility = Visibility.Visible;
                panelStatRight.Visibility = Visibility.Visible;
                panelTop.Cursor = Cursors.Arrow;
            }
        }
        #endregion

        /// <summary>
        /// Expects comma-separated key=value parts with sizes in GB. When SIZE parses as 0 and FREE
        /// as more than 0, the SIZE value is replaced by unKnown, so SIZE=0GB,FREE=120GB becomes
        /// SIZE=unKnown,FREE=120GB. A parse failure is logged and the text is returned unchanged,
        /// as is text lacking either key.
        /// </summary>
        private string chkHddSizeInfo(string strHdd)
        {
            string strHddInfo = strHdd;
            if (strHdd.Contains("SIZE") && strHdd.Contains("FREE"))
            {
                string[] strSubHdd = strHddInfo.Split(',');
                // -1 marks a value not found, so the rewrite happens only when a SIZE of exactly 0
                // was read.
                double hddSize = -1, hddFree = -1;

                try
                {
                    for (int j = 0; j < strSubHdd.Length; j++)
                    {
                        if (strSubHdd[j].Contains("SIZE")) hddSize = Convert.ToDouble(strSubHdd[j].Split('=')[1].Replace("GB", ""));
                        if (strSubHdd[j].Contains("FREE")) hddFree = Convert.ToDouble(strSubHdd[j].Split('=')[1].Replace("GB", ""));
                    }

                    if (hddSize == 0 && hddFree > 0)
                    {
                        strHddInfo = "";
                        for (int j = 0; j < strSubHdd.Length; j++)
                        {
                            if (j > 0) strHddInfo += ",";
                            if (strSubHdd[j].Contains("SIZE") && Convert.ToDouble(strSubHdd[j].Split('=')[1].Replace("GB", "")) == 0) strSubHdd[j] = strSubHdd[j].Split('=')[0] + "=unKnown";
                            strHddInfo += strSubHdd[j];
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.ToString());
                }
            }
            return strHddInfo;
        }
        #region Events

        private void panelTop_MouseEnter(object sender, MouseEventArgs e)
        {
            // Offline devices keep their header colour on hover.
            if (Stat != "Offline" && sender is DockPanel)
                (sender as DockPanel).Background = (Brush)BrushConvert.ConvertFrom("#FF424242");
        }

        private void panelTop_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Stat != "Offline" && sender is DockPanel)
                (sender as DockPanel).Background = StatBackground;
        }

        private void panelTop_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The device id is passed as the event data so a listener can tell which block was
            // clicked.
            OnClick(this, Id);
        }

        private void btnRecData_Click(object sender, RoutedEventArgs e)
        {
            OnRecData(Id, txtName.Text);
        }
        #endregion

    }
}

// Stand-in for AdvSeqBlockView.exe, the program that shows one block of a sequence layout for
// AdvSeqControlBar and AdvSeqControlBarPage; it is not here. It opens no camera: one window at
// the rectangle of its fifth argument, listing the arguments it got, open until closed.
// Arguments: <screen> <userId> <layoutId> <block> <x,y,w,h> <bool>.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AdvSeqBlockView
{
    static class Program
    {
        [STAThread]
        static void Main(string[] arr)
        {
            Form form = new Form();
            form.Text = "AdvSeqBlockView " + string.Join(" ", arr);
            form.BackColor = Color.Black;
            form.ForeColor = Color.White;
            if (arr.Length > 4)
            {
                string[] arrRect = arr[4].Split(',');
                form.StartPosition = FormStartPosition.Manual;
                form.Bounds = new Rectangle(Convert.ToInt32(arrRect[0]), Convert.ToInt32(arrRect[1]),
                    Convert.ToInt32(arrRect[2]), Convert.ToInt32(arrRect[3]));
            }

            Label lblArgs = new Label();
            lblArgs.Dock = DockStyle.Fill;
            lblArgs.TextAlign = ContentAlignment.MiddleCenter;
            lblArgs.Text = string.Join(Environment.NewLine, arr);
            form.Controls.Add(lblArgs);

            Application.Run(form);
        }
    }
}

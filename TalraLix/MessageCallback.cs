/*
 * Implements the CMS callback interface by showing each received message in a modal information
 * box.
 */
using System.Windows.Forms;
using DataAccessLibrary;

namespace TalraLix
{
    public class MessageCallback : CMSMessageInterface.ICallbackService
    {
        public void SendCallbackMessage(string message)
        {
            MessageBox.Show(message, "TalraLix",
            MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}

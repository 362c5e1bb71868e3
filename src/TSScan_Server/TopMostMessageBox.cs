using System.Windows.Forms;
using System.Drawing;

namespace TSScan_Server
{
    /// <summary>
    /// Wraps MessageBox so the dialog is owned by a hidden top-most form and appears above other
    /// windows.
    /// </summary>
    public class TopMostMessageBox
    {
        public static DialogResult Show(string message)
        {
            return Show(message, string.Empty, MessageBoxButtons.OK);
        }

        public static DialogResult Show(string message, string title)
        {
            return Show(message, title, MessageBoxButtons.OK);
        }
        public static DialogResult Show(string message, string title, MessageBoxButtons buttons)
        {
            // Create a host form that is a TopMost window which will be the 
            // parent of the MessageBox.
            Form topmostForm = new Form();
            // We do not want anyone to see our host form so we will size it to 
            // 1x1 and location it to off screen.
            topmostForm.Size = new Size(1, 1);
            // Manual start position is required, otherwise Windows ignores Location and places the
            // form itself.
            topmostForm.StartPosition = FormStartPosition.Manual;
            Rectangle rect = SystemInformation.VirtualScreen;
            // Built from the virtual screen's extents plus 10, so the 1x1 host starts past the
            // visible desktop area.
            topmostForm.Location = new Point(rect.Bottom + 10, rect.Right + 10);
            topmostForm.Show();

            // Make sure this is the topmost form and focus on the blank form.
            //This is needed to get the focus off the DSform.
            topmostForm.Focus();
            // Shows, focuses and raises the host before TopMost is set, so the modal box that
            // follows inherits a foreground, top-most owner.
            topmostForm.BringToFront();
            topmostForm.TopMost = true;

            // Show the MessageBox with the message (text) and title.
            DialogResult dr = MessageBox.Show(topmostForm, message, title, buttons);
            // After the ShowDialog returns the result, we can dispose our host form. 
            topmostForm.Dispose();
            // The host is already disposed here. Only the user's button choice is returned.
            return dr;
        }


    }
}

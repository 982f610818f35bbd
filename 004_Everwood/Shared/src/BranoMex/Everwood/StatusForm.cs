using System.Drawing;
using System.Windows.Forms;

namespace BranoMex.Everwood
{
    /// <summary>
    /// A modeless window that tells what the wizard is doing while it works, with the template's
    /// logo when it has one.
    /// </summary>
    public class StatusForm : Form
    {
        private readonly Label fMessage;
        private readonly PictureBox fLogo;

        public StatusForm()
        {
            Text = "BranoMex Everwood";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(360, 90);
            fLogo = new PictureBox { Dock = DockStyle.Left, Width = 90, SizeMode = PictureBoxSizeMode.Zoom, Visible = false };
            fMessage = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
            Controls.Add(fMessage);
            Controls.Add(fLogo);
        }

        public Image Logo
        {
            get { return fLogo.Image; }
            set
            {
                fLogo.Image = value;
                fLogo.Visible = value != null;
            }
        }

        /// <summary>
        /// Shows the message at once: the caller keeps the thread busy, so the window is painted here.
        /// </summary>
        public void ShowMe(IWin32Window owner, string message)
        {
            fMessage.Text = message;
            if (!Visible)
                Show(owner);
            Refresh();
        }

        public void HideMe()
        {
            Hide();
        }
    }
}

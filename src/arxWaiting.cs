using System;
using System.Drawing;
using System.Windows.Forms;

namespace ARchive_neXt
{
    /// <summary>
    /// Progress window shown on its own thread while the main window loads, reads or exports.
    /// The static methods reach the open window from any thread and do nothing when none is open.
    /// </summary>
    public class arxWaiting : Form
    {
        private static arxWaiting current;
        private Label lblMessage;
        private ProgressBar pgbProgress;

        public arxWaiting()
        {
            lblMessage = new Label();
            pgbProgress = new ProgressBar();
            lblMessage.Location = new Point(12, 12);
            lblMessage.Size = new Size(376, 36);
            lblMessage.Text = "Please wait ...";
            pgbProgress.Location = new Point(12, 54);
            pgbProgress.Size = new Size(376, 20);
            pgbProgress.Maximum = 360;
            pgbProgress.Visible = arxForm.pgMeter;
            ClientSize = new Size(400, 86);
            Controls.Add(lblMessage);
            Controls.Add(pgbProgress);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "ARchive_neXt";
            IntPtr createHandle = Handle;
            current = this;
        }

        private static void onWindow(Action<arxWaiting> update)
        {
            arxWaiting waitWindow = current;
            if (waitWindow == null || waitWindow.IsDisposed || !waitWindow.IsHandleCreated)
                return;
            try
            {
                if (waitWindow.InvokeRequired)
                    waitWindow.BeginInvoke(new Action(() => update(waitWindow)));
                else
                    update(waitWindow);
            }
            catch (InvalidOperationException) { }
        }

        public static void updateMessageLabel(string text)
        {
            onWindow(w => w.lblMessage.Text = text);
        }

        // value is on a scale of 0 to 360
        public static void updateProgress(int value)
        {
            onWindow(w => w.pgbProgress.Value = Math.Max(0, Math.Min(360, value)));
        }
    }
}

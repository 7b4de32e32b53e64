using System;
using System.Windows.Forms;

namespace ARchive_neXt
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Under Mono an exception that leaves an event handler ends the program; .NET shows it
            // and goes on, and so does this (a reader that cannot read the selected entry).
            Application.ThreadException += (sender, e) => MessageBox.Show(e.Exception.Message + "\n\n" + e.Exception.StackTrace, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            Application.Run(new arxForm());
        }
    }
}

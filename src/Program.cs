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
            Application.Run(new arxForm());
        }
    }
}

// Entry point of TelroRo: runs the main window.
using System;
using System.Windows.Forms;

namespace TelroRo
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new FormMain());
        }
    }
}

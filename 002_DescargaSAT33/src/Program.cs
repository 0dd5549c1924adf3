/*
 * Enables visual styles and runs frmMain on the STA thread until it closes.
 */
using System;
using System.Windows.Forms;

namespace DescargaSAT33
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new frmMain());
        }
    }
}

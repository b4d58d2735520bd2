/*
 * Starts the Windows Forms message loop with formMenu as main window.
 */
using System;
using System.Windows.Forms;

namespace JalroMex
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new formMenu());
        }
    }
}

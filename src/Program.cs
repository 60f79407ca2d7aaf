/*
 * Enables visual styles, then runs Form1 as the app's main window until it closes.
 */
using System;
using System.Windows.Forms;

namespace OxyScan300
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new Form1());
        }
    }
}

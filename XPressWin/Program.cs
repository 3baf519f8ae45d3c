/*
 * Turns on visual styles and GDI text rendering before any window exists, then runs MainForm's
 * message loop until it closes.
 */
using System;
using System.Windows.Forms;

namespace XPressWin
{
    static class Program
    {
        /// <summary>
        /// Der Haupteinstiegspunkt fuer die Anwendung.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}

/*
 * Entry point: turns on visual styles, sets GDI text rendering as the default for controls, and
 * runs the message loop with Form1 as the main window.
 */
using System;
using System.Windows.Forms;

namespace ArchiveViewer
{
    static class Program
    {
        /// <summary>
        /// Точка входа в программу
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}

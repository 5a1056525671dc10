/*
 * Starts the Windows Forms application and runs Form1 as its main window until it closes.
 */
using System;
using System.Windows.Forms;

namespace Console
{
    static class Program
    {
        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // This must run before any window is created, so it comes before Form1 is constructed.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}

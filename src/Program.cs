/*
 * Starts the Windows Forms main window, passing advanced mode 1 when a registry value equals
 * SECRET_NUMBER, and 0 otherwise or when the argument normal is given.
 */
using System;
using System.Windows.Forms;

namespace SolmeMex
{
    static class Program
    {
        static int SECRET_NUMBER = 78917042;

        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // get registry key
            int advanced_mode = 0;

            try
            {
                // GetValue returns null when the key is missing, and the int cast then throws; the
                // empty catch leaves normal mode.
                if (((int)Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Lanbeza", "cpversion", 0)) == SECRET_NUMBER)
                {
                    advanced_mode = 1;
                }
            }
            catch (Exception e)
            {
            }

            foreach (String cmdLine in args)
            {
                // The argument normal forces mode 0 even when the registry check matched.
                if (cmdLine.CompareTo("normal") == 0)
                {
                    advanced_mode = 0;
                }
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmMain(advanced_mode));
        }
    }

}

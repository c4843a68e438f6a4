/*
 * Starts the Windows Forms application and shows MainForm, after pinning the working directory to
 * the executable's folder.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace ModManager
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Relative paths then resolve beside the executable, wherever it was launched from.
            Environment.CurrentDirectory = Path.GetDirectoryName(Application.ExecutablePath);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}

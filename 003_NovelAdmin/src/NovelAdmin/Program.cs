/*
 * Starts the admin WinForms app: it loads configs, sets rendering defaults and runs runtime setup,
 * then blocks while an AdminCreate window runs.
 */
using System;
using System.Windows.Forms;

using NovelSpider.Config;

namespace NovelAdmin
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Configs.LoadConfigs();
            Application.EnableVisualStyles();
            // This must run before any window is created, or WinForms throws
            // InvalidOperationException.
            Application.SetCompatibleTextRenderingDefault(false);
            RuntimeInitializer.Initialize();
            Application.Run(new AdminCreate());
        }
    }
}

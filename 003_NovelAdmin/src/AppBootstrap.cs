/*
 * Loads configuration, then runs the 数据管理台 form as the main window until it closes.
 */
using NovelAdmin;
using NovelSpider.Config;
using System.Windows.Forms;

internal static class AppBootstrap
{
	internal static void Start()
	{
		Configs.LoadConfigs();
		Application.EnableVisualStyles();
		// Must be called before any window is created.
		Application.SetCompatibleTextRenderingDefault(false);
		Application.Run(new 数据管理台());
	}
}

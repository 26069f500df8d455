/*
 * At startup, when the auto-update setting is on, the app loads a manager type from AutoUpdate.exe
 * in the program's base directory by reflection and asks it whether an update is due. If one is
 * due, the updater is started as a separate process and this application shuts down. Otherwise, or
 * with the setting off or the file absent, the main window is shown. Any exception in the update
 * path, including one from building the main window, is logged and ends the application.
 */
using System;
using System.Windows;

namespace WindDataVisual
{
	public partial class App : Application
	{
		public App()
		{
			
		}

		void Application_Startup(object sender, StartupEventArgs e)
		{

			if (WindDataVisual.Properties.Settings.Default.EnabledAutoUpdate)
			{
				// The handler is attached only when auto-update is enabled, so unhandled
				// exceptions are logged only in that mode.
				AppDomain.CurrentDomain.UnhandledException += (s, args) =>
					{
						AutoUpdateInterface.cGlobe_Log.Error(AutoUpdateInterface.cGlobe_Log.GetMethodInfo() + "异常退出");
					};
				try
				{
					AutoUpdateInterface.InterfaceAutoUpdateMng mng = null;
					// The updater is looked for beside the program, not in the working directory.
					string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AutoUpdate.exe");
					if(System.IO.File.Exists(path))
						mng = System.Reflection.Assembly.LoadFrom(path).CreateInstance("AutoUpdate.AUpdateMng") as AutoUpdateInterface.InterfaceAutoUpdateMng;
					else
						mng=null;
					if (mng != null && mng.IsUpdate())
					{
						System.Diagnostics.Process p = new System.Diagnostics.Process();
						p.StartInfo.FileName = path;
						p.StartInfo.UseShellExecute = false;
						p.Start();
						Application.Current.Shutdown();
					}
					else
					{

						MainWindow mainWindow = new MainWindow();

						mainWindow.Show();
					}
				}
				catch (Exception exc)
				{
					AutoUpdateInterface.cGlobe_Log.Error(AutoUpdateInterface.cGlobe_Log.GetMethodInfo() + exc.Message);
					Application.Current.Shutdown();
				}

			}
			else
			{
				MainWindow mainWindow = new MainWindow();



				mainWindow.Show();
			}

			

		}

	}
}

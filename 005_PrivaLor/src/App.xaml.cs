/*
 * Startup handler for the WPF application. It sets the interface language from a saved file or a
 * default, registers the running executable with the firewall, and loads the database connection
 * and mode settings from the app config. It stops unless the process runs as administrator, then
 * shows the main window modally. The log calls record start and exit in log_common. Every path
 * that finishes, whether normal, refused or failed, ends with Environment.Exit(0).
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using PrivaLor.ComEnum;
using PrivaLor.Common;
using PrivaLor.SecurityExtend.Server;

namespace PrivaLor
{
    public partial class App : Application
    {
        private void App_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                ResxEdit.Lang.Init();
                ResxEdit.Lang.languageflag = 1;
                // A saved language file takes priority over the default language chosen by
                // InitLanguage.
                if (File.Exists(Header.FileLanguagePath))
                {
                    string language = File.ReadAllText(Header.FileLanguagePath);
                    // The language file must hold a single integer. int.Parse throws on anything
                    // else, which lands in the outer catch, so an error is logged and shown and
                    // the process exits.
                    Header.LanguageType = (LanguageTypeEnum)int.Parse(language);
                    new Util.LanguageHelper().SetLanguage(Header.LanguageType);
                }
                else
                {
                    new Util.LanguageHelper().InitLanguage();
                }
                // The full path of the executing assembly is what gets registered with the
                // firewall.
                string location = Assembly.GetExecutingAssembly().Location;
                OpenFireWall.CreateFirewallProgram(location);
                // The connection string is stored in a static field before the main window is
                // built, so later code can use it.
                MyORM.Operate.con = ConfigurationManager.AppSettings["StrSqlCon"];
                ManagerCenter.Confige.Config.SetIPArithmeticType(ConfigurationManager.AppSettings["IPArithmeticType"]);
                ManagerCenter.Confige.Config.SetSoftType(ConfigurationManager.AppSettings["SoftType"]);
                // This try is nested so that a failure in the administrator check gets its own
                // message title rather than the general startup error.
                try
                {
                    string processName = Process.GetCurrentProcess().ProcessName;
                    bool isAdmin = new AuHelper().IsAdministrator();
                    if (!isAdmin)
                    {
                        string message = string.Format("Please run the {0} program as an administrator!", processName);
                        MessageBox.Show(message, "", MessageBoxButton.OK, MessageBoxImage.Hand);
                        Environment.Exit(0);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "check administrator error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    Environment.Exit(0);
                    return;
                }
                LogWrite.Add_log_common("程序启动");
                MainFrame frmMain = new MainFrame();
                frmMain.MainVM.CurrentLanguageTypeEnum = Header.LanguageType;
                // When the main window raises ExitEvent, a new instance is queued by Restart
                // before this one shuts down, which gives a restart instead of a plain exit.
                frmMain.ExitEvent += () =>
                {
                    System.Windows.Forms.Application.Restart();
                    frmMain.DialogResult = true;
                    Application.Current.Shutdown();
                    return true;
                };
                // ShowDialog blocks, so the exit log and shutdown below run only after the main
                // window closes.
                frmMain.ShowDialog();
                LogWrite.Add_log_common("程序正常退出");
                Application.Current.Shutdown();
                // Environment.Exit ends the process even if foreground threads are still running
                // after Shutdown.
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                // Any startup exception ends here. It is logged to log_unusual and log_common, a
                // message box is shown, and the process exits.
                LogWrite.Add_log_unusual(ex.Message + ex.ToString());
                LogWrite.Add_log_common("程序异常退出");
                MessageBox.Show(ex.Message, "startup error", MessageBoxButton.OK, MessageBoxImage.Hand);
                Environment.Exit(0);
            }
        }
    }
}

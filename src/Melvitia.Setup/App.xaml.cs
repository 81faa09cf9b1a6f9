using System;
using System.IO;
using System.Windows;
using PdfSharp.Fonts;

namespace Melvitia.Setup
{
    public partial class App : Application
    {
        /// <summary>
        /// Every path the wizard uses (installers, SYSTEM\dldb_mssql_script.sql) is relative to the setup
        /// folder, the one this program lies in, so it becomes the current directory first.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            LanguageGlob.SelectedCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            // The PDF report is drawn with Courier New from the Windows fonts folder.
            GlobalFontSettings.UseWindowsFontsUnderWindows = true;
            MainWindow = new MainWindow();
            MainWindow.Show();
        }
    }
}

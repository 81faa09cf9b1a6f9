using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Melvitia.GUICompoment.MVVMCommon;
using Melvitia.Setup.Common;
using Melvitia.Setup.Views.Pages;
using WPFCustomMessageBox;

namespace Melvitia.Setup.VM.Pages
{
	public class ManualPageVM : PageVMBase
	{
		public ManualPageVM(MainWindowVM mainWindowVM)
			: base(mainWindowVM)
		{
			View = new ManualPageView();
			View.DataContext = this;
			InitCmds();
		}

		/// <summary>
		/// This page always offers both Back and Quit, so the user can leave it without running
		/// anything.
		/// </summary>
		public override bool MoveBackBtnVisible { get { return true; } }

		public override bool QuitBtnVisible { get { return true; } }

		public override string PageTitle { get { return LocalStr.Manuallyruninstallers; /* Ruční spuštění instalátorů */ } }

		public RelayCommand MssqlCmd { get; private set; }

		public RelayCommand CdbCmd { get; private set; }

		public RelayCommand DbViewerCmd { get; private set; }

		void InitCmds()
		{
			MssqlCmd = new RelayCommand(
				o =>
				{
					Run(Consts.FILE_SQLSRV_SETUP);
				});

			CdbCmd = new RelayCommand(
				o =>
				{
					Run(Consts.FILE_CDB_SETUP);
				});

			DbViewerCmd = new RelayCommand(
				o =>
				{
					Run(Consts.FILE_DBVIEWER_SETUP);
				});
		}

		/// <summary>
		/// Each installer runs to completion while the wizard window is hidden. A relative path
		/// resolves against the current directory, not the executable's folder; an installer that
		/// cannot be started is reported in a message.
		/// </summary>
		void Run(string filename)
		{
			mainWindowVM.Window.Hide();
			try
			{
				ProcessStartInfo si = new ProcessStartInfo();
				si.CreateNoWindow = true;
				si.UseShellExecute = false;
				si.FileName = Path.Combine(Consts.ROOT_PATH, filename);
				using (Process proc = Process.Start(si))
				{
					proc.WaitForExit();
				}
			}
			catch (Exception ex)
			{
				CustomMessageBox.ShowOK(ex.Message, LocalStr.Error, LocalStr.DLG_Ok, MessageBoxImage.Error);
			}
			finally
			{
				// In a finally block so the wizard reappears even if the file is missing or fails
				// to start.
				mainWindowVM.Window.Show();
			}
		}
	}
}

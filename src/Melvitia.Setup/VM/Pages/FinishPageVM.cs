/*
 * Builds the wizard's closing report and lets the user open or re-save it as a PDF. Each time the
 * page is entered, OnEnter copies the overall outcome into SuccDone and calls Report, which picks
 * a timestamped file under the user's Documents folder, stores the report time in the shared
 * Parameters and asks GenReport to write that file. BuildReportText turns Parameters into plain
 * text: a success or failure banner, one block per wizard page with its sub-steps, and a summary
 * of server, database, connection and port details. Two commands let the user reveal the saved
 * file in Explorer or write the report to a new path they choose.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Melvitia.GUICompoment.MVVMCommon;
using Melvitia.Setup.Common;
using Microsoft.Win32;
using WPFCustomMessageBox;
using Melvitia.Setup.Rebranding;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Diagnostics;
using Melvitia.Setup.Views.Pages;

namespace Melvitia.Setup.VM.Pages
{
    partial class FinishPageVM : PageVMBase
    {
        string text;        
        /// <summary>
        /// Starts as an empty string instead of null; Report replaces it with the full path each
        /// time the page is entered.
        /// </summary>
        string reportFile = "";
        string reportFileOnly;
        bool succDone;
        public FinishPageVM(MainWindowVM mainWindowVM)
            : base(mainWindowVM)
        {
            View = new FinishPageView();
            View.DataContext = this;
            InitCmds();
        }

        public override bool QuitBtnVisible
        {
            get
            {
                return true;
            }
        }

        public override void OnEnter()
        {
            // SuccCompleted is read first so the bound SuccDone flag is current before the report
            // is produced; OnEnter runs again on each visit, so each visit writes a new file with
            // a new timestamp.
            SuccDone = mainWindowVM.Parameters.SuccCompleted;
            Report();
        }

        void Report()
        {
            DateTime reportDate = DateTime.Now;
            // The time part uses hyphens and a double underscore instead of colons, which are not
            // allowed in Windows file names; the name ends in ".pdf" after the prefix and an
            // underscore.
            ReportFileOnly = string.Format("{0}_{1}.pdf", Rebranding.Rebranding.Instance.Source.ReportFileNamePrefix, reportDate.ToString("yyyy_MM_dd__HH-mm-ss"));
            // The full path is the Documents folder, then a subfolder named after CdbName, then
            // the file name; Path.Combine only joins the parts and does not create the folder.
            ReportFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Rebranding.Rebranding.Instance.Source.CdbName, ReportFileOnly);
            // The slashes are quoted in the format string, so .NET writes a literal "/" rather
            // than the current culture's date separator.
            mainWindowVM.Parameters.ReportGeneratedAt = reportDate.ToString("yyyy\"/\"MM\"/\"dd HH:mm:ss");
            // The field is passed here; the ReportFile setter two lines up has just filled it. The
            // bool that GenReport returns is not checked on this path.
            GenReport(reportFile);
        }

        /// <summary>
        /// Builds the outcome as plain text into Text; GenReport writes that text to the PDF.
        /// </summary>
        void BuildReportText()
        {
            Parameters p = mainWindowVM.Parameters;

            StringBuilder sb = new StringBuilder();

            // SuccCompleted picks the banner, and the same flag decides whether the PROBLEM
            // section below is written.
            if (p.SuccCompleted)
            {
                sb.AppendLine("==================================");
                sb.AppendLine("PREPARATION SUCCESSFULLY COMPLETED");
                sb.AppendLine("==================================");
            }
            else
            {
                sb.AppendLine("==================");
                sb.AppendLine("PREPARATION FAILED");
                sb.AppendLine("==================");
            }
            sb.AppendLine();
            // On failure the exception message stored in Parameters is printed on its own line
            // under PROBLEM.
            if (!p.SuccCompleted)
            {
                sb.AppendLine("PROBLEM");
                sb.AppendLine("=======");
                sb.AppendLine(p.ExcMsg);
                sb.AppendLine();
            }
            sb.AppendLine("PARTICULAR STEPS RESULTS");
            sb.AppendLine("========================");
            string stepTitle;
            // One block per entry in PageResults, in list order; a page marked INTERRUPTED still
            // lists every sub-step it recorded.
            foreach (var step in p.PageResults)
            {
                stepTitle = string.Format("{0} - {1}", step.SuccDone ? "DONE" : "INTERRUPTED", step.PageTitle);
                sb.AppendLine(stepTitle);
                // The underline is as long as the title, so "DONE - Passwords" (16 characters)
                // gets 16 dashes.
                sb.AppendLine(new string('-', stepTitle.Length));
                foreach (var subStep in step.Steps)
                {
                    sb.AppendLine(string.Format("{0} - {1}", subStep.SuccDone ? "OK" : "FAILED", subStep.Task));
                    // The result text goes on an indented line of its own under the OK/FAILED task
                    // line.
                    sb.Append("  state: ").AppendLine(subStep.Result);
                }
                sb.AppendLine();
            }
            sb.AppendLine();
            sb.AppendLine();
            sb.AppendLine();

            // The summary is built separately and appended at the end, after the three blank lines
            // above.
            StringBuilder sbSummary = new StringBuilder();
            // The SQL Server block appears only when the expected instance was found, because it
            // reads InstanceInfo for the name and port.
            if (p.CorrectCdbSqlServerInstanceFound)
            {
                sbSummary.AppendLine("MSSQL Server");
                sbSummary.AppendLine(@"--------------------------------------------------");
                sbSummary.AppendLine(string.Format("Instance name: {0}", p.InstanceInfo.Name));
                sbSummary.AppendLine(string.Format("Listens at TCP port: {0}", p.InstanceInfo.Port));
                // The two access lines show SQL Server's two address forms: host\instance,
                // resolved by name, and host,port, which connects straight to the TCP port.
                sbSummary.AppendLine(string.Format("Access by instance name from localhost: {0}", string.Format("{0}\\{1}", Consts.LOCALHOST, p.InstanceInfo.Name)));
                sbSummary.AppendLine(string.Format("Direct access using port from localhost: {0}", string.Format("{0},{1}", Consts.LOCALHOST, p.InstanceInfo.Port)));
                // When SaPwdSetNotVerified is false, a "not set" line is written; otherwise the
                // password is printed, followed by " ...not verified!" unless SaPwdSetAndVerified
                // is true.
                if (!p.SaPwdSetNotVerified)
                {
                    sbSummary.AppendLine("Database administrator user \"sa\" password was not set or created!");
                }
                else
                {
                    sbSummary.AppendLine(string.Format("Database administrator user: {0} password: {1}{2}", Consts.SA_USER, p.SaPwd, p.SaPwdSetAndVerified ? "" : " ...not verified!"));
                }
                sbSummary.AppendLine();
            }
            // The database section and the three connection-parameter blocks appear only when
            // ObtaZaFound is set. They repeat the host,port server name and differ only in which
            // user and password they list.
            if (p.ObtaZaFound)
            {
                sbSummary.AppendLine("Database");
                sbSummary.AppendLine(@"--------------------------------------------------");
                sbSummary.AppendLine(string.Format("Database name: {0}", Consts.DATABASE));
                sbSummary.AppendLine(string.Format("Readonly user: {0} password: {1}", Consts.READER, p.ReaderPwd));
                sbSummary.AppendLine(string.Format("Read/restricted-write user: {0} password: {1}", Consts.READER_EXTRA, p.ReaderExtraPwd));
                sbSummary.AppendLine(string.Format("Read/write user: {0} password: {1}", Consts.WRITER, p.WriterPwd));
                sbSummary.AppendLine();

                sbSummary.AppendLine("DB Manager connection parameters (from localhost)");
                sbSummary.AppendLine(@"--------------------------------------------------");
                sbSummary.AppendLine("Server type: Microsoft SQL Server 2005 (or higher)");
                // This is the same host,port form as the direct-access line above, so a client can
                // connect without resolving the instance name.
                sbSummary.AppendLine(string.Format("Server name: {0}", string.Format("{0},{1}", Consts.LOCALHOST, p.InstanceInfo.Port)));
                sbSummary.AppendLine("Authentication: SQL Server Authentication");
                sbSummary.AppendLine(string.Format("User name: {0}", Consts.SA_USER));
                sbSummary.AppendLine(string.Format("Password: {0}", p.SaPwd));
                sbSummary.AppendLine(string.Format("Database: {0}", Consts.DATABASE));
                sbSummary.AppendLine();

                sbSummary.AppendLine("DB Viewer connection parameters (from localhost)");
                sbSummary.AppendLine(@"--------------------------------------------------");
                sbSummary.AppendLine("Server type: Microsoft SQL Server 2005 (or higher)");
                sbSummary.AppendLine(string.Format("Server name: {0}", string.Format("{0},{1}", Consts.LOCALHOST, p.InstanceInfo.Port)));
                sbSummary.AppendLine("Authentication: SQL Server Authentication");
                // The viewer block and the data-insert block both use the read/write account, not
                // sa.
                sbSummary.AppendLine(string.Format("User name: {0}", Consts.WRITER));
                sbSummary.AppendLine(string.Format("Password: {0}", p.WriterPwd));
                sbSummary.AppendLine(string.Format("Database: {0}", Consts.DATABASE));
                sbSummary.AppendLine();

                sbSummary.AppendLine("Connection parameters for programs which inserts data into database (from localhost)");
                sbSummary.AppendLine("Program for Measuring systems, Program for Dataloggers, Melvitia Vision, SOAP Service, Datalink Service, Alarm Notifier Service");
                sbSummary.AppendLine(@"--------------------------------------------------");
                sbSummary.AppendLine("Server type: Microsoft SQL Server 2005 (or higher)");
                sbSummary.AppendLine(string.Format("Server name: {0}", string.Format("{0},{1}", Consts.LOCALHOST, p.InstanceInfo.Port)));
                sbSummary.AppendLine("Authentication: SQL Server Authentication");
                sbSummary.AppendLine(string.Format("User name: {0}", Consts.WRITER));
                sbSummary.AppendLine(string.Format("Password: {0}", p.WriterPwd));
                sbSummary.AppendLine(string.Format("Database: {0}", Consts.DATABASE));
                sbSummary.AppendLine();
            }

            // The ports heading is always written, even when neither service below is prepared and
            // no port line follows it.
            sbSummary.AppendLine("Listening ports of services:");
            sbSummary.AppendLine(@"--------------------------------------------------");
            if (p.IsSoapSvcPrepared)
            {
                sbSummary.AppendLine(string.Format("SOAP Service listening port: {0}", p.SoapSvcPort));
            }
            if (p.IsDatalinkSvcPrepared)
            {
                sbSummary.AppendLine(string.Format("Datalink Service listening port: {0}", p.DatalinkSvcDevSrvPort));
            }

            // The summary is added last, so the full report is the banner, the step results, then
            // the summary, and Text is set only once.
            sb.Append(sbSummary);

            Text = sb.ToString();

        }

        /// <summary>
        /// This is the last page, so moving forward is never allowed; the user leaves with the Quit
        /// button.
        /// </summary>
        public override bool CanMoveNext
        {
            get
            {
                return false;
            }
        }

        public override string PageTitle
        {
            get
            {
                return string.Format(LocalStr.FMT_X1oneclickinstallerfinalpage, Rebranding.Rebranding.Instance.Source.CdbName);
            }
        }

        /// <summary>
        /// The setter raises PropertyChanged so the view bound to Text shows each rebuilt report.
        /// </summary>
        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
                OnPropertyChanged("Text");
            }
        }

        public string ReportFile
        {
            get
            {
                return reportFile;
            }
            set
            {
                reportFile = value;
                OnPropertyChanged("ReportFile");
            }
        }

        public string ReportFileOnly
        {
            get
            {
                return reportFileOnly;
            }
            set
            {
                reportFileOnly = value;
                OnPropertyChanged("ReportFileOnly");
            }
        }

        public RelayCommand OpenFolderCmd { get; private set; }
        public RelayCommand GenReportCmd { get; private set; }
        /// <summary>
        /// Called once from the constructor, so both commands exist before the view binds to them.
        /// </summary>
        public void InitCmds()
        {
            // Reveals the file written automatically by Report, not a copy saved through
            // GenReportCmd.
            OpenFolderCmd = new RelayCommand(o => OpenReportContainingFolder());
            GenReportCmd = new RelayCommand(o =>
            {
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.Title = LocalStr.GeneratePDFreporttofile;
                sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                sfd.Filter = LocalStr.DLG_FILTER_PDFfiles;
                sfd.FilterIndex = 1;
                // Both built-in dialog checks are turned off; the File.Exists test below handles
                // existing files instead.
                sfd.CheckFileExists = false;
                sfd.OverwritePrompt = false;

                // ShowDialog returns a nullable bool, and GetValueOrDefault treats null the same
                // as Cancel.
                if (!sfd.ShowDialog().GetValueOrDefault())
                {
                    return;
                }

                // An existing file is refused with a message rather than overwritten, so the user
                // must choose a new name.
                if (File.Exists(sfd.FileName))
                {
                    _ = CustomMessageBox.ShowOK(string.Format(LocalStr.FMT_SelectedfileX1alreadyexistsCannotcontinue, sfd.FileName), "", LocalStr.DLG_Ok, MessageBoxImage.Asterisk);
                    return;
                }

                // Explorer opens only when GenReport reports success, with the new file selected.
                if (GenReport(sfd.FileName))
                {
                    _ = Process.Start("explorer.exe", string.Format("/select, \"{0}\"", sfd.FileName));
                }                
            });
        }

        public void OpenReportContainingFolder()
        {
            // The "/select," switch opens the containing folder with the file highlighted; the
            // quotes keep paths with spaces in one argument.
            _ = Process.Start("explorer.exe", string.Format("/select, \"{0}\"", ReportFile));
        }

        /// <summary>
        /// Raises PropertyChanged so the view can change between its success and failure states.
        /// </summary>
        public bool SuccDone
        {
            get
            {
                return succDone;
            }
            set
            {
                succDone = value;
                OnPropertyChanged("SuccDone");
            }
        }
    }
}

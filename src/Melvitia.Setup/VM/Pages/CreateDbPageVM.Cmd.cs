/*
 * Builds the page's five commands: one re-runs the status check, four start the database or
 * account workers. Every command is disabled while the main window reports it is busy, and each
 * create command also needs its matching Can... flag from the view model.
 */
using Melvitia.Setup.VM.Pages;
using Melvitia.Setup.Views.Pages;
using System.Windows;
using Melvitia.Setup.Common;

using Melvitia.ObtaZa;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Data.SqlClient;
using System.Windows.Controls;
using Melvitia.Setup.Properties;
using Melvitia.GUICompoment.MVVMCommon;

namespace Melvitia.Setup.VM.Pages
{
    partial class CreateDbPageVM
    {
        private void InitCmds()
        {
            // Refresh goes through OnEnter, which runs RecheckWorker, so it only re-reads state
            // and changes nothing on the server.
            RefreshCmd = new RelayCommand(
                o =>
                {
                    OnEnter();
                }
                ,
                o =>
                {
                    return !mainWindowVM.IsBusy;
                }
            );

            CreateDbCmd = new RelayCommand(
                o =>
                {
                    DoAsynchBaseWorkerCompletedFinallyCallsOnEnter(new CreateDbWorker());
                }
                ,
                o =>
                {
                    // CanCreateDb is true only when RecheckWorker found the database missing or
                    // empty and not yet verified; see DbExistsButProblem.
                    return !mainWindowVM.IsBusy && CanCreateDb;
                }
            );

            // The three account commands share one worker type; the UserEnum value picks the
            // account, its password fields and its SQL template.
            CreateReaderCmd = new RelayCommand(
                o =>
                {
                    DoAsynchBaseWorkerCompletedFinallyCallsOnEnter(new CreateUserWorker(CreateUserWorker.UserEnum.Reader));
                }
                ,
                o =>
                {
                    return !mainWindowVM.IsBusy && CanCreateReader;
                }
            );

            CreateReaderExtraCmd = new RelayCommand(
                o =>
                {
                    DoAsynchBaseWorkerCompletedFinallyCallsOnEnter(new CreateUserWorker(CreateUserWorker.UserEnum.ReaderExtra));
                }
                ,
                o =>
                {
                    return !mainWindowVM.IsBusy && CanCreateReaderExtra;
                }
            );

            CreateWriterCmd = new RelayCommand(
                o =>
                {
                    DoAsynchBaseWorkerCompletedFinallyCallsOnEnter(new CreateUserWorker(CreateUserWorker.UserEnum.Writer));
                }
                ,
                o =>
                {
                    return !mainWindowVM.IsBusy && CanCreateWriter;
                }
            );
        }
    }
}

/*
 * Re-reads the server state and rebuilds the page's status flags, texts and step list from
 * scratch. It first fills any unset passwords from the init parameters and resets everything to a
 * pessimistic default. It then checks, in order, that the database is read-write accessible to sa,
 * that its structure matches the application version, and that each account logs in with its
 * stored password and the expected access. Any failed database check returns early and leaves all
 * account flags false. The finally block turns the flags into the four rows of Steps even when a
 * check throws.
 */
using Melvitia.Setup.VM.Pages;
using Melvitia.Setup.Views.Pages;
using System.ComponentModel;
using System.Windows;
using Melvitia.Setup.Common;

using Melvitia.ObtaZa;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Data.SqlClient;
using System.Windows.Controls;
using Melvitia.Setup.Properties;

namespace Melvitia.Setup.VM.Pages
{
    partial class CreateDbPageVM
    {
        public class RecheckWorker:BaseWorker
        {
            public override void DoWorker(object sender, DoWorkEventArgs e)
            {
                CreateDbPageVM vm=(CreateDbPageVM)e.Argument;

                try
                {
                    Cdb.ClearConnectionPool();

                    #region InitPars
                    // Only passwords not already set are taken from the init parameters, so a
                    // password the user typed is kept; once filled, the flags stay true for later
                    // passes.
                    if(vm.mainWindowVM.InitPars.IsSet)
                    {
                        if(!vm.ReaderPwdWasSet)
                        {
                            vm.ReaderPwd=vm.mainWindowVM.InitPars.ReaderPwd;
                            vm.ReaderPwdWasSet=true;
                        }
                        if(!vm.ReaderExtraPwdWasSet)
                        {
                            vm.ReaderExtraPwd=vm.mainWindowVM.InitPars.ReaderExtraPwd;
                            vm.ReaderExtraPwdWasSet=true;
                        }
                        if(!vm.WriterPwdWasSet)
                        {
                            vm.WriterPwd=vm.mainWindowVM.InitPars.WriterPwd;
                            vm.WriterPwdWasSet=true;
                        }                        
                    }
                    #endregion                        
                    
                    // Account details published to the main window are cleared here and published
                    // again below only for accounts that verify.
                    vm.mainWindowVM.Parameters.ClearParsAboutReaderWriter();
                    // True by default so database creation stays disabled; only the
                    // missing-database and empty-database results set it back to false, the two
                    // cases CreateDbWorker can handle.
                    vm.DbExistsButProblem=true;
                    
                    // Setting these four through their properties raises change notifications and
                    // refreshes the Can... properties each time.
                    vm.IsDbCreated=vm.IsReaderCreated=vm.IsReaderExtraCreated=vm.IsWriterCreated=false;

                    // Shown when a database check below returns early; each account branch
                    // overwrites its own text once the database is verified.
                    vm.ReaderText=vm.ReaderExtraText=vm.WriterText=LocalStr.Waitingforcreateddatabase;

                    #region Db
                    var dbConnCheck=new Cdb(vm.mainWindowVM.Parameters.ConnParsSa).CheckConnectionToDatabase();
                    
                    // Only full read-write access by sa lets the checks continue; every other
                    // result sets a text and stops.
                    if(dbConnCheck!=CheckConnectionToDatabaseResultEnum.DbIsReadWriteAccesible)
                    {
                        switch(dbConnCheck)
                        {
                            case CheckConnectionToDatabaseResultEnum.DbNotExistsOrNoRights:
                                vm.DbCreatedText=LocalStr.Databasedoesntexists;
                                // This is the only connection result that lets CreateDbWorker run,
                                // and that worker then creates the database files.
                                vm.DbExistsButProblem=false;
                                break;

                            case CheckConnectionToDatabaseResultEnum.DbIsSystem:
                                vm.DbCreatedText=LocalStr.Databaseissystem;
                                break;

                            case CheckConnectionToDatabaseResultEnum.DbIsAccesibleButInsufficientRights:
                                vm.DbCreatedText=LocalStr.Notenoughrights;
                                break;

                            case CheckConnectionToDatabaseResultEnum.DbIsReadAccesible:
                                vm.DbCreatedText=LocalStr.Readonlyrights;
                                break;
                        }
                        
                        return;
                    }
                    //Tu ide, ak sa to podarilo
                    {
                        var obtaZaCheck=new Cdb(vm.mainWindowVM.Parameters.ConnParsSa).CheckObtaZa();
                        
                        // Only a database with the same application and database version counts as
                        // created; older, newer, corrupted or foreign databases block both
                        // creation and the account steps.
                        if(obtaZaCheck!=CheckObtaZaResultEnum.IsObtaZaWithSameAppVerDbVer)
                        {
                            switch(obtaZaCheck)
                            {
                                case CheckObtaZaResultEnum.AppVerNewerThenDBVer:
                                    vm.DbCreatedText=LocalStr.Databasestructureisofolderversion;
                                    break;

                                case CheckObtaZaResultEnum.AppVerOlderThenDBVer:
                                    vm.DbCreatedText=LocalStr.Databasestructureisofnewerversion;
                                    break;

                                case CheckObtaZaResultEnum.CorruptedObtaZa:
                                    vm.DbCreatedText=LocalStr.Databaseiscorrupted;
                                    break;

                                case CheckObtaZaResultEnum.UnknownDb:
                                    vm.DbCreatedText=
                                        string.Format(LocalStr.FMT_DatabaseisnotX1,
                                            Rebranding.Rebranding.Instance.Source.CdbName);
                                    break;

                                case CheckObtaZaResultEnum.EmptyDb:
                                    vm.DbCreatedText=
                                        LocalStr.Databaseisempty
                                        ;
                                    // An existing empty database may be filled: CreateDbWorker
                                    // then skips CREATE DATABASE and runs only the structure
                                    // script.
                                    vm.DbExistsButProblem=false;
                                    break;
                            }
                            
                            return;
                        }                    

                        // From here the account checks run, each with the sa parameters but with
                        // the user and password swapped.
                        vm.IsDbCreated=true;
                        vm.DbCreatedText=LocalStr.Databaseexists;
                        vm.mainWindowVM.Parameters.ObtaZaFound=true;
                    }                    
                    #endregion                     
                    
                    #region Reader
                    // Without a stored password the login cannot be tested, so the account shows
                    // as not created even if it exists on the server; CreateUserWorker then
                    // prompts for the password.
                    if(!vm.readerPwdWasSet)
                    {
                        vm.IsReaderCreated=false;
                        vm.ReaderText=LocalStr.Notcreatedyet;
                    }
                    else
                    {
                        // The cloned sa parameters supply the server settings; only the user and
                        // password are replaced before the test.
                        var connParsReader=vm.mainWindowVM.Parameters.ConnParsSa.Clone();
                        connParsReader.User=Consts.READER;
                        connParsReader.Password=vm.readerPwd;
                        var dbReader=new Cdb(connParsReader);
                        
                        var check=dbReader.CheckServiceability();
                        // The reader must report exactly read-only availability; any other result,
                        // including a failed login, counts as not created.
                        if(check!=CheckServiceabilityResult.availableForReadOnly)
                        {
                            vm.IsReaderCreated=false;
                            vm.ReaderText=LocalStr.Notcreatedyet;                            
                        }
                        else
                        {
                            vm.IsReaderCreated=true;
                            vm.ReaderText=LocalStr.Created;
                            // A successful check publishes the verified password to the main
                            // window's parameters, which were cleared at the start of the pass.
                            vm.mainWindowVM.Parameters.ReaderCreated=true;                            
                            vm.mainWindowVM.Parameters.ReaderPwd=vm.ReaderPwd;
                        }                        
                    }
                    #endregion

                    #region ReaderExtra
                    if(!vm.readerExtraPwdWasSet)
                    {
                        vm.IsReaderExtraCreated=false;
                        vm.ReaderExtraText=LocalStr.Notcreatedyet;
                    }
                    else
                    {

                        var connParsReaderExtra=vm.mainWindowVM.Parameters.ConnParsSa.Clone();
                        connParsReaderExtra.User=Consts.READER_EXTRA;
                        connParsReaderExtra.Password=vm.readerExtraPwd;
                        var dbReaderExtra=new Cdb(connParsReaderExtra);
                        
                        var check=dbReaderExtra.CheckServiceability();
                        // Checked the same way as the reader: read-only availability is the only
                        // result accepted here.
                        if(check!=CheckServiceabilityResult.availableForReadOnly)
                        {
                            vm.IsReaderExtraCreated=false;
                            vm.ReaderExtraText=LocalStr.Notcreatedyet;                            
                        }
                        else
                        {
                            vm.IsReaderExtraCreated=true;
                            vm.ReaderExtraText=LocalStr.Created;
                            vm.mainWindowVM.Parameters.ReaderExtraCreated=true;
                            vm.mainWindowVM.Parameters.ReaderExtraPwd=vm.ReaderExtraPwd;
                        }                        
                    }
                    #endregion

                    #region Writer
                    if(!vm.WriterPwdWasSet)
                    {
                        vm.IsWriterCreated=false;
                        vm.WriterText=LocalStr.Notcreatedyet;
                    }
                    else
                    {
                        var connParsWriter=vm.mainWindowVM.Parameters.ConnParsSa.Clone();
                        connParsWriter.User=Consts.WRITER;
                        connParsWriter.Password=vm.writerPwd;
                        var dbWriter=new Cdb(connParsWriter);
                        var check=dbWriter.CheckServiceability();
                        // The writer is the one account that must report read-write availability,
                        // and CanMoveNext depends on this result.
                        if(check!=CheckServiceabilityResult.availableForReadWrite)
                        {
                            vm.IsWriterCreated=false;
                            vm.WriterText=LocalStr.Notcreatedyet;
                        }
                        else
                        {
                            vm.IsWriterCreated=true;
                            vm.WriterText=LocalStr.Created;                    
                            vm.mainWindowVM.Parameters.WriterCreated=true;
                            vm.mainWindowVM.Parameters.WriterPwd=vm.WriterPwd;
                        }
                    }
                    #endregion
                }
                finally
                {
                    // The step list is rebuilt even when the check throws or returns early, so the
                    // page always shows the current flags.
                    vm.Steps.Clear();

                    // Rows are added in a fixed order, database then reader, extra reader and
                    // writer, each with its caption, current result text and success flag.
                    StepInfo item;
                    
                    item=new StepInfo()
                    {
			            Task=vm.DbCreatedTask,
			            Result=vm.DbCreatedText,
			            SuccDone=vm.IsDbCreated
	                };	                    
	                vm.Steps.Add(item);
	                
	                item=new StepInfo()
                    {
			            Task=vm.ReaderTask,
			            Result=vm.ReaderText,
			            SuccDone=vm.IsReaderCreated
	                };
	                vm.Steps.Add(item);
	                
	                item=new StepInfo()
                    {
			            Task=vm.ReaderExtraTask,
			            Result=vm.ReaderExtraText,
			            SuccDone=vm.IsReaderExtraCreated
	                };
	                vm.Steps.Add(item);
	                          
                    item=new StepInfo()
                    {
			            Task=vm.WriterTask,
			            Result=vm.WriterText,
			            SuccDone=vm.IsWriterCreated
	                };
	                vm.Steps.Add(item);
	            }
            }
        }        
    }
}

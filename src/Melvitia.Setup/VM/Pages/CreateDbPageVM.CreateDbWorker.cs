/*
 * Creates the application database on the SQL Server instance and then loads its structure from a
 * script file. The CREATE DATABASE step runs only when the sa connection check reports the
 * database missing, and the data and log folders come from the instance's registry settings. The
 * structure step always runs: the script is cut into batches at GO lines and each batch is
 * executed in turn while a progress percentage goes to the main window. A new identification GUID
 * is inserted at the end. All inputs come from the CreateDbPageVM passed as the DoWork argument.
 */
using System;
using System.Text;
using Melvitia.Setup.VM.Pages;
using Melvitia.Setup.Views.Pages;
using System.ComponentModel;
using System.Windows;
using Melvitia.Setup.Common;
using System.IO;

using Melvitia.ObtaZa;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Controls;
using Melvitia.Setup.Properties;

namespace Melvitia.Setup.VM.Pages
{
    partial class CreateDbPageVM
    {
        public class CreateDbWorker:BaseWorker
        {
            public override void DoWorker(object sender, DoWorkEventArgs e)
            {
                CreateDbPageVM vm=(CreateDbPageVM)e.Argument;                
                                    
                #region Create database if not exists
                {
                    var cs=new Cdb(vm.mainWindowVM.Parameters.ConnParsSa);
                    // When the database already exists, for example when RecheckWorker reported it
                    // empty, this block is skipped and only the script below runs.
                    if(cs.CheckConnectionToDatabase()==CheckConnectionToDatabaseResultEnum.DbNotExistsOrNoRights)
                    {
                        #region data a log folders
                        
                        string dataDir=null;
                        string logDir=null;
                        
                        try // get database files folder                        
                        {
                            // The registry view follows the instance's bitness, so the instance
                            // key is looked up in the hive the instance was registered in,
                            // whatever this process's bitness is.
                            using(var regMachine=RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                                vm.mainWindowVM.Parameters.InstanceInfo.Is64Bit?
                                    RegistryView.Registry64:RegistryView.Registry32))
                            {
                                using(var regInstanceKey=regMachine.OpenSubKey(
                                    @"SOFTWARE\Microsoft\Microsoft SQL Server\" + vm.mainWindowVM.Parameters.InstanceInfo.RegKeyName + @"\MSSQLServer",false))
                                {                            
                                    // A missing value yields null, which falls through to the
                                    // Parameters lookup below; if the instance key itself is
                                    // absent, the dereference throws and the catch rewraps it.
                                    dataDir=(string)regInstanceKey.GetValue("DefaultData");                                
                                    logDir=(string)regInstanceKey.GetValue("DefaultLog");                                
                                }// end using(RegistryKey regInstanceKey=regMachine.OpenSubKey
                                
                                // Only the log folder is missing, so the log file goes next to the
                                // data file.
                                if(dataDir!=null && logDir==null)
                                {
                                    logDir=string.Copy(dataDir);
                                }
                                
                                // Fallback to the startup arguments: SQLArg0 supplies the data
                                // folder and SQLArg2 the log folder.
                                if(dataDir==null || logDir==null)// new versions, 2012 and higher
                                {
                                    using(var regParametersKey=regMachine.OpenSubKey(
                                        @"SOFTWARE\Microsoft\Microsoft SQL Server\" + vm.mainWindowVM.Parameters.InstanceInfo.RegKeyName + @"\MSSQLServer\Parameters",true))
                                    {
                                        if(dataDir==null)
                                        {
                                            dataDir=(string)regParametersKey.GetValue("SQLArg0");
                                            // Substring(2) drops the first two characters of the
                                            // argument, and GetDirectoryName keeps only the folder
                                            // of the remaining file path. A missing value makes
                                            // this line throw, which the catch rewraps.
                                            dataDir=Path.GetDirectoryName(dataDir.Substring(2));
                                        }
                                        if(logDir==null)
                                        {
                                            logDir=(string)regParametersKey.GetValue("SQLArg2");
                                            logDir=Path.GetDirectoryName(logDir.Substring(2));
                                        }                                    
                                    }// end using o subkey parametrs
                                }
                                
                                // Empty strings are rejected as well as null, so a blank registry
                                // value cannot turn into a bare relative file name.
                                if(dataDir==null || dataDir==string.Empty)
                                {
                                    throw new Exception("Failed to retrieve data folder.");
                                }
                                if(logDir==null || logDir==string.Empty)
                                {
                                    throw new Exception("Failed to retrieve log folder.");
                                }
                            }// end using(RegistryKey regMachine=RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                        }
                        catch(Exception ex)
                        {
                            // Every failure in the folder lookup, including the two throws above,
                            // reaches the caller as one exception whose message carries the
                            // original text.
                            throw new Exception(String.Format("Failed to detect default data folder of SQL server: {0}",
                                ex.Message));
                        }// end try catch
            
                        #endregion
                        
                        // The timestamp, to the second, makes the file names differ between runs
                        // started in different seconds, so a new database does not reuse files
                        // from an earlier run.
                        string dt=DateTime.Now.ToString("yyyyMMdd_HHmmss");
                        string dbName=Consts.DATABASE;
                        string dbLogName=Consts.DATABASE+"_log";
                        string dbFilename=Path.Combine(dataDir,dbName+"_"+dt+".mdf");
                        string dbLogFilename=Path.Combine(logDir,dbLogName+"_"+dt+".ldf");
                        
                        var sb=new StringBuilder();                            
                        // Placeholders: {0} database and logical data name, {1} data file path,
                        // {2} logical log name, {3} log file path.
                        sb.AppendLine(@"CREATE DATABASE {0}")
                            .AppendLine(@"ON")
                            .AppendLine(@"( NAME = {0},")
                            .AppendLine(@"    FILENAME = '{1}')")
                            .AppendLine(@"LOG ON")
                            .AppendLine(@"( NAME = {2},")
                            .AppendLine(@"    FILENAME = '{3}')");
                        
                        string sqlCmd=string.Format(sb.ToString(),
                            dbName,dbFilename,dbLogName,dbLogFilename);
                        
                        // The target database does not exist yet, so the connection must not name
                        // it as its initial database.
                        var csNoDb=new Cdb(vm.mainWindowVM.Parameters.ConnParsSaNoDb);
                        // use sa without initial database                        
                        csNoDb.ExecuteStoreCommand(sqlCmd,false);                 
                    }// end if
                }
                #endregion
                                                        
                #region Create structure                
                {
                    #region Read dldb_mssql_script.sql
                    string[] scriptLines=File.ReadAllLines(
                        Path.Combine(Consts.ROOT_PATH,Consts.FILE_CREATE_DB_SCRIPT),
                        Encoding.Default);
                    #endregion
                    
                    var cs=new Cdb(vm.mainWindowVM.Parameters.ConnParsSa);
                    cs.ExecuteStoreCommand(string.Format("use {0}",Consts.DATABASE),false);
                    #region Execute                       
                    
                    // The progress bar is shown only for the script run; the finally block hides
                    // and resets it even when a batch fails.
                    vm.mainWindowVM.ProgressVisible=true;
                    vm.mainWindowVM.StepProgress=0;
                    try
                    {                                                                                                        
                        int scriptLength=scriptLines.Length;                        
		                int scriptIndex=0;
                        var sb=new StringBuilder();
                        string sqlCmd;
                        
		                foreach(string lineTemp in scriptLines)
		                {					                                            
			                // A separator is a line holding only GO, in any case and with any
			                // surrounding whitespace; GO inside a longer line stays part of the
			                // batch. Example: '  Go ' ends a batch, 'GO -- end' does not.
			                if(lineTemp.ToLower().Trim()=="go")
			                {
				                sqlCmd=sb.ToString().Trim();
				                // Consecutive GO lines and blank batches are skipped instead of
				                // being sent as empty commands.
				                if(sqlCmd!=string.Empty)
				                {
				                    cs.ExecuteStoreCommand(sqlCmd,false);
				                }
				                sb.Clear();
			                }
			                else
			                {
				                sb.AppendLine(lineTemp);
			                }
			                scriptIndex+=1;
		                    
                            vm.mainWindowVM.StepProgress=(int)((scriptIndex/(double)scriptLength)*100);
		                }
		                
		                // Text after the last GO, or a script with no GO at all, is sent as a
		                // final batch.
		                sqlCmd=sb.ToString().Trim();
		                if(sqlCmd!=string.Empty)
                        {
		                    cs.ExecuteStoreCommand(sqlCmd,false);
		                }
		                sb.Clear();                                                                         
                    }
		            finally
		            {
                        vm.mainWindowVM.ProgressVisible=false;
                        vm.mainWindowVM.StepProgress=0;		                
		            }
		            // Runs only after the whole script succeeded; the "B" format writes the GUID
		            // in braces with hyphens.
		            cs.ExecuteStoreCommand(string.Format("INSERT INTO keyDbIdentification (db_guid) VALUES ('{0}')",
		                Guid.NewGuid().ToString("B")),false);
                    #endregion
                }
                #endregion            
            }
        }        
    }
}

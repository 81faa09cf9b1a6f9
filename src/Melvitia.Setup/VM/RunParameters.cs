using System.Collections.Generic;

using Melvitia.ObtaZa;
using Melvitia.Setup.Common;

namespace Melvitia.Setup.VM
{
    /// <summary>
    /// Informations and informations for automated installation
    /// 
    /// </summary>
    public class Parameters
    {
        /// <summary>
        /// Services parameters are not reset by Clear, only by ClearParsAboutServices.
        /// </summary>
        public Parameters()
        {
            Clear();   
        }

        /// <summary>
        /// ClearAll
        /// </summary>
        public void Clear()
        {
            ClearParsAboutDb();
            ClearParsAboutReaderWriter();
            // A new list is created rather than emptied, so a list held from a previous run is not
            // changed.
            PageResults = new List<PageResult>();
        }

        #region Parameters about database

        //CORRECT (= this version of SQL Server) MELVITIA instance was found
        public bool CorrectCdbSqlServerInstanceFound { get; set; }

        //Found SQL Server instance
        public MssqlInstanceInfo InstanceInfo { get; set; }

        //The SA password has been has been set to "sa"
        public bool SaPwdSetNotVerified { get; set; }

        //The SA password has been has been set to InitPars.SaPwd and verified
        public bool SaPwdSetAndVerified { get; set; }

        //Sa password
        public string SaPwd { get; set; }

        //Connection parameters
        public ConnPars ConnParsSaNoDb { get; set; }
        public ConnPars ConnParsSa { get; set; }

        public void ClearParsAboutDb()
        {
            CorrectCdbSqlServerInstanceFound = false;
            InstanceInfo = null;
            SaPwdSetNotVerified = false;
            SaPwdSetAndVerified = false;
            SaPwd = null;
            ConnParsSaNoDb = null;
            ConnParsSa = null;
           
        }

        #endregion

        #region Parameters about Cometwriter and MelvitiaReader

        public bool ObtaZaFound { get; set; }            //The Obtaza has been found on the server
        public bool ReaderCreated { get; set; }                 //MelvitiaReader has been created
        public string ReaderPwd { get; set; }                   //MelvitiaReader password
        public bool ReaderExtraCreated { get; set; }            //MelvitiaReaderExtra has been created
        public string ReaderExtraPwd { get; set; }              //MelvitiaReaderExtra password
        public bool WriterCreated { get; set; }                 //MelvitiaWriter has been created
        public string WriterPwd { get; set; }                   //MelvitiaWriter password

        public void ClearParsAboutReaderWriter()
        {
            ObtaZaFound = false;
            ReaderCreated = false;
            ReaderPwd = null;
            ReaderExtraCreated = false;
            ReaderExtraPwd = null;
            WriterCreated = false;
            WriterPwd = null;
        }

        #endregion

        #region Parameters (to instal/unistal) about services

        //Sopa Service (MelvitiaSrvSoap)
        public bool IsSoapSvcPrepared { get; set; }
        public int SoapSvcPort { get; set; }

        //DataLink Service (MelvitiaSrvDatalink)
        public bool IsDatalinkSvcPrepared { get; set; }            
        public int DatalinkSvcDevSrvPort { get; set; }            
        public int DatalinkSvcDiagPort { get; set; }

        //Alarm notifier Service (MelvitiaSrvAlrmNtfr)
        public bool IsAlrmNtfrSvcPrepared { get; set; }
        public int AlarmNtfrSvcPort { get; set; }

        public void ClearParsAboutServices()
        {
            IsSoapSvcPrepared = false;
            IsDatalinkSvcPrepared = false;
            IsAlrmNtfrSvcPrepared = false;
        }


        #endregion

        #region Parameters about Run Results

        //Set before wizard proccess starts automatically, true if all steps are passed
        public bool SuccCompleted { get; set; }

        //ExceptionMessage is set during wizard automatic proccess, if a step fails
        public string ExcMsg { get; set; }

        /// <summary>
        /// Stores result informations of pages
        /// added in PageVMBase.OnMoveNext()
        /// </summary>
        public List<PageResult> PageResults { get; set; }

        /// <summary>
        /// File name without path, e.g. XXXXX_Install_DB_And_Services_Rpt_YYYYMMDD-hhmm.html
        /// </summary>
        public string ReportFileOnly { get; set; }

        /// <summary>
        /// File name with path, e.g. c:\_Melvitia\Setup\InitScript\........html
        /// </summary>
        public string ReportFile { get; set; }
        /// <summary>
        /// Local time when the report was generated
        /// </summary>
        public string ReportGeneratedAt { get; set; }

        #endregion
    }

    public class StepInfo
    {
        public string Task { get; set; }
        public string Result { get; set; }
        public bool SuccDone { get; set; }
    }

    public class PageResult
    {
        public string PageTitle { get; set; }
        public bool SuccDone { get; set; }
        public List<StepInfo> Steps { get; set; }

    }
}

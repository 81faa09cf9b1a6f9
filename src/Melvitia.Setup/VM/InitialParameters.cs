using Melvitia.ObtaZa;
using Melvitia.Setup.Common;


namespace Melvitia.Setup.VM
{
    /// <summary>
    /// Parameters entered in the Initialization Wizard form
    /// 
    /// </summary>
    public class InitialParameters
    {
        /// <summary>
        /// Clear only resets IsSet; passwords keep their values until they are set again.
        /// </summary>
        public InitialParameters()
        {
            Clear();
        }

        /// <summary>
        /// Clear
        /// </summary>
        public void Clear()
        {
            IsSet = false;

        }

        //Informs this data are entered by user on Initialization wizard
        public bool IsSet { get; set; }

        //Sa password
        public string SaPwd { get; set; }

        /// <summary>
        /// MelvitiaWriter passwod
        /// </summary>
        public string WriterPwd { get; set; }

        /// <summary>
        /// MelvitiaReader password
        /// </summary>
        public string ReaderPwd { get; set; }
        /// <summary>
        /// MelvitiaReaderExtra password
        /// </summary>
        public string ReaderExtraPwd { get; set; }

    }
}

/*
 * A four-byte firmware version that prints through a format string and can be filled back from
 * text.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using Melvitia.Types.Constants;

namespace Melvitia.Types
{
    [Serializable]
    public class FirmwareType : FourBytesType
    {
        public FirmwareType()
            : base()
        {}

        public FirmwareType(byte[] values)
            : base(values)
        {}

        [XmlIgnore]
        public String Binding { get { return this.ToString(); } }
        public override String ToString()
        {
            return String.Format(StrConst.FmtFirmwareTypeString, Data[0], Data[1], Data[2], Data[3]);
        }

        /// <summary>
        /// Accepts exactly four parts split on dot or dash, so 8.5-0.0 gives 8, 5, 0, 0. Each part
        /// must parse as 0 to 255, and a failing part leaves the earlier bytes already written.
        /// </summary>
        public void SetData(String aSource)
        {
            String[] splits = aSource.Split('.', '-');
            if (splits.Count() != 4)
            {
                throw new Exception(StrConst.FixExceptionInvalidData);
            }
            for (int i = 0; i < 4; i++)
            {  
                Data[i] = Convert.ToByte(splits[i]);
            }
        }
    }
}

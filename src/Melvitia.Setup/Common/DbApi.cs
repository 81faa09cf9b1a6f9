using System;

namespace Melvitia.Setup.Common
{
    /** <summary>
     *  This object is deserialized from db API file.
     *  </summary>
     */
    public class DbApi
    {
        /** <summary>
         *  Version string.
         *  </summary>
         */
        public string VerStr { get; set; }
    }
}

using System;
using System.Data.SqlClient;

namespace Veldabex.BizObjects.Import
{
    /// <summary>
    /// Base of imported data: the connection and transaction of the running import, if any.
    /// </summary>
    [Serializable]
    public class ImportBaseClass
    {
        [field: NonSerialized]
        protected SqlConnection Connection { get; set; }

        [field: NonSerialized]
        protected SqlTransaction Transaction { get; set; }
    }
}

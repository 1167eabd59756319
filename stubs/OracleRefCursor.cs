// Stand-in for Oracle's managed client (Oracle.ManagedDataAccess): a ref cursor over the rows that a
// MariaDB procedure returns.
using System;
using System.Data;

namespace Oracle.ManagedDataAccess.Types
{
    public sealed class OracleRefCursor : IDisposable
    {
        private readonly IDataReader lector;

        internal OracleRefCursor(IDataReader p_lector)
        {
            lector = p_lector;
        }

        public IDataReader GetDataReader() { return lector; }
        public void Dispose() { lector.Dispose(); }
    }
}

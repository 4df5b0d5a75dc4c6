// Stand-in for System.Data.SqlClient's bulk copy, not the real client: SQL Server can't run on these
// machines, so the rows go to a local PostgreSQL instead (see PostgresBulkCopy.cs). Only the members
// that NetSqlBulk calls are here.
using System;
using System.Data;
using Npgsql;
using Stubs;

namespace System.Data.SqlClient
{
    [Flags]
    public enum SqlBulkCopyOptions
    {
        KeepIdentity = 1,
        FireTriggers = 16
    }
    /// <summary>
    /// SQL Server toplu yükleme sınıfının yerine geçen sınıf
    /// </summary>
    public class SqlBulkCopy : PostgresBulkCopy
    {
        private string fConnectionString;
        private SqlBulkCopyOptions fOptions;

        public SqlBulkCopy(string pConnectionString, SqlBulkCopyOptions pOptions)
        {
            fConnectionString = pConnectionString;
            fOptions = pOptions;
        }
        /// <summary>
        /// Kendi bağlantısını açıp satırları yazar
        /// </summary>
        public void WriteToServer(IDataReader pReader)
        {
            using (NpgsqlConnection Baglanti = new NpgsqlConnection(ToPostgres(fConnectionString)))
            {
                Baglanti.Open();
                // The file's identity values are kept only with KeepIdentity; else the table makes its own.
                // Insert triggers fire as PostgreSQL always fires them.
                Load(Baglanti, pReader, (fOptions & SqlBulkCopyOptions.KeepIdentity) != 0 ? "OVERRIDING SYSTEM VALUE" : "OVERRIDING USER VALUE");
            }
        }
        public void Close()
        {
        }
    }
}

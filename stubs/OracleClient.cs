// Stand-in for the unmanaged Oracle.DataAccess client, not the real one: it isn't served and Oracle
// can't run on these machines, so the connection, the schema query and the bulk copy go to a local
// PostgreSQL instead (see PostgresBulkCopy.cs). Only the members that NetSqlBulk calls are here.
using System;
using System.Collections.Generic;
using System.Data;
using Npgsql;
using Stubs;

namespace Oracle.DataAccess.Client
{
    /// <summary>
    /// Oracle bağlantısının yerine geçen sınıf
    /// </summary>
    public class OracleConnection
    {
        internal NpgsqlConnection PostgresConnection { get; set; }

        public OracleConnection(string pConnectionString)
        {
            PostgresConnection = new NpgsqlConnection(PostgresBulkCopy.ToPostgres(pConnectionString));
        }
        public void Open()
        {
            PostgresConnection.Open();
        }
        public void Close()
        {
            PostgresConnection.Close();
        }
    }
    /// <summary>
    /// Oracle toplu yükleme sınıfının yerine geçen sınıf
    /// </summary>
    public class OracleBulkCopy : PostgresBulkCopy
    {
        public OracleConnection Connection { get; set; }

        public OracleBulkCopy(string pConnectionString)
        {
            Connection = new OracleConnection(pConnectionString);
        }
        /// <summary>
        /// Satırları açık bağlantı üzerinden yazar
        /// </summary>
        public void WriteToServer(IDataReader pReader)
        {
            Load(Connection.PostgresConnection, pReader, "");
        }
        public void Close()
        {
            Connection.Close();
        }
    }
    /// <summary>
    /// Oracle komutunun yerine geçen sınıf
    /// </summary>
    public class OracleCommand
    {
        public OracleConnection Connection { get; set; }
        public string CommandText { get; set; }
        public CommandType CommandType { get; set; }

        /// <summary>
        /// Sorgunun kolon adlarını ve tiplerini okur
        /// </summary>
        public OracleDataReader ExecuteReader()
        {
            List<string> Adlar = new List<string>();
            List<Type> Tipler = new List<Type>();
            PostgresBulkCopy.ReadColumns(Connection.PostgresConnection, CommandText, Adlar, Tipler);
            return new OracleDataReader(Adlar, Tipler);
        }
        public void Dispose()
        {
            // The PostgreSQL command is disposed in ExecuteReader, so nothing is left to release.
        }
    }
    /// <summary>
    /// Sorgunun kolon düzenini veren okuyucu
    /// </summary>
    public class OracleDataReader
    {
        private List<string> fNames;
        private List<Type> fTypes;

        public OracleDataReader(List<string> pNames, List<Type> pTypes)
        {
            fNames = pNames;
            fTypes = pTypes;
        }
        public int FieldCount
        {
            get { return fNames.Count; }
        }
        public string GetName(int i)
        {
            return fNames[i];
        }
        public Type GetFieldType(int i)
        {
            return fTypes[i];
        }
        public void Close()
        {
            // ExecuteReader has already closed the PostgreSQL reader, so nothing is left to release.
        }
    }
}

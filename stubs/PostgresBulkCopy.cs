// Stand-in, not a real database client: the part that the SqlBulkCopy and OracleBulkCopy stand-ins share.
// SQL Server and Oracle can't run on these machines, so the rows of an IDataReader go to a local
// PostgreSQL through Npgsql instead, as INSERTs that take the values as parameters.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Npgsql;
using NpgsqlTypes;

namespace Stubs
{
    /// <summary>
    /// Kaynak alanın hedef kolonla eşleşmesi
    /// </summary>
    public class BulkCopyColumnMapping
    {
        public int SourceOrdinal { get; set; }
        public string DestinationColumn { get; set; }
    }
    /// <summary>
    /// Kolon eşleşmeleri
    /// </summary>
    public class BulkCopyColumnMappingCollection : List<BulkCopyColumnMapping>
    {
        public void Add(int pSourceOrdinal, string pDestinationColumn)
        {
            Add(new BulkCopyColumnMapping { SourceOrdinal = pSourceOrdinal, DestinationColumn = pDestinationColumn });
        }
    }
    /// <summary>
    /// Satırları PostgreSQL tablosuna yazan ortak sınıf
    /// </summary>
    public abstract class PostgresBulkCopy
    {
        public string DestinationTableName { get; set; }
        public int BatchSize { get; set; }
        public int BulkCopyTimeout { get; set; }
        public BulkCopyColumnMappingCollection ColumnMappings { get; } = new BulkCopyColumnMappingCollection();

        /// <summary>
        /// "Data Source=host[:port];Initial Catalog=db;User id=u;Password=p" bağlantı cümlesini Npgsql'e çevirir
        /// </summary>
        public static string ToPostgres(string pConnectionString)
        {
            DbConnectionStringBuilder Kaynak = new DbConnectionStringBuilder();
            Kaynak.ConnectionString = pConnectionString;
            NpgsqlConnectionStringBuilder Hedef = new NpgsqlConnectionStringBuilder();
            // Npgsql takes "host" as well as "host:port" here.
            Hedef.Host = (string)Kaynak["Data Source"];
            Hedef.Username = (string)Kaynak["User id"];
            Hedef.Password = (string)Kaynak["Password"];
            // Oracle's strings name no catalog, so the login's own database, named like the user, is used.
            Hedef.Database = Kaynak.ContainsKey("Initial Catalog") ? (string)Kaynak["Initial Catalog"] : Hedef.Username;
            return Hedef.ConnectionString;
        }
        /// <summary>
        /// Sorgunun kolon adlarını ve tiplerini okur
        /// </summary>
        public static void ReadColumns(NpgsqlConnection pConnection, string pSql, List<string> pNames, List<Type> pTypes)
        {
            // Only the column layout is read, and the reader is closed at once, so the connection is
            // free for the load that follows.
            using (NpgsqlCommand Kmt = new NpgsqlCommand(pSql, pConnection))
            using (NpgsqlDataReader Rdr = Kmt.ExecuteReader(CommandBehavior.SchemaOnly))
            {
                for (int i = 0; i < Rdr.FieldCount; i++)
                {
                    pNames.Add(Rdr.GetName(i));
                    pTypes.Add(Rdr.GetFieldType(i));
                }
            }
        }
        /// <summary>
        /// Okuyucudaki satırları tabloya ekler
        /// </summary>
        protected void Load(NpgsqlConnection pConnection, IDataReader pReader, string pOverriding)
        {
            List<BulkCopyColumnMapping> Eslesmeler = ColumnMappings.ToList();
            if (Eslesmeler.Count == 0)
            {
                // With no mappings, field i goes to the table's i-th column.
                List<string> Adlar = new List<string>();
                ReadColumns(pConnection, "SELECT * FROM " + DestinationTableName + " WHERE 1=2", Adlar, new List<Type>());
                for (int i = 0; i < pReader.FieldCount; i++)
                    Eslesmeler.Add(new BulkCopyColumnMapping { SourceOrdinal = i, DestinationColumn = Adlar[i] });
            }
            // Column names are quoted as written; the values go as positional parameters.
            string Sql = "INSERT INTO " + DestinationTableName + " (" + string.Join(", ", Eslesmeler.Select(m => "\"" + m.DestinationColumn + "\""))
                + ") " + pOverriding + " VALUES (" + string.Join(", ", Eslesmeler.Select((m, i) => "$" + (i + 1))) + ")";
            bool Devam = true;
            while (Devam)
            {
                // Each BatchSize rows are one transaction; a batch that fails is rolled back when disposed.
                using (NpgsqlTransaction Islem = pConnection.BeginTransaction())
                {
                    int Satir = 0;
                    while ((BatchSize <= 0 || Satir < BatchSize) && (Devam = pReader.Read()))
                    {
                        using (NpgsqlCommand Kmt = new NpgsqlCommand(Sql, pConnection, Islem))
                        {
                            Kmt.CommandTimeout = BulkCopyTimeout;
                            foreach (BulkCopyColumnMapping Eslesme in Eslesmeler)
                            {
                                NpgsqlParameter Prm = new NpgsqlParameter();
                                Prm.Value = pReader.GetValue(Eslesme.SourceOrdinal);
                                // Text and NULL go untyped, so that PostgreSQL parses them into the column's
                                // type, as both real databases convert text on a load.
                                if (Prm.Value is string || Prm.Value is DBNull) Prm.NpgsqlDbType = NpgsqlDbType.Unknown;
                                Kmt.Parameters.Add(Prm);
                            }
                            Kmt.ExecuteNonQuery();
                        }
                        Satir++;
                    }
                    Islem.Commit();
                }
            }
        }
    }
}

/*
 * Reads Name=Value command-line arguments into the public fields of a NetSqlBulkInsertOptions by
 * reflection, prints HasOracleDataAccess when DatabaseType is nonzero, then runs
 * BulkInsertFromFile and turns its outcome into an exit code.
 */
using System;
using System.Reflection;
using NetSqlBulk;

namespace Example
{
    /// <summary>
    /// Kütüphaneyi çağıran programın yerine geçen örnek
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            // Each argument Name=Value sets the public field of that name; the rest keep their defaults.
            NetSqlBulkInsertOptions Options = new NetSqlBulkInsertOptions();
            foreach (string Arg in args)
            {
                // The split is at the first '=', so "FilePath=a=b" sets FilePath to "a=b".
                int Esit = Arg.IndexOf('=');
                FieldInfo Alan = typeof(NetSqlBulkInsertOptions).GetField(Arg.Substring(0, Esit));
                // Convert.ChangeType parses the text into the field's declared type.
                Alan.SetValue(Options, Convert.ChangeType(Arg.Substring(Esit + 1), Alan.FieldType));
            }
            NetSqlBulkInsert Bulk = new NetSqlBulkInsert();
            if (Options.DatabaseType != 0)
                Console.WriteLine("HasOracleDataAccess: " + Bulk.HasOracleDataAccess(Options));
            try
            {
                Bulk.BulkInsertFromFile(Options);
                Console.WriteLine("Loaded " + Options.FilePath + " into " + Options.DestinationTableName);
                return 0;
            }
            catch (Exception e)
            {
                // An exception from the check or the load prints only its message and gives exit
                // code 1, but errors while reading the arguments happen before this try.
                Console.WriteLine(e.Message);
                return 1;
            }
        }
    }
}

/*
 * Loads a delimited text file into a SQL Server or Oracle table through bulk copy.
 * BulkInsertFromFile builds a SqlBulkCopy when DatabaseType is 0 and an OracleBulkCopy otherwise.
 * It wraps the file in MyFileDataReader and hands that reader to WriteToServer, which pulls one
 * line per Read and each field through GetValue. For Oracle, the destination table's column types
 * are read first into a list the reader already holds by reference, so GetValue can convert text
 * to those types. NetSqlBulkInsertOptions carries the connection data, file layout and batching
 * settings, and both public classes are exposed to COM under fixed identifiers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Data.SqlClient;
using System.Data;
using Oracle.DataAccess.Client;

namespace NetSqlBulk
{
    /// <summary>
    /// Exposed to COM under a fixed class identifier so COM clients can create it and call its two
    /// public methods.
    /// </summary>
    [ComVisible(true)]
    [Guid("373806A0-C99A-4362-8B60-4B8A3DDF1A21")]
    public class NetSqlBulkInsert
    {
        /// <summary>
        /// Veritabanına bağlanılıyor mu kontrolü
        /// </summary>
        /// <param name="Options">Ayarlar</param>
        public bool HasOracleDataAccess(NetSqlBulkInsertOptions Options)
        {
            // Opens and at once closes a connection through the Oracle bulk copy object; any
            // exception raised while building the object or opening the connection yields false
            // instead of being passed on.
            try
            {
                OracleBulkCopy Bulk=new OracleBulkCopy("Data Source=" + Options.HostName + ";User id=" + Options.DBUserName + ";Password=" + Options.DBUserPassword + ";");
                Bulk.Connection.Open();
                Bulk.Connection.Close();
                return true;
                
            }
            catch
            {
                return false;
            }
           
        }
        /// <summary>
        /// Tablo adında yalnızca izin verilen karakterler var mı
        /// </summary>
        private static bool IsSafeTableName(string name)
        {
            // Accepts only letters, digits, underscore, dollar, hash and dot, and null or empty
            // gives false. A schema-qualified name such as SCHEMA1.ORDERS passes, while a name
            // with a space, quote or semicolon is refused. This check runs before the name is
            // joined into SQL text in BulkInsertFromFile.
            if (string.IsNullOrEmpty(name)) return false;
            foreach (char c in name)
            {
                if (!(char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '#' || c == '.')) return false;
            }
            return true;
        }
        /// <summary>
        /// Dosyadaki bilgileri veritabanına aktarır
        /// </summary>
        /// <param name="Options">Ayarlar</param>
        public void BulkInsertFromFile(NetSqlBulkInsertOptions Options)
        {
            try
            {
                // Sutunlar maps each destination column name to its .NET type and Tipler holds
                // types by position; both stay empty on the SQL Server path.
                Dictionary<string, Type> Sutunlar = new Dictionary<string, Type>();
                List<Type> Tipler = new List<Type>();
                // The reader gets Tipler by reference before the list is filled, so the types
                // added later in the Oracle branch are the ones GetFieldType and GetValue see. The
                // using block closes the file whether the load ends or fails.
                using (MyFileDataReader reader = new MyFileDataReader(Options, Tipler))
                {
                    SqlBulkCopy Sql = null;
                    OracleBulkCopy Ora = null;
                    try
                    {
                        // KeepIdentity changes only the SQL Server copy, where it keeps identity
                        // values from the file instead of letting the server generate them; both
                        // Oracle branches build the same object. FireTriggers makes SQL Server run
                        // insert triggers for the loaded rows.
                        if (!Options.KeepIdentity)
                        {
                            if (Options.DatabaseType == 0)
                            {
                                Sql = new SqlBulkCopy("Data Source=" + Options.HostName + ";Initial Catalog=" + Options.DatabaseName + ";User id=" + Options.DBUserName + ";Password=" + Options.DBUserPassword + ";", SqlBulkCopyOptions.FireTriggers);
                            }
                            else
                            {
                                Ora = new OracleBulkCopy("Data Source=" + Options.HostName + ";User id=" + Options.DBUserName + ";Password=" + Options.DBUserPassword + ";");
                            }
                        }
                        else
                        {
                            if (Options.DatabaseType == 0)
                            {
                                Sql = new SqlBulkCopy("Data Source=" + Options.HostName + ";Initial Catalog=" + Options.DatabaseName + ";User id=" + Options.DBUserName + ";Password=" + Options.DBUserPassword + ";", SqlBulkCopyOptions.KeepIdentity | SqlBulkCopyOptions.FireTriggers);
                            }
                            else
                            {
                                Ora = new OracleBulkCopy("Data Source=" + Options.HostName + ";User id=" + Options.DBUserName + ";Password=" + Options.DBUserPassword + ";");

                            }

                        }
                        // DatabaseType 0 means SQL Server and any other value means Oracle;
                        // GetValue further singles out the value 2.
                        if (Options.DatabaseType == 0)
                        {
                            Sql.DestinationTableName = Options.DestinationTableName;
                            Sql.BatchSize = Options.BatchSize;
                            Sql.BulkCopyTimeout = Options.BulkCopyTimeout;
                            // The mapping string lists destination column names separated by
                            // semicolons, and source field i maps to the i-th name, so
                            // ID;NAME;PRICE sends field 0 to ID, 1 to NAME and 2 to PRICE. A null
                            // or empty string adds no mappings.
                            if (Options.DestinationColumnMappings !=null)
                            {
                                if (Options.DestinationColumnMappings !="")
                                {
                                List<string> Liste = Options.DestinationColumnMappings.Split(';').ToList();
                                for (int i = 0; i < Liste.Count; i++)
                                {
                                    Sql.ColumnMappings.Add(i, Liste.ElementAt(i));
                                }
                                }
                            }
                            // The reader keeps the bulk copy object so GetValue can look up each
                            // field's mapped destination name while rows are written.
                            reader.SqlBulkCopy = Sql;
                            Sql.WriteToServer(reader);
                            Sql.Close();
                        }
                        else
                        {
                            Ora.DestinationTableName = Options.DestinationTableName;
                            Ora.BatchSize = Options.BatchSize;
                            Ora.BulkCopyTimeout = Options.BulkCopyTimeout;
                            // Opened here because the schema query below runs on this connection
                            // before the copy starts.
                            Ora.Connection.Open();
                            // A refused name throws here, after the connection is open; the catch
                            // below adds row and column indexes to the message, and the finally
                            // block closes the connection.
                            if (!IsSafeTableName(Options.DestinationTableName))
                                throw new ArgumentException("Invalid destination table name.");
                            OracleCommand Kmt=new OracleCommand();
                            Kmt.Connection = Ora.Connection;
                            // WHERE 1=2 returns no rows but still exposes column names and types,
                            // read in table order, so without a mapping list Tipler lines up with
                            // destination positions.
                            Kmt.CommandText = "SELECT * FROM " + Options.DestinationTableName + " WHERE 1=2";
                            Kmt.CommandType = CommandType.Text;
                            OracleDataReader Rdr = Kmt.ExecuteReader();
                            for (int i = 0; i < Rdr.FieldCount; i++)
                            {
                                Type Tip = Rdr.GetFieldType(i);
                                string SutunAdi = Rdr.GetName(i);
                                Tipler.Add(Tip);
                                Sutunlar.Add(SutunAdi, Tip);
                            }
                            Rdr.Close();
                            Kmt.Dispose();
                            if (Options.DestinationColumnMappings != null)
                            {
                                if (Options.DestinationColumnMappings != "")
                                {
                                    // When a mapping list is given, the type list is rebuilt in
                                    // mapping order, so that type i lines up with source field i
                                    // in GetValue. A mapped name that is not in the table adds a null
                                    // type, so its text is passed on unconverted and the types after
                                    // it keep their places.
                                    Tipler.Clear();
                                    List<string> Liste = Options.DestinationColumnMappings.Split(';').ToList();
                                    for (int i = 0; i < Liste.Count; i++)
                                    {
                                        Ora.ColumnMappings.Add(i, Liste.ElementAt(i));
                                        Type Tip = null;
                                        // Column names are matched exactly as written in the
                                        // mapping list, so a name whose case differs from the names
                                        // the schema query returns counts as not in the table.
                                        Sutunlar.TryGetValue(Liste.ElementAt(i), out Tip);
                                        Tipler.Add(Tip);
                                    }
                                }
                            }
                            // Set before WriteToServer because GetValue reads its ColumnMappings
                            // for every value.
                            reader.OracleBulkCopy = Ora;
                            Ora.WriteToServer(reader);
                            Ora.Close();
                        }
                    }
                    catch (Exception e)
                    {
                        // CurrentIndex counts the lines read so far and CurrentColIndex is the
                        // last column requested, so a failure on the third line's second field
                        // reports row 3 and column 1. The original exception is kept as the inner
                        // exception.
                        if (reader != null)
                        {
                            throw new Exception(e.Message + System.Environment.NewLine + "Current Row Index: " + reader.CurrentIndex.ToString() + " - Current Column Index: " + reader.CurrentColIndex.ToString(), e);
                        }
                    }
                    finally
                    {
                        // The Oracle connection is closed also when the load stops with an error.
                        if (Ora != null) Ora.Close();
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }

        }
    }
    /// <summary>
    /// Public fields carry the connection, file layout and copy settings; the constructor supplies
    /// defaults for batching, timeout, terminator and mappings.
    /// </summary>
    [ComVisible(true)]
    [Guid("DB3230C2-85E0-449E-9210-649CCB8D3F60")]
    public class NetSqlBulkInsertOptions
    {
        public string HostName;
        public string DatabaseName;
        public string DBUserName;
        public string DBUserPassword;
        public string DestinationTableName;
        public int BatchSize;
        public int BulkCopyTimeout;
        public string FilePath;
        public string FieldTerminator;
        /// <summary>
        /// Number of fields the reader reports for every line; it must not exceed the fields
        /// actually present on a line. With the default 0, no columns are reported.
        /// </summary>
        public int FieldCount;
        public bool KeepIdentity;
        /// <summary>
        /// 0 selects SQL Server and anything else Oracle; the value 2 also turns on type conversion
        /// in GetValue.
        /// </summary>
        public int DatabaseType;
        public string DestinationColumnMappings;

        /// <summary>
        /// Defaul değerlerinin atanması
        /// </summary>
        public NetSqlBulkInsertOptions()
        {
            // BatchSize is the number of rows sent per batch; BulkCopyTimeout is passed to the
            // bulk copy object as a number of seconds.
            BatchSize = 100000;
            BulkCopyTimeout = 10000;
            FieldTerminator = "\t";
            FieldCount = 0;
            KeepIdentity = false;
            DestinationColumnMappings = "";
        }
    }
    /// <summary>
    /// Presents the text file to bulk copy as an IDataReader, with one line per record and one
    /// field per terminator-separated piece. Values holds the strings from the split, and GetValue
    /// turns them into what is written.
    /// </summary>
    [ComVisible(false)]
    public class MyFileDataReader : IDataReader
    {
        private int fFieldCount;
        private List<Type> TypeList;
        private NetSqlBulkInsertOptions fNetSqlBulkInsertOptions;

        protected StreamReader Stream { get; set; }
        protected bool Eof { get; set; }
        protected string CurrentRecord { get; set; }
        /// <summary>
        /// Held as a one-element array because string.Split with a string separator takes an array.
        /// </summary>
        protected string[] FieldTerminator { get; set; }
        /// <summary>
        /// One-based number of the last line read; it is 0 before the first Read.
        /// </summary>
        public int CurrentIndex { get; set; }
        public int CurrentColIndex { get; set; }
        public SqlBulkCopy SqlBulkCopy { get; set; }
        public OracleBulkCopy OracleBulkCopy { get; set; }

        /// <summary>
        /// Fields of the current line, replaced on each Read by the split result, so its length
        /// follows the line rather than FieldCount.
        /// </summary>
        protected object[] Values;



        /// <summary>
        /// Dosya okuma sınıfı
        /// </summary>
        public MyFileDataReader(NetSqlBulkInsertOptions pNetSqlBulkInsertOptions, List<Type> pTypeList)
        {
            CurrentIndex = 0;
            CurrentColIndex = 0;
            fNetSqlBulkInsertOptions = pNetSqlBulkInsertOptions;
            fFieldCount = pNetSqlBulkInsertOptions.FieldCount;
            FieldTerminator = new string[1];
            FieldTerminator[0] = pNetSqlBulkInsertOptions.FieldTerminator;
            // Reads the file as UTF-8; with detectEncodingFromByteOrderMarks true, a byte order
            // mark at the start switches to the encoding it marks.
            Stream = new StreamReader(pNetSqlBulkInsertOptions.FilePath, System.Text.Encoding.UTF8,true);
            Values = new object[fFieldCount];
            TypeList = pTypeList;
        }
        /// <summary>
        /// Dosya kapatılıyor
        /// </summary>
        public void Close()
        {
            Array.Clear(FieldTerminator, 0, FieldTerminator.Length);
            Array.Clear(Values, 0, Values.Length);
            
            Stream.Close();
            Stream.Dispose();
        }
        public int Depth
        {
            get { return 0; }
        }
        /// <summary>
        /// Tablo şemasını almak için kullanılan method
        /// </summary>
        public DataTable GetSchemaTable()
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Dosya kapalı mı
        /// </summary>
        public bool IsClosed
        {
            // Reports closed once Read has reached the end of the file, even before Close is
            // called; before the first Read it is false.
            get { return Eof; }
        }
        /// <summary>
        /// Sonraki sonuca geçiş ya da ilk sonuca geçiş
        /// </summary>
        public bool NextResult()
        {
            return false;
        }
        /// <summary>
        /// Dosyadaki bir sonraki kaydı okuyor
        /// </summary>
        public bool Read()
        {
            CurrentColIndex = 0;
            // ReadLine returns null at end of file, which sets Eof and makes Read return false,
            // ending the bulk copy's row loop.
            CurrentRecord = Stream.ReadLine();
            Eof = CurrentRecord == null;
            if (!Eof)
            {
                    // StringSplitOptions.None keeps empty pieces, so with a tab terminator the
                    // line a<tab><tab>c gives a, an empty string and c; the empty middle field
                    // becomes DBNull in GetValue.
                    Values = CurrentRecord.Split(FieldTerminator,StringSplitOptions.None);
                    CurrentIndex++;
            }
            return (!Eof);
        }
        /// <summary>
        ///Satır Değkerleri
        /// </summary>
        void Fill(ref object[] values)
        {
            // Splits the current line the same way Read does and replaces the caller's array
            // through the ref parameter.
            values = CurrentRecord.Split(FieldTerminator, StringSplitOptions.None);
        }

        #region Not needed for SqlBulkCopy
        public int RecordsAffected
        {
            get { return -1; }
        }
        #endregion

        /// <summary>
        /// Kolon Sayısı
        /// </summary>
        public int FieldCount
        {
            // Taken from the options rather than from the line, so bulk copy asks for the same
            // number of fields on every row.
            get { return fFieldCount; }
        }
        /// <summary>
        /// Hiç kullanılmıyor
        /// </summary>
        public object this[string name]
        {
            get { throw new NotSupportedException(); }
        }
        public IDataReader GetData(int i)
        {
            // Ordinal 0 returns this reader; any other ordinal gives null.
            if (i == 0) return this;
            else return null;
        }
        /// <summary>
        /// Veri tipi olarak String dönüyor
        /// </summary>
        public string GetDataTypeName(int i)
        {
            return "String";
        }
        /// <summary>
        /// Tip
        /// </summary>
        public Type GetFieldType(int i)
        {
            // On the SQL Server path TypeList is empty, so every column is reported as String. On
            // Oracle the schema or mapping types are used, and positions past the end of the list
            // fall back to String.
            if (TypeList.Count > i)
                return TypeList[i];
            else
                return typeof(System.String);
        }
        /// <summary>
        /// Kolon ismi
        /// </summary>
        public string GetName(int i)
        {
            // Returns the text of field i on the current line rather than a column name.
            return Values[i].ToString();
        }
        /// <summary>
        /// Hiç kullanılmıyor
        /// </summary>
        public int GetOrdinal(string name)
        {
            
            throw new NotSupportedException();
        }
        /// <summary>
        /// Hiç kullanılmıyor
        /// </summary>
        public string GetString(int i)
        {
            return Values[i].ToString();
        }
        /// <summary>
        /// Geçerli kaydın kolon değeri
        /// </summary>
        public object GetValue(int i)
        {
            // Recorded first so the error message in BulkInsertFromFile names the column that was
            // being read.
            CurrentColIndex = i;
            // An empty field is sent as DBNull whatever the column type, so numeric and date
            // columns get NULL instead of a parse attempt.
            if ((string)Values[i] == "") return DBNull.Value;
            else
            {
                if (fNetSqlBulkInsertOptions.DatabaseType == 2)
                {
                    
                    // For fields mapped to KAYITYAPANKUL or DUZELTMEYAPANKUL, the text is cut to
                    // its first 12 characters before any type check. The ColumnMappings count
                    // guard lets fields without a mapping fall through to the type checks.
                    if (OracleBulkCopy.ColumnMappings.Count > i && (OracleBulkCopy.ColumnMappings[i].DestinationColumn == "KAYITYAPANKUL" || OracleBulkCopy.ColumnMappings[i].DestinationColumn == "DUZELTMEYAPANKUL"))
                        return TruncateLongString(Values[i].ToString(), 12);
                    else
                    {

                        // Char, String and byte array columns get the text unchanged. The other
                        // branches parse it with the current culture's formats, so text that does
                        // not parse throws FormatException, ending the load with the row and
                        // column indexes added.
                        if (this.TypeList[i] == typeof(System.Char) || this.TypeList[i] == typeof(char))
                            return (string)Values[i];
                        else if (this.TypeList[i] == typeof(System.String) || this.TypeList[i] == typeof(string))
                            return (string)Values[i];
                        else if (this.TypeList[i] == typeof(System.DateTime))
                            return DateTime.Parse((string)Values[i]);
                        else if (this.TypeList[i] == typeof(System.Int64))
                            return long.Parse((string)Values[i]);
                        else if (this.TypeList[i] == typeof(System.Int32))
                            return int.Parse((string)Values[i]);
                        else if (this.TypeList[i] == typeof(System.Int16))
                            return Int16.Parse((string)Values[i]);
                        else if (this.TypeList[i] == typeof(System.SByte) || this.TypeList[i] == typeof(sbyte))
                            return SByte.Parse((string)Values[i]);
                        else if (this.TypeList[i] == typeof(System.Byte) || this.TypeList[i] == typeof(byte))
                            return Byte.Parse((string)Values[i]);
                        else if (this.TypeList[i] == typeof(System.Decimal) || this.TypeList[i] == typeof(decimal))
                            return Decimal.Parse((string)Values[i]);
                        else if (this.TypeList[i] == typeof(System.Single))
                            return Double.Parse((string)Values[i]);
                        else if (this.TypeList[i] == typeof(System.Double) || this.TypeList[i] == typeof(double))
                            return Double.Parse((string)Values[i]);
                        else if (this.TypeList[i] == typeof(System.Byte[]) || this.TypeList[i] == typeof(byte[]))
                            return (string)Values[i];
                        else
                            return Values[i];
                    }
                }
                else
                {
                    // DatabaseType 1 loads into Oracle, where only OracleBulkCopy is set.
                    string Hedef = null;
                    // Takes the destination name from whichever copy object is set; with no
                    // mapping at position i the name stays null and the text passes through
                    // unchanged.
                    if (SqlBulkCopy != null && SqlBulkCopy.ColumnMappings.Count > i) Hedef = SqlBulkCopy.ColumnMappings[i].DestinationColumn;
                    if (OracleBulkCopy != null && OracleBulkCopy.ColumnMappings.Count > i) Hedef = OracleBulkCopy.ColumnMappings[i].DestinationColumn;
                    if (Hedef == "KAYITYAPANKUL" || Hedef == "DUZELTMEYAPANKUL")
                        return TruncateLongString(Values[i].ToString(), 12);
                    else
                    return Values[i];
                }
            }
        }
        string TruncateLongString(string str, int maxLength)
        {
            // Null or empty input is returned as it is; otherwise Math.Min keeps Substring in
            // range, so a 20-character name becomes its first 12 characters and a 5-character name
            // stays whole.
            if (string.IsNullOrEmpty(str)) return str;
            return str.Substring(0, Math.Min(str.Length, maxLength));
        }
        /// <summary>
        /// Kolon
        /// </summary>
        public int GetValues(object[] values)
        {
            // Re-splits the current line into Values before copying, which gives the same pieces
            // Read already stored.
            Fill(ref Values);
            // Only the first FieldCount values are copied into the caller's array. A line with fewer
            // fields than FieldCount makes the copy throw.
            Array.Copy(Values, values, FieldCount);
            return FieldCount;
        }

        /// <summary>
        /// Hiç kullanılmıyor
        /// </summary>
        public object this[int i]
        {
            get {
                // Empty text reads as null here rather than DBNull, and IsDBNull tests for that
                // null.
                if ((string)Values[i] == "") return null;
                else
                return Values[i]; }
        }
        /// <summary>
        /// Hiç kullanılmıyor
        /// </summary>
        public DateTime GetDateTime(int i)
        {
            // Each typed getter casts the indexer's result, which is the field text or null.
            return (DateTime)this[i];
        }

        /// <summary>
        /// Hiç kullanılmıyor
        /// </summary>
        public decimal GetDecimal(int i)
        {
            return (decimal)this[i];
        }

        /// <summary>
        /// Hiç kullanılmıyor
        /// </summary>
        public double GetDouble(int i)
        {
            return (double)this[i];
        }

        /// <summary>
        /// Hiç kullanılmıyor
        /// </summary>
        public float GetFloat(int i)
        {
            return (float)this[i];
        }

        /// <summary>
        /// Hiç kullanılmıyor
        /// </summary>
        public Guid GetGuid(int i)
        {
            return (Guid)this[i];
        }

        /// <summary>
        /// Hiç kullanılmıyor
        /// </summary>
        public short GetInt16(int i)
        {
            return (Int16)this[i];
        }
        /// <summary>
        /// Hiç kullanılmıyor
        /// </summary>
        public int GetInt32(int i)
        {
            return (Int32)this[i];
        }
        /// <summary>
        /// Hiç kullanılmıyor
        /// </summary>
        public long GetInt64(int i)
        {
            return (Int64)this[i];
        }
        /// <summary>
        /// Hiç kullanılmıyor
        /// </summary>
        public bool IsDBNull(int i)
        {
            return this[i] == null;
        }

        /// <summary>
        /// Hiç kullanılmıyor
        /// </summary>
        public bool GetBoolean(int i)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Hiç kullanılmıyor
        /// </summary>
        public byte GetByte(int i)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Hiç kullanılmıyor
        /// </summary>
        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Hiç kullanılmıyor
        /// </summary>
        public char GetChar(int i)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Hiç kullanılmıyor
        /// </summary>
        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Nesneyi temizliyor
        /// </summary>
        public void Dispose()
        {
            // Dispose runs Close, which is how the using block in BulkInsertFromFile releases the
            // file.
            Close();
        }
    }
}

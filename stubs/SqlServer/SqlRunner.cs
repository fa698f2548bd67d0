// Stand-in for Microsoft SQL Server: runs SQL batches and sp_executesql calls
// on SQLite and encodes the answers as TDS tokens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    internal class SqlRunner : IDisposable
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static readonly DateTime Epoch1900 = new DateTime(1900, 1, 1);
        private static readonly Regex Top = new Regex(@"^\s*SELECT\s+TOP\s*\(?\s*(\d+)\s*\)?\s", RegexOptions.IgnoreCase);
        private static readonly Regex SetOptions = new Regex(@"^(\s*SET\s+[\w\s,]+?\s+(ON|OFF)\s*;?)+|(\s+SET\s+\w+\s+(ON|OFF)\s*;?\s*)+$", RegexOptions.IgnoreCase);
        private readonly SqliteConnection db;

        public SqlRunner(SqliteConnection db)
        {
            this.db = db;
        }

        public void Dispose()
        {
            db.Dispose();
        }

        public byte[] Batch(byte[] data)
        {
            int skip = BitConverter.ToInt32(data, 0); // ALL_HEADERS
            if (skip < 4 || skip > data.Length)
                skip = 0;
            return Execute(Encoding.Unicode.GetString(data, skip, data.Length - skip), null, null, false);
        }

        public byte[] Rpc(byte[] data)
        {
            try
            {
                var r = new BinaryReader(new MemoryStream(data));
                r.ReadBytes(r.ReadInt32() - 4); // ALL_HEADERS
                int nameLength = r.ReadUInt16();
                string proc = nameLength == 0xFFFF
                    ? (r.ReadUInt16() == 10 ? "sp_executesql" : "procedure id")
                    : Encoding.Unicode.GetString(r.ReadBytes(2 * nameLength));
                if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                    return Failure("Stored procedure '" + proc + "' is not supported.", true);
                r.ReadUInt16(); // option flags
                var names = new List<string>();
                var values = new List<object>();
                while (r.BaseStream.Position < data.Length && data[r.BaseStream.Position] < 0x80)
                {
                    names.Add(Encoding.Unicode.GetString(r.ReadBytes(2 * r.ReadByte())));
                    r.ReadByte(); // status flags
                    values.Add(ReadValue(r));
                }
                return Execute(Convert.ToString(values[0]), names, values, true);
            }
            catch (Exception e)
            {
                return Failure(e.Message, true);
            }
        }

        public static byte[] Failure(string message, bool rpc)
        {
            var w = new TokenWriter();
            // Every error has number 50000 and the caught message, unlike SQL Server, which
            // reports each error's own number.
            w.Error(50000, message);
            if (rpc)
            {
                w.Write((byte)0x79); // RETURNSTATUS
                w.Write(1);
            }
            w.Done(rpc ? 0xFE : 0xFD, 0x02, 0, 0);
            return w.ToArray();
        }

        private byte[] Execute(string sql, List<string> names, List<object> values, bool rpc)
        {
            var w = new TokenWriter();
            int done = rpc ? 0xFF : 0xFD;
            int affected = -1;
            try
            {
                // Leading and trailing SET option statements are dropped and have no effect, while
                // SQL Server applies them.
                sql = SetOptions.Replace(sql, "");
                // Only SELECT TOP n becomes LIMIT n; the rest runs as SQLite SQL, so T-SQL forms
                // that SQLite lacks fail here.
                Match top = Top.Match(sql);
                if (top.Success)
                    sql = "SELECT " + sql.Substring(top.Length).TrimEnd(' ', '\t', '\r', '\n', ';') + " LIMIT " + top.Groups[1].Value;
                if (sql.Trim().Length > 0)
                {
                    using (var cmd = new SqliteCommand(sql, db))
                    {
                        // Parameters from index 2 on are bound by name; the parameter-definition
                        // string in index 1 is not read, so its declared types are not applied as
                        // SQL Server applies them.
                        for (int i = 2; names != null && i < names.Count; i++)
                            cmd.Parameters.AddWithValue(names[i], Bind(values[i]));
                        using (SqliteDataReader reader = cmd.ExecuteReader())
                        {
                            do
                            {
                                if (reader.FieldCount > 0)
                                    WriteResult(w, reader, done);
                            } while (reader.NextResult());
                            affected = reader.RecordsAffected;
                        }
                    }
                }
                if (rpc)
                {
                    if (affected >= 0)
                        w.Done(done, 0x11, 0, affected);
                    w.Write((byte)0x79); // RETURNSTATUS
                    w.Write(0);
                    w.Done(0xFE, 0, 0, 0);
                }
                else
                {
                    w.Done(done, affected >= 0 ? 0x10 : 0, 0, Math.Max(affected, 0));
                }
            }
            catch (Exception e)
            {
                return Failure(e.Message, rpc);
            }
            return w.ToArray();
        }

        private static object Bind(object value)
        {
            if (value is DateTime)
            {
                var d = (DateTime)value;
                return d.ToString(d.Millisecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.fff", Inv);
            }
            if (value is bool)
                return (bool)value ? 1L : 0L;
            return value;
        }

        // Column kinds: i int, l bigint, f float, b bit, d datetime, s nvarchar; by declared type, else by value.
        private static readonly string[] TypeWords = { "DATE", "TIME", "BIGINT", "INT", "BIT", "BOOL", "CHAR", "TEXT", "CLOB", "REAL", "FLOA", "DOUB", "DEC", "NUM", "MONEY" };
        private const string TypeKinds = "ddlibbsssffffff";

        /// <summary>
        /// Columns are described by this guess rather than their declared SQL Server type, so
        /// decimal and money come back as float, date as datetime and varchar as nvarchar.
        /// </summary>
        private static char Kind(string declared, List<object[]> rows, int c)
        {
            string t = (declared ?? "").ToUpperInvariant();
            for (int i = 0; i < TypeWords.Length; i++)
                if (t.Contains(TypeWords[i]))
                    return TypeKinds[i];
            char kind = 's';
            foreach (object[] row in rows)
            {
                object v = row[c];
                if (v is double || v is string)
                    return v is double ? 'f' : 's';
                if (v is long && (long)v != (int)(long)v)
                    return 'l';
                if (v is long)
                    kind = 'i';
            }
            return kind;
        }

        // TYPE_INFO of the fixed kinds: INTN 4, INTN 8, FLTN 8, BITN 1, DATETIMN 8.
        private const string FixedKinds = "ilfbd";
        private static readonly byte[] FixedTypes = { 0x26, 0x26, 0x6D, 0x68, 0x6F };
        private static readonly byte[] FixedLengths = { 4, 8, 8, 1, 8 };

        private static void WriteResult(TokenWriter w, SqliteDataReader reader, int done)
        {
            int n = reader.FieldCount;
            var names = new string[n];
            var declared = new string[n];
            for (int c = 0; c < n; c++)
            {
                names[c] = reader.GetName(c) ?? "";
                declared[c] = reader.GetDataTypeName(c);
            }
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var row = new object[n];
                reader.GetValues(row);
                rows.Add(row);
            }
            var kinds = new char[n];
            var plp = new bool[n];
            w.Write((byte)0x81);
            w.Write((ushort)n);
            for (int c = 0; c < n; c++)
            {
                kinds[c] = Kind(declared[c], rows, c);
                int k = FixedKinds.IndexOf(kinds[c]);
                w.Write(0);          // user type
                w.Write((ushort)1);  // nullable
                if (k >= 0)
                {
                    w.Write(FixedTypes[k]);
                    w.Write(FixedLengths[k]);
                }
                else
                {
                    foreach (object[] row in rows)
                        plp[c] |= Convert.ToString(row[c], Inv).Length > 4000;
                    w.Write((byte)0xE7);
                    // Strings go out as nvarchar(4000), or nvarchar(max) when any value exceeds
                    // 4000 characters, whatever length the column declares.
                    w.Write((ushort)(plp[c] ? 0xFFFF : 8000));
                    w.Write(TokenWriter.Collation);
                }
                w.BVarChar(names[c]);
            }
            foreach (object[] row in rows)
            {
                w.Write((byte)0xD1);
                for (int c = 0; c < n; c++)
                    WriteValue(w, kinds[c], plp[c], row[c]);
            }
            w.Done(done, 0x11, 0xC1, rows.Count);
        }

        private static void WriteValue(TokenWriter w, char kind, bool plp, object v)
        {
            bool isNull = v == null || v is DBNull;
            int k = FixedKinds.IndexOf(kind);
            if (k >= 0)
                w.Write(isNull ? (byte)0 : FixedLengths[k]);
            if (isNull && plp)
                w.Write(ulong.MaxValue);
            else if (isNull && k < 0)
                w.Write((ushort)0xFFFF);
            if (isNull)
                return;
            if (kind == 'i')
                w.Write(unchecked((int)Convert.ToInt64(v, Inv)));
            else if (kind == 'l')
                w.Write(Convert.ToInt64(v, Inv));
            else if (kind == 'f')
                w.Write(Convert.ToDouble(v, Inv));
            else if (kind == 'b')
                w.Write(Convert.ToBoolean(v, Inv));
            else if (kind == 'd')
            {
                DateTime d = Convert.ToDateTime(v, Inv);
                long ticks = (long)Math.Round(d.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                w.Write((d.Date - Epoch1900).Days + (int)(ticks / (300 * 86400)));
                w.Write((uint)(ticks % (300 * 86400)));
            }
            else
            {
                byte[] b = Encoding.Unicode.GetBytes(Convert.ToString(v, Inv));
                if (plp)
                    w.Write((ulong)b.Length);
                if (plp && b.Length > 0)
                    w.Write(b.Length);
                if (!plp)
                    w.Write((ushort)b.Length);
                w.Write(b);
                if (plp)
                    w.Write(0);
            }
        }

        // Reads one RPC parameter: TYPE_INFO, then the value (DBNull for null).
        private static object ReadValue(BinaryReader r)
        {
            byte type = r.ReadByte();
            switch (type)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6F: // INTN, BITN, FLTN, DATETIMN
                    r.ReadByte();
                    byte[] b = r.ReadBytes(r.ReadByte());
                    if (b.Length == 0)
                        return DBNull.Value;
                    if (type == 0x68)
                        return b[0] != 0;
                    if (type == 0x6F)
                        return DateTimeOf(b);
                    if (type == 0x6D)
                        return b.Length == 4 ? BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
                    return b.Length == 1 ? b[0] : b.Length == 2 ? BitConverter.ToInt16(b, 0)
                        : b.Length == 4 ? BitConverter.ToInt32(b, 0) : BitConverter.ToInt64(b, 0);
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: // NVARCHAR, NCHAR, VARCHAR, CHAR
                    int max = r.ReadUInt16();
                    r.ReadBytes(5);
                    if (max == 0xFFFF)
                        return Decode(type, ReadPlp(r));
                    int length = r.ReadUInt16();
                    return Decode(type, length == 0xFFFF ? null : r.ReadBytes(length));
                case 0x63: case 0x23: // NTEXT, TEXT
                    r.ReadBytes(9);
                    int size = r.ReadInt32();
                    return Decode(type, size < 0 ? null : r.ReadBytes(size));
                default:
                    // Other types, such as decimal, uniqueidentifier or varbinary, are refused,
                    // though SQL Server accepts them.
                    throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not supported.");
            }
        }

        private static byte[] ReadPlp(BinaryReader r)
        {
            if (r.ReadUInt64() == ulong.MaxValue)
                return null;
            var ms = new MemoryStream();
            for (int chunk = r.ReadInt32(); chunk > 0; chunk = r.ReadInt32())
                ms.Write(r.ReadBytes(chunk), 0, chunk);
            return ms.ToArray();
        }

        private static object Decode(byte type, byte[] data)
        {
            if (data == null)
                return DBNull.Value;
            bool unicode = type == 0xE7 || type == 0xEF || type == 0x63;
            return (unicode ? Encoding.Unicode : Encoding.GetEncoding(1252)).GetString(data);
        }

        private static DateTime DateTimeOf(byte[] b)
        {
            if (b.Length == 4) // smalldatetime
                return Epoch1900.AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2));
            return Epoch1900.AddDays(BitConverter.ToInt32(b, 0))
                .AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) * 10.0 / 3.0));
        }
    }
}

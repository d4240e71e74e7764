// Stands in for the Bravatec server side (its SQL Server database), which cannot be had here:
// an SQLite file built from schema.sql and seed.sql, on which the procedures' SQL files run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace BravatecServices
{
    /// <summary>The rows of one result set: column names and one value array per row (null for SQL NULL).</summary>
    public sealed class ResultSet
    {
        public string[] Columns = new string[0];
        public List<object[]> Rows = new List<object[]>();
    }

    public sealed class Database
    {
        public const string DateFormat = "yyyy-MM-ddTHH:mm:ss";

        static readonly Regex ParameterName = new Regex(@"(?<![\w@])@([A-Za-z_]\w*)", RegexOptions.Compiled);

        readonly string _connectionString;
        readonly object _gate = new object();
        readonly byte[] _storageKey = RandomNumberGenerator.GetBytes(32);

        public string FilePath { get; }
        public int SessionMinutes { get; }
        public int TokenMinutes { get; }

        Database(string filePath, int sessionMinutes, int tokenMinutes)
        {
            FilePath = filePath;
            SessionMinutes = sessionMinutes;
            TokenMinutes = tokenMinutes;
            _connectionString = new SqliteConnectionStringBuilder { DataSource = filePath, Pooling = false }.ToString();
        }

        /// <summary>Creates the database afresh at the path from schema.sql and seed.sql in the folder given.</summary>
        public static Database Create(string filePath, string scriptFolder, int sessionMinutes, int tokenMinutes)
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            var db = new Database(filePath, sessionMinutes, tokenMinutes);
            db.Run(File.ReadAllText(Path.Combine(scriptFolder, "schema.sql")), null);
            db.Run(File.ReadAllText(Path.Combine(scriptFolder, "seed.sql")), null);
            return db;
        }

        public static string Now()
        {
            return DateTime.UtcNow.ToString(DateFormat);
        }

        /// <summary>
        /// Runs the statements of a script in one transaction and returns the last result set (empty when none).
        /// Every @Name in the script is bound from the arguments (matched case-insensitively), or to NULL when absent.
        /// </summary>
        public ResultSet Run(string sql, IDictionary<string, object> args)
        {
            lock (_gate)
            {
                using (var connection = new SqliteConnection(_connectionString))
                {
                    connection.Open();
                    // the uploads' base64 parts become bytes in SQL: unhex(group_concat(hex(base64_decode(part)), ''))
                    connection.CreateFunction("base64_decode", (string text) => text == null ? null : Convert.FromBase64String(text));
                    // the access query of a stored file's address: storage_signature(container, file, expiry)
                    connection.CreateFunction("storage_signature", (string container, string file, string expires) => StorageSignature(container, file, expires));
                    using (var transaction = connection.BeginTransaction())
                    using (var command = connection.CreateCommand())
                    {
                        command.Transaction = transaction;
                        command.CommandText = sql;
                        foreach (var name in ParameterName.Matches(sql).Select(m => m.Groups[1].Value).Distinct())
                        {
                            object value = null;
                            if (args != null)
                            {
                                args.TryGetValue(name, out value);
                            }
                            command.Parameters.AddWithValue("@" + name, value ?? DBNull.Value);
                        }

                        var last = new ResultSet();
                        using (var reader = command.ExecuteReader())
                        {
                            do
                            {
                                if (reader.FieldCount == 0)
                                {
                                    continue;
                                }
                                var set = new ResultSet { Columns = new string[reader.FieldCount] };
                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    set.Columns[i] = reader.GetName(i);
                                }
                                while (reader.Read())
                                {
                                    var row = new object[reader.FieldCount];
                                    for (int i = 0; i < row.Length; i++)
                                    {
                                        row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                                    }
                                    set.Rows.Add(row);
                                }
                                last = set;
                            }
                            while (reader.NextResult());
                        }
                        transaction.Commit();
                        return last;
                    }
                }
            }
        }

        /// <summary>The signature of read access to a stored file until a time (the key is this server's own, made at start).</summary>
        public string StorageSignature(string container, string file, string expires)
        {
            using (var hmac = new HMACSHA256(_storageKey))
            {
                return Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(container + "\n" + file + "\n" + expires))).ToLowerInvariant();
            }
        }

        /// <summary>The first value of the last result set, or null.</summary>
        public object Scalar(string sql, IDictionary<string, object> args)
        {
            var result = Run(sql, args);
            return result.Rows.Count > 0 && result.Columns.Length > 0 ? result.Rows[0][0] : null;
        }

        /// <summary>True when the session exists, was not ended and has not expired; each use extends it.</summary>
        public bool TouchSession(string session)
        {
            if (string.IsNullOrEmpty(session))
            {
                return false;
            }
            var now = DateTime.UtcNow;
            var touched = Scalar(
                "UPDATE UserSessions SET Expires = @Expires WHERE Session_Guid = @Session AND Ended IS NULL AND Expires > @Now; SELECT changes();",
                Args(("Session", session), ("Now", now.ToString(DateFormat)), ("Expires", now.AddMinutes(SessionMinutes).ToString(DateFormat))));
            return Convert.ToInt64(touched) == 1;
        }

        public static Dictionary<string, object> Args(params (string Name, object Value)[] values)
        {
            var args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var (name, value) in values)
            {
                args[name] = value;
            }
            return args;
        }
    }
}

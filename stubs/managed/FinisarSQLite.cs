// Stand-in for Finisar.SQLite, the ADO.NET provider the code was written against.
// It hands every call on to Mono.Data.Sqlite (Mono's own provider over libsqlite3).
using System.Data;
using Mono.Data.Sqlite;

namespace Finisar.SQLite
{
    /// <summary>
    /// Here it implements only IDisposable, whereas an ADO.NET provider's connection such as
    /// Finisar.SQLite's implements IDbConnection, so it cannot go where an IDbConnection is
    /// expected.
    /// </summary>
    public class SQLiteConnection : System.IDisposable
    {
        internal readonly SqliteConnection Inner;

        // "Data Source=<path>;Version=3;New=False;Compress=True;": the path may use '\' as on Windows.
        public SQLiteConnection(string connectionString)
        {
            Inner = new SqliteConnection(connectionString.Replace('\\', '/').Replace("Compress=True;", ""));
        }

        public ConnectionState State { get { return Inner.State; } }
        public void Open() { Inner.Open(); }
        public void Close() { Inner.Close(); }
        public void Dispose() { Inner.Dispose(); }
        public SQLiteCommand CreateCommand() { return new SQLiteCommand(Inner.CreateCommand()); }
    }

    public class SQLiteCommand : System.IDisposable
    {
        readonly SqliteCommand inner;
        internal SQLiteCommand(SqliteCommand command) { inner = command; }

        public string CommandText { get { return inner.CommandText; } set { inner.CommandText = value; } }
        public int ExecuteNonQuery() { return inner.ExecuteNonQuery(); }
        public SQLiteDataReader ExecuteReader() { return new SQLiteDataReader(inner.ExecuteReader()); }
        public void Dispose() { inner.Dispose(); }
    }

    public class SQLiteDataReader : System.IDisposable
    {
        readonly SqliteDataReader inner;
        internal SQLiteDataReader(SqliteDataReader reader) { inner = reader; }

        public object this[string name] { get { return inner[name]; } }
        public bool Read() { return inner.Read(); }
        public void Close() { inner.Close(); }
        public void Dispose() { inner.Dispose(); }
    }

    public class SQLiteDataAdapter
    {
        readonly SqliteDataAdapter inner;
        public SQLiteDataAdapter(string selectText, SQLiteConnection connection)
        {
            inner = new SqliteDataAdapter(selectText, connection.Inner);
        }

        public int Fill(DataSet dataSet) { return inner.Fill(dataSet); }
    }
}

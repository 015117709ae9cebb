// Stand-in for SQL Server: not the real server. An ADO.NET provider whose connection
// and command wrap Mono.Data.Sqlite's and hand the given T-SQL on to SQLite, after
// rewriting the few T-SQL forms that SQLite lacks. Registered in Web.config under
// system.data/DbProviderFactories; a real SQL Server takes its place there.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerZastepca
{
    public sealed class Fabryka : DbProviderFactory
    {
        public static readonly Fabryka Instance = new Fabryka();

        public override DbConnection CreateConnection() { return new Polaczenie(); }
        public override DbCommand CreateCommand() { return new Polecenie(new SqliteCommand()); }
        public override DbParameter CreateParameter() { return new SqliteParameter(); }
    }

    // Connection string: "Data Source=<database file>;Schema=<T-SQL that creates it>",
    // both relative to the application's folder.
    public sealed class Polaczenie : DbConnection
    {
        readonly SqliteConnection sqlite = new SqliteConnection();
        string polaczenie = "", plik = "", schemat = "";

        public override string ConnectionString
        {
            get { return polaczenie; }
            set
            {
                polaczenie = value ?? "";
                var czesci = new DbConnectionStringBuilder { ConnectionString = polaczenie };
                plik = Sciezka(czesci, "Data Source");
                schemat = Sciezka(czesci, "Schema");
                sqlite.ConnectionString = "Data Source=" + plik;
            }
        }

        static string Sciezka(DbConnectionStringBuilder czesci, string klucz)
        {
            object wartosc;
            return czesci.TryGetValue(klucz, out wartosc) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, (string)wartosc) : "";
        }

        /// <summary>
        /// Creates a missing database file and its folder, then runs the Schema script on the new
        /// file; SqlConnection.Open only connects to an existing database.
        /// </summary>
        public override void Open()
        {
            bool nowa = !File.Exists(plik);
            Directory.CreateDirectory(Path.GetDirectoryName(plik));
            sqlite.Open();
            if (nowa && schemat != "")
            {
                using (DbCommand komenda = CreateCommand())
                {
                    komenda.CommandText = File.ReadAllText(schemat);
                    komenda.ExecuteNonQuery();
                }
            }
        }

        public override void Close() { sqlite.Close(); }
        /// <summary>
        /// Gives the file name without extension, for example testy for testy.sqlite, where
        /// SqlConnection.Database gives the current database's name.
        /// </summary>
        public override string Database { get { return Path.GetFileNameWithoutExtension(plik); } }
        public override string DataSource { get { return plik; } }
        public override string ServerVersion { get { return sqlite.ServerVersion; } }
        public override ConnectionState State { get { return sqlite.State; } }
        /// <summary>
        /// Always throws here, whereas SqlConnection.ChangeDatabase switches to the named database.
        /// </summary>
        public override void ChangeDatabase(string nazwa) { throw new NotSupportedException(); }
        protected override DbTransaction BeginDbTransaction(IsolationLevel poziom) { return sqlite.BeginTransaction(poziom); }
        protected override DbCommand CreateDbCommand() { return new Polecenie(sqlite.CreateCommand()) { Connection = this }; }

        internal SqliteConnection Sqlite { get { return sqlite; } }

        protected override void Dispose(bool zwolnij)
        {
            if (zwolnij) { sqlite.Dispose(); }
            base.Dispose(zwolnij);
        }
    }

    public sealed class Polecenie : DbCommand
    {
        readonly SqliteCommand sqlite;
        Polaczenie polaczenie;

        internal Polecenie(SqliteCommand sqlite) { this.sqlite = sqlite; }

        public override string CommandText
        {
            get { return sqlite.CommandText; }
            // The text is rewritten when set, so reading CommandText back gives the rewritten SQL;
            // SqlCommand keeps the text as given.
            set { sqlite.CommandText = Przepisz(value ?? ""); }
        }

        // The T-SQL that SQLite lacks, rewritten; nothing else changes.
        public static string Przepisz(string sql)
        {
            Match top = Regex.Match(sql, @"^\s*select\s+top\s+(\d+)\s+", RegexOptions.IgnoreCase);
            if (top.Success)
            {
                sql = "select " + sql.Substring(top.Length).TrimEnd().TrimEnd(';') + " limit " + top.Groups[1].Value;
            }
            sql = Regex.Replace(sql, @"\btop\s+\d+\s+", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bisnull\s*\(", "ifnull(", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bgetdate\s*\(\s*\)", "datetime('now','localtime')", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bint\s+identity\s*\(\s*1\s*,\s*1\s*\)", "integer", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\s*\(\s*max\s*\)", "", RegexOptions.IgnoreCase);
            return Regex.Replace(sql, @"\bcreate\s+table\b[^;]*", tabela => Regex.Replace(tabela.Value, @"(?<=\w\s+)(datetime|date)\b", "text", RegexOptions.IgnoreCase), RegexOptions.IgnoreCase);
        }

        public override int CommandTimeout { get { return sqlite.CommandTimeout; } set { sqlite.CommandTimeout = value; } }
        public override CommandType CommandType { get { return sqlite.CommandType; } set { sqlite.CommandType = value; } }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get { return sqlite.UpdatedRowSource; } set { sqlite.UpdatedRowSource = value; } }
        protected override DbParameterCollection DbParameterCollection { get { return sqlite.Parameters; } }
        protected override DbTransaction DbTransaction { get { return sqlite.Transaction; } set { sqlite.Transaction = (SqliteTransaction)value; } }

        protected override DbConnection DbConnection
        {
            get { return polaczenie; }
            set
            {
                polaczenie = (Polaczenie)value;
                sqlite.Connection = polaczenie == null ? null : polaczenie.Sqlite;
            }
        }

        public override void Cancel() { sqlite.Cancel(); }
        public override void Prepare() { sqlite.Prepare(); }
        protected override DbParameter CreateDbParameter() { return sqlite.CreateParameter(); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior zachowanie) { return sqlite.ExecuteReader(zachowanie); }
        public override int ExecuteNonQuery() { return sqlite.ExecuteNonQuery(); }
        public override object ExecuteScalar() { return sqlite.ExecuteScalar(); }

        protected override void Dispose(bool zwolnij)
        {
            if (zwolnij) { sqlite.Dispose(); }
            base.Dispose(zwolnij);
        }
    }
}

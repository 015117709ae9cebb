/*
 * Runs parameterized SQL through the ADO.NET provider named by a configured connection string,
 * opening a new connection for each call, and turns results into strings or bytes with fixed
 * markers: "błąd" when the call failed and "!pusta!" when no row came back. Readers pass through
 * Wiersze and writers through Zmien into WykonajIU, which catches any exception, logs it to Log_WS
 * and returns null, and each public method maps that null to its own marker. Values bind by
 * position as @p0, @p1 and so on, so their order must follow the placeholders in the SQL. All
 * state is set in the constructor and only read afterwards.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Linq;

namespace cybevex
{
    public class Polaczenie_Baza
    {
        ConnectionStringSettings ustawienia;
        DbProviderFactory fabryka;
        /// <summary>
        /// Written into the modul column of every Log_WS row this instance adds.
        /// </summary>
        string modul;

        // "SQL_Authentication": the connection string of that name carries the login
        public Polaczenie_Baza(string nazwa, string uwierzytelnianie, string modul)
        {
            // A name absent from the configuration gives null here, and the next line then throws,
            // so the constructor fails.
            ustawienia = ConfigurationManager.ConnectionStrings[nazwa];
            fabryka = DbProviderFactories.GetFactory(ustawienia.ProviderName);
            this.modul = modul;
        }

        // One connection for each call; values bound as @p0, @p1, ...
        private T Wykonaj<T>(string komenda, object[] wartosci, Func<DbCommand, T> praca)
        {
            // The connection is disposed when this block ends, so praca must be done with the
            // command and any reader before it returns; Wiersze copies the rows into a list inside
            // the callback for this reason.
            using (DbConnection polaczenie = fabryka.CreateConnection())
            {
                polaczenie.ConnectionString = ustawienia.ConnectionString;
                polaczenie.Open();
                using (DbCommand polecenie = polaczenie.CreateCommand())
                {
                    polecenie.CommandText = komenda;
                    for (int i = 0; i < wartosci.Length; i++)
                    {
                        DbParameter parametr = polecenie.CreateParameter();
                        parametr.ParameterName = "@p" + i;
                        // A null value is sent as DBNull.Value, so it reaches the database as SQL
                        // NULL.
                        parametr.Value = wartosci[i] ?? DBNull.Value;
                        polecenie.Parameters.Add(parametr);
                    }
                    return praca(polecenie);
                }
            }
        }

        // The work on one connection; on an error it goes to the log and the answer is null
        private T WykonajIU<T>(string user, string g, string idurzadzenia, string komenda, object[] wartosci, Func<DbCommand, T> praca)
        {
            try
            {
                return Wykonaj(komenda, wartosci, praca);
            }
            catch (Exception ex)
            {
                // The log entry holds the SQL text and the exception message, not the bound
                // values.
                dologuBłądIU(user, g, idurzadzenia, "Błąd:" + komenda + ":" + ex.Message);
                // For the result types used here, a list and int?, this is null, which callers
                // read as failure.
                return default(T);
            }
        }

        // The named columns of every row
        private List<object[]> Wiersze(string user, string g, string idurzadzenia, string komenda, string[] kolumny, object[] wartosci)
        {
            return WykonajIU(user, g, idurzadzenia, komenda, wartosci, polecenie =>
            {
                var wiersze = new List<object[]>();
                using (DbDataReader czytnik = polecenie.ExecuteReader())
                {
                    var nazwy = Enumerable.Range(0, czytnik.FieldCount).Select(czytnik.GetName).ToList();
                    // Each requested column is found by name among the result's columns, ignoring
                    // case; the first match wins and an absent name gives -1. Output values follow
                    // the order of kolumny, not of the SELECT: for result columns (id, nazwa) and
                    // kolumny {"NAZWA"}, each row becomes a one-item array holding nazwa.
                    int[] numery = kolumny.Select(k => nazwy.FindIndex(n => string.Equals(n, k, StringComparison.OrdinalIgnoreCase))).ToArray();
                    while (czytnik.Read())
                    {
                        wiersze.Add(numery.Select(n => czytnik.GetValue(n)).ToArray());
                    }
                }
                return wiersze;
            });
        }

        private List<string[]> WierszeTekst(string user, string g, string idurzadzenia, string komenda, string[] kolumny, object[] wartosci)
        {
            var wiersze = Wiersze(user, g, idurzadzenia, komenda, kolumny, wartosci);
            // Convert.ToString turns a database NULL (DBNull) into "", while a null list stays
            // null to carry the failure on.
            return wiersze == null ? null : wiersze.Select(w => w.Select(v => Convert.ToString(v)).ToArray()).ToList();
        }

        // The number of rows changed
        private int? Zmien(string user, string g, string idurzadzenia, string komenda, object[] wartosci)
        {
            // The affected-row count, or null when the command threw; 0 is a success.
            return WykonajIU<int?>(user, g, idurzadzenia, komenda, wartosci, polecenie => polecenie.ExecuteNonQuery());
        }

        public bool IsTokenOkIU(string user, string g, string idurzadzenia)
        {
            string[] dana = SQL_Select(user, g, idurzadzenia, "Select count(*) as ile from Urzadzenia where id_urzadzenia=@p0 and login=@p1 and token=@p2", new[] { "ile" }, idurzadzenia, user, g);
            // Values bind as @p0 device, @p1 login, @p2 token. count(*) always yields one row, so
            // dana[0] is the count or "błąd" when the query failed; any non-zero count passes.
            return dana[0] != "błąd" && dana[0] != "0";
        }

        public bool IsTokenOkIU(string user, string g, string idurzadzenia, string metoda)
        {
            if (IsTokenOkIU(user, g, idurzadzenia))
            {
                return true;
            }
            // Only this overload logs a refusal, as an error row naming the caller's method.
            dologuBłądIU(user, g, idurzadzenia, "Odmowa:" + metoda);
            return false;
        }

        public string[] SQL_Select(string user, string g, string idurzadzenia, string komenda, string[] kolumny, params object[] wartosci)
        {
            var wiersze = WierszeTekst(user, g, idurzadzenia, komenda, kolumny, wartosci);
            if (wiersze == null)
            {
                return new[] { "błąd" };
            }
            // Rows are flattened in order: (a,b) and (c,d) give {a,b,c,d}, so callers must know
            // the column count to split them back.
            return wiersze.Count == 0 ? new[] { "!pusta!" } : wiersze.SelectMany(w => w).ToArray();
        }

        public byte[] SQL_Select_byte(string user, string g, string idurzadzenia, string komenda, string[] kolumny)
        {
            var wiersze = Wiersze(user, g, idurzadzenia, komenda, kolumny, new object[0]);
            if (wiersze == null)
            {
                return new byte[2];
            }
            // The length tells the cases apart: two zero bytes for a failure, one zero byte for no
            // rows or a first value that is not a byte array, otherwise the first column of the
            // first row, with later rows ignored.
            return wiersze.Count == 0 ? new byte[1] : wiersze[0][0] as byte[] ?? new byte[1];
        }

        public string SQL_Select_ciag(string user, string g, string idurzadzenia, string komenda, string[] kolumny)
        {
            var wiersze = WierszeTekst(user, g, idurzadzenia, komenda, kolumny, new object[0]);
            // All values of all rows are joined with ";", so (a,b),(c,d) give "a;b;c;d"; no rows
            // give "" with no "!pusta!" marker.
            return wiersze == null ? "błąd" : string.Join(";", wiersze.SelectMany(w => w));
        }

        public string SQL_Select_ciag_PZ_pusta(string user, string g, string idurzadzenia, string komenda, string[] kolumny)
        {
            var wiersze = WierszeTekst(user, g, idurzadzenia, komenda, kolumny, new object[0]);
            if (wiersze == null)
            {
                return "błąd";
            }
            // Rows are joined with "|" and values within a row with ";": (a,b),(c,d) give
            // "a;b|c;d".
            return wiersze.Count == 0 ? "!pusta!" : string.Join("|", wiersze.Select(w => string.Join(";", w)));
        }

        public string WykonajIIN(string user, string g, string idurzadzenia, string komenda, params object[] wartosci)
        {
            // Any row count, 0 included, counts as done; only an exception gives "błąd".
            return Zmien(user, g, idurzadzenia, komenda, wartosci) == null ? "błąd" : "wykonano";
        }

        public string WykonajUPD(string user, string g, string idurzadzenia, string komenda, params object[] wartosci)
        {
            return WykonajIIN(user, g, idurzadzenia, komenda, wartosci);
        }

        public string WykonajDEL(string user, string g, string idurzadzenia, string komenda, params object[] wartosci)
        {
            return WykonajIIN(user, g, idurzadzenia, komenda, wartosci);
        }

        public string WykonajDEL_pusta(string user, string g, string idurzadzenia, string komenda, params object[] wartosci)
        {
            int? ile = Zmien(user, g, idurzadzenia, komenda, wartosci);
            // Unlike WykonajIIN, a statement that changed no row gives "!pusta!", which lets a
            // caller fall back to an insert.
            return ile == null ? "błąd" : ile == 0 ? "!pusta!" : "wykonano";
        }

        public void dologuIU(string user, string g, string idurzadzenia, string tekst)
        {
            doLogu(user, idurzadzenia, 0, tekst);
        }

        public void dologuBłądIU(string user, string g, string idurzadzenia, string tekst)
        {
            // blad is 1 for these rows and 0 for those written by dologuIU.
            doLogu(user, idurzadzenia, 1, tekst);
        }

        private void doLogu(string user, string idurzadzenia, int blad, string tekst)
        {
            try
            {
                // Calls Wykonaj rather than WykonajIU, so a failing log insert does not try to log
                // itself again; that failure is dropped by the empty catch.
                Wykonaj("Insert into Log_WS(data,login,id_urzadzenia,modul,blad,tresc) values(getdate(),@p0,@p1,@p2,@p3,@p4)", new object[] { user, idurzadzenia, modul, blad, tekst }, polecenie => polecenie.ExecuteNonQuery());
            }
            catch (Exception)
            {
            }
        }

        public string Pskr()
        {
            return "prod_naz_skrot";
        }

        // The name of the database that the connection opens
        public string Baza()
        {
            // The empty command is never executed; only the opened connection's Database is read.
            // Nothing is caught here, so a connection failure reaches the caller.
            return Wykonaj("", new object[0], polecenie => polecenie.Connection.Database);
        }
    }
}

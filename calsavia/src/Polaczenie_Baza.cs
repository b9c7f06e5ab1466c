/*
 * Runs SQL Server queries and commands for the other classes and writes their log. The constructor
 * builds one connection string from a Web.config entry. Each call then opens its own connection,
 * reads rows through Wiersze or runs a command through Wykonaj, and returns values as invariant
 * text, with "" for NULL or for no row. SQL errors are logged through DoLogu together with the
 * statement and rethrown, except in the _pusta methods, which return them as text. Settings from
 * Setup_Progr are cached per instance, session tokens are checked against SYS_Sesje, and log
 * appends share one static lock.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;

namespace calsavia
{
    /// <summary>
    /// Połączenie z bazą SQL Server (System.Data.SqlClient), sesje użytkowników i dziennik aplikacji.
    /// </summary>
    public class Polaczenie_Baza
    {
        /// <summary>
        /// Static, so every instance in the process takes the same lock and appends to the log file
        /// one at a time.
        /// </summary>
        private static readonly object blokadaLogu = new object();
        private readonly string polaczenie;
        private readonly string aplikacja;
        /// <summary>
        /// Cache for the NIP and Pskr settings: null means not read yet. An empty result is kept
        /// too, so each setting is queried at most once per instance and later changes in the
        /// database are not seen.
        /// </summary>
        private string nip;
        private string pskr;

        /// <param name="nazwaPolaczenia">wpis connectionStrings w Web.config</param>
        /// <param name="uwierzytelnianie">"SQL_Authentication": login i hasło z wpisu, bez logowania Windows</param>
        /// <param name="aplikacja">nazwa aplikacji w dzienniku i w połączeniu</param>
        public Polaczenie_Baza(string nazwaPolaczenia, string uwierzytelnianie, string aplikacja)
        {
            this.aplikacja = aplikacja;
            SqlConnectionStringBuilder b = new SqlConnectionStringBuilder(
                ConfigurationManager.ConnectionStrings[nazwaPolaczenia].ConnectionString);
            // Only switches off Windows logon, so the login and password in the entry are used;
            // any other value keeps the entry's own setting.
            if (uwierzytelnianie == "SQL_Authentication") { b.IntegratedSecurity = false; }
            // Stored in the connection string, so the server sees this name for every connection
            // opened from it.
            b.ApplicationName = aplikacja;
            polaczenie = b.ConnectionString;
        }

        /// <summary>NIP firmy, ustawienie "NIP" w bazie.</summary>
        public string NIP
        {
            get
            {
                if (nip == null) { nip = Ustawienie("NIP"); }
                return nip;
            }
        }

        /// <summary>Kolumna tabeli Produkty z nazwą skróconą produktu (ustawienie "Pskr").</summary>
        public string Pskr()
        {
            if (pskr == null)
            {
                pskr = Ustawienie("Pskr");
                // An empty setting falls back to prod_naz_skrot; the result is used as a column
                // name of Produkty.
                if (pskr.Equals("")) { pskr = "prod_naz_skrot"; }
            }
            return pskr;
        }

        /// <summary>Wartość ustawienia programu z tabeli Setup_Progr, "" gdy brak.</summary>
        public string Ustawienie(string klucz)
        {
            // The empty user, token and device only fill the log line if the query fails; a
            // missing key or NULL value gives "".
            return SQL_Select("", "", "", "select top 1 wartosc from Setup_Progr where klucz=@klucz",
                new[] { "wartosc" }, new SqlParameter("@klucz", klucz))[0];
        }

        /// <summary>
        /// A token counts only if a row with this login and token still has aktywna=1; idurzadzenia
        /// only reaches the log. An empty or null token is refused before any query, and a null
        /// user is looked up as "".
        /// </summary>
        public bool IsTokenOkIU(string user, string g, string idurzadzenia)
        {
            if (string.IsNullOrEmpty(g)) { return false; }
            string jest = SQL_Select(user, g, idurzadzenia,
                "select top 1 login from SYS_Sesje where login=@login and token=@token and aktywna=1",
                new[] { "login" }, new SqlParameter("@login", user ?? ""), new SqlParameter("@token", g))[0];
            // SQL_Select returns "" when no row matched, so any non-empty login means the session
            // is live.
            return !jest.Equals("");
        }

        /// <summary>
        /// Runs the same check, but a refusal is also logged as an error with the calling method's
        /// name in front.
        /// </summary>
        public bool IsTokenOkIU(string user, string g, string idurzadzenia, string metoda)
        {
            bool ok = IsTokenOkIU(user, g, idurzadzenia);
            if (!ok) { dologuBłądIU(user, g, idurzadzenia, metoda + ": odmowa, sesja nieaktywna"); }
            return ok;
        }

        /// <summary>
        /// Shared by all reading methods: returns every row as an array of texts in the order of
        /// kolumny, and each caller decides whether to keep the first row, flatten the rows or join
        /// them.
        /// </summary>
        private List<string[]> Wiersze(string user, string g, string idurzadzenia, string sql, string[] kolumny, SqlParameter[] parametry)
        {
            List<string[]> wiersze = new List<string[]>();
            try
            {
                // Each call opens and disposes its own connection, so nothing is held between
                // calls and no transaction spans two calls.
                using (SqlConnection c = new SqlConnection(polaczenie))
                using (SqlCommand cmd = new SqlCommand(sql, c))
                {
                    // A SqlParameter can belong to only one command's collection, so callers must
                    // pass new parameter objects on each call.
                    cmd.Parameters.AddRange(parametry);
                    c.Open();
                    using (SqlDataReader r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            string[] w = new string[kolumny.Length];
                            // Columns are read by name, so kolumny must match the names or aliases
                            // in the SELECT; an unknown name makes the reader throw, which ends in
                            // the catch below.
                            for (int i = 0; i < kolumny.Length; i++) { w[i] = Tekst(r[kolumny[i]]); }
                            wiersze.Add(w);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Logs the message with the full SQL text, then rethrows the same exception, so
                // callers get the failure without having to log it again.
                dologuBłądIU(user, g, idurzadzenia, "Błąd SQL:" + e.Message + ":" + sql);
                throw;
            }
            return wiersze;
        }

        private static string Tekst(object v)
        {
            // NULL becomes "", the mark callers use for "no value". DateTime gets one fixed
            // format, and other values use the invariant culture, so a decimal 2.5 reads "2.5".
            if (v == null || v is DBNull) { return ""; }
            if (v is DateTime) { return ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); }
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        /// <summary>Wartości kolumn pierwszego wiersza ("" gdy brak wiersza lub NULL).</summary>
        public string[] SQL_Select(string user, string g, string idurzadzenia, string sql, string[] kolumny, params SqlParameter[] parametry)
        {
            List<string[]> w = Wiersze(user, g, idurzadzenia, sql, kolumny, parametry);
            // Only the first row is returned and any further rows are dropped, which is why the
            // queries use top 1.
            if (w.Count > 0) { return w[0]; }
            // With no row, an array of "" of the same length lets callers index by column position
            // without checking the row count.
            string[] pusty = new string[kolumny.Length];
            for (int i = 0; i < pusty.Length; i++) { pusty[i] = ""; }
            return pusty;
        }

        /// <summary>Wartości wszystkich wierszy złączone znakiem "#", "" gdy brak wierszy.</summary>
        public string SQL_Select_ciag_PZ(string user, string g, string idurzadzenia, string sql, string[] kolumny, params SqlParameter[] parametry)
        {
            List<string> wartosci = new List<string>();
            // All rows are flattened: rows (a,b) and (c,d) give "a#b#c#d", so row boundaries are
            // lost unless each row has one column.
            foreach (string[] w in Wiersze(user, g, idurzadzenia, sql, kolumny, parametry)) { wartosci.AddRange(w); }
            return string.Join("#", wartosci);
        }

        public string SQL_Select_ciag_PZ_pusta(string user, string g, string idurzadzenia, string sql, string[] kolumny)
        {
            // Passes no parameters, so every value must already be in the SQL text.
            return SQL_Select_ciag_PZ(user, g, idurzadzenia, sql, kolumny);
        }

        /// <summary>Wiersze złączone separatorem wierszy, wartości w wierszu separatorem pól; "" gdy brak wierszy.</summary>
        public string SQL_SelectStr_pusta(string user, string g, string idurzadzenia, string sql, string[] kolumny, string separatorPol, string separatorWierszy, params SqlParameter[] parametry)
        {
            List<string> wiersze = new List<string>();
            // With separatorPol ";" and separatorWierszy "|", rows (a,b) and (c,d) give "a;b|c;d".
            foreach (string[] w in Wiersze(user, g, idurzadzenia, sql, kolumny, parametry)) { wiersze.Add(string.Join(separatorPol, w)); }
            return string.Join(separatorWierszy, wiersze);
        }

        /// <summary>
        /// Returns the affected-row count from ExecuteNonQuery, which is -1 for statements that do
        /// not count rows.
        /// </summary>
        private int Wykonaj(string user, string g, string idurzadzenia, string sql, SqlParameter[] parametry)
        {
            try
            {
                using (SqlConnection c = new SqlConnection(polaczenie))
                using (SqlCommand cmd = new SqlCommand(sql, c))
                {
                    cmd.Parameters.AddRange(parametry);
                    c.Open();
                    return cmd.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                dologuBłądIU(user, g, idurzadzenia, "Błąd SQL:" + e.Message + ":" + sql);
                throw;
            }
        }

        /// <summary>
        /// WykonajIIN, WykonajUPD and WykonajDEL all run Wykonaj unchanged; only their names
        /// differ.
        /// </summary>
        public int WykonajIIN(string user, string g, string idurzadzenia, string sql, params SqlParameter[] parametry)
        {
            return Wykonaj(user, g, idurzadzenia, sql, parametry);
        }

        public int WykonajUPD(string user, string g, string idurzadzenia, string sql, params SqlParameter[] parametry)
        {
            return Wykonaj(user, g, idurzadzenia, sql, parametry);
        }

        public int WykonajDEL(string user, string g, string idurzadzenia, string sql, params SqlParameter[] parametry)
        {
            return Wykonaj(user, g, idurzadzenia, sql, parametry);
        }

        /// <summary>"wykonano" gdy polecenie się wykonało, w przeciwnym razie opis błędu.</summary>
        public string WykonajIIN_pusta(string user, string g, string idurzadzenia, string sql, params SqlParameter[] parametry)
        {
            try
            {
                // Wykonaj has already logged the failure; here the exception becomes the returned
                // text instead of being passed on.
                Wykonaj(user, g, idurzadzenia, sql, parametry);
                return "wykonano";
            }
            catch (Exception e)
            {
                return "Błąd:" + e.Message;
            }
        }

        /// <summary>"wykonano" albo opis błędu, jak wyżej; noweId: id wiersza wstawionego tym poleceniem (SCOPE_IDENTITY), "" przy błędzie.</summary>
        public string WykonajIIN_pusta(string user, string g, string idurzadzenia, string sql, out string noweId)
        {
            // Set first, so the out value is "" on every failure path.
            noweId = "";
            try
            {
                // The SELECT runs in the same batch as the caller's statement, so SCOPE_IDENTITY
                // sees the identity value that statement created. When the statement inserts no
                // identity value, the result is NULL and noweId becomes "".
                noweId = SQL_Select(user, g, idurzadzenia, sql + "; select SCOPE_IDENTITY() as noweId", new[] { "noweId" })[0];
                return "wykonano";
            }
            catch (Exception e)
            {
                return "Błąd:" + e.Message;
            }
        }

        public void dologuIU(string user, string g, string idurzadzenia, string tekst)
        {
            DoLogu(user, idurzadzenia, "", tekst);
        }

        public void dologuBłądIU(string user, string g, string idurzadzenia, string tekst)
        {
            DoLogu(user, idurzadzenia, "BŁĄD ", tekst);
        }

        private void DoLogu(string user, string idurzadzenia, string rodzaj, string tekst)
        {
            // Without a PlikLogu app setting, logging is off and nothing is written.
            string plik = ConfigurationManager.AppSettings["PlikLogu"];
            if (string.IsNullOrEmpty(plik)) { return; }
            // A relative name is placed in the application's base directory; Path.Combine keeps an
            // absolute path as it is.
            plik = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, plik);
            // Each line holds local time, application, user and device, then "BŁĄD " for errors or
            // nothing, then the text.
            string linia = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                + " " + aplikacja + " " + user + " " + idurzadzenia + " " + rodzaj + tekst + Environment.NewLine;
            try
            {
                // IO and access errors are swallowed, so a failing log never stops the caller's
                // work; other exceptions still propagate.
                lock (blokadaLogu) { File.AppendAllText(plik, linia); }
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }
}

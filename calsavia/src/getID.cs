/*
 * Builds T-SQL text for document numbers and checks quantities against package sizes. typnum reads
 * the numbering type. Okres turns that type into a condition on DDOUT_DATA_WYST for the current
 * month or year, using Proste.Dat. Get_Sql_numndok puts this condition into a max-plus-one
 * subquery, and Get_Sql_numerstr wraps the same subquery into a text number, so the server
 * computes both when the statement containing them runs. Wielkosc_opak is separate and queries
 * Produkty through the connection it receives.
 */
using System;
using System.Data.SqlClient;
using System.Globalization;

namespace calsavia
{
    /// <summary>
    /// Numeracja dokumentów i kontrola wielkości opakowań.
    /// </summary>
    public class getID
    {
        Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "ewydawka");
        Proste zmr = new Proste();

        /// <summary>Typ numeracji dokumentów (ustawienie "typnum"): "M" miesięczna, "R" roczna, inny ciągła.</summary>
        public string typnum()
        {
            // Upper-cased, so "m" counts as monthly; a missing setting gives "" and therefore
            // continuous numbering.
            return pb1.Ustawienie("typnum").ToUpper();
        }

        /// <summary>Nazwa tabeli dokumentów w nawiasach kwadratowych.</summary>
        internal static string Tabela(string Tablica)
        {
            // Doubling ] keeps the name one bracketed identifier: "a]b" gives "[a]]b]", and null
            // gives "[]".
            return "[" + (Tablica ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>Warunek okresu numeracji na dacie wystawienia dokumentu, "1=1" dla numeracji ciągłej.</summary>
        private string Okres(string typnum)
        {
            DateTime dzis = DateTime.Today;
            if (typnum.Equals("M"))
            {
                DateTime od = new DateTime(dzis.Year, dzis.Month, 1);
                // The last day is the first of the next month minus a day; Dat adds that day back,
                // so the range stops before the next month starts.
                return zmr.Dat("", "", "", od, "DDOUT_DATA_WYST", od.AddMonths(1).AddDays(-1));
            }
            if (typnum.Equals("R"))
            {
                return zmr.Dat("", "", "", new DateTime(dzis.Year, 1, 1), "DDOUT_DATA_WYST", new DateTime(dzis.Year, 12, 31));
            }
            return "1=1";
        }

        /// <summary>Wyrażenie T-SQL z następnym numerem (num_ndok) w tabeli dokumentów.</summary>
        public string Get_Sql_numndok(string Tablica, string kontrahent, string Magazyn, string GrupaProd, string Sklep, string rezerwa1, string rezerwa2, string typnum)
        {
            // An empty period gives isnull(null,0)+1 = 1; a period maximum of 11 gives 12.
            return "(isnull((select max(num_ndok) from " + Tabela(Tablica) + " where " + Okres(typnum) + "),0)+1)";
        }

        /// <summary>Wyrażenie T-SQL z numerem dokumentu w postaci tekstu, np. DD/5/12/2026.</summary>
        public string Get_Sql_numerstr(string Tablica, string kontrahent, string Magazyn, string GrupaProd, string Sklep, string rezerwa1, string rezerwa2, string typnum)
        {
            string rodzaj = (Tablica ?? "").ToUpper();
            // "dok_dd" becomes "DD"; a name without that prefix is used whole.
            if (rodzaj.StartsWith("DOK_")) { rodzaj = rodzaj.Substring(4); }
            DateTime dzis = DateTime.Today;
            string okres = "";
            if (typnum.Equals("M")) { okres = "/" + dzis.ToString("MM/yyyy", CultureInfo.InvariantCulture); }
            else if (typnum.Equals("R")) { okres = "/" + dzis.ToString("yyyy", CultureInfo.InvariantCulture); }
            // The prefix has its quotes doubled for the literal, and the number is cast to
            // nvarchar so that + joins text.
            return "('" + zmr.ReplaceAmrykany(rodzaj) + "/'+cast("
                + Get_Sql_numndok(Tablica, kontrahent, Magazyn, GrupaProd, Sklep, rezerwa1, rezerwa2, typnum)
                + " as nvarchar)+'" + okres + "')";
        }

        /// <summary>"OK" gdy ilość jest całkowitą wielokrotnością opakowania produktu, w przeciwnym razie komunikat.</summary>
        public string Wielkosc_opak(string user, string g, string idurzadzenia, Polaczenie_Baza pb1, string prod_skrot, string ilosc)
        {
            string[] p = pb1.SQL_Select(user, g, idurzadzenia,
                "select top 1 prod_id, wielkosc_opak from Produkty where prod_naz_skrot=@skrot",
                new[] { "prod_id", "wielkosc_opak" }, new SqlParameter("@skrot", prod_skrot ?? ""));
            if (p[0].Equals("")) { return "Nieznany produkt: " + prod_skrot; }
            decimal ile, opak;
            if (!decimal.TryParse((ilosc ?? "").Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out ile))
            { return "Niepoprawna ilość: " + ilosc; }
            // A missing, unreadable, zero or negative package size skips the check and gives "OK".
            if (!decimal.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out opak) || opak <= 0) { return "OK"; }
            // For a package of 2.5, the quantity "7,5" gives 7.5 % 2.5 = 0 and "OK"; the quantity
            // 7 leaves 2 and gives the message.
            if (ile % opak != 0)
            { return "Ilość " + ilosc + " nie jest wielokrotnością opakowania " + opak.ToString(CultureInfo.InvariantCulture) + " (" + prod_skrot + ")"; }
            return "OK";
        }
    }
}

using System;
using System.Globalization;

namespace calsavia
{
    /// <summary>
    /// Proste pomocnicze funkcje tekstowe i datowe.
    /// </summary>
    public class Proste
    {
        private static readonly string[] dniTygodnia = { "nd", "pn", "wt", "śr", "cz", "pt", "so" };

        /// <summary>Tekst bezpieczny wewnątrz literału T-SQL '...'; null zostaje null.</summary>
        public string ReplaceAmrykany(string s)
        {
            return s?.Replace("'", "''");
        }

        /// <summary>
        /// Warunek T-SQL: dzień kolumny od dnia od do dnia do, oba włącznie. Daty w stylu 120, który nie
        /// zależy od języka sesji.
        /// </summary>
        public string Dat(string user, string g, string idurzadzenia, DateTime od, string kolumna, DateTime @do)
        {
            return "(" + kolumna + ">=" + DataSql(od.Date) + " and " + kolumna + "<" + DataSql(@do.Date.AddDays(1)) + ")";
        }

        private static string DataSql(DateTime d)
        {
            return "convert(datetime,'" + d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "',120)";
        }

        /// <summary>Liczba całkowita z tekstu, 0 gdy jej nie ma.</summary>
        public int varlong(string s)
        {
            int wynik;
            if (int.TryParse((s ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out wynik)) { return wynik; }
            return 0;
        }

        /// <summary>Skrócona polska nazwa dnia tygodnia ("so" dla soboty).</summary>
        public string dzieńTyg(DateTime dzien)
        {
            return dniTygodnia[(int)dzien.DayOfWeek];
        }
    }
}

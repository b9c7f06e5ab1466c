/*
 * Looks up settings, production groups, logins and devices, and opens and closes user sessions,
 * each call going through this class's own Polaczenie_Baza. SYS_CzyLogowanieOk_prv checks the
 * login row and inserts an active SYS_Sesje row holding the caller's token g and the right name as
 * aplikacja. Polaczenie_Baza.IsTokenOkIU later accepts that token, and SYS_Wyloguj_prv marks the
 * row inactive. Methods with a try return "Błąd" after logging; the others let the logged SQL
 * exception reach the caller.
 */
using System;
using System.Data.SqlClient;

namespace calsavia
{
    /// <summary>
    /// Procedury systemowe: ustawienia programu, grupy produkcyjne, loginy, urządzenia i sesje.
    /// </summary>
    public class ws_sys_procs
    {
        Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "ewydawka");
        Proste zmr = new Proste();

        /// <summary>Wartość ustawienia programu, "" gdy nieustawione.</summary>
        public string SYS_Setup_Progr_READ_bezzm(string user, string g, string idurzadzenia, string klucz)
        {
            return pb1.Ustawienie(klucz);
        }

        /// <summary>id_grprod grupy produkcyjnej o podanej nazwie Grupa_w_Zam, "0" gdy brak.</summary>
        public string SYS_GrProdID(string user, string g, string idurzadzenia, string nazwa)
        {
            string id = pb1.SQL_Select(user, g, idurzadzenia,
                "select top 1 id_grprod from S_Grupy_Produkcyjne where Grupa_w_Zam=@nazwa",
                new[] { "id_grprod" }, new SqlParameter("@nazwa", nazwa ?? ""))[0];
            // SQL_Select gives "" for no row or a NULL value, and that is mapped to "0".
            return id.Equals("") ? "0" : id;
        }

        /// <summary>Grupa_w_Zam grupy produkcyjnej o podanym id_grprod.</summary>
        public string SYS_IDGrProd(string user, string g, string idurzadzenia, string id_grprod)
        {
            // An unknown or non-numeric id finds no row and gives ""; SQL errors reach the caller.
            return pb1.SQL_Select(user, g, idurzadzenia,
                "select top 1 Grupa_w_Zam from S_Grupy_Produkcyjne where id_grprod=@id",
                new[] { "Grupa_w_Zam" }, new SqlParameter("@id", zmr.varlong(id_grprod)))[0];
        }

        /// <summary>Liczbowe id loginu, "0" gdy brak.</summary>
        public string SYS_userID(string user, string g, string idurzadzenia, string login)
        {
            string id = pb1.SQL_Select(user, g, idurzadzenia,
                "select top 1 login_id from SYS_Loginy where login=@login",
                new[] { "login_id" }, new SqlParameter("@login", login ?? ""))[0];
            return id.Equals("") ? "0" : id;
        }

        /// <summary>Loginy z prawem do aplikacji (kolumna prawa) na stanowisku i w lokalizacji, złączone "#".</summary>
        public string SYS_ListaUserow(string user, string g, string idurzadzenia, string stanowisko, string Lokalizacja, string prawo)
        {
            try
            {
                // The right is a column name placed in brackets with ] doubled, while workstation
                // and location are parameters. Logins A and B give "A#B", and none gives "".
                return pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia,
                    "select login from SYS_Loginy where [" + prawo.Replace("]", "]]") + "]<>0 and aktywny<>0"
                    + " and stanowisko=@stanowisko and Lokalizacja=@lokalizacja order by login",
                    new[] { "login" }, new SqlParameter("@stanowisko", stanowisko ?? ""), new SqlParameter("@lokalizacja", Lokalizacja ?? ""));
            }
            catch (Exception o)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_ListaUserow:" + o.ToString());
                return "Błąd";
            }
        }

        /// <summary>Rodzaj urządzenia o id idurzadzenia.</summary>
        public string SYS_rodzaj_z_ID_urzadzenia(string user, string g, string idurzadzenia)
        {
            try
            {
                // The device id goes through varlong, so non-numeric text is looked up as 0.
                return pb1.SQL_Select(user, g, idurzadzenia, "select top 1 Rodzaj from s_wagi where IDwagi=@id",
                    new[] { "Rodzaj" }, new SqlParameter("@id", zmr.varlong(idurzadzenia)))[0];
            }
            catch (Exception o)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_rodzaj_z_ID_urzadzenia:" + o.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Sprawdza hasło i prawo do aplikacji; gdy się zgadzają, g staje się żywym tokenem sesji użytkownika.
        /// </summary>
        public string SYS_CzyLogowanieOk_prv(string user, string g, string stanowisko, string Password, string prawo)
        {
            try
            {
                // The right is read from the column named by prawo and aliased, so the reader
                // finds it as "prawo". The workstation fills the device slot, so it appears in log
                // lines.
                string[] login = pb1.SQL_Select(user, g, stanowisko,
                    "select top 1 haslo, [" + prawo.Replace("]", "]]") + "] as prawo from SYS_Loginy where login=@login and aktywny<>0",
                    new[] { "haslo", "prawo" }, new SqlParameter("@login", user ?? ""));
                // The checks run in order: no row or a NULL right means an unknown user, then an
                // exact, case-sensitive password match with null taken as "", then a non-zero
                // right, then a token.
                if (login[1].Equals("")) { return "Nieznany użytkownik"; }
                if (!login[0].Equals(Password ?? "")) { return "Błędne hasło"; }
                // varlong gives 0 for "0", empty or non-numeric text, so only a non-zero integer
                // grants access.
                if (zmr.varlong(login[1]) == 0) { return "Brak prawa do aplikacji"; }
                if (string.IsNullOrEmpty(g)) { return "Brak tokenu sesji"; }
                // Each successful login adds a new active row, and earlier sessions of the same
                // login stay open; aplikacja stores prawo, which SYS_Wyloguj_prv must match.
                pb1.WykonajIIN(user, g, stanowisko,
                    "insert into SYS_Sesje(login,token,stanowisko,aplikacja,aktywna,data_start) values(@login,@token,@stanowisko,@aplikacja,1,getdate())",
                    new SqlParameter("@login", user), new SqlParameter("@token", g),
                    new SqlParameter("@stanowisko", stanowisko ?? ""), new SqlParameter("@aplikacja", prawo));
                pb1.dologuIU(user, g, stanowisko, "Zalogowano");
                return "OK";
            }
            catch (Exception o)
            {
                pb1.dologuBłądIU(user, g, stanowisko, "Błąd:SYS_CzyLogowanieOk:" + o.ToString());
                return "Błąd";
            }
        }

        /// <summary>Kończy sesję g użytkownika; komunikat lub "" gdy nie było takiej sesji.</summary>
        public string SYS_Wyloguj_prv(string user, string g, string idurzadzenia, string prawo)
        {
            // Only the active row with this login, token and application is closed; zero affected
            // rows gives "" without logging.
            int ile = pb1.WykonajUPD(user, g, idurzadzenia,
                "update SYS_Sesje set aktywna=0, data_koniec=getdate() where login=@login and token=@token and aplikacja=@aplikacja and aktywna=1",
                new SqlParameter("@login", user ?? ""), new SqlParameter("@token", g ?? ""), new SqlParameter("@aplikacja", prawo));
            if (ile == 0) { return ""; }
            pb1.dologuIU(user, g, idurzadzenia, "Wylogowano");
            return "Wylogowano";
        }
    }
}

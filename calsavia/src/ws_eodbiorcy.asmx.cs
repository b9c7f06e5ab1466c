/*
 * Exposes ASMX web methods that add order lines and create inventory and return document headers
 * in a SQL Server database, all gated by pb1.IsTokenOkIU on user, g and idurzadzenia.
 * mk_Dodaj_zam_pozycje first applies delivery-date cut-offs when pb1.NIP matches one of two fixed
 * values. It then either changes an existing line of the order or appends a new one, recording the
 * edit in usunieto and usunieto_zawart and adding an optional recipient comment. mk_Dodaj_inw and
 * both mk_Dodaj_zwr overloads follow one pattern: return the id of a matching header for the day
 * if one exists, otherwise insert one with numbering SQL from zmi and return the id read back.
 * Every outcome, success or error, is returned as a string and logged through pb1.dologuIU or
 * pb1.dologuBłądIU.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.Services;

namespace calsavia
{
    public partial class ws_eodbiorcy : System.Web.Services.WebService
    {
        /// <summary>
        /// Turns a table name into a bracket-quoted SQL identifier by doubling each closing
        /// bracket, so "a]b" becomes "[a]]b]". Null is treated as empty and gives "[]". Every
        /// Tablica value that reaches a FROM or INSERT clause in this class passes through here.
        /// </summary>
        private static string NazwaTabeli(string tablica)
        {
            return "[" + (tablica ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Adds or changes one product quantity in order zamid and returns "mk_Dodaj_zam_pozycje:"
        /// plus zamid on success, or an error or refusal text. kurs selects which numbered ilosc
        /// column is written. trybppd equal to "Dodaj" forces a new line even when the product is
        /// already on the order. ilosc may use a comma as decimal separator. Any ilosc other than
        /// the exact string "0" is treated as a quantity to store.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_pozycje(string user, string g, string idurzadzenia, string zamid, string prod_skrot, string ilosc, string opis
            , string sklep_skrot, string odbiorca, string trybppd, string kurs)
        {
            // This check passes the method name. A second check without it runs inside the try
            // further down, so a token can be refused at either point with the same message.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje")) { return ("mk_Dodaj_zam_pozycje-Błąd(1):"); }
            string sql;
            string[] kolumny;
            string[] wynik;
            string blad = "";
            // The date cut-off rules below apply only for these two pb1.NIP values. For every
            // other value the method goes straight to writing the line.
            if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
            {
                string data_zmr;
                DateTime data;
                string id_dostawy = "";
                // Reads the order's date and its id_grprod. id_grprod is kept as id_dostawy and
                // picks the evening cut-off hour below.
                sql = string.Format("Select top 1 data,id_grprod FROM [dok_zam] where zam_id={0}",
                    "@zamid");
                kolumny = new string[] { "data", "id_grprod" };
                wynik = pb1.SQL_Select(user, g, idurzadzenia, sql, kolumny, new SqlParameter("@zamid", zamid));

                // Keeps at most the first 10 characters so that a value carrying a time part still
                // matches the "yyyy-MM-dd" pattern. Shorter text is passed on unchanged and fails
                // to parse.
                data_zmr = wynik[0].Length < 10 ? wynik[0] : wynik[0].Substring(0, 10);
                try
                {
                    // A value that is not exactly yyyy-MM-dd, or a missing row that makes wynik[0]
                    // throw earlier, ends the call. The call returns the raw date text with the
                    // exception instead of adding the line.
                    data = DateTime.ParseExact(data_zmr, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    id_dostawy = wynik[1];
                    pb1.dologuIU(user, g, idurzadzenia, "data:" + data.ToString());
                }
                catch (Exception e)
                {
                    blad = "mk_Dodaj_zam_pozycje-Błąd odczytu daty:" + data_zmr + ":" + e.ToString();
                    return blad;
                }

                // Orders are refused for any date before today plus two days. When the date is
                // exactly today plus two, the refusal depends on the current hour. Dates for which
                // zmr.dzieńTyg returns "so" close at 10:00.
                if (zmr.dzieńTyg(data).Equals("so"))
                {
                    if (data < DateTime.Today.Date.AddDays(2)) { return "Zakaz wprowadzania zamówień na dzień:" + data.ToString(); }
                    // Example: today is Thursday and the order date is the Saturday after, so it
                    // equals today+2. At 10:15 the call is refused with the ", po 10." text.
                    if (data == DateTime.Today.Date.AddDays(2))
                        if (DateTime.Now.Hour >= 10) { return "Zakaz wprowadzania zamówień na dzień:" + data.ToString() + ", po 10."; }
                }
                else
                {
                    // Other days follow the same two-day rule, but the same-day-plus-two deadline
                    // is later in the evening.
                    if (data < DateTime.Today.Date.AddDays(2)) { return "Zakaz wprowadzania zamówień na dzień:" + data.ToString(); }
                    if (data == DateTime.Today.Date.AddDays(2))
                    {
                        // id_grprod "10" closes at 20:00 and any other group at 17:00. For
                        // example, an order for today+2 in group "5" sent at 17:30 is refused with
                        // ", po 17.".
                        if (id_dostawy.Equals("10"))
                        {
                            if (DateTime.Now.Hour >= 20) { return "Zakaz wprowadzania zamówień na dzień:" + data.ToString() + ", po 20."; }
                        }
                        else
                        {
                            if (DateTime.Now.Hour >= 17) { return "Zakaz wprowadzania zamówień na dzień:" + data.ToString() + ", po 17."; }
                        }
                    }
                }
            }
            try
            {
                // From here on every exception is caught by the outer handler, which logs it and
                // returns the "Błąd(2)" text with the exception.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return ("mk_Dodaj_zam_pozycje-Błąd(1):"); }
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje");
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:zamid:" + zamid);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:prod_skrot:" + prod_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:ilosc:" + ilosc);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:opis:" + opis);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:sklep_skrot:" + sklep_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:odbiorca:" + odbiorca);

                string komunikat;
                // zmi.Wielkosc_opak decides whether ilosc is acceptable for this product. Any
                // answer other than "OK" aborts before anything is written.
                komunikat = zmi.Wielkosc_opak(user, g, idurzadzenia, pb1, prod_skrot, ilosc);
                if (!komunikat.Equals("OK"))
                {
                    blad = "Błąd:" + komunikat;
                    return blad;
                }

                // skl_kod comes from zms.SYS_userID for the shop shortcut. It is stored as
                // zlogin_id and used as login_id when matching usunieto rows.
                string skl_kod = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));
                string idprod;
                string poppoz;
                string idpoz;
                // Resolves the product shortcut to prod_id with the first matching row.
                sql = string.Format(@"
                        select top 1 prod_id from PRODUKTY where prod_naz_skrot='{0}'",
                    zmr.ReplaceAmrykany(prod_skrot));
                kolumny = new string[] { "prod_id" };
                wynik = pb1.SQL_Select(user, g, idurzadzenia, sql, kolumny);
                idprod = "0";
                // If no product matches, wynik[0] throws and idprod stays "0". The later lookups
                // then search for prod_id 0.
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "pid:" + wynik[0]);
                    idprod = wynik[0];
                }
                catch
                {
                    idprod = "0"; pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu pid");
                }

                // poppoz ends up as the usunieto row that groups this edit. The loop runs at most
                // four passes.
                poppoz = "0";
                int i = 0;
                // Each pass looks for the newest 'zamowienia' row for this order, login, user and
                // device. When none is found, one 'popraw' row is inserted from dok_zam and the
                // next pass reads it back. A value above zero stops the loop. Exceptions are only
                // logged, so the next pass retries.
                while (i < 4)
                {
                    i++;
                    try
                    {
                        // komp is matched as "ANDR:" followed by the device id, the same form the
                        // insert below writes.
                        sql = string.Format("SELECT top 1 poprawiano_id FROM [usunieto] where id_dokumentu={0} and rodzaj='zamowienia' and login_id={1} and kto_usunol='{2}' and komp='ANDR:'+'{3}' order by poprawiano_id desc",
                            "@zamid", skl_kod, zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(idurzadzenia));
                        kolumny = new string[] { "poprawiano_id" };
                        poppoz = pb1.SQL_Select(user, g, idurzadzenia, sql, kolumny, new SqlParameter("@zamid", zamid))[0];
                    
                        pb1.dologuIU(user, g, idurzadzenia, "poprawiano_id:" + poppoz);
                        if (zmr.varlong(poppoz) > 0) { break; }
                        else
                        {
                            // The select copies zam_id, konh_id and data from dok_zam, so nothing
                            // is inserted if the order itself does not exist.
                            sql = string.Format(@"Insert into usunieto (
                                rodzaj,id_dokumentu,id_kontrahenta,data_dokumentu,data_usuniecia,operacja,login_id,kto_usunol,komp,ip
                                ) select top 1 'zamowienia',zam_id,konh_id,data,getdate(),'popraw',{0},'{2}','ANDR:'+'{3}',''
                                from dok_zam where zam_id={1}",
                                skl_kod, "@zamid", zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(idurzadzenia));
                            pb1.WykonajIIN(user, g, idurzadzenia, sql, new SqlParameter("@zamid", zamid));
                        }
                    }
                    catch (Exception ex)
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "Bład ododania usunieto:" + ex.ToString());
                    };
                }
                string countt;
                countt = "0";
                string[] wynik2;
                try
                {
                    // Finds whether this product already has a line on the order. countt
                    // identifies that line in the updates below.
                    sql = String.Format("SELECT top 1 countt,id_poz FROM [dok_zam_zawart] where zam_id={0} and prod_id={1}",
                        "@zamid", idprod);
                    kolumny = new string[] { "countt", "id_poz" };
                    wynik2 = pb1.SQL_Select(user, g, idurzadzenia, sql, kolumny, new SqlParameter("@zamid", zamid));
                    countt = wynik2[0]; 
                    idpoz = wynik2[1];
                    pb1.dologuIU(user, g, idurzadzenia, "countt:" + countt); pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + idpoz);
                }
                catch (Exception e)
                {
                    // With no existing line, countt "0" sends control to the append branch. The
                    // idpoz value set here is replaced there.
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje(countt):" + e.ToString());
                    countt = "0"; idpoz = "-1";
                }

                pb1.dologuIU(user, g, idurzadzenia, "0countt:" + countt);
                pb1.dologuIU(user, g, idurzadzenia, "0countt:" + trybppd);

                // For this pb1.NIP value, a repeated entry adds to the stored quantity. Otherwise
                // the new value replaces it.
                bool wymuszona_poprawka_suma = false;
                if (pb1.NIP.Equals("5751893745"))
                {
                    wymuszona_poprawka_suma = true;
                }

                // An existing line is changed only when countt is set and trybppd is not "Dodaj".
                // Otherwise a new line is appended.
                if (!countt.Equals("0") && !countt.Equals("") && !trybppd.Equals("Dodaj"))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "1countt:" + countt);
                    string sqlPopraw = "";
                    if (wymuszona_poprawka_suma)
                    {
                        // The column is "ilosc" followed by kurs, with closing brackets doubled.
                        // For example, kurs "3" with ilosc "1,5" adds 1.5 to [ilosc3]. Argument
                        // {2} is not referenced in the template.
                        sqlPopraw = String.Format(@"update t set 
                        [ilosc{7}]=[ilosc{7}]+{0}
                        ,[ilosc_wds]={1}
                        ,[zlogin_id]={6}
                        from dok_zam_zawart as t where zam_id={3} and prod_id={4} and countt={5}",
                        zmr.ReplaceAmrykany(ilosc.Replace(",", ".")), 1, "",
                        "@zamid", idprod, countt, skl_kod,
                        zmr.ReplaceAmrykany(kurs).Replace("]", "]]"));
                    }
                    else {
                        // Same update but it overwrites: kurs "3" with ilosc "1,5" sets [ilosc3]
                        // to 1.5. ilosc_wds is set to 1 and zlogin_id to skl_kod in both variants.
                        sqlPopraw = String.Format(@"update t set 
                        [ilosc{7}]={0}
                        ,[ilosc_wds]={1}
                        ,[zlogin_id]={6}
                        from dok_zam_zawart as t where zam_id={3} and prod_id={4} and countt={5}",
                        zmr.ReplaceAmrykany(ilosc.Replace(",", ".")), 1, "",
                        "@zamid", idprod, countt, skl_kod,
                        zmr.ReplaceAmrykany(kurs).Replace("]", "]]"));
                    }
                    // The update runs before the history copy below, so usunieto_zawart receives
                    // the quantity after the change.
                    pb1.WykonajUPD(user, g, idurzadzenia, sqlPopraw, new SqlParameter("@zamid", zamid));
                    // Copies the changed line into usunieto_zawart under poppoz, taking the
                    // quantity from the same ilosc column that was just written.
                    if (!poppoz.Equals(""))
                    {
                        sql = String.Format(@"Insert into usunieto_zawart (
                        ddout_ID,poprawiano_id,id_poz                   
                        ,[zddout_ilosc]
                        ,prod_id
                        ,[ilosc_wds]
                        ) select top 1 
                        zam_id,{0},id_poz
                        ,[ilosc{4}]
                        ,prod_id
                        ,ilosc_wds
                        from dok_zam_zawart as t where zam_id={1} and prod_id={2} and countt={3}",
                        poppoz, "@zamid", idprod, countt,
                        zmr.ReplaceAmrykany(kurs).Replace("]", "]]"));
                        pb1.WykonajIIN(user, g, idurzadzenia, sql, new SqlParameter("@zamid", zamid));
                    }
                    // Only the exact text "0" triggers this. It deletes every line of the order
                    // whose nine ilosc columns are all zero, not just this product's line.
                    if (ilosc.Equals("0"))
                    {
                        sqlPopraw = String.Format("delete from dok_zam_zawart where zam_id={0} and ilosc1=0 and ilosc2=0 and ilosc3=0 and ilosc4=0 and ilosc5=0 and ilosc6=0 and ilosc7=0 and ilosc8=0 and ilosc9=0",
                            "@zamid");
                        pb1.WykonajDEL(user, g, idurzadzenia, sqlPopraw, new SqlParameter("@zamid", zamid));
                    }
                    // A non-empty recipient adds a comment row keyed by the line's zam_id, prod_id
                    // and id_poz. wyjazd is set to 0.
                    if (!odbiorca.Equals(""))
                    {
                        sql = String.Format(@"Insert into dok_zam_komentarze (zam_id,prod_id,id_poz,wyjazd,OdbiorcaStr1) 
                            select top 1 
                            zam_id,prod_id,id_poz,0
                            ,'{0}'
                            from dok_zam_zawart as t where zam_id={1} and prod_id={2} and countt={3}",
                        zmr.ReplaceAmrykany(odbiorca),
                        "@zamid", idprod, countt);
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:odb:" + sql);
                        pb1.WykonajIIN(user, g, idurzadzenia, sql, new SqlParameter("@zamid", zamid));
                    }
                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "2countt:" + countt);

                    try
                    {
                        // The new line number is the highest id_poz on the order plus one, so
                        // existing numbers 1, 2 and 7 give 8.
                        sql = String.Format(@"SELECT top 1 id_poz FROM [dok_zam_zawart] where zam_id={0} order by id_poz desc",
                            "@zamid");
                        kolumny = new string[] { "id_poz" };
                        wynik = pb1.SQL_Select(user, g, idurzadzenia, sql, kolumny, new SqlParameter("@zamid", zamid));
                        pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + wynik[0]);
                        idpoz = wynik[0];
                        try
                        {
                            // An order with no lines makes wynik[0] throw, and the outer catch
                            // sets "1". The inner catch covers a value zmr.varlong cannot convert.
                            idpoz = (zmr.varlong(idpoz) + 1).ToString();
                        }
                        catch
                        {
                            idpoz = "1";
                        }
                    }
                    catch
                    {
                        idpoz = "1";
                    }

                    // A zero quantity adds no line. The history insert after this block still
                    // runs.
                    if (!ilosc.Equals("0"))
                    {
                        // Selecting from produkty means no row is inserted when prod_id does not
                        // exist. The quantity goes into the ilosc column chosen by kurs.
                        sql = String.Format(@"Insert into dok_zam_zawart (
                        zam_id,[id_poz]
                        ,[ilosc{6}]
                        ,prod_id
                        ,[ilosc_wds]
                        ,zlogin_id
                        ) select top 1 
                        {0},{1}
                        ,{2}
                        ,{3}
                        ,{4}
                        ,{5}
                        from produkty where prod_id={3}",
                            "@zamid", idpoz
                        , zmr.ReplaceAmrykany(ilosc.Replace(",", "."))
                        , idprod
                        , 1, skl_kod, zmr.ReplaceAmrykany(kurs).Replace("]", "]]"));
                        pb1.WykonajIIN(user, g, idurzadzenia, sql, new SqlParameter("@zamid", zamid));
                    }
                    // Records the new line in usunieto_zawart under poppoz, with ilosc_wds 1. It
                    // also runs when ilosc is "0" and no line was added.
                    sql = String.Format(@"Insert into usunieto_zawart (
                    ddout_ID,poprawiano_id,id_poz                   
                    ,[zddout_ilosc]
                    ,prod_id
                    ,[ilosc_wds]
                    ) select top 1 
                    {0},{5},{1}
                    ,{2}
                    ,{3}
                    ,{4}
                    from produkty where prod_id={3}",
                        "@zamid", idpoz
                    , zmr.ReplaceAmrykany(ilosc.Replace(",", "."))
                    , idprod
                    , 1, poppoz);
                    pb1.WykonajIIN(user, g, idurzadzenia, sql, new SqlParameter("@zamid", zamid));
                    // The comment is tied to the new id_poz rather than countt, because the new
                    // line has no countt known here.
                    if (!odbiorca.Equals(""))
                    {
                        sql = String.Format(@"Insert into dok_zam_komentarze (zam_id,prod_id,id_poz,wyjazd,OdbiorcaStr1) 
                            select top 1 
                            zam_id,prod_id,id_poz,0
                            ,'{0}'
                            from dok_zam_zawart as t where zam_id={1} and prod_id={2} and id_poz={3}",
                        zmr.ReplaceAmrykany(odbiorca),
                        "@zamid", idprod, idpoz);
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:odb:" + sql);
                        pb1.WykonajIIN(user, g, idurzadzenia, sql, new SqlParameter("@zamid", zamid));
                    }
                }

                // Reached only when no earlier return fired. The caller gets the order id back as
                // confirmation.
                blad = "mk_Dodaj_zam_pozycje:" + zamid;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje:" + e.ToString());
                // The full exception text goes to both the error log and the returned string.
                blad = "mk_Dodaj_zam_pozycje-Błąd(2):" + e.ToString();
            }
            return blad;
        }

        /// <summary>
        /// Returns the DDOUT_ID of the inventory header in table Tablica for today, this warehouse,
        /// product group and shop, creating it when missing. Returns "Błąd" or the insert status
        /// text on failure. Names that match nothing resolve to id 0 through isnull.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_inw(string user, string g, string idurzadzenia, string Tablica, string kon_naz_skrot, string Magazyn, string Sklep, string GrupaProd)
        {
            // A failed token check returns only "Błąd", with no method prefix.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_inw")) { return ("Błąd"); }

            string sql;
            string sql_numndok, sql_numerstr;
            string[] kolumny;
            string[] wynik;
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw:" + kon_naz_skrot);
                sql = "";
                // zmr.Dat supplies the condition on D.ddout_data_wyst for today. A second call on
                // the same day therefore finds the header made by the first one.
                sql = String.Format(@"SELECT top 1 DDOUT_ID FROM {0}  as d
                        where magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                        and   id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                        and   id_sklepu = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                        and {4}
                        ", NazwaTabeli(Tablica), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(kon_naz_skrot),
                        zmr.Dat(user, g, idurzadzenia, DateTime.Today, "D.ddout_data_wyst", DateTime.Today));
                kolumny = new string[] { "DDOUT_ID" };
                wynik = pb1.SQL_Select(user, g, idurzadzenia, sql, kolumny);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + wynik[0]);
                    // An empty first value means no header exists yet. An exception from a missing
                    // row is only logged, and both cases continue to the insert.
                    if (!wynik[0].Equals(""))
                    {
                        return wynik[0];
                    }
                }
                catch (Exception en)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + en.ToString());
                }
                pb1.dologuIU(user, g, idurzadzenia, Magazyn);
                // zmi builds SQL fragments for the numbers. They are spliced unquoted into the
                // DDOUT_NUMER and num_ndok positions of the insert.
                sql_numndok = zmi.Get_Sql_numndok(Tablica, kon_naz_skrot, Magazyn, GrupaProd, Sklep, "", "0", zmi.typnum());
                sql_numerstr = zmi.Get_Sql_numerstr(Tablica, kon_naz_skrot, Magazyn, GrupaProd, Sklep, "", "0", zmi.typnum());

                sql = "";

                // id_sklepu is resolved from kon_naz_skrot, and STATUS_ID is the literal '1'. Both
                // dates are the server's getdate().
                sql = String.Format(@"
                                Insert into {3}(DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,id_sklepu,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,id_grprod) 
                                Values(
                                getdate()
                                ,getdate()
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,'{5}'
                                ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                ,{4}
                                ,{9}
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{10}'), 0)
                                )",
                    zmr.ReplaceAmrykany(kon_naz_skrot),
                    DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString(),
                    NazwaTabeli(zmr.ReplaceAmrykany(Tablica)), sql_numerstr,
                    "1", "",
                    zmr.ReplaceAmrykany(Magazyn), user, sql_numndok, zmr.ReplaceAmrykany(GrupaProd));
                string blad, noweId;
                // WykonajIIN_pusta reports "wykonano" on success and passes the new row id back
                // through noweId. Any other text is returned to the caller as it is.
                blad = pb1.WykonajIIN_pusta(user, g, idurzadzenia, sql, out noweId);
                if (blad.Equals("wykonano"))
                {
                    // Reads the new row back by noweId, and its DDOUT_ID becomes the return value.
                    // If the read yields no row, the catch returns "Błąd".
                    sql = String.Format(@"SELECT top 1 DDOUT_ID FROM {0} where DDOUT_ID={1}", NazwaTabeli(Tablica), zmr.varlong(noweId));
                    kolumny = new string[] { "DDOUT_ID" };
                    wynik = pb1.SQL_Select(user, g, idurzadzenia, sql, kolumny);
                    try
                    {
                        string ret;
                        ret = wynik[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw:" + ret);
                        return ret;
                    }
                    catch (Exception en)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + en.ToString());
                        return "Błąd";
                    }
                }
                else
                {
                    return blad;
                }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_inw:" + e.ToString());
                return "Błąd";
            }

        }

        /// <summary>
        /// The method is published under its own message name because it overloads mk_Dodaj_zwr,
        /// and web service operations need distinct names. It works like the other overload but
        /// shifts every date by dnizwr days and stores the supplier given by kier_skrot as kier_id.
        /// </summary>
        [WebMethod(MessageName = "mk_Dodaj_zwr_dni")]
        public string mk_Dodaj_zwr(string user, string g, string idurzadzenia, string Tablica, string kon_naz_skrot, string Magazyn, string GrupaProd
            , string BrakiNadwyzki, string dnizwr, string kier_skrot)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zwr")) { return ("Błąd"); }
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr(kon_naz_skrot):" + kon_naz_skrot);
            try
            {
                int iledni = 0;
                // dnizwr is converted with zmr.varlong. For example, "-1" makes both the search
                // and the new header use yesterday's date.
                iledni = zmr.varlong(dnizwr);
                string zakres = "";
                string where_append = "";
                string nrzam = "";
                // An empty BrakiNadwyzki gives the "Z" series and any other value gives "B". The
                // letter filters existing headers and is stored in numer_dok_wis.
                if (BrakiNadwyzki.Equals("")) { zakres = "Z"; }
                else { zakres = "B"; }
                // With nrzam empty, the filter compares only the first character of numer_dok_wis
                // with zakres.
                if (nrzam.Equals("") || nrzam.Equals("0"))
                { where_append = " and substring(numer_dok_wis,1,1) = '" + zakres + "'"; }
                else
                {
                    zakres = zakres + nrzam;
                    where_append = " and numer_dok_wis = '" + zakres + "'";
                }
                string sql_index_arch;
                sql_index_arch = "";
                // The existing-header search for the day today plus iledni. It matches on
                // warehouse, product group, contractor in konh_id, date and series letter.
                sql_index_arch = String.Format(@"SELECT top 1 DDOUT_ID FROM {0}  as t
                    where 
                        magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                    and id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                    and konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                    and {4}
                    {5}
                    ", NazwaTabeli(Tablica), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(kon_naz_skrot),
                    zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(iledni), "t.ddout_data_wyst", DateTime.Today.AddDays(iledni)), where_append);

                string[] kolumny;
                string[] wynik;
                kolumny = new string[] { "DDOUT_ID" };
                wynik = pb1.SQL_Select(user, g, idurzadzenia, sql_index_arch, kolumny);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:jest już dokument:" + wynik[0]);
                    // A found id is returned without inserting, so repeated calls for the same day
                    // and series reuse one header.
                    if (!wynik[0].Equals(""))
                    {
                        return wynik[0];
                    }
                }
                catch (Exception en)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zwr:Bład odczytu numeru dodanego dokumentu (1029a):" + en.ToString());
                }
                pb1.dologuIU(user, g, idurzadzenia, Magazyn);
                string sql;
                nrzam = "";
                string sql_numndok, sql_numerstr;
                sql_numndok = zmi.Get_Sql_numndok(zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(kon_naz_skrot), zmr.ReplaceAmrykany(Magazyn)
                    , zmr.ReplaceAmrykany(GrupaProd), nrzam, "", "0", zmi.typnum());
                sql_numerstr = zmi.Get_Sql_numerstr(zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(kon_naz_skrot), zmr.ReplaceAmrykany(Magazyn)
                    , zmr.ReplaceAmrykany(GrupaProd), nrzam, "", "0", zmi.typnum());
                string status = "1";
                // For the same two pb1.NIP values used by the order cut-offs, new return headers
                // get STATUS_ID '0' instead of '1'.
                if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089")) { status = "0"; }
                sql = "";
                // DATEADD shifts both dates by iledni days, matching the search above. FAKOUT_WYST
                // stores the user name, and numer_dok_wis stores the series letter.
                sql = String.Format(@"
                            Insert into {3}(DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,FAKOUT_WYST,id_grprod,kier_id,numer_dok_wis) 
                            Values(
                            DATEADD(day, {10}, getdate())
                            ,DATEADD(day, {10}, getdate())
                            ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                            ,'{5}'
                            ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                            ,{12}
                            ,{13}
                            ,'{8}'
                            ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{9}'), 0)
                            ,isnull((Select top 1 kier.KONH_ID from [KONTRAHENCI] as kier WHERE kier.KONH_NAZ_SKROT='{11}'),0)
                            ,'{14}'
                            )",
                    zmr.ReplaceAmrykany(kon_naz_skrot)
                    , DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString()
                    , NazwaTabeli(zmr.ReplaceAmrykany(Tablica)), nrzam,
                    status, "",
                    zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(GrupaProd),
                    iledni,
                    zmr.ReplaceAmrykany(kier_skrot), sql_numerstr, sql_numndok, zakres);
                string blad, noweId;
                // Same success rule as the inventory insert: only "wykonano" counts. Any other
                // status is logged and returned.
                blad = pb1.WykonajIIN_pusta(user, g, idurzadzenia, sql, out noweId);
                if (blad.Equals("wykonano"))
                {
                    // A single read-back by the new id. A missing row returns "Błąd".
                    sql = String.Format(@"SELECT top 1 DDOUT_ID FROM {0} where DDOUT_ID={1}", NazwaTabeli(Tablica), zmr.varlong(noweId));
                    kolumny = new string[] { "DDOUT_ID" };
                    wynik = pb1.SQL_Select(user, g, idurzadzenia, sql, kolumny);
                    try
                    {
                        string ret;
                        ret = wynik[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:dodano:" + ret);
                        return ret;
                    }
                    catch (Exception en)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zwr:Bład odczytu numeru dodanego dokumentu (1029a):" + en.ToString());
                        return "Błąd";
                    }
                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:nie dodano:" + blad);
                    return blad;
                }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zwr:" + e.ToString());
                return "Błąd";
            }

        }
        /// <summary>
        /// Creates or reuses today's return header for a contractor, warehouse, product group and
        /// "Z"/"B" series, and returns its DDOUT_ID or an error text. It differs from the
        /// day-offset overload in having no kier_id and in reading the new id back up to ten times.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zwr(string user, string g, string idurzadzenia, string Tablica, string kon_naz_skrot, string Magazyn, string Sklep, string GrupaProd
            , string BrakiNadwyzki)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zwr")) { return ("Błąd"); }
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:" + kon_naz_skrot);

            try
            {
                
                string zakres = "";
                string where_append = "";
                string nrzam = "";
                // Same series rule as the other overload: empty BrakiNadwyzki means "Z", anything
                // else means "B".
                if (BrakiNadwyzki.Equals("")) { zakres = "Z"; }
                else { zakres = "B"; }
                if (nrzam.Equals("") || nrzam.Equals("0"))
                { where_append = " and substring(numer_dok_wis,1,1) = '" + zakres + "'"; }
                else
                {
                    zakres = zakres + nrzam;
                    where_append = " and numer_dok_wis = '" + zakres + "'";
                }
                string sql_index_arch;
                sql_index_arch = "";
                // Search limited to today through zmr.Dat on t.ddout_data_wyst, plus the series
                // filter in where_append.
                sql_index_arch = String.Format(@"SELECT top 1 DDOUT_ID FROM {0}  as t
                    where magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                    and   id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                    and   konh_id   = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                    and   {4}
                    {5}
                    ",
                    NazwaTabeli(Tablica), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(kon_naz_skrot),
                    zmr.Dat(user, g, idurzadzenia, DateTime.Today, "t.ddout_data_wyst", DateTime.Today), where_append);

                string[] kolumny;
                string[] wynik;
                kolumny = new string[] { "DDOUT_ID" };
                wynik = pb1.SQL_Select(user, g, idurzadzenia, sql_index_arch, kolumny);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:jest już dokument:" + wynik[0]);
                    if (!wynik[0].Equals(""))
                    {
                        return wynik[0];
                    }
                }
                catch (Exception en)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zwr:Bład odczytu numeru dodanego dokumentu (1029a):" + en.ToString());
                }
                pb1.dologuIU(user, g, idurzadzenia, Magazyn);
                string sql;
                nrzam = "";
                string sql_numndok, sql_numerstr;
                sql_numndok = zmi.Get_Sql_numndok(zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(kon_naz_skrot), zmr.ReplaceAmrykany(Magazyn)
                    , zmr.ReplaceAmrykany(GrupaProd), nrzam, "", "0", zmi.typnum());
                sql_numerstr = zmi.Get_Sql_numerstr(zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(kon_naz_skrot), zmr.ReplaceAmrykany(Magazyn)
                    , zmr.ReplaceAmrykany(GrupaProd), nrzam, "", "0", zmi.typnum());
                string status = "1";
                // STATUS_ID becomes '0' for these two pb1.NIP values and stays '1' otherwise.
                if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
                {
                    status = "0";
                }
                sql = "";
                // Unlike the day-offset overload, this insert sets no kier_id and uses getdate()
                // for both dates.
                sql = String.Format(@"
                            Insert into {3}(DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,FAKOUT_WYST,id_grprod,numer_dok_wis) 
                            Values(
                            getdate()
                            ,getdate()
                            ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                            ,'{5}'
                            ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                            ,{10}
                            ,{9}
                            ,'{8}'
                            ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{11}'), 0)
                            ,'{12}'
                            )",
                    zmr.ReplaceAmrykany(kon_naz_skrot)
                    , DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString()
                    , NazwaTabeli(zmr.ReplaceAmrykany(Tablica)), "",
                    status, "",
                    zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user), sql_numndok, sql_numerstr,
                    zmr.ReplaceAmrykany(GrupaProd), zakres);
                string blad, noweId;
                blad = pb1.WykonajIIN_pusta(user, g, idurzadzenia, sql, out noweId);
                // A status of "wykonano" leads to the read-back loop. Otherwise an empty status is
                // replaced by a fixed text so the caller never receives an empty string.
                if (blad.Equals("wykonano"))
                {
                    string ret = "";
                    // Up to ten reads of the new row, stopping at the first non-empty DDOUT_ID. If
                    // all ten fail, the last error text or empty value is returned.
                    for (int i=0;i<10;i++) {
                        sql = String.Format(@"SELECT top 1 DDOUT_ID FROM {0} where DDOUT_ID={1}", NazwaTabeli(Tablica), zmr.varlong(noweId));
                        kolumny = new string[] { "DDOUT_ID" };
                        wynik = pb1.SQL_Select(user, g, idurzadzenia, sql, kolumny);
                        try
                        {
                            ret = wynik[0];
                            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:(" + i + ")" + ret);
                            if (!ret.Equals("")) { break; }
                        }
                        catch (Exception en)
                        {
                            pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zwr:Bład odczytu numeru dodanego dokumentu (1029a):(" + i + ")" + en.ToString());
                            // Storing the error in ret means a loop that never succeeds returns
                            // the last exception text rather than an empty id.
                            ret = "mk_Dodaj_zwr:Błąd:" + en.ToString();
                        }
                    }
                    return ret;
                }
                else
                {
                    if (blad.Equals("")) { return "mk_Dodaj_zwr:Brak informacji"; }
                    else
                    {
                        return blad;
                    }
                }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zwr:" + e.ToString());
                return "Błąd";
            }

        }
    }
}

/*
 * Creates document headers and adds their line items. Dodaj_DOK_konh_naz_skrot resolves the
 * contractor and route ids. It then returns an existing header for the same contractor, shift,
 * route, order and day, or inserts one whose numbers are SQL expressions from getID and reads its
 * id back with the same condition. Both item methods go through DodajPozycje; they differ only in
 * the Produkty column used to find the product and in the word returned on success. Errors inside
 * the main steps are logged and returned as text containing "błąd".
 */
using System;
using System.Data.SqlClient;
using System.Globalization;

namespace calsavia
{
    /// <summary>
    /// Dokumenty magazynowe: nagłówki dokumentów wydania i ich pozycje.
    /// </summary>
    public class ws_emag_procs
    {
        Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "ewydawka");
        Proste zmr = new Proste();
        getID zmi = new getID();

        /// <summary>
        /// Id dokumentu w tabeli Tablica dla kontrahenta, dnia, kursu, trasy i zamówienia: istniejący albo nowy,
        /// numerowany przez getID. Tekst z "błąd", gdy się nie uda.
        /// </summary>
        public string Dodaj_DOK_konh_naz_skrot(string user, string g, string idurzadzenia, string Tablica, string konh_naz_skrot, string Magazyn,
            string rezerwa1, string rezerwa2, string rezerwa3, string GrupaProd, string rezerwa4, string tryb2, string rezerwa5, string rezerwa6,
            DateTime dzien, string kurs, string trasa, bool drukowano, string zamid, string kartoteka)
        {
            try
            {
                // An empty kartoteka matches a contractor in any kartotekakh.
                string konh_id = pb1.SQL_Select(user, g, idurzadzenia,
                    "select top 1 konh_id from Kontrahenci where konh_naz_skrot=@konh and (@kartoteka='' or kartotekakh=@kartoteka)",
                    new[] { "konh_id" }, new SqlParameter("@konh", konh_naz_skrot ?? ""), new SqlParameter("@kartoteka", kartoteka ?? ""))[0];
                if (konh_id.Equals("")) { return "Dodaj_DOK:błąd: nieznany kontrahent " + konh_naz_skrot; }
                string id_trasy = pb1.SQL_Select(user, g, idurzadzenia,
                    "select top 1 ID_KierTr from S_trasyzam where NAZWA_TRASY=@trasa",
                    new[] { "ID_KierTr" }, new SqlParameter("@trasa", trasa ?? ""))[0];
                // An unknown route is stored and searched as 0.
                if (id_trasy.Equals("")) { id_trasy = "0"; }
                string tabela = getID.Tabela(Tablica);
                // Dat turns the single day into the range from its midnight up to, but not
                // including, the next midnight. The same condition is used both to find a header
                // and to read back the inserted one.
                string warunek = " where konh_id=@konh_id and zmiany_nr=@kurs and id_trasy=@id_trasy and zam_id=@zam_id and "
                    + zmr.Dat(user, g, idurzadzenia, dzien, "ddout_data_wyst", dzien);
                string[] idDok = { "ddout_id" };
                // When several headers match, TOP 1 with ORDER BY picks the lowest id.
                string jest = pb1.SQL_Select(user, g, idurzadzenia, "select top 1 ddout_id from " + tabela + warunek + " order by ddout_id",
                    idDok, Parametry(konh_id, kurs, id_trasy, zamid))[0];
                // An existing header is returned as it is, so no new number is used up.
                if (!jest.Equals("")) { return jest; }

                string typnum = zmi.typnum();
                // The warehouse and group are resolved by name inside the INSERT, 0 when unknown,
                // and status_id starts at 1. num_ndok and ddout_numer come from two copies of the
                // same max+1 subquery, so with a period maximum of 11 both carry 12.
                string sql = "insert into " + tabela
                    + "(ddout_data_wyst,ddout_data_sprz,konh_id,zmiany_nr,id_trasy,zam_id,magazyn_id,id_grprod,drukowano,status_id,num_ndok,ddout_numer)"
                    + " values(convert(datetime,@dzien,120),convert(datetime,@dzien,120),@konh_id,@kurs,@id_trasy,@zam_id"
                    + ",isnull((select top 1 mag_id from s_magazyny where nazwa=@magazyn),0)"
                    + ",isnull((select top 1 id_grprod from S_Grupy_Produkcyjne where Grupa_w_Zam=@grupa),0)"
                    + ",@drukowano,1," + zmi.Get_Sql_numndok(Tablica, konh_naz_skrot, Magazyn, GrupaProd, "", "", "0", typnum)
                    + "," + zmi.Get_Sql_numerstr(Tablica, konh_naz_skrot, Magazyn, GrupaProd, "", "", "0", typnum) + ")";
                // New parameter objects again, because each SqlParameter can belong to one command
                // only and the earlier ones are already attached.
                SqlParameter[] p = Parametry(konh_id, kurs, id_trasy, zamid);
                // The day is sent as text with the time set to 00:00:00 and converted with style
                // 120, so both dates hold midnight.
                pb1.WykonajIIN(user, g, idurzadzenia, sql, p[0], p[1], p[2], p[3],
                    new SqlParameter("@dzien", dzien.ToString("yyyy-MM-dd 00:00:00", CultureInfo.InvariantCulture)),
                    new SqlParameter("@magazyn", Magazyn ?? ""), new SqlParameter("@grupa", GrupaProd ?? ""),
                    new SqlParameter("@drukowano", drukowano ? 1 : 0));
                // The id is read back with the same condition rather than SCOPE_IDENTITY, so it is
                // the lowest matching ddout_id.
                string id = pb1.SQL_Select(user, g, idurzadzenia, "select top 1 ddout_id from " + tabela + warunek + " order by ddout_id",
                    idDok, Parametry(konh_id, kurs, id_trasy, zamid))[0];
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_DOK:" + Tablica + ":" + id);
                return id;
            }
            catch (Exception e)
            {
                // The full exception goes to the log; only its message is returned, behind the
                // "Dodaj_DOK:błąd:" prefix.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Dodaj_DOK_konh_naz_skrot:" + e.ToString());
                return "Dodaj_DOK:błąd:" + e.Message;
            }
        }

        /// <summary>
        /// Builds fresh objects on every call; ids go through varlong, so non-numeric text becomes
        /// 0, while kurs stays text.
        /// </summary>
        private SqlParameter[] Parametry(string konh_id, string kurs, string id_trasy, string zamid)
        {
            return new[] {
                new SqlParameter("@konh_id", zmr.varlong(konh_id)), new SqlParameter("@kurs", kurs ?? ""),
                new SqlParameter("@id_trasy", zmr.varlong(id_trasy)), new SqlParameter("@zam_id", zmr.varlong(zamid)) };
        }

        /// <summary>Dodaje pozycję produktu o nazwie skróconej do {Tablica}_zawart; "ok" albo tekst z "błąd".</summary>
        public string wew_Dodaj_Pozycje_naz_skrot(string user, string g, string idurzadzenia, string Tablica, string docId, string prod_naz_skrot, string Ilosc,
            string rezerwa1, string rezerwa2, string rezerwa3, string rezerwa4, string rezerwa5, string konh_naz_skrot, DateTime dzien, string GrupaProd,
            string IloscSzt, string rezerwa6, string rezerwa7)
        {
            // The product column is the name Pskr returns, bracketed with ] doubled. This method
            // reports success as "ok", the EAN one as "wykonano".
            string blad = DodajPozycje(user, g, idurzadzenia, Tablica, docId, "[" + pb1.Pskr().Replace("]", "]]") + "]", prod_naz_skrot, Ilosc, IloscSzt);
            return blad ?? "ok";
        }

        /// <summary>Dodaje pozycję produktu o kodzie EAN do {Tablica}_zawart; "wykonano" albo tekst z "błąd".</summary>
        public string Dodaj_Pozycje_ean(string user, string g, string idurzadzenia, string Tablica, string docId, string ean, string kontrahent, DateTime dzien,
            string iloscdowyd, string zamid, string IloscSzt, string trybzam, string GrupaProd)
        {
            string blad = DodajPozycje(user, g, idurzadzenia, Tablica, docId, "prod_kod_ean", ean, iloscdowyd, IloscSzt);
            return blad ?? "wykonano";
        }

        /// <summary>Wspólna część dodawania pozycji; null gdy dodano, w przeciwnym razie opis błędu.</summary>
        private string DodajPozycje(string user, string g, string idurzadzenia, string Tablica, string docId, string kolumna, string produkt, string Ilosc, string IloscSzt)
        {
            try
            {
                int dok = zmr.varlong(docId);
                // docId must parse to a positive integer; "abc" becomes 0 and is refused.
                if (dok <= 0) { return "Dodaj_Pozycje:błąd: niepoprawny dokument " + docId; }
                decimal ilosc, sztuk = 0;
                // A decimal comma is accepted, so "2,5" gives 2.5. IloscSzt may be empty or null
                // and then gives 0, but non-numeric text is refused.
                if (!decimal.TryParse((Ilosc ?? "").Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out ilosc)
                    || (!string.IsNullOrEmpty(IloscSzt) && !decimal.TryParse(IloscSzt.Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out sztuk)))
                { return "Dodaj_Pozycje:błąd: niepoprawna ilość " + Ilosc + "/" + IloscSzt; }
                // The column is spliced into the SQL and the product passed as a parameter; <>''
                // keeps an empty product from matching a product whose code is blank.
                string prod_id = pb1.SQL_Select(user, g, idurzadzenia, "select top 1 prod_id from Produkty where " + kolumna + "=@produkt and " + kolumna + "<>''",
                    new[] { "prod_id" }, new SqlParameter("@produkt", produkt ?? ""))[0];
                if (prod_id.Equals("")) { return "Dodaj_Pozycje:błąd: nieznany produkt " + produkt; }
                string zawart = getID.Tabela((Tablica ?? "") + "_zawart");
                // id_poz is the document's highest position plus one, so the first item gets 1;
                // quantities are sent as invariant text such as "2.5".
                pb1.WykonajIIN(user, g, idurzadzenia, "insert into " + zawart + "(ddout_id,id_poz,prod_id,ilosc_zwazona,ilosc_zwazonaszt)"
                    + " values(@dok,isnull((select max(id_poz) from " + zawart + " where ddout_id=@dok),0)+1,@prod_id,@ilosc,@sztuk)",
                    new SqlParameter("@dok", dok), new SqlParameter("@prod_id", zmr.varlong(prod_id)),
                    new SqlParameter("@ilosc", ilosc.ToString(CultureInfo.InvariantCulture)), new SqlParameter("@sztuk", sztuk.ToString(CultureInfo.InvariantCulture)));
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje:" + Tablica + ":" + dok + ":" + produkt + ":" + Ilosc + ":" + IloscSzt);
                // null means success; each public wrapper maps it to its own success word.
                return null;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Dodaj_Pozycje:" + e.ToString());
                return "Dodaj_Pozycje:błąd:" + e.Message;
            }
        }
    }
}

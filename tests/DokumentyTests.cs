/*
 * Exercises the web methods that open documents and add lines to them, through the shared Site
 * fixture: W posts to ws_wydawka and E to ws_eodbiorcy, both in session t-main, and Sql reads the
 * results straight from the database. The Issued helper reads back a product's fourth field from a
 * contractor's course-1 listing, so a test can see the effect of an added line. The Order helper
 * wraps the order-line method for SKLEP1, by default on course 4 and order 1. All tests in the
 * "site" collection share one running site and one database, so rows written by one test stay for
 * the others.
 */
using Xunit;

namespace Tests;

/// <summary>Documents and their lines, on courses 1 and 3 and order lines of course 4.</summary>
[Collection("site")]
public class DokumentyTests(Site site)
{
    // The issued quantity ("wyd") of a contractor's product on course 1.
    string Issued(string contractor, string product) =>
        site.W("Wypisz_Zam_Kontrahenci_szczegoly", "kurs", "1", "kier_skrot", "", "konh_skrot", contractor, "tryb", "całość",
                "dzienYYYYMMDD", site.Day, "zamid", "", "tryb2", "", "Grupaprod", "")
            .Split("!@$!").Select(r => r.Split('#')).Single(r => r[0] == product)[3];

    /// <summary>
    /// A document is found, not duplicated: the same fields give the same id, another course gives
    /// a new one, and an unknown contractor gives "0".
    /// </summary>
    [Fact]
    public void OpensADocumentOnceAndFindsItAgain()
    {
        // Only the course varies between calls, so any difference in the answer comes from kurs
        // alone.
        string[] Args(string kurs) => new[] { "konh_naz_skrot", "SKLEP1", "kurs", kurs, "trasa", "Trasa A", "dzienYYYYMMDD", site.Day,
            "zamid", "1", "dokum", "", "drukowano", "false" };
        string id = site.W("zam_Dodaj_dok_naz_skrot", Args("3"));
        Assert.True(int.Parse(id) > 0);
        Assert.Equal(id, site.W("zam_Dodaj_dok_naz_skrot", Args("3")));
        Assert.NotEqual(id, site.W("zam_Dodaj_dok_naz_skrot", Args("5")));
        // The course value is what lands in zmiany_nr; a single row for course 3 shows that the
        // repeated call did not insert a second document.
        Assert.Equal(1L, site.Sql("select count(*) from dok_dd where zmiany_nr='3'"));
        Assert.StartsWith("DD/", (string)site.Sql($"select DDOUT_NUMER from dok_dd where ddout_id={id}")!);
        // NIKT matches no contractor, and the answer is the bare "0" rather than an error text.
        Assert.Equal("0", site.W("zam_Dodaj_dok_naz_skrot", "konh_naz_skrot", "NIKT", "kurs", "3", "trasa", "Trasa A", "dzienYYYYMMDD", site.Day,
            "zamid", "1", "dokum", "", "drukowano", "false"));
    }

    /// <summary>
    /// The listed figure falls by IloscSzt, not by Ilosc: 12.0 before, then a line with Ilosc 3,5
    /// and IloscSzt 6 leaves 12 − 6 = 6.0. Ilosc is sent with a comma as the decimal mark.
    /// </summary>
    [Fact]
    public void AddsALineByShortNameAndItShowsAsIssued()
    {
        Assert.Equal("12.0", Issued("SKLEP1", "BULKA"));
        Assert.Equal("ok", site.W("zam_Dodaj_Dok_i_Pozycje_naz_skrot", "konh_naz_skrot", "SKLEP1", "prod_naz_skrot", "BULKA", "Ilosc", "3,5",
            "kurs", "1", "trasa", "Trasa A", "dzienYYYYMMDD", site.Day, "zamid", "1", "dokum", "", "IloscSzt", "6", "drukowano", "false",
            "tryb", "0", "GrupaProd", ""));
        Assert.Equal("6.0", Issued("SKLEP1", "BULKA"));
        // An unknown product short name gives an answer containing "błąd".
        Assert.Contains("błąd", site.W("zam_Dodaj_Dok_i_Pozycje_naz_skrot", "konh_naz_skrot", "SKLEP1", "prod_naz_skrot", "BRAK", "Ilosc", "1",
            "kurs", "1", "trasa", "Trasa A", "dzienYYYYMMDD", site.Day, "zamid", "1", "dokum", "", "IloscSzt", "1", "drukowano", "false",
            "tryb", "0", "GrupaProd", ""));
    }

    /// <summary>
    /// With tryb 1 and group Ciasta, 2 pieces of the product with id 3 show in both the dok_mw and
    /// the dok_rw contents for course 3, besides the added line.
    /// </summary>
    [Fact]
    public void GroupForAllAlsoMovesTheGoodsToTheRoute()
    {
        Assert.Equal("ok", site.W("zam_Dodaj_Dok_i_Pozycje_naz_skrot", "konh_naz_skrot", "SKLEP2", "prod_naz_skrot", "SERNIK", "Ilosc", "2",
            "kurs", "3", "trasa", "Trasa A", "dzienYYYYMMDD", site.Day, "zamid", "2", "dokum", "", "IloscSzt", "2", "drukowano", "false",
            "tryb", "1", "GrupaProd", "Ciasta"));
        Assert.Equal(2.0, Convert.ToDouble(site.Sql("select sum(z.ilosc_zwazonaszt) from DOK_MW_zawart z join DOK_MW d on d.ddout_id=z.ddout_id where d.zmiany_nr='3' and z.prod_id=3")));
        Assert.Equal(2.0, Convert.ToDouble(site.Sql("select sum(z.ilosc_zwazonaszt) from dok_rw_zawart z join dok_rw d on d.ddout_id=z.ddout_id where d.zmiany_nr='3' and z.prod_id=3")));
    }

    [Fact]
    public void AddsALineToAGivenDocument()
    {
        // Opens a course-6 document first. Its id then goes in as Zwrotid, so the line is added to
        // that document directly.
        string id = site.W("zam_Dodaj_dok_naz_skrot", "konh_naz_skrot", "SKLEP1", "kurs", "6", "trasa", "Trasa A", "dzienYYYYMMDD", site.Day,
            "zamid", "1", "dokum", "", "drukowano", "false");
        Assert.Equal("ok", site.W("zam_Dodaj_Pozycje_naz_skrot2", "konh_naz_skrot", "SKLEP1", "prod_naz_skrot", "CHLEB", "Ilosc", "2.5",
            "dzienYYYYMMDD", site.Day, "dokum", "", "IloscSzt", "2", "Zwrotid", id));
        // Here Ilosc is written with a dot, "2.5", and ilosc_zwazona stores 2.5.
        Assert.Equal(2.5, Convert.ToDouble(site.Sql($"select ilosc_zwazona from dok_dd_zawart where ddout_id={id}")));
        Assert.Contains("błąd", site.W("zam_Dodaj_Pozycje_naz_skrot2", "konh_naz_skrot", "SKLEP1", "prod_naz_skrot", "BRAK", "Ilosc", "1",
            "dzienYYYYMMDD", site.Day, "dokum", "", "IloscSzt", "1", "Zwrotid", id));
    }

    [Fact]
    public void AddsALineByEan()
    {
        // Only the EAN varies. iloscdowyd 2 is the amount expected to come off the listed figure.
        string[] Args(string ean) => new[] { "konh_naz_skrot", "SKLEP2", "ean", ean, "kurs", "1", "trasa", "Trasa A", "dzienYYYYMMDD", site.Day,
            "iloscdowyd", "2", "zamid", "2", "dokum", "", "IloscSzt", "2", "drukowano", "false", "tryb", "0", "GrupaProd", "", "trybzam", "" };
        // Both readings are parsed with InvariantCulture because the listing uses '.' decimals.
        // For example, "10.0" before must become 8.0 after.
        string before = Issued("SKLEP2", "CHLEB");
        Assert.Equal("ok", site.W("zam_Dodaj_Pozycje_ean", Args("5900000000017")));
        Assert.Equal(double.Parse(before, System.Globalization.CultureInfo.InvariantCulture) - 2,
            double.Parse(Issued("SKLEP2", "CHLEB"), System.Globalization.CultureInfo.InvariantCulture));
        // A code that matches no product answers with a text containing "błąd", and so does an
        // empty one.
        Assert.Contains("błąd", site.W("zam_Dodaj_Pozycje_ean", Args("0000000000000")));
        Assert.Contains("błąd", site.W("zam_Dodaj_Pozycje_ean", Args("")));
    }

    [Fact]
    public void AddsALineAndAnswersOk()
    {
        // Course 7 with drukowano "true" adds the line and stores drukowano as 1 on the course's
        // document.
        Assert.Equal("ok", site.W("Dodaj_Pozycje_naz_skrot", "konh_naz_skrot", "SKLEP1", "prod_naz_skrot", "CHLEB", "Ilosc", "1", "kurs", "7",
            "trasa", "Trasa A", "dzienYYYYMMDD", site.Day, "IloscSzt", "1", "drukowano", "true"));
        Assert.Equal(1L, site.Sql("select drukowano from dok_dd where zmiany_nr='7'"));
        Assert.Contains("błąd", site.W("Dodaj_Pozycje_naz_skrot", "konh_naz_skrot", "SKLEP1", "prod_naz_skrot", "BRAK", "Ilosc", "1", "kurs", "7",
            "trasa", "Trasa A", "dzienYYYYMMDD", site.Day, "IloscSzt", "1", "drukowano", "true"));
        // Token t-none has no session. The answer is then exactly "Błąd", with a capital letter,
        // unlike the lowercase "błąd" texts of rejected lines.
        Assert.Equal("Błąd", site.Post("ws_wydawka", "Dodaj_Pozycje_naz_skrot", Site.Session("t-none", "konh_naz_skrot", "SKLEP1",
            "prod_naz_skrot", "CHLEB", "Ilosc", "1", "kurs", "7", "trasa", "Trasa A", "dzienYYYYMMDD", site.Day, "IloscSzt", "1", "drukowano", "true")));
    }

    /// <summary>
    /// On success the answer is the method name, a colon and the order id. On failure it is a text
    /// starting "Błąd:".
    /// </summary>
    string Order(string product, string quantity, string course = "4", string zamid = "1", string recipient = "") =>
        site.E("mk_Dodaj_zam_pozycje", "zamid", zamid, "prod_skrot", product, "ilosc", quantity, "opis", "", "sklep_skrot", "SKLEP1",
            "odbiorca", recipient, "trybppd", "", "kurs", course);

    /// <summary>
    /// One line goes through three calls. 3 creates it, 5 with a recipient updates it and fills the
    /// comment row, and 0 deletes the row. The trail in usunieto_zawart lists all three quantities
    /// in call order, "3,5,0", under a single usunieto header row.
    /// </summary>
    [Fact]
    public void OrderLineIsAddedChangedAndRemovedWithATrail()
    {
        Assert.Equal("mk_Dodaj_zam_pozycje:1", Order("TORBA", "3"));
        Assert.Equal(3.0, Convert.ToDouble(site.Sql("select ilosc4 from dok_zam_zawart where zam_id=1 and prod_id=4")));
        Assert.Equal("mk_Dodaj_zam_pozycje:1", Order("TORBA", "5", recipient: "Pani Ola"));
        Assert.Equal(5.0, Convert.ToDouble(site.Sql("select ilosc4 from dok_zam_zawart where zam_id=1 and prod_id=4")));
        Assert.Equal("Pani Ola", site.Sql("select OdbiorcaStr1 from dok_zam_komentarze where zam_id=1 and prod_id=4"));
        Assert.Equal("mk_Dodaj_zam_pozycje:1", Order("TORBA", "0"));
        Assert.Null(site.Sql("select ilosc4 from dok_zam_zawart where zam_id=1 and prod_id=4"));
        Assert.Equal("3,5,0", site.Sql("select group_concat(zddout_ilosc) from usunieto_zawart where prod_id=4"));
        Assert.Equal(1L, site.Sql("select count(*) from usunieto where id_dokumentu=1 and komp='ANDR:1' and login_id=4"));
    }

    [Fact]
    public void OrderQuantityMustBeWholePackages()
    {
        // BULKA is packed by 6, so 7 is refused. An unknown product and a non-numeric quantity
        // each have their own message.
        Assert.StartsWith("Błąd:Ilość 7 nie jest wielokrotnością opakowania 6", Order("BULKA", "7"));
        Assert.StartsWith("Błąd:Nieznany produkt", Order("BRAK", "1"));
        Assert.StartsWith("Błąd:Niepoprawna ilość", Order("BULKA", "sześć"));
        Assert.Equal(0.0, Convert.ToDouble(site.Sql("select ilosc4 from dok_zam_zawart where zam_id=1 and prod_id=2")));
    }

    [Fact]
    public void OrderDayRulesFollowTheNip()
    {
        // Adds an order dated tomorrow at 08:00 and takes its id as the highest zam_id.
        site.Sql("insert into dok_zam(konh_id,data,id_grprod) values(1,date('now','localtime','+1 day')||' 08:00:00',1)");
        string tomorrows = site.Sql("select max(zam_id) from dok_zam")!.ToString()!;
        Assert.Equal("mk_Dodaj_zam_pozycje:" + tomorrows, Order("CHLEB", "1", zamid: tomorrows));
        // Setting restores the previous NIP, or deletes the key, when the using block ends. With
        // this value, tomorrow's order is refused, but the same order moved 9 days ahead is
        // accepted again.
        using (site.Setting("NIP", "9441860268"))
        {
            Assert.StartsWith("Zakaz wprowadzania zamówień na dzień:", Order("CHLEB", "2", zamid: tomorrows));
            site.Sql($"update dok_zam set data=date('now','localtime','+9 day')||' 08:00:00' where zam_id={tomorrows}");
            Assert.Equal("mk_Dodaj_zam_pozycje:" + tomorrows, Order("CHLEB", "2", zamid: tomorrows));
        }
    }

    [Fact]
    public void OpensOrFindsTodaysInventory()
    {
        // Same shop, warehouse and empty group give the same document twice, numbered with an
        // "INW/" prefix. The Pieczywo group gets a separate document, which is also found again.
        string[] args = { "Tablica", "dok_inw", "kon_naz_skrot", "SKLEP1", "Magazyn", "główny", "Sklep", "", "GrupaProd", "" };
        string id = site.E("mk_Dodaj_inw", args);
        Assert.True(int.Parse(id) > 0);
        Assert.Equal(id, site.E("mk_Dodaj_inw", args));
        Assert.StartsWith("INW/", (string)site.Sql($"select DDOUT_NUMER from dok_inw where ddout_id={id}")!);
        string[] bread = { "Tablica", "dok_inw", "kon_naz_skrot", "SKLEP1", "Magazyn", "główny", "Sklep", "", "GrupaProd", "Pieczywo" };
        string breadId = site.E("mk_Dodaj_inw", bread);
        Assert.NotEqual(id, breadId);
        Assert.Equal(breadId, site.E("mk_Dodaj_inw", bread));
        // Another client's document added right after this one's: the answer is still this one's.
        site.Sql("create trigger drugi after insert on dok_inw when new.id_sklepu=2 begin insert into dok_inw(ddout_data_wyst,id_sklepu) values(new.ddout_data_wyst,1); end");
        // The trigger must be dropped even if the assertion fails, since every later test shares
        // this database.
        try
        {
            string other = site.E("mk_Dodaj_inw", "Tablica", "dok_inw", "kon_naz_skrot", "SKLEP2", "Magazyn", "główny", "Sklep", "", "GrupaProd", "");
            // The trigger's row belongs to shop 1, so id_sklepu 2 shows that the returned id is
            // SKLEP2's own document.
            Assert.Equal(2L, site.Sql($"select id_sklepu from dok_inw where ddout_id={other}"));
        }
        finally { site.Sql("drop trigger drugi"); }
    }

    [Fact]
    public void OpensOrFindsAReturnDaysOnForADriver()
    {
        // dnizwr 3 dates the return three days ahead. For example, with today as the 10th, the
        // first ten characters of DDOUT_DATA_WYST must read the 13th. kier_skrot "Trasa A" is
        // stored as kier_id 3.
        string[] args = { "Tablica", "dok_zwr", "kon_naz_skrot", "SKLEP2", "Magazyn", "główny", "GrupaProd", "Pieczywo", "BrakiNadwyzki", "",
            "dnizwr", "3", "kier_skrot", "Trasa A" };
        string id = site.E("mk_Dodaj_zwr_dni", args);
        Assert.Equal(id, site.E("mk_Dodaj_zwr_dni", args));
        Assert.Equal(DateTime.Today.AddDays(3).ToString("yyyy-MM-dd"), site.Sql($"select substr(DDOUT_DATA_WYST,1,10) from dok_zwr where ddout_id={id}"));
        Assert.Equal(3L, site.Sql($"select kier_id from dok_zwr where ddout_id={id}"));
    }

    [Fact]
    public void OpensOrFindsTodaysReturn()
    {
        // Without dnizwr the return is dated today. BrakiNadwyzki "1" opens a second document
        // beside the plain one, each found again on a repeat call. The same fields under token
        // t-none answer "Błąd".
        string[] args = { "Tablica", "dok_zwr", "kon_naz_skrot", "SKLEP1", "Magazyn", "główny", "Sklep", "", "GrupaProd", "Ciasta", "BrakiNadwyzki", "" };
        string id = site.E("mk_Dodaj_zwr", args);
        Assert.Equal(id, site.E("mk_Dodaj_zwr", args));
        Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), site.Sql($"select substr(DDOUT_DATA_WYST,1,10) from dok_zwr where ddout_id={id}"));
        string[] shortfall = { "Tablica", "dok_zwr", "kon_naz_skrot", "SKLEP1", "Magazyn", "główny", "Sklep", "", "GrupaProd", "Ciasta", "BrakiNadwyzki", "1" };
        string shortfallId = site.E("mk_Dodaj_zwr", shortfall);
        Assert.NotEqual(id, shortfallId);
        Assert.Equal(shortfallId, site.E("mk_Dodaj_zwr", shortfall));
        Assert.Equal("Błąd", site.Post("ws_eodbiorcy", "mk_Dodaj_zwr", Site.Session("t-none", args)));
    }
}

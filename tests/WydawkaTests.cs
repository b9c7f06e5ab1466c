/*
 * Checks ws_wydawka's session handling and its '#'-separated listings, mostly on the course days
 * of Site.Day, which is today plus two. A token answers only after SYS_CzyLogowanieOk has accepted
 * it, and it answers only for the user it was logged in with; the fixture logs t-main in at
 * startup. Some tests add rows or change settings in the shared database, and settings go back
 * when their using scope ends.
 */
using Xunit;

namespace Tests;

/// <summary>ws_wydawka: sessions and the listings, on course 2 of the example orders.</summary>
[Collection("site")]
public class WydawkaTests(Site site)
{
    [Fact]
    public void ListsLoginsWithTheApplicationsRight() =>
        Assert.Equal("anna#jan", site.W("SYS_ListaUserow", "stanowisko", "W1", "Lokalizacja", "Magazyn"));

    [Fact]
    public void LoginChecksPasswordAndRightAndMakesTheTokenLive()
    {
        // Fields for token t-login on device 1 and station W1, with the user and password varying.
        string[] Login(string user, string password) =>
            new[] { "user", user, "g", "t-login", "idurzadzenia", "1", "stanowisko", "W1", "Password", password };
        // Before any login, t-login answers "Błąd". A wrong password, a user without the
        // application right and an unknown user each get their own text.
        Assert.Equal("Błąd", site.Post("ws_wydawka", "Wypisz_Kursy", Site.Session("t-login", "dzienYYYYMMDD", site.Day, "tryb", "")));
        Assert.Equal("Błędne hasło", site.Post("ws_wydawka", "SYS_CzyLogowanieOk", Login("jan", "zle")));
        Assert.Equal("Brak prawa do aplikacji", site.Post("ws_wydawka", "SYS_CzyLogowanieOk", Login("ewa", "haslo3")));
        Assert.Equal("Nieznany użytkownik", site.Post("ws_wydawka", "SYS_CzyLogowanieOk", Login("nikt", "x")));
        Assert.Equal("OK", site.Post("ws_wydawka", "SYS_CzyLogowanieOk", Login("jan", "tajne")));
        Assert.Equal("1#2#", site.Post("ws_wydawka", "Wypisz_Kursy", Site.Session("t-login", "dzienYYYYMMDD", site.Day, "tryb", "")));
        // A token is the user's own.
        Assert.Equal("Błąd", site.Post("ws_wydawka", "Wypisz_Kursy", new[] { "user", "anna", "g", "t-login", "idurzadzenia", "1", "dzienYYYYMMDD", site.Day, "tryb", "" }));
    }

    [Fact]
    public void LogoutEndsTheSession()
    {
        // Logs t-out in so that it can be logged out. Afterwards the token answers "Błąd", and a
        // second logout finds nothing and answers "!pusta!".
        site.Post("ws_wydawka", "SYS_CzyLogowanieOk", Site.Session("t-out", "stanowisko", "W1", "Password", "tajne"));
        Assert.Equal("Wylogowano", site.Post("ws_wydawka", "SYS_Wyloguj", Site.Session("t-out")));
        Assert.Equal("Błąd", site.Post("ws_wydawka", "Wypisz_Dzien", Site.Session("t-out", "tryb", "")));
        Assert.Equal("!pusta!", site.Post("ws_wydawka", "SYS_Wyloguj", Site.Session("t-out")));
    }

    [Fact]
    public void TellsTheDeviceKind() => Assert.Equal("Terminal", site.W("SYS_rodzaj_z_ID_urzadzenia"));

    [Fact]
    public void ListsDocumentKinds() =>
        Assert.Equal("WYDANIANIE ODBIORCY/ASORTYMENT#WYDANIANIE ASORTYMENT/ODBIORCY", site.W("Wypisz_rodzaje_dokumentow", "mag", ""));

    [Fact]
    public void ListsDaysWithOrders() => Assert.Contains(site.Day, site.W("Wypisz_Dzien", "tryb", "").Split('#'));

    [Fact]
    public void ListsCoursesOfADay()
    {
        // The tryb value picks the courses listed: "" gives 1 and 2, "całość" all eight,
        // "dopisywania" 1 to 3. The "całość" list has no trailing '#'. With Set_Ilość_Kursów set
        // to "dwa", "dopisywania" gives course 1 only.
        Assert.Equal("1#2#", site.W("Wypisz_Kursy", "dzienYYYYMMDD", site.Day, "tryb", ""));
        Assert.Equal("1#2#3#4#5#6#7#8", site.W("Wypisz_Kursy", "dzienYYYYMMDD", site.Day, "tryb", "całość"));
        Assert.Equal("1#2#3#", site.W("Wypisz_Kursy", "dzienYYYYMMDD", site.Day, "tryb", "dopisywania"));
        using (site.Setting("Set_Ilość_Kursów", "dwa"))
            Assert.Equal("1#", site.W("Wypisz_Kursy", "dzienYYYYMMDD", site.Day, "tryb", "dopisywania"));
    }

    [Fact]
    public void DayConditionsTakeTheWholeDayAndNoMore()
    {
        // Day D is today plus five, so D − 1 to D + 1 stay clear of Site.Day's orders. An order at
        // 23:59:59 on D on course 3 and one at 00:00:00 on D + 1 on course 2 must each show only
        // on their own day, and D − 1 shows nothing.
        var day = DateTime.Today.AddDays(5);
        site.Sql($"insert into dok_zam(konh_id,data,id_grprod) values(1,'{day:yyyy-MM-dd} 23:59:59',1)");
        site.Sql("insert into dok_zam_zawart(zam_id,id_poz,prod_id,ilosc3) values((select max(zam_id) from dok_zam),1,1,2)");
        site.Sql($"insert into dok_zam(konh_id,data,id_grprod) values(1,'{day.AddDays(1):yyyy-MM-dd} 00:00:00',1)");
        site.Sql("insert into dok_zam_zawart(zam_id,id_poz,prod_id,ilosc2) values((select max(zam_id) from dok_zam),1,1,2)");
        Assert.Equal("3#", site.W("Wypisz_Kursy", "dzienYYYYMMDD", $"{day:yyyy-MM-dd}", "tryb", ""));
        Assert.Equal("2#", site.W("Wypisz_Kursy", "dzienYYYYMMDD", $"{day.AddDays(1):yyyy-MM-dd}", "tryb", ""));
        Assert.Equal("", site.W("Wypisz_Kursy", "dzienYYYYMMDD", $"{day.AddDays(-1):yyyy-MM-dd}", "tryb", ""));
    }

    [Fact]
    public void CoursesDaysAndRoutesFollowTheDevicesAssortmentGroup()
    {
        // insert or ignore keeps an existing row for device 3. Putting CHLEB and BULKA into group
        // Chleby narrows device 3's courses to 1, and leaves course 2 only "Bez Trasy".
        site.Sql("insert or ignore into s_wagi(IDwagi,Rodzaj,Grupaaso,RodzajAso,GrupaProd) values(3,'Waga','Chleby','','')");
        site.Sql("update Produkty set grupa6='Chleby' where prod_naz_skrot in ('CHLEB','BULKA')");
        string Device3(string method, params string[] args) =>
            site.Post("ws_wydawka", method, new[] { "user", "jan", "g", "t-main", "idurzadzenia", "3" }.Concat(args).ToArray());
        Assert.Equal("1#", Device3("Wypisz_Kursy", "dzienYYYYMMDD", site.Day, "tryb", ""));
        Assert.Contains(site.Day, Device3("Wypisz_Dzien", "tryb", "").Split('#'));
        Assert.Equal("Bez Trasy", Device3("Wypisz_trasy_nazwa", "kurs", "2", "dzienYYYYMMDD", site.Day, "tryb", ""));
    }

    [Fact]
    public void ListsActiveRoutesOfACourse()
    {
        // A course value with a trailing ';' is refused with "Błąd" instead of being listed.
        Assert.Equal("Trasa B#Bez Trasy", site.W("Wypisz_trasy_nazwa", "kurs", "2", "dzienYYYYMMDD", site.Day, "tryb", ""));
        Assert.Equal("Błąd", site.W("Wypisz_trasy_nazwa", "kurs", "2;", "dzienYYYYMMDD", site.Day, "tryb", ""));
    }

    [Fact]
    public void ListsProductsOfARoute()
    {
        // A route and tryb "zamówione" give the route's one product. Empty values give all three.
        Assert.Equal("SERNIK", site.W("Wypisz_Produkty_dla_kier", "kurs", "2", "kier_skrot", "Trasa B", "tryb", "zamówione", "dzienYYYYMMDD", site.Day));
        Assert.Equal("CHLEB#BULKA#SERNIK", site.W("Wypisz_Produkty_dla_kier", "kurs", "2", "kier_skrot", "", "tryb", "", "dzienYYYYMMDD", site.Day));
    }

    [Fact]
    public void ProductsFollowTheDevicesGroupAndTheGroupSetting()
    {
        // Only the device differs: device 1 lists two products on course 1, device 2 none. The
        // pma176 setting then narrows device 1's full course-2 list to SERNIK alone.
        string[] Args(string device) => new[] { "user", "jan", "g", "t-main", "idurzadzenia", device,
            "kurs", "1", "kier_skrot", "Trasa A", "tryb", "zamówione", "dzienYYYYMMDD", site.Day };
        Assert.Equal("CHLEB#BULKA", site.Post("ws_wydawka", "Wypisz_Produkty_dla_kier", Args("1")));
        Assert.Equal("", site.Post("ws_wydawka", "Wypisz_Produkty_dla_kier", Args("2")));
        using (site.Setting("pma176", "Ciasta"))
            Assert.Equal("SERNIK", site.W("Wypisz_Produkty_dla_kier", "kurs", "2", "kier_skrot", "", "tryb", "", "dzienYYYYMMDD", site.Day));
    }

    [Fact]
    public void ListsContractorsOrdersOfARoute() =>
        Assert.Equal("SKLEP2#2#rw#0", site.W("Wypisz_zam_Kontrahenci_dla_kier", "kurs", "2", "kier_skrot", "Trasa B", "tryb", "", "dzienYYYYMMDD", site.Day));

    [Fact]
    public void DetailsOfAProduct()
    {
        string[] args = { "kurs", "2", "kier_skrot", "Trasa B", "prod_skrot", "SERNIK", "tryb", "całość", "dzienYYYYMMDD", site.Day, "tryb2", "" };
        // One '#'-separated record per contractor. Token t-none answers "Błąd" for the same
        // fields.
        Assert.Equal("SKLEP2#K002#4.0#4.0#rw#0#####0", site.W("Wypisz_Produkty_szczegoly", args));
        Assert.Equal("Błąd", site.Post("ws_wydawka", "Wypisz_Produkty_szczegoly", Site.Session("t-none", args)));
    }

    [Fact]
    public void DetailsOfAContractor()
    {
        string[] Args(string zamid) => new[] { "kurs", "2", "kier_skrot", "Trasa B", "konh_skrot", "SKLEP2", "tryb", "całość",
            "dzienYYYYMMDD", site.Day, "zamid", zamid, "tryb2", "", "Grupaprod", "" };
        // zamid narrows the listing to one order: empty and "2" give the same record, while "1"
        // gives an empty answer.
        Assert.Equal("SERNIK#Sernik#4.0#4.0#0##5900000000031#0#####0", site.W("Wypisz_Zam_Kontrahenci_szczegoly", Args("")));
        Assert.Equal("SERNIK#Sernik#4.0#4.0#0##5900000000031#0#####0", site.W("Wypisz_Zam_Kontrahenci_szczegoly", Args("2")));
        Assert.Equal("", site.W("Wypisz_Zam_Kontrahenci_szczegoly", Args("1")));
        Assert.Equal("Błąd", site.Post("ws_wydawka", "Wypisz_Zam_Kontrahenci_szczegoly", Site.Session("t-none", Args(""))));
    }
}

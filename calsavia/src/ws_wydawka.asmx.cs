/*
 * Serves a handheld issuing client over ASMX. Most web methods check the caller through
 * pb1.IsTokenOkIU, build SQL text from the request strings and the device's settings, and return
 * one string: 'Błąd', or a text containing 'błąd', on failure. The adder methods pick a document
 * table, create a header through zmm.Dodaj_DOK_konh_naz_skrot and then add a line to that header's
 * id. The listing methods compare ordered quantities in column ilosc<kurs> of dok_zam_zawart with
 * issued quantities in dok_dd, dok_rw, dok_dar and dok_fwe, and at times dok_fak or dok_par.
 * Product filters come from the device's s_wagi row and from program settings read through zms.
 */
using System;
using System.ComponentModel.Design;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Globalization;
using System.Web;
using System.Web.Services;


namespace calsavia
{
    /// <summary>
    /// The WebService and binding attributes make ASP.NET publish each public method marked
    /// WebMethod as a SOAP operation. The public SYS_..._s_waga helpers carry no such attribute, so
    /// they are reached only from code. Every web method here returns a string, so a client tells
    /// success from failure only by that text: 'ok', an id, a delimited list, 'Błąd' or a message
    /// from zmm.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class ws_wydawka : System.Web.Services.WebService
    {

        /// <summary>
        /// Data access object used by most methods. It checks tokens (IsTokenOkIU), writes the
        /// normal and error logs (dologuIU, dologuBłądIU), runs the assembled SQL and supplies the
        /// product short-name column through Pskr(). ASP.NET creates a new service object for each
        /// ASMX request, so this object and the helpers below are built again for every call and
        /// carry nothing from one request to the next.
        /// </summary>
        Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "ewydawka");

        /// <summary>
        /// zmr supplies ReplaceAmrykany, which is applied to request text before it is put into
        /// SQL. It also supplies varlong, used to turn text into a number, and Dat, whose result is
        /// appended after ' and ' as the day condition in every query.
        /// </summary>
        Proste zmr = new Proste();
        getID zmi = new getID();
        /// <summary>
        /// zms reads program settings (SYS_Setup_Progr_READ_bezzm), converts between
        /// production-group ids and names (SYS_IDGrProd, SYS_GrProdID) and handles the user list,
        /// login and logout for the key ActEWydawka.
        /// </summary>
        ws_sys_procs zms = new ws_sys_procs();

        /// <summary>
        /// zmm writes the issue documents. Dodaj_DOK_konh_naz_skrot creates a header and returns
        /// its id as text, and wew_Dodaj_Pozycje_naz_skrot and Dodaj_Pozycje_ean add lines to such
        /// a header.
        /// </summary>
        ws_emag_procs zmm = new ws_emag_procs();

        /// <summary>
        /// Hour of the server clock from which Wypisz_Dzien starts its list of days at tomorrow
        /// instead of today. With 12, a call at 11:59 starts at today and a call at 12:00 or later
        /// starts at tomorrow.
        /// </summary>
        int hourgraniczna = 12;

        /// <summary>
        /// Column of the issue-line tables (dok_dd_zawart, dok_rw_zawart, dok_dar_zawart and the
        /// others) that the listing queries sum as the issued quantity, inserted as
        /// dzz.{polewydanie1}. Changing it changes every wyd value and every not-yet-issued
        /// condition at once. The wydkg column of Wypisz_Zam_Kontrahenci_szczegoly names
        /// ilosc_zwazona directly and does not follow this field.
        /// </summary>
        string polewydanie1 = "ilosc_zwazonaszt";

        /// <summary>
        /// Adds one product line to a new issue document for a counterparty given by short name, on
        /// the given day and kurs, and returns 'ok' or the first error text met. The steps run in a
        /// fixed order: token check, table choice from the counterparty's kartotekakh, date parse,
        /// header creation, line creation. A failing step stops the rest, and this method makes no
        /// call to remove a header that was created before a failing line.
        /// </summary>
        [WebMethod]
        public string Dodaj_Pozycje_naz_skrot(string user, string g, string idurzadzenia, string konh_naz_skrot, string prod_naz_skrot, string Ilosc, string kurs, string trasa, string dzienYYYYMMDD, string IloscSzt, string drukowano)
        {
            // The token check sits before the try block. An exception thrown inside IsTokenOkIU is
            // therefore not logged or turned into 'Błąd' by this method, while a false result
            // returns 'Błąd' with no log entry written here.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Dodaj_Pozycje_naz_skrot"))
            { return "Błąd"; }
            try
            {

                // Looks up the counterparty's kartotekakh. The konh_naz_skrot<>'' term stops an
                // empty short name from matching rows whose name is blank, so an empty request
                // name finds no counterparty.
                string sqlKtorytabl = "Select top 1 kartotekakh from kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot='" + zmr.ReplaceAmrykany(konh_naz_skrot) + "'";
                string[] kolumny = { "kartotekakh" };

                string ctabl = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, sqlKtorytabl, kolumny);
                // Only a returned value of KS, in any letter case because of ToUpper, sends the
                // document to dok_rw. Any other returned text keeps dok_dd.
                string tryb="dok_dd";
                if (ctabl.ToUpper().Equals("KS"))
                { tryb = "dok_rw"; }

                // Despite its name, dzienYYYYMMDD must be in yyyy-MM-dd form with dashes. Eight
                // digits without dashes makes ParseExact throw FormatException, which the catch
                // below logs and answers with 'Błąd'. InvariantCulture keeps the parse independent
                // of the server's regional settings.
                DateTime dzien = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                // Creates the header in table tryb for the counterparty and returns its id as
                // text, or a text containing 'błąd'. drukowano counts as true only when it is
                // exactly the lower-case string 'true', so 'True' or '1' give false. The empty
                // strings and 'główny' are handed to zmm unchanged.
                string zwrotId=zmm.Dodaj_DOK_konh_naz_skrot(user, g, idurzadzenia,tryb,konh_naz_skrot,"główny","","","","","","","","", dzien, kurs, trasa, drukowano.Equals("true"),"", "");
                // Errors from zmm are recognised only by the substring 'błąd' after ToLower, so
                // 'Błąd' and 'BŁĄD' are both caught. Any other text is taken as the header id and
                // passed to the line call below.
                if (zwrotId.ToLower().Contains("błąd"))
                { return zwrotId; }

                // Adds the product line to the header just created. zwrotId is the document id,
                // Ilosc the quantity and IloscSzt the piece count, and the date is the parsed
                // DateTime rather than the request text.
                string opiszwr = zmm.wew_Dodaj_Pozycje_naz_skrot(user, g, idurzadzenia, tryb, zwrotId, prod_naz_skrot, Ilosc,"","","","","", konh_naz_skrot,dzien,"",IloscSzt,"","");
                if (opiszwr.ToLower().Contains("błąd"))
                { return opiszwr; }
                // 'ok' is returned only after both the header and the line calls returned texts
                // without 'błąd'.
                return "ok";
            }
            catch (Exception o)
            {
                // Any exception in the try block, including a failed date parse, is logged in full
                // (ToString) under this method's name, and the client receives only 'Błąd'.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Dodaj_Pozycje_naz_skrot:" + o.ToString());
                return "Błąd";
            }


        }




        /// <summary>
        /// Creates only the document header for an order, without lines, and returns the new
        /// header's id. The table is 'dok_' plus dokum when dokum is not empty. Otherwise it is
        /// chosen from the counterparty's kartotekakh as in Dodaj_Pozycje_naz_skrot. zamid is
        /// passed to the header call, so the document is tied to that order.
        /// </summary>
        [WebMethod]
        public string zam_Dodaj_dok_naz_skrot(string user, string g, string idurzadzenia, string konh_naz_skrot, string kurs, string trasa, string dzienYYYYMMDD, string zamid,string dokum,string drukowano)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "zam_Dodaj_dok_naz_skrot"))
            { return "Błąd"; }
            try
            {



                string tryb = "";
                // A non-empty dokum wins over the database lookup: dokum 'fwe' gives the table
                // name dok_fwe with no check here that it is a known kind. dokum must not be null,
                // because Equals is called on it.
                if (!dokum.Equals(""))
                { tryb = "dok_" + dokum; }
                else
                {


                    string sqlKtorytabl = "Select top 1 kartotekakh from kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot='" + zmr.ReplaceAmrykany(konh_naz_skrot) + "'";
                    string[] kolumny = { "kartotekakh" };

                    string ctabl = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, sqlKtorytabl, kolumny);
                    tryb = "dok_dd";
                    if (ctabl.ToUpper().Equals("KS"))
                    { tryb = "dok_rw"; }

                }
                // The chosen table, the raw date text and the parsed date are logged in this
                // order. When ParseExact fails, the raw text is already in the log just before the
                // error entry.
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_dok_naz_skrot:tabl:" + tryb);
               
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_dok_naz_skrot:dzienYYYYMMDD:" + dzienYYYYMMDD);
                DateTime dzien = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_dok_naz_skrot:data:" + dzien.ToString());
                // Same header call as in Dodaj_Pozycje_naz_skrot, except that zamid fills the
                // argument that is empty there.
                string zwrotId = zmm.Dodaj_DOK_konh_naz_skrot(user, g, idurzadzenia, tryb, konh_naz_skrot, "główny", "", "", "", "", "", "", "", "", dzien, kurs, trasa, drukowano.Equals("true"), zamid, "");
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_dok_naz_skrot:idZwrotId:" + zwrotId);
                // The id text from zmm goes through zmr.varlong, and the number is returned as
                // text. Callers therefore receive the header id, which they pass later as Zwrotid
                // to zam_Dodaj_Pozycje_naz_skrot2, instead of 'ok'.
                return zmr.varlong(zwrotId).ToString();



            }
            catch (Exception o)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:zam_Dodaj_dok_naz_skrot:" + o.ToString());
                // An exception anywhere above, including a failed date parse, ends here and
                // returns 'Błąd' after the full exception text is logged.
                return "Błąd";
            }


        }

        /// <summary>
        /// Creates a header for an order and adds one product line to it. When the order's
        /// production group is 'wszystkie', it first writes the same product to a separate DOK_MW
        /// document keyed by the route. trybstary is the target table. The tryb parameter is a mode
        /// flag: '1' takes the production group from the order, and any other value uses GrupaProd
        /// from the request. Returns 'ok' or the first error text.
        /// </summary>
        [WebMethod]
        public string zam_Dodaj_Dok_i_Pozycje_naz_skrot(string user, string g, string idurzadzenia, string konh_naz_skrot, string prod_naz_skrot, string Ilosc, string kurs, string trasa, string dzienYYYYMMDD, string zamid,string dokum, string IloscSzt,string drukowano,string tryb,string GrupaProd)
        {
            // The name passed to IsTokenOkIU, and the label in the log entries below, is
            // zam_Dodaj_Pozycje_naz_skrot, not this method's name. Log searches for this method
            // must use that label.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_naz_skrot"))
            { return "Błąd"; }
            try
            {



                // Same table rule as zam_Dodaj_dok_naz_skrot: 'dok_' plus dokum, or dok_rw or
                // dok_dd from kartotekakh.
                string trybstary = "";
                if (!dokum.Equals(""))
                { trybstary = "dok_" + dokum; }
                else
                {


                    string sqlKtorytabl = "Select top 1 kartotekakh from kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot='" + zmr.ReplaceAmrykany(konh_naz_skrot) + "'";
                    string[] kolumny = { "kartotekakh" };

                    string ctabl = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, sqlKtorytabl, kolumny);
                    trybstary = "dok_dd";
                    if (ctabl.ToUpper().Equals("KS"))
                    { trybstary = "dok_rw"; }

                }
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_naz_skrot:tabl:" + trybstary);
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_naz_skrot:dzienYYYYMMDD:" + dzienYYYYMMDD);
                DateTime dzien = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_naz_skrot:data:" + dzien.ToString());
                // grupaproducenta and tryb2 start empty. With tryb other than '1', tryb2 stays
                // empty and grupaproducenta becomes GrupaProd, and both go to the main header
                // call.
                string grupaproducenta = "";
                string tryb2 = "";

                if (tryb.Equals("1"))
                { 
                // Reads the production group id stored on the order zamid. The value is
                // upper-cased, then turned into a group name by zms.SYS_IDGrProd.
                string sqlKtorygrupaprod = "Select top 1 id_grprod from dok_zam where zam_id='" + zmr.ReplaceAmrykany(zamid) + "'";
                string[] kolumny = { "id_grprod" };
                string id_grprod = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, sqlKtorygrupaprod, kolumny).ToUpper();
                grupaproducenta = zms.SYS_IDGrProd(user, g, idurzadzenia, id_grprod);
                    // tryb2 is '0' for an order of one production group and becomes '3' when the
                    // group name is 'wszystkie' in any letter case. The value travels to zmm at
                    // tryb2's argument position and is not read anywhere else in this class.
                    tryb2 = "0";
                    if (grupaproducenta.ToLower().Equals("wszystkie"))
                    {
                        tryb2 = "3";
                        // For an order covering all groups, a DOK_MW header is created first. It
                        // uses trasa in place of the counterparty short name, GrupaProd from the
                        // request, '0' at tryb2's position, no zamid and 'KIEROWCY' as the last
                        // argument. Because it comes first, its id exists before any main document
                        // does.
                        string zwrotIdMW = zmm.Dodaj_DOK_konh_naz_skrot(user, g, idurzadzenia, "DOK_MW", trasa, "główny", "", "", "", GrupaProd, "", "0", "", "", dzien, kurs, trasa, drukowano.Equals("true"), "", "KIEROWCY");
                        pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_naz_skrot:idZwrotIdMW:" + zwrotIdMW);
                        // An error from the DOK_MW header returns at once, before any line or main
                        // header is written.
                        if (zwrotIdMW.ToLower().Contains("błąd"))
                        { return zwrotIdMW; }

                                                   
                        // The same product and quantities are added to the DOK_MW header, with
                        // trasa as the counterparty argument and GrupaProd as the group. An error
                        // here returns before the main header is created.
                        string opiszwr2 = zmm.wew_Dodaj_Pozycje_naz_skrot(user, g, idurzadzenia,"DOK_MW",zwrotIdMW,prod_naz_skrot,Ilosc,"","","","","",trasa,dzien,GrupaProd,IloscSzt,"","");
                        if (opiszwr2.ToLower().Contains("błąd"))
                        { return opiszwr2; }
                    } 
                }
                else
                {

                    // tryb other than '1', including empty: the group comes straight from the
                    // request, and tryb2 stays empty.
                    grupaproducenta=GrupaProd;

                }

                // Main header for the order, in table trybstary, with the group and tryb2 chosen
                // above and zamid attached. If this call fails after the DOK_MW branch ran, the
                // DOK_MW document and line already written stay in place, because this method
                // makes no call to remove them.
                string zwrotId=zmm.Dodaj_DOK_konh_naz_skrot(user, g, idurzadzenia,trybstary,konh_naz_skrot,"główny","","","",grupaproducenta,"",tryb2,"","",dzien,kurs,trasa, drukowano.Equals("true"),zamid,"");
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_naz_skrot:idZwrotId:" + zwrotId);
                if (zwrotId.ToLower().Contains("błąd"))
                { return zwrotId; }

               // Adds the ordered product line to the main header. The group argument of this call
               // is empty, so grupaproducenta reaches zmm only through the header call above.
               string opiszwr= zmm.wew_Dodaj_Pozycje_naz_skrot(user, g, idurzadzenia,trybstary,zwrotId, prod_naz_skrot, Ilosc,"","","","","", konh_naz_skrot,dzien,"",IloscSzt,"","");
                if (opiszwr.ToLower().Contains("błąd"))
                { return opiszwr; }


                return "ok";



            }
            catch (Exception o)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:zam_Dodaj_Pozycje_naz_skrot:" + o.ToString());
                return "Błąd";
            }


        }


        /// <summary>
        /// Adds a product line to a header the client already holds (Zwrotid, as returned by
        /// zam_Dodaj_dok_naz_skrot) instead of creating one. The table is still derived from dokum
        /// or from the counterparty's kartotekakh, and only the id is passed to zmm. The caller
        /// must therefore send the same dokum, or the same counterparty, that was used to create
        /// the header.
        /// </summary>
        [WebMethod]
        public string zam_Dodaj_Pozycje_naz_skrot2(string user, string g, string idurzadzenia, string konh_naz_skrot, string prod_naz_skrot, string Ilosc, string dzienYYYYMMDD,string dokum, string IloscSzt,string Zwrotid)
        {
            // Authenticates under the label zam_Dodaj_Pozycje_naz_skrot, which
            // zam_Dodaj_Dok_i_Pozycje_naz_skrot also uses, so both methods appear under one name
            // in the logs.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_naz_skrot"))
            { return "Błąd"; }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_naz_skrot:dzienYYYYMMDD:" + dzienYYYYMMDD);
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_naz_skrot:idZwrotId:" + Zwrotid);

                // Same table rule as the other order methods: 'dok_' plus dokum, or dok_rw or
                // dok_dd from kartotekakh.
                string trybstary = "";
                if (!dokum.Equals(""))
                { trybstary = "dok_" + dokum; }
                else
                {


                    string sqlKtorytabl = "Select top 1 kartotekakh from kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot='" + zmr.ReplaceAmrykany(konh_naz_skrot) + "'";
                    string[] kolumny = { "kartotekakh" };

                    string ctabl = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, sqlKtorytabl, kolumny);
                    trybstary = "dok_dd";
                    if (ctabl.ToUpper().Equals("KS"))
                    { trybstary = "dok_rw"; }

                }
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_naz_skrot:tabl:" + trybstary);
                // The day must still parse as yyyy-MM-dd even though no header is created. It is
                // passed to the line call below.
                DateTime dzien = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_naz_skrot:data:" + dzien.ToString());


                // Zwrotid is passed exactly as received, with no conversion before zmm uses it as
                // the document id.
                string opiszwr = zmm.wew_Dodaj_Pozycje_naz_skrot(user, g, idurzadzenia,trybstary,Zwrotid, prod_naz_skrot, Ilosc,"","","","","", konh_naz_skrot,dzien,"",IloscSzt,"","");
                if (opiszwr.ToLower().Contains("błąd"))
                { return opiszwr; }

                return "ok";



            }
            catch (Exception o)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:zam_Dodaj_Pozycje_naz_skrot:" + o.ToString());
                return "Błąd";
            }


        }

        /// <summary>
        /// Barcode counterpart of zam_Dodaj_Dok_i_Pozycje_naz_skrot. It uses the same table choice,
        /// the same DOK_MW step when the order's group is 'wszystkie' and the same main header. Its
        /// lines are added with zmm.Dodaj_Pozycje_ean from the EAN, iloscdowyd, IloscSzt, trybzam
        /// and the group. The reply is 'ok' when zmm answers 'wykonano'; otherwise zmm's text is
        /// passed back.
        /// </summary>
        [WebMethod]
        public string zam_Dodaj_Pozycje_ean(string user, string g, string idurzadzenia, string konh_naz_skrot, string ean, string kurs, string trasa, string dzienYYYYMMDD, string iloscdowyd, string zamid, string dokum, string IloscSzt, string drukowano, string tryb, string GrupaProd,string trybzam)
        {
            // These parameter log entries are written before the token check, so they appear even
            // for callers whose token is then rejected. tryb, GrupaProd, trybzam and drukowano are
            // not among the logged values.
            pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(konh_naz_skrot):" + konh_naz_skrot);
            pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(ean):" + ean);
            pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(kurs):" + kurs);
            pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(trasa):" + trasa);
            pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(dzienYYYYMMDD):" + dzienYYYYMMDD);
            pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(iloscdowyd):" + iloscdowyd);
            pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(zamid):" + zamid);
            pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(dokum):" + dokum);
            pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(IloscSzt):" + IloscSzt);


            // Token check under this method's own name. A false result returns 'Błąd' after the
            // parameters above were already logged.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean"))
            { return "Błąd"; }
            try
            {



                string trybstary = "";
                if (!dokum.Equals(""))
                { trybstary = "dok_" + dokum; }
                else
                {


                    string sqlKtorytabl = "Select top 1 kartotekakh from kontrahenci where konh_naz_skrot<>'' and konh_naz_skrot='" + zmr.ReplaceAmrykany(konh_naz_skrot) + "'";
                    string[] kolumny = { "kartotekakh" };

                    string ctabl = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, sqlKtorytabl, kolumny);
                    trybstary = "dok_dd";
                    if (ctabl.ToUpper().Equals("KS"))
                    { trybstary = "dok_rw"; }

                }
                // A day that does not match yyyy-MM-dd throws here, before any document is
                // written.
                DateTime dzien = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                string grupaproducenta = "";
                string tryb2 = "";

                // tryb '1' reads the production group from the order zamid, as in the naz_skrot
                // variant.
                if (tryb.Equals("1"))
                { 
                string sqlKtorygrupaprod = "Select top 1 id_grprod from dok_zam where zam_id='" + zmr.ReplaceAmrykany(zamid) + "'";
                string[] kolumny = { "id_grprod" };
                string id_grprod = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, sqlKtorygrupaprod, kolumny).ToUpper();
                grupaproducenta = zms.SYS_IDGrProd(user, g, idurzadzenia, id_grprod);
                    tryb2 = "0";
                    // The comparison with 'wszystkie' is made after ToLower, so 'Wszystkie' also
                    // selects the DOK_MW branch.
                    if (grupaproducenta.ToLower().Equals("wszystkie"))
                    {
                        tryb2 = "3";
                        // DOK_MW header for the route, built with the same arguments as in
                        // zam_Dodaj_Dok_i_Pozycje_naz_skrot.
                        string zwrotIdMW = zmm.Dodaj_DOK_konh_naz_skrot(user, g, idurzadzenia, "DOK_MW", trasa, "główny", "", "", "", GrupaProd, "", "0", "", "", dzien, kurs, trasa, drukowano.Equals("true"), "", "KIEROWCY");
                        pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean:idZwrotIdMW:" + zwrotIdMW);
                        if (zwrotIdMW.ToLower().Contains("błąd"))
                        { return zwrotIdMW; }


                        // The barcode line on the DOK_MW document uses trasa as the counterparty,
                        // GrupaProd as the group, and also zamid and trybzam. After any reply
                        // without 'błąd', the method goes on to the main document.
                        string opiszwr2 = zmm.Dodaj_Pozycje_ean(user, g, idurzadzenia, "DOK_MW", zwrotIdMW, ean, trasa, dzien, iloscdowyd, zamid, IloscSzt, trybzam,GrupaProd);
                        if (opiszwr2.ToLower().Contains("błąd"))
                        { return opiszwr2; }
                        if (opiszwr2.Equals("wykonano"))
                        { opiszwr2 = "ok"; }
                    }  
                }
                else
                {

                    grupaproducenta=GrupaProd;

                }


                // Main header for the order, with the same argument layout as in the naz_skrot
                // variant.
                string zwrotId=zmm.Dodaj_DOK_konh_naz_skrot(user, g, idurzadzenia,trybstary,konh_naz_skrot,"główny","","","",grupaproducenta,"",tryb2,"","",dzien,kurs,trasa, drukowano.Equals("true"),zamid,"");
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(ZwrotId):" + zwrotId);
                // An error text from the main header is returned as it is, even if a DOK_MW
                // document was written above.
                if (zwrotId.ToLower().Contains("błąd"))
                { return zwrotId; }

                // Unlike the naz_skrot variants, the group (grupaproducenta) and zamid are passed
                // to the line call as well as to the header.
                string opiszwr= zmm.Dodaj_Pozycje_ean(user, g, idurzadzenia,trybstary,zwrotId, ean, konh_naz_skrot,dzien, iloscdowyd , zamid, IloscSzt, trybzam, grupaproducenta);
                if (opiszwr.ToLower().Contains("błąd"))
                { return opiszwr; }
                // zmm's 'wykonano' is reported as 'ok'. Any other reply without 'błąd' is passed
                // back unchanged, so clients must accept replies other than 'ok' as success.
                if (opiszwr.Equals("wykonano"))
                { opiszwr = "ok"; }

                return opiszwr;



            }
            catch (Exception o)
            {
                // Exceptions are logged under zam_Dodaj_Pozycje_ean, and the client receives only
                // 'Błąd'.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:zam_Dodaj_Pozycje_ean:" + o.ToString());
                return "Błąd";
            }


        }

        /// <summary>
        /// Returns the kinds of issuing offered to the client as one '#'-joined string of two fixed
        /// labels. Nothing is read from the database.
        /// </summary>
        [WebMethod]
        public string Wypisz_rodzaje_dokumentow(string user, string g, string idurzadzenia,  string mag)
        {
            try
            {
                // Here the token check sits inside the try, so an exception thrown by it is logged
                // under eMAG_Wypisz_rodzaje_dokumentow and answered with 'Błąd'.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow"))
                { return "Błąd"; }
                string cout;


                cout = "WYDANIANIE ODBIORCY/ASORTYMENT";
                cout = "WYDANIANIE ODBIORCY/ASORTYMENT#WYDANIANIE ASORTYMENT/ODBIORCY";
                // The returned list is also written to the normal log.
                pb1.dologuIU(user, g, idurzadzenia,"Wypisz_rodzaje_dokumentow:"+ cout);
                return cout;


            }
            catch (Exception o)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia,"Błąd:eMAG_Wypisz_rodzaje_dokumentow:" + o.ToString());
                return "Błąd";
            }

        }

        //tryb -> całość|niewydane|niewydane2|dopisywania
        [WebMethod]
        public string Wypisz_Produkty_szczegoly(string user, string g, string idurzadzenia,string kurs, string kier_skrot, string prod_skrot, string tryb, string dzienYYYYMMDD,string tryb2)
        {

            // For one product (prod_skrot, matched on the column named by pb1.Pskr()), lists the
            // active counterparties that ordered it on the given day in the given kurs, with
            // ordered and remaining quantities, as one delimited string. The product filters are
            // collected first as two text fragments. A single SELECT is then built from fixed
            // text, optional history columns and WHERE conditions, and run once.
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Produkty_szczegoly"))
                { return "Błąd"; }
                // kurs is inserted into column names such as ilosc{kurs} and kier_id{kurs}.
                // SprawdzKurs throws FormatException for any non-digit character, so '2' is
                // accepted and '2a' ends in 'Błąd'. An empty kurs passes the check.
                SprawdzKurs(kurs);

                // The day of the report. Every day condition below comes from zmr.Dat with
                // dzien.Date as both bounds, on Dz.DATA for orders and on Dz.ddout_data_wyst for
                // issue documents.
                DateTime dzien = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                // Bounds of the four weekly history windows used with tryb2 'historia': days -7 to
                // -1, -14 to -8, -21 to -15 and -28 to -22 relative to dzien, each passed to
                // zmr.Dat as start and end.
                DateTime dzien_1 = dzien.AddDays(-1);
                DateTime dzien_7 = dzien.AddDays(-7);
                DateTime dzien_8 = dzien.AddDays(-8);
                DateTime dzien_14 = dzien.AddDays(-14);
                DateTime dzien_15 = dzien.AddDays(-15);
                DateTime dzien_21 = dzien.AddDays(-21);
                DateTime dzien_22 = dzien.AddDays(-22);
                DateTime dzien_28 = dzien.AddDays(-28);
                // Two filter fragments are built side by side. The first goes into subqueries over
                // order lines, which join dok_zam_kierowcy as dzk. The second goes into subqueries
                // over issue documents, which have no dzk but carry dz.id_trasy. Both name the
                // product as p, so they are placed only in subqueries that join Produkty as P.
                string dolaczenie_aso_skrp = "";
                string dolaczenie_aso_skrp2 = "";

                // Product group list from the device's s_wagi row; it is empty when the device has
                // none or the read fails. A value without an apostrophe is wrapped in quotes, so X
                // becomes 'X' inside IN (...). A value that already contains apostrophes, such as
                // 'A','B', is used as a ready-made list.
                string grupaaso = SYS_GrupaAso_s_waga(user,g,idurzadzenia);
                if(!grupaaso.Equals(""))
                {
                    if (!grupaaso.Contains("'"))
                    { grupaaso = "'" + grupaaso + "'"; }
                    // A product passes when its grupa6 is one of the device's groups.
                    dolaczenie_aso_skrp = dolaczenie_aso_skrp + " and p.grupa6 in (" + grupaaso + ")";
                    dolaczenie_aso_skrp2 = dolaczenie_aso_skrp2 + " and p.grupa6 in (" + grupaaso + ")";
                }
                               
                // Production group names from the device row. A product passes when its id_grprod
                // maps in S_Grupy_Produkcyjne to a non-empty Grupa_w_Zam found in this list.
                string gprod = SYS_GrupaProd_s_waga(user, g, idurzadzenia);
                if (!gprod.Equals(""))
                {
                    if (!gprod.Contains("'"))
                    { gprod = "'" + gprod + "'"; }
                    dolaczenie_aso_skrp = dolaczenie_aso_skrp + " and (select top 1 1 from S_Grupy_Produkcyjne as pp where pp.id_grprod=p.id_grprod and Grupa_w_Zam<>'' and Grupa_w_Zam in (" + gprod + "))=1";
                    dolaczenie_aso_skrp2 = dolaczenie_aso_skrp2 + " and (select top 1 1 from S_Grupy_Produkcyjne as pp where pp.id_grprod=p.id_grprod and Grupa_w_Zam<>'' and Grupa_w_Zam in (" + gprod + "))=1";
                }

                // When the setting Pokażopcjęaktywnywydawkiandroidprzyasortymencie is '1', only
                // products with a Produkty_parametry row where act_Ewydawka is non-zero pass. The
                // device's rodzaj filter is added the same way in both branches. With an empty
                // device rodzaj, these fragments get no rodzaj condition.
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie").Equals("1"))
                {
                    dolaczenie_aso_skrp = dolaczenie_aso_skrp + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";
                    dolaczenie_aso_skrp2 = dolaczenie_aso_skrp2 + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";
                    string rodzajaso = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                   
                    if (!rodzajaso.Equals(""))
                    {
                        if (!rodzajaso.Contains("'"))
                        { rodzajaso = "'" + rodzajaso + "'"; }
                        dolaczenie_aso_skrp = dolaczenie_aso_skrp + " and p.rodzaj in(" + rodzajaso + ")";
                        dolaczenie_aso_skrp2 = dolaczenie_aso_skrp2 + " and p.rodzaj in(" + rodzajaso + ")";
                    }
                }
                else
                {
                    string rodzajaso = SYS_RodzajAso_s_waga(user, g, idurzadzenia);

                    if (!rodzajaso.Equals(""))
                    {
                        if (!rodzajaso.Contains("'"))
                        { rodzajaso = "'" + rodzajaso + "'"; }
                        dolaczenie_aso_skrp = dolaczenie_aso_skrp + " and p.rodzaj in(" + rodzajaso + ")";
                        dolaczenie_aso_skrp2 = dolaczenie_aso_skrp2 + " and p.rodzaj in(" + rodzajaso + ")";
                    }
                }
                // Settings pma176 and pma177. A non-empty pma176 is turned into a group id by
                // zms.SYS_GrProdID, and products must have that id_grprod. pma177 equal to '1'
                // also lets products with rodzaj 'T' through. The id is inserted without quotes,
                // so the text SYS_GrProdID returns becomes part of a numeric comparison.
                string gp = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma176");
                string pozwolnapowlasciwe = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma177");
                if (!gp.Equals(""))
                {
                    string gp2 = zms.SYS_GrProdID(user, g, idurzadzenia, gp);
                    if (pozwolnapowlasciwe.Equals("1"))
                    {
                        dolaczenie_aso_skrp = dolaczenie_aso_skrp + " and (p.id_grprod=" + gp2 + " or p.rodzaj='T')";
                        dolaczenie_aso_skrp2 = dolaczenie_aso_skrp2 + " and (p.id_grprod=" + gp2 + " or p.rodzaj='T')";
                    }
                    else
                    {
                        dolaczenie_aso_skrp = dolaczenie_aso_skrp + " and (p.id_grprod=" + gp2 + "   )";
                        dolaczenie_aso_skrp2 = dolaczenie_aso_skrp2 + " and (p.id_grprod=" + gp2 + "   )";
                    }


                }


                // A non-empty kier_skrot restricts rows to one route by NAZWA_TRASY. Order lines
                // are matched through the driver assigned for this kurs (dzk.kier_id{kurs}), and
                // issue documents through their id_trasy. Orders without a dok_zam_kierowcy row
                // have null dzk columns and so fail this condition.
                if (!kier_skrot.Equals(""))
                {
                dolaczenie_aso_skrp=dolaczenie_aso_skrp+ " and (select top 1 1 from [S_trasyzam] as kie where dzk.kier_id"+zmr.ReplaceAmrykany(kurs)+"= kie.ID_KierTr and [NAZWA_TRASY] = '"+ zmr.ReplaceAmrykany(kier_skrot) + "')=1";
                    dolaczenie_aso_skrp2 = dolaczenie_aso_skrp2 + " and (select top 1 1 from [S_trasyzam] as kie where dz.id_trasy= kie.ID_KierTr and [NAZWA_TRASY] = '" + zmr.ReplaceAmrykany(kier_skrot) + "')=1";
                }




                // zam is this counterparty's ordered sum of ilosc{kurs} for the product and day,
                // or '-' when no line matches. wyd is ordered minus issued, where issued sums
                // polewydanie1 over dok_dd, dok_rw, dok_dar and dok_fwe for zmiany_nr equal to
                // kurs. Sums are rounded to 3 places, cast to text, and '.000000' is replaced by
                // '.0'. Example: ordered 10, dd 6, rw 1.5 gives a wyd of 2.5 before formatting.
                string SQLText = $@"Select 
                             konh_naz_skrot
                            ,konh_kod
                            ,isnull((select replace(cast(round(sum(dzz.ilosc{zmr.ReplaceAmrykany(kurs)}),3) as nvarchar),'.000000','.0')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where dz.konh_id=k.konh_id
                                      and p.[{pb1.Pskr()}] = '{zmr.ReplaceAmrykany(prod_skrot)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date)}
                                      {dolaczenie_aso_skrp}
                                      ),'-')  as zam
                            ,replace(cast(
                            isnull((select round(sum(dzz.ilosc{zmr.ReplaceAmrykany(kurs)}),3)
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where dz.konh_id=k.konh_id
                                      and p.[{pb1.Pskr()}] = '{zmr.ReplaceAmrykany(prod_skrot)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date)}
                                      {dolaczenie_aso_skrp}
                                      ) ,0)  
                            -isnull((select round(sum(dzz.{polewydanie1}),3)
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[{pb1.Pskr()}] = '{zmr.ReplaceAmrykany(prod_skrot)}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}'
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                    ) ,0)  
                            -isnull((select round(sum(dzz.{polewydanie1}),3)
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[{pb1.Pskr()}] = '{zmr.ReplaceAmrykany(prod_skrot)}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                      ) ,0)
                            -isnull((select round(sum(dzz.{polewydanie1}),3)
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[{pb1.Pskr()}] = '{zmr.ReplaceAmrykany(prod_skrot)}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                      ) ,0)
                            -isnull((select round(sum(dzz.{polewydanie1}),3)
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[{pb1.Pskr()}] = '{zmr.ReplaceAmrykany(prod_skrot)}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                      ) ,0)
                             as nvarchar),'.000000','.0') as wyd
                            ,(select  top 1 
                                (case when tryb=0 then 'fak' else (case when tryb=1 then 'dd' else (case when tryb=2 then 'par' else (case when tryb=3 then 'rw' else (case when tryb=4 then 'fwe' else (case when tryb=5 then 'dar' else '???' end) end) end) end) end) end) 
                                  from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                  left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  inner join Produkty as P on dzz.prod_id=p.prod_id
                                  where dz.konh_id=k.konh_id
                            {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date)}
                            {dolaczenie_aso_skrp}
                            )  as dok
                            ,0 as wagawydania
                            ,replace(cast(
                            isnull((select top 1 1
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[{pb1.Pskr()}] = '{zmr.ReplaceAmrykany(prod_skrot)}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}'
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                    ) ,0)  
                            +isnull((select top 1 1
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[{pb1.Pskr()}] = '{zmr.ReplaceAmrykany(prod_skrot)}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                      ) ,0)
                            +isnull((select top 1 1
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[{pb1.Pskr()}] = '{zmr.ReplaceAmrykany(prod_skrot)}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                      ) ,0)
                            +isnull((select top 1 1
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[{pb1.Pskr()}] = '{zmr.ReplaceAmrykany(prod_skrot)}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                      ) ,0)
                             as nvarchar),'.000000','.0') as bylowydanie
                        ";
                // tryb2 'historia' (exact match after ToLower) adds zam1 to zam4: this
                // counterparty's ordered sums of the product in the four earlier weekly windows,
                // without the device filters used for zam.
                if (tryb2.ToLower().Equals("historia"))
                {
                    SQLText=SQLText+$@"
                            ,isnull((select replace(cast(round(sum(dzz.ilosc{zmr.ReplaceAmrykany(kurs)}),3) as nvarchar),'.000000','.0')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where dz.konh_id=k.konh_id
                                      and p.[{pb1.Pskr()}] = '{zmr.ReplaceAmrykany(prod_skrot)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien_7.Date, "Dz.DATA", dzien_1.Date)}
                                      ),'-')  as zam1
                            ,isnull((select replace(cast(round(sum(dzz.ilosc{zmr.ReplaceAmrykany(kurs)}),3) as nvarchar),'.000000','.0')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where dz.konh_id=k.konh_id
                                      and p.[{pb1.Pskr()}] = '{zmr.ReplaceAmrykany(prod_skrot)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien_14.Date, "Dz.DATA", dzien_8.Date)}
                                      ),'-')  as zam2
                            ,isnull((select replace(cast(round(sum(dzz.ilosc{zmr.ReplaceAmrykany(kurs)}),3) as nvarchar),'.000000','.0')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where dz.konh_id=k.konh_id
                                      and p.[{pb1.Pskr()}] = '{zmr.ReplaceAmrykany(prod_skrot)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien_21.Date, "Dz.DATA", dzien_15.Date)}
                                      ),'-')  as zam3
                            ,isnull((select replace(cast(round(sum(dzz.ilosc{zmr.ReplaceAmrykany(kurs)}),3) as nvarchar),'.000000','.0')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where dz.konh_id=k.konh_id
                                      and p.[{pb1.Pskr()}] = '{zmr.ReplaceAmrykany(prod_skrot)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien_28.Date, "Dz.DATA", dzien_22.Date)}
                                      ),'-')  as zam4
                        ";
                }
                else
                {
                    // Without history, the same four names are returned as empty strings. The
                    // column list handed to the query runner is therefore the same in both modes.
                    SQLText=SQLText+$@",'' as zam1,'' as zam2, '' as zam3,'' as zam4 ";
                }

               // Only active counterparties (konh_activ<>0) whose ordered sum for the product, day
               // and kurs, under the device filters, is non-zero are listed.
               SQLText= SQLText+$@" 
                        from Kontrahenci as k
                        Where k.konh_activ<>0 
                            and isnull((select round(sum(dzz.ilosc{zmr.ReplaceAmrykany(kurs)}),3)
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where dz.konh_id=k.konh_id
                                      and p.[{pb1.Pskr()}] = '{zmr.ReplaceAmrykany(prod_skrot)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date)}
                                      {dolaczenie_aso_skrp}
                                      ) ,0) <>0
                        ";
                // Any tryb except 'całość' (compared after ToLower) also drops counterparties
                // whose ordered sum equals the issued sum over dd, rw, dar and fwe. Ordered 5 with
                // dd 3 and rw 2 is dropped; ordered 5 with dd 3 stays. The code distinguishes only
                // 'całość' from every other value.
                if (!tryb.ToLower().Equals("całość"))//tryb -> całość|niewydane|niewydane2|dopisywania
                {
                   SQLText =SQLText+ $@"
                            and isnull((select round(sum(dzz.ilosc{zmr.ReplaceAmrykany(kurs)}),3)
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where dz.konh_id=k.konh_id
                                      and p.[{pb1.Pskr()}] = '{zmr.ReplaceAmrykany(prod_skrot)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date)}
                                      {dolaczenie_aso_skrp}
                                      ) ,0) <>
                        isnull((select round(sum(dzz.{polewydanie1}),3)
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[{pb1.Pskr()}] = '{zmr.ReplaceAmrykany(prod_skrot)}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                      ) ,0)  
                        +isnull((select round(sum(dzz.{polewydanie1}),3)
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[{pb1.Pskr()}] = '{zmr.ReplaceAmrykany(prod_skrot)}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                      ) ,0) 
                        +isnull((select round(sum(dzz.{polewydanie1}),3)
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[{pb1.Pskr()}] = '{zmr.ReplaceAmrykany(prod_skrot)}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                      ) ,0) 
                        +isnull((select round(sum(dzz.{polewydanie1}),3)
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[{pb1.Pskr()}] = '{zmr.ReplaceAmrykany(prod_skrot)}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                      ) ,0) 
                        ";
                }

               // Rows come out in counterparty number order (konh_numer).
               SQLText= SQLText+$@"
                        order by konh_numer";
                // Names and order of the output columns, each of which must exist as an alias in
                // the SELECT. dok is the kind of one order line of this counterparty for the day
                // (top 1), mapped from the order's tryb: 0 fak, 1 dd, 2 par, 3 rw, 4 fwe, 5 dar,
                // otherwise '???'. wagawydania is the constant 0 here. bylowydanie adds 0 or 1 for
                // each issue table holding a matching line, giving 0 to 4.
                string[] kolumny = { "konh_naz_skrot", "konh_kod", "zam", "wyd", "dok","wagawydania","zam1","zam2","zam3","zam4","bylowydanie"};

            // The inner try covers only the query run. Its catch returns 'Błąd' without writing
            // the log entry that the outer catch writes.
            try
                {
                    // SQL_SelectStr_pusta receives '#' and '!@$!' as the two separators for the
                    // output text.
                    return pb1.SQL_SelectStr_pusta(user,g,idurzadzenia, SQLText, kolumny,"#","!@$!"); 
                }
                catch
                {
                    return "Błąd";
                }
            }
            catch (Exception o)
            {
                // Errors before the query, such as a failed date parse, a non-digit kurs or a
                // failed settings read, are logged here with the full exception text.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:Wypisz_Produkty_szczegoly" + o.ToString());
                return "Błąd";
            }

        }

        //tryb -> całość|niewydane|dopisywania
        [WebMethod]
        public string Wypisz_Zam_Kontrahenci_szczegoly(string user, string g, string idurzadzenia,string kurs,string kier_skrot, string konh_skrot, string tryb, string dzienYYYYMMDD,string zamid,string tryb2,string Grupaprod)
        {
            // For one counterparty (konh_skrot), lists products with ordered, remaining and
            // weighed quantities for the day and kurs, optionally narrowed to one order zamid.
            // Unlike Wypisz_Produkty_szczegoly, it also counts non-collective invoices (dok_fak
            // with zbiorcza=0) as issued in wyd and returns EAN and weighing data. It also applies
            // the device product filters a second time to the outer product row.
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Zam_Kontrahenci_szczegoly"))
                { return "Błąd"; }
                // Rejects a non-digit kurs before it becomes part of column names. The three log
                // lines after it record the day, the counterparty and the order id, each written
                // straight after the method name with no separator.
                SprawdzKurs(kurs);
                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_Zam_Kontrahenci_szczegoly"+dzienYYYYMMDD);
                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_Zam_Kontrahenci_szczegoly"+konh_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_Zam_Kontrahenci_szczegoly"+zamid);

                // Same yyyy-MM-dd rule as elsewhere; the derived dates are the four weekly history
                // windows of Wypisz_Produkty_szczegoly.
                DateTime dzien = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                DateTime dzien_1 = dzien.AddDays(-1);
                DateTime dzien_7 = dzien.AddDays(-7);
                DateTime dzien_8 = dzien.AddDays(-8);
                DateTime dzien_14 = dzien.AddDays(-14);
                DateTime dzien_15 = dzien.AddDays(-15);
                DateTime dzien_21 = dzien.AddDays(-21);
                DateTime dzien_22 = dzien.AddDays(-22);
                DateTime dzien_28 = dzien.AddDays(-28);
                // Same pair of fragments as in Wypisz_Produkty_szczegoly: the first for order
                // subqueries, which have dzk, and the second for issue-document subqueries, which
                // have dz.id_trasy.
                string dolaczenie_aso_skrp = "";
                string dolaczenie_aso_skrp2 = "";
                string grupaaso = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                if (!grupaaso.Equals(""))
                {
                    if (!grupaaso.Contains("'"))
                    { grupaaso = "'" + grupaaso + "'"; }
                    dolaczenie_aso_skrp = dolaczenie_aso_skrp + " and p.grupa6 in (" + grupaaso + ")";
                    dolaczenie_aso_skrp2 = dolaczenie_aso_skrp2 + " and p.grupa6 in (" + grupaaso + ")";
                }

                string gprod = SYS_GrupaProd_s_waga(user, g, idurzadzenia);
                if (!gprod.Equals(""))
                {
                    if (!gprod.Contains("'"))
                    { gprod = "'" + gprod + "'"; }
                    dolaczenie_aso_skrp = dolaczenie_aso_skrp + " and (select top 1 1 from S_Grupy_Produkcyjne as pp where pp.id_grprod=p.id_grprod and Grupa_w_Zam<>'' and Grupa_w_Zam in (" + gprod + "))=1";
                    dolaczenie_aso_skrp2 = dolaczenie_aso_skrp2 + " and (select top 1 1 from S_Grupy_Produkcyjne as pp where pp.id_grprod=p.id_grprod and Grupa_w_Zam<>'' and Grupa_w_Zam in (" + gprod + "))=1";
                }

                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie").Equals("1"))
                {
                    dolaczenie_aso_skrp = dolaczenie_aso_skrp + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";
                    dolaczenie_aso_skrp2 = dolaczenie_aso_skrp2 + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";
                    string rodzajaso = SYS_RodzajAso_s_waga(user, g, idurzadzenia);

                    if (!rodzajaso.Equals(""))
                    {
                        if (!rodzajaso.Contains("'"))
                        { rodzajaso = "'" + rodzajaso + "'"; }
                        dolaczenie_aso_skrp = dolaczenie_aso_skrp + " and p.rodzaj in(" + rodzajaso + ")";
                        dolaczenie_aso_skrp2 = dolaczenie_aso_skrp2 + " and p.rodzaj in(" + rodzajaso + ")";
                    }
                }
                else
                {
                    string rodzajaso = SYS_RodzajAso_s_waga(user, g, idurzadzenia);

                    if (!rodzajaso.Equals(""))
                    {
                        if (!rodzajaso.Contains("'"))
                        { rodzajaso = "'" + rodzajaso + "'"; }
                        dolaczenie_aso_skrp = dolaczenie_aso_skrp + " and p.rodzaj in(" + rodzajaso + ")";
                        dolaczenie_aso_skrp2 = dolaczenie_aso_skrp2 + " and p.rodzaj in(" + rodzajaso + ")";
                    }
                }

                // The route restriction works as in Wypisz_Produkty_szczegoly. Orders without a
                // driver row fail it.
                if (!kier_skrot.Equals(""))
                {
                    dolaczenie_aso_skrp = dolaczenie_aso_skrp + " and (select top 1 1 from [S_trasyzam] as kie where dzk.kier_id" + zmr.ReplaceAmrykany(kurs) + "= kie.ID_KierTr and [NAZWA_TRASY] = '" + zmr.ReplaceAmrykany(kier_skrot) + "')=1";
                    dolaczenie_aso_skrp2 = dolaczenie_aso_skrp2 + " and (select top 1 1 from [S_trasyzam] as kie where dz.id_trasy= kie.ID_KierTr and [NAZWA_TRASY] = '" + zmr.ReplaceAmrykany(kier_skrot) + "')=1";
                
                }
                // A non-empty zamid limits both order lines and issue documents to that order
                // through the parameter @zamid, so the id itself is not written into the SQL text.
                // The SqlParameter is passed to the runner even when zamid is empty and no
                // fragment refers to it.
                if (!zamid.Equals(""))
                {
                    dolaczenie_aso_skrp = dolaczenie_aso_skrp + " and dz.zam_id=@zamid";
                    dolaczenie_aso_skrp2 = dolaczenie_aso_skrp2 + " and dz.zam_id=@zamid";

                }

                // wyd subtracts dok_fak lines with zbiorcza=0 as well as dd, rw, dar and fwe:
                // ordered 8, fak 3, dd 2 gives 3. bylowydanie counts five tables instead of four,
                // giving 0 to 5. The product column is selected under the alias prod_naz_skrot,
                // from the column name that pb1.Pskr() returns.
                string SQLText =
                    $@"Select 
                            " + pb1.Pskr() + $@" as prod_naz_skrot
                            ,p.prod_nazwa_id
                            ,isnull((select replace(cast(round(sum(dzz.ilosc{zmr.ReplaceAmrykany(kurs)}),3) as nvarchar),'.000000','.0')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date)}
                                      {dolaczenie_aso_skrp}
                                      ),'-')  as zam
                            ,replace(cast(
                            isnull((select round(sum(dzz.ilosc{zmr.ReplaceAmrykany(kurs)}),3)
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date)}
                                      {dolaczenie_aso_skrp}
                                      ) ,0)  
                            -isnull((select round(sum(dzz.{polewydanie1}),3)
                                    from  [dok_fak] as dz inner join [dok_fak_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id and zbiorcza=0
                                      and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                    ) ,0)  
                            -isnull((select round(sum(dzz.{polewydanie1}),3)
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                    ) ,0)  
                            -isnull((select round(sum(dzz.{polewydanie1}),3)
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                      ) ,0)
                            -isnull((select round(sum(dzz.{polewydanie1}),3)
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                    ) ,0)  
                            -isnull((select round(sum(dzz.{polewydanie1}),3)
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                    ) ,0) as nvarchar),'.000000','.0') as wyd
                            ,replace(cast(
                            isnull((select top 1 1
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                    ) ,0)  
                            +isnull((select top 1 1
                                    from  [dok_fak] as dz inner join [dok_fak_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id and zbiorcza=0
                                      and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                      ) ,0)
                            +isnull((select top 1 1
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                      ) ,0)
                            +isnull((select top 1 1
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                    ) ,0)  
                            +isnull((select top 1 1
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                    ) ,0) as nvarchar),'.000000','.0') as bylowydanie
                        ";
                // prod_kod_ean is the product's EAN, unless the product has Produkty_parametry2
                // parameter 26 with a non-zero wartoscl; then it is the fixed text '!!!!!!'.
                // wagawydania carries that wartoscl, or 0.
                SQLText = SQLText + $@"
                            ,isnull((select top 1 '!!!!!!' from Produkty_parametry2 as pp where pp.prod_id=p.prod_id and pp.id_parametru=26 and wartoscl!=0),p.prod_kod_ean) as prod_kod_ean
                            ,isnull((select top 1 wartoscl from Produkty_parametry2 as pp where pp.prod_id=p.prod_id and pp.id_parametru=26 and wartoscl!=0),0) as wagawydania
                        ";

                // History mode is chosen when tryb2 contains 'historia' in any case, whereas
                // Wypisz_Produkty_szczegoly needs an exact match. It adds zam1 to zam4 over the
                // four weekly windows, without the device filters.
                if (tryb2.ToLower().Contains("historia"))
                {
                    SQLText = SQLText + $@"
                            ,isnull((select replace(cast(round(sum(dzz.ilosc{zmr.ReplaceAmrykany(kurs)}),3) as nvarchar),'.000000','.0')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien_7.Date, "Dz.DATA", dzien_1.Date)}
                                      ),'-')  as zam1
                            ,isnull((select replace(cast(round(sum(dzz.ilosc{zmr.ReplaceAmrykany(kurs)}),3) as nvarchar),'.000000','.0')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien_14.Date, "Dz.DATA", dzien_8.Date)}
                                      ),'-')  as zam2
                            ,isnull((select replace(cast(round(sum(dzz.ilosc{zmr.ReplaceAmrykany(kurs)}),3) as nvarchar),'.000000','.0')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien_21.Date, "Dz.DATA", dzien_15.Date)}
                                      ),'-')  as zam3
                            ,isnull((select replace(cast(round(sum(dzz.ilosc{zmr.ReplaceAmrykany(kurs)}),3) as nvarchar),'.000000','.0')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien_28.Date, "Dz.DATA", dzien_22.Date)}
                                      ),'-')  as zam4
                        ";
                    // In history mode wydkg is an empty string, so the column exists in both
                    // modes.
                    SQLText = SQLText + $@" ,'' as wydkg";
                }
                else
                {
                    // Without history, zam1 to zam4 are empty strings, and wydkg below carries the
                    // weighed total.
                    SQLText = SQLText + $@" ,'' as zam1,'' as zam2,'' as zam3,'' as zam4
                        ";


                    // wydkg sums ilosc_zwazona over fak (zbiorcza=0), dd, rw, dar and fwe for this
                    // counterparty, product, kurs and day, adding the five sums together; the same
                    // rounding and '.000000' replacement apply.
                    SQLText = SQLText + $@"
                            ,replace(cast(
                            isnull((select round(sum(dzz.ilosc_zwazona),3)
                                    from  [dok_fak] as dz inner join [dok_fak_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id and zbiorcza=0
                                      and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                    ) ,0)  
                            +isnull((select round(sum(dzz.ilosc_zwazona),3)
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                    ) ,0)  
                            +isnull((select round(sum(dzz.ilosc_zwazona),3)
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                      ) ,0)
                            +isnull((select round(sum(dzz.ilosc_zwazona),3)
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                    ) ,0)  
                            +isnull((select round(sum(dzz.ilosc_zwazona),3)
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                    ) ,0) as nvarchar),'.000000','.0') as wydkg
                        ";

                }
                // nic is a constant empty column so that the output has every name listed in
                // kolumny.
                SQLText = SQLText + $@" ,'' as nic";
                // Base set: products with prod_on non-zero. tryb then decides which of them are
                // listed.
                SQLText = SQLText + $@"
                        from Produkty as p 
                        Where p.prod_on<>0";
                // 'całośćall' adds no quantity condition, so every active product that passes the
                // outer product filters below is listed, ordered or not.
                if (!tryb.ToLower().Equals("całośćall"))
                {
                    // 'całość' keeps a product when it was ordered, or when any of fak, dd, rw,
                    // dar or fwe has a non-zero issued sum, so products issued without an order
                    // also appear.
                    if (tryb.ToLower().Equals("całość"))//tryb -> całość|niewydane|dopisywania
                    {
                        SQLText = SQLText + $@"
                                  and (
                                      isnull((select round(sum(dzz.ilosc{zmr.ReplaceAmrykany(kurs)}),3)
                                          from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                          left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                          inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                          where dzz.prod_id=p.prod_id
                                            and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                            {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date)}
                                            {dolaczenie_aso_skrp}
                                            ) ,0) <>0
                                          or isnull((select round(sum(dzz.{polewydanie1}),3)
                                          from  [dok_fak] as dz inner join [dok_fak_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                          inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                          where dzz.prod_id=p.prod_id and zbiorcza=0
                                            and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                            and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                            {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                            {dolaczenie_aso_skrp2}
                                          ) ,0)<>0  
                                          or isnull((select round(sum(dzz.{polewydanie1}),3)
                                          from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                          inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                          where dzz.prod_id=p.prod_id
                                            and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                            and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                            {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                            {dolaczenie_aso_skrp2}
                                          ) ,0)<>0  
                                      or isnull((select round(sum(dzz.{polewydanie1}),3)
                                          from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                          inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                          where dzz.prod_id=p.prod_id
                                            and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                            and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                            {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                            {dolaczenie_aso_skrp2}
                                            ) ,0)<>0
                                      or isnull((select round(sum(dzz.{polewydanie1}),3)
                                          from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                          inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                          where dzz.prod_id=p.prod_id
                                            and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                            and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                            {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                            {dolaczenie_aso_skrp2}
                                          ) ,0)<>0  
                                      or isnull((select round(sum(dzz.{polewydanie1}),3)
                                          from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                          inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                          where dzz.prod_id=p.prod_id
                                            and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                            and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                            {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                            {dolaczenie_aso_skrp2}
                                          ) ,0)<>0  
                                  )
                              ";
                    }
                    else
                    {

                        // Any other tryb keeps products whose ordered sum differs from
                        // dd+rw+dar+fwe; fak is not part of this comparison.
                        SQLText = SQLText + $@"
                            and isnull((select round(sum(dzz.ilosc{zmr.ReplaceAmrykany(kurs)}),3)
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date)}
                                      {dolaczenie_aso_skrp}
                                      ) ,0) <>
                        isnull((select round(sum(dzz.{polewydanie1}),3)
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                      ) ,0)  
                        +isnull((select round(sum(dzz.{polewydanie1}),3)
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                      ) ,0) 
                        +isnull((select round(sum(dzz.{polewydanie1}),3)
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                      ) ,0) 
                        +isnull((select round(sum(dzz.{polewydanie1}),3)
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                      ) ,0) 

                        ";
                        // It also drops products where fak minus dd, rw, dar and fwe is 0 while at
                        // least one issue table has a line. Ordered 5, nothing issued: 5≠0 and the
                        // flag sum is 0, so kept. Ordered 0, fak 3, dd 3: 0≠3, but 3−3=0 with
                        // flags 2, so dropped. Ordered 5, dd 3: 5≠3 and 0−3≠0, so kept.
                        SQLText = SQLText + $@" 
                            and 
                            not (
                            isnull((select round(sum(dzz.{polewydanie1}),3)
                                    from  [dok_fak] as dz inner join [dok_fak_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id and zbiorcza=0
                                      and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                    ) ,0)  
                            -isnull((select round(sum(dzz.{polewydanie1}),3)
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                    ) ,0)  
                            -isnull((select round(sum(dzz.{polewydanie1}),3)
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                      ) ,0)
                            -isnull((select round(sum(dzz.{polewydanie1}),3)
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                    ) ,0)  
                            -isnull((select round(sum(dzz.{polewydanie1}),3)
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                    ) ,0) =0
                            and 
                            isnull((select top 1 1
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                    ) ,0)  
                            +isnull((select top 1 1
                                    from  [dok_fak] as dz inner join [dok_fak_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id and zbiorcza=0
                                      and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                      ) ,0)
                            +isnull((select top 1 1
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                      ) ,0)
                            +isnull((select top 1 1
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                    ) ,0)  
                            +isnull((select top 1 1
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{zmr.ReplaceAmrykany(konh_skrot)}' 
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_skrp2}
                                    ) ,0) <>0
                            )
                         ";



                    }
                }

                // The device filters are read again and applied to the outer Produkty row. A
                // product must pass them to be listed at all, not only to contribute to the sums.
                grupaaso = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                if (!grupaaso.Equals(""))
                {
                    if (!grupaaso.Contains("'"))
                    { grupaaso = "'" + grupaaso + "'"; }
                    SQLText = SQLText + " and p.grupa6 in (" + grupaaso + ")";
                }

                gprod = SYS_GrupaProd_s_waga(user, g, idurzadzenia);
                if (!gprod.Equals(""))
                {
                    if (!gprod.Contains("'"))
                    { gprod = "'" + gprod + "'"; }
                    // Production group test against the outer product p, with the same quoting
                    // rule as in the fragments.
                    SQLText = SQLText + " and (select top 1 1 from S_Grupy_Produkcyjne as pp where pp.id_grprod=p.id_grprod and Grupa_w_Zam<>'' and Grupa_w_Zam in (" + gprod + "))=1";
                }

                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie").Equals("1"))
                {
                    // With the act_Ewydawka setting '1', the outer product must be active for this
                    // purpose. An empty device rodzaj then adds no rodzaj condition.
                    SQLText +=   " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";
                    string rodzajaso = SYS_RodzajAso_s_waga(user, g, idurzadzenia);

                    if (!rodzajaso.Equals(""))
                    {
                        if (!rodzajaso.Contains("'"))
                        { rodzajaso = "'" + rodzajaso + "'"; }
                        SQLText = SQLText + " and p.rodzaj in(" + rodzajaso + ")";
                    }
                }
                else
                {
                    // When the setting is not '1' and the device has no rodzaj, the outer query
                    // keeps only rodzaj 'P'. The fragments inside the subqueries add no such
                    // default.
                    string rodzajaso = SYS_RodzajAso_s_waga(user, g, idurzadzenia);

                    if (!rodzajaso.Equals(""))
                    {
                        if (!rodzajaso.Contains("'"))
                        { rodzajaso = "'" + rodzajaso + "'"; }
                      
                        SQLText = SQLText + " and p.rodzaj in(" + rodzajaso + ")";
                    }
                    else
                    { SQLText = SQLText + " and (p.rodzaj='P')"; }
                }
                // pma176 and pma177 are applied again to the outer product, with the same meaning
                // as in the fragments. gprod is reused to hold the setting.
                gprod = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma176");
                string poza = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma177");
                if (!gprod.Equals(""))
                {
                    string gprd = zms.SYS_GrProdID(user, g, idurzadzenia, gprod);
                    if (poza.Equals("1"))
                    {
                        SQLText = SQLText + " and (p.id_grprod=" + gprd + "   or p.rodzaj='T')";
                    }
                    else
                    {
                        SQLText = SQLText + " and (p.id_grprod=" + gprd + "   )";
                    }
                }

                // A Grupaprod from the request that is neither empty nor 'wszystkie' (any case)
                // keeps only products of the group whose Grupa_w_Zam equals it. An unknown name
                // gives id 0 through isnull.
                if (!Grupaprod.Equals("") && !Grupaprod.ToLower().Equals("wszystkie"))
                {
                  
                        // Apostrophes in Grupaprod are doubled before it is inserted, so a name
                        // containing one still forms a single quoted literal.
                        SQLText = SQLText + " and (p.id_grprod=isnull((select top 1 id_grprod from S_Grupy_Produkcyjne where Grupa_w_Zam<>'' and Grupa_w_Zam='"+Grupaprod.Replace("'", "''")+"'),0))";
                    
                }

                // Products come out in prod_numer_id order.
                SQLText = SQLText + $@"
                        order by prod_numer_id";
                // Output columns in the order the client reads them. This differs from the SELECT
                // order (wydkg and nic come before prod_kod_ean), and each name must exist as an
                // alias in the query.
                string[] kolumny = { "prod_naz_skrot", "prod_nazwa_id", "zam", "wyd","wydkg","nic","prod_kod_ean","wagawydania","zam1","zam2","zam3","zam4","bylowydanie" };
                try
                {
                    // Same separators as Wypisz_Produkty_szczegoly, with @zamid supplied for the
                    // fragment that may refer to it.
                    return pb1.SQL_SelectStr_pusta(user,g,idurzadzenia, SQLText, kolumny,"#","!@$!", new SqlParameter("@zamid", zamid)); 
                }
                catch
                {
                    // A query failure returns 'Błąd' without a log entry. Failures before this
                    // point reach the outer catch and are logged.
                    return "Błąd";
                }
            }
            catch (Exception o)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:Wypisz_Kontrahenci_szczegoly" + o.ToString());
                return "Błąd";
            }

        }




        [WebMethod]
        public string Wypisz_Kursy(string user, string g, string idurzadzenia,string dzienYYYYMMDD,string tryb)
        {
            // Returns the kurs numbers to offer for a day, as text of the form '1#3#'. tryb
            // 'całość' returns the fixed list 1 to 8, and 'dopisywania' returns 1 up to the
            // Set_Ilość_Kursów setting. Any other tryb asks the database which kursy have order
            // lines for the day under the device product filters.
            try
            {
                // Token check inside the try, so an exception from it is logged and answered with
                // 'Błąd'.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Kursy"))
                { return "Błąd"; }
                DateTime dzien = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", CultureInfo.InvariantCulture);


                // The query starts from an empty string, and each kurs appends +isnull((select top
                // 1 'i#' ...),''), so SQL Server concatenates the numbers of the kursy with
                // matching lines. With three kursy and lines only in ilosc1 and ilosc3, the single
                // column polle is '1#3#'.
                string sqlQuary = @"select ''";


                if (tryb.Equals("całość"))//tryb -> całość|niewydane|dopisywania
                {
                    // The fixed list has no '#' after its last number, while the text of the other
                    // two branches ends with '#'.
                    return "1#2#3#4#5#6#7#8";
                }

                if (tryb.Equals("dopisywania"))//tryb -> całość|niewydane|dopisywania
                {
// The setting is converted with zmr.varlong, and any result below 1 is raised to 1, so at least
// '1#' is offered.
int setiloscyKursow = zmr.varlong(zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Set_Ilość_Kursów"));
if (setiloscyKursow < 1) { setiloscyKursow=1; }
                    string cout2 = "";
                    // Builds '1#2#...#n#' with a trailing '#'. With the setting at 4 the reply is
                    // '1#2#3#4#'.
                    for (int i = 1; i <= setiloscyKursow; i++)
                    { cout2 = cout2 + i.ToString() + "#"; }
                    
                    
                    
                    return cout2;
                }
                // Same kurs count and the same minimum of 1 for the database branch.
                int setiloscyKursow2 = zmr.varlong(zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Set_Ilość_Kursów"));
                if (setiloscyKursow2 < 1) { setiloscyKursow2 = 1; }
                    // One subquery per kurs i. The device filters and settings are fetched again
                    // on every pass, so each kurs adds the same set of reads.
                    for (int i = 1; i <= setiloscyKursow2; i++)
                {
                    sqlQuary += "+isnull(";
                    sqlQuary = sqlQuary + "(Select top 1 '" + i.ToString() + "#' ";
                    // The day and filter conditions are appended to the inner join's ON clause
                    // instead of a WHERE. For an inner join this restricts the lines that can
                    // produce the 'i#' text in the same way.
                    sqlQuary += " from [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id = dzz.zam_id";
                    sqlQuary = sqlQuary + " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date);

                    // Device group filter, tested on the order line's product through a subquery
                    // on Produkty.
                    string grupaaso=SYS_GrupaAso_s_waga(user,g,idurzadzenia);
                    if(!grupaaso.Equals(""))
                    {
                        if (!grupaaso.Contains("'"))
                        { grupaaso = "'" + grupaaso + "'"; }
                        sqlQuary = sqlQuary + " and (select top 1 1 from Produkty as pp where pp.prod_id=dzz.prod_id and pp.grupa6 in (" + grupaaso + "))=1";
                    }


                    string gprod = SYS_GrupaProd_s_waga(user, g, idurzadzenia);
                    if (!gprod.Equals(""))
                    {
                        if (!gprod.Contains("'"))
                        { gprod = "'" + gprod + "'"; }
                        // Production group filter. The product is reached through dzz.prod_id and
                        // its group through S_Grupy_Produkcyjne.
                        sqlQuary = sqlQuary + " and (select top 1 1 from produkty as p inner join S_Grupy_Produkcyjne as pp on p.prod_id=dzz.prod_id  where pp.id_grprod=p.id_grprod and Grupa_w_Zam<>'' and Grupa_w_Zam in (" + gprod + "))=1";
                    }

                    // act_Ewydawka and rodzaj filters as in the listing methods, expressed as
                    // subqueries on the order line's product. Here no rodzaj 'P' default is added
                    // when the device has none.
                    if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie").Equals("1"))
                    {
                        sqlQuary = sqlQuary + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=dzz.prod_id and pp.act_Ewydawka<>0)=1";
                        string rodzajaso = SYS_RodzajAso_s_waga(user, g, idurzadzenia);

                        if (!rodzajaso.Equals(""))
                        {
                            if (!rodzajaso.Contains("'"))
                            { rodzajaso = "'" + rodzajaso + "'"; }
                            sqlQuary = sqlQuary + " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.rodzaj in(" + rodzajaso + "))=1";
                        }
                    }
                    else
                    {
                        string rodzajaso = SYS_RodzajAso_s_waga(user, g, idurzadzenia);

                        if (!rodzajaso.Equals(""))
                        {
                            if (!rodzajaso.Contains("'"))
                            { rodzajaso = "'" + rodzajaso + "'"; }
                            sqlQuary = sqlQuary + " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.rodzaj in(" + rodzajaso + "))=1";
                        }
                    }

                  // pma176 and pma177 as elsewhere: the product must have that group id, or, with
                  // pma177 '1', rodzaj 'T'.
                  string gprd = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma176");
                    string poz = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma177");
                    if (!gprd.Equals(""))
                    {
                        string gprd2 = zms.SYS_GrProdID(user, g, idurzadzenia, gprd);
                        if (poz.Equals("1"))
                        {
                            sqlQuary = sqlQuary + " and (select top 1 1 from Produkty as pp where pp.prod_id=dzz.prod_id and (pp.id_grprod=" + gprd2 + "   or pp.rodzaj='T'))=1";
                        }
                        else
                        {
                            sqlQuary = sqlQuary + " and (select top 1 1 from Produkty as pp where pp.prod_id=dzz.prod_id and (pp.id_grprod=" + gprd2 + "    ))=1";
                        }
                    }


                    // The kurs counts only when some matching line has a non-zero quantity in its
                    // own column ilosc{i}.
                    sqlQuary = sqlQuary + " and ilosc" + i.ToString() + "<>0";

                    // tryb exactly '!niewydane' also requires the number of order lines with
                    // non-zero ilosc{i} on the day to differ from the number of issue lines with
                    // zmiany_nr i in dd, rw, dar, fwe and par. These counts do not use the device
                    // product filters.
                    if (tryb.Equals("!niewydane"))//tryb -> całość|niewydane|dopisywania
                    {
                        sqlQuary = sqlQuary+$@"
                        and isnull((select sum(1)
                                from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    where 1=1
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.data", dzien.Date)} and ilosc{i.ToString()}<>0
                                    ) ,0)<>
                        isnull((select sum(1)
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where 1=1
                                      and dz.zmiany_nr='{i.ToString()}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                        ) ,0)  
                        +isnull((select sum(1)
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where 1=1
                                      and dz.zmiany_nr='{i.ToString()}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                        ) ,0)
                        +isnull((select sum(1)
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where 1=1
                                      and dz.zmiany_nr='{i.ToString()}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                        ) ,0)
                        +isnull((select sum(1)
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where 1=1
                                      and dz.zmiany_nr='{i.ToString()}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                        ) ,0)
                        +isnull((select sum(1)
                                    from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where 1=1
                                      and dz.zmiany_nr='{i.ToString()}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                        ) ,0)
                        ";
                    }
                    else if (tryb.Equals("niewydane_0"))
                    {
                        sqlQuary = sqlQuary + $@"
                       nie testowane ,  and isnull((select sum(dzz.ilosc{i.ToString()})
                                from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    where dzk.kier_id{i.ToString()}= t.ID_KierTr
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.data", dzien.Date)}
                                    ) ,0)<>
                        isnull((select sum(dzz.{polewydanie1})
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dz.id_trasy=t.ID_KierTr
                                      and dz.zmiany_nr='{i.ToString()}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                        ) ,0)  
                        +isnull((select sum(dzz.{polewydanie1})
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dz.id_trasy=t.ID_KierTr
                                      and dz.zmiany_nr='{i.ToString()}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                        ) ,0)
                        +isnull((select sum(dzz.{polewydanie1})
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dz.id_trasy=t.ID_KierTr
                                      and dz.zmiany_nr='{i.ToString()}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                        ) ,0)
                        +isnull((select sum(dzz.{polewydanie1})
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dz.id_trasy=t.ID_KierTr
                                      and dz.zmiany_nr='{i.ToString()}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                        ) ,0)
                        +isnull((select sum(dzz.{polewydanie1})
                                    from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dz.id_trasy=t.ID_KierTr
                                      and dz.zmiany_nr='{i.ToString()}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                        ) ,0)
                        ";
                    }
                    // Closes the isnull with '' as its default, so a kurs without matching lines
                    // adds nothing to the text.
                    sqlQuary += "),'')";
                }
                // The whole concatenation is one column, polle, and one row.
                sqlQuary += " as polle";



                string[] kolumny = {"polle"};

                // Returns the polle text. The SQL value is '' when no kurs qualifies.
                return pb1.SQL_Select_ciag_PZ_pusta(user, g,idurzadzenia, sqlQuary, kolumny);




            }
            catch (Exception o)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_Kursy:" + o.ToString());
                return "Błąd";
            }


        }

        
        [WebMethod]
        public string Wypisz_Dzien(string user, string g, string idurzadzenia,string tryb)
        {
            // Lists the days, from the cut-off day onward, that have order lines with a quantity
            // in any of the eight kurs columns. Each day is given as yyyy-mm-dd text, and days are
            // in ascending order. tryb 'całość' ignores the device product filters; '!niewydane'
            // adds a comparison of order and issue line counts.
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Dzien"))
                { return "Błąd"; }
                DateTime dzien = DateTime.Today.Date;
                // Before hourgraniczna the list starts today; from that hour on it starts
                // tomorrow, so a call at 13:00 no longer offers today.
                if (DateTime.Now.Hour >= hourgraniczna) { dzien = DateTime.Today.Date; dzien = dzien.AddDays(1); }
                string polegrupaprod = "";

                // 'całość' skips every product filter. Other values build polegrupaprod, a set of
                // conditions on the order line dzz that is appended to the main query and inside
                // each '!niewydane' subquery.
                if (!tryb.Equals("całość"))
                {
                    string grupaaso = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                    if (!grupaaso.Equals(""))
                    {
                        if (!grupaaso.Contains("'"))
                        { grupaaso = "'" + grupaaso + "'"; }
                        // Device group filter on the order line's product, with the usual quoting
                        // rule: X becomes 'X', and a value with apostrophes is used as it is.
                        polegrupaprod = polegrupaprod + " and (select top 1 1 from Produkty as pp where pp.prod_id=dzz.prod_id and pp.grupa6 in (" + grupaaso + "))=1";
                    }


                    string gprod = SYS_GrupaProd_s_waga(user, g, idurzadzenia);
                    if (!gprod.Equals(""))
                    {
                        if (!gprod.Contains("'"))
                        { gprod = "'" + gprod + "'"; }
                        // Production group filter through S_Grupy_Produkcyjne, as in Wypisz_Kursy.
                        polegrupaprod = polegrupaprod + " and (select top 1 1 from produkty as p inner join S_Grupy_Produkcyjne as pp on p.prod_id=dzz.prod_id where pp.id_grprod=p.id_grprod and Grupa_w_Zam<>'' and Grupa_w_Zam in (" + gprod + "))=1";
                    }

                    // act_Ewydawka and device rodzaj as elsewhere. With the setting not '1' and no
                    // device rodzaj, only lines whose product has rodzaj 'P' count.
                    if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie").Equals("1"))
                    {
                        polegrupaprod = polegrupaprod + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=dzz.prod_id and pp.act_Ewydawka<>0)=1";
                        string rodzajaso = SYS_RodzajAso_s_waga(user, g, idurzadzenia);

                        if (!rodzajaso.Equals(""))
                        {
                            if (!rodzajaso.Contains("'"))
                            { rodzajaso = "'" + rodzajaso + "'"; }
                            polegrupaprod = polegrupaprod + " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.rodzaj in(" + rodzajaso + "))=1";
                        }
                    }
                    else
                    {
                        string rodzajaso = SYS_RodzajAso_s_waga(user, g, idurzadzenia);

                        if (!rodzajaso.Equals(""))
                        {
                            if (!rodzajaso.Contains("'"))
                            { rodzajaso = "'" + rodzajaso + "'"; }
                            polegrupaprod = polegrupaprod + " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.rodzaj in(" + rodzajaso + "))=1";
                        }
                        else
                        { polegrupaprod = polegrupaprod + " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.rodzaj='P')=1"; }
                    }

                    // pma176 and pma177 restrict the order line's product to one group, optionally
                    // also allowing rodzaj 'T'.
                    string gprd = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma176");
                    string poz = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma177");
                    if (!gprd.Equals(""))
                    {
                        string gprd2 = zms.SYS_GrProdID(user, g, idurzadzenia, gprd);
                        if (poz.Equals("1"))
                        {
                            polegrupaprod = polegrupaprod + " and (select top 1 1 from Produkty as pp where pp.prod_id=dzz.prod_id and (pp.id_grprod=" + gprd2 + "   or pp.rodzaj='T'))=1";
                        }
                        else
                        {
                            polegrupaprod = polegrupaprod + " and (select top 1 1 from Produkty as pp where pp.prod_id=dzz.prod_id and (pp.id_grprod=" + gprd2 + "    ))=1";
                        }
                    }
                }

                // Each distinct order day becomes text through convert style 120, whose first 10
                // characters are yyyy-mm-dd, the form the other methods parse with ParseExact.
                string sqlQuary = "select " ;
                sqlQuary += " DISTINCT substring(convert(nvarchar,data,120),1,10) as dzien " +
                    "from [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id = dzz.zam_id";

// Candidate days run from dzien to dzien plus 30 days, through the zmr.Dat condition on Dz.DATA.
sqlQuary=sqlQuary+" and " +zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date.AddDays(30));
                // A line counts when any of ilosc1 to ilosc8 is non-zero. These eight columns are
                // named directly and do not follow Set_Ilość_Kursów.
                sqlQuary = sqlQuary + " and (ilosc1<>0 or ilosc2<>0 or ilosc3<>0 or ilosc4<>0 or ilosc5<>0 or ilosc6<>0 or ilosc7<>0 or ilosc8<>0)";
                  // The product filters join the same ON clause, so they restrict which lines can
                  // supply a day.
                  sqlQuary= sqlQuary +polegrupaprod;
                // '!niewydane' compares the number of order lines with a non-zero quantity,
                // counted once per kurs column from ilosc1 to ilosc8, with the number of issue
                // lines in dd, rw, dar, fwe and par. Both sides use dzien and the product filters.
                if (tryb.Equals("!niewydane"))//tryb -> całość|niewydane|dopisywania
                {
                    sqlQuary = sqlQuary + $@"
                      and 
                      isnull((select sum(1)
                              from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                              left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  where 1=1
                                    {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.data", dzien.Date)} and (ilosc1<>0) {polegrupaprod}
                                  ) ,0)
                      +isnull((select sum(1)
                              from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                              left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  where 1=1
                                    {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.data", dzien.Date)} and (ilosc2<>0) {polegrupaprod}
                                  ) ,0)
                      +isnull((select sum(1)
                              from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                              left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  where 1=1
                                    {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.data", dzien.Date)} and (ilosc3<>0) {polegrupaprod}
                                  ) ,0)
                      +isnull((select sum(1)
                              from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                              left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  where 1=1
                                    {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.data", dzien.Date)} and (ilosc4<>0) {polegrupaprod}
                                  ) ,0)
                      +isnull((select sum(1)
                              from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                              left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  where 1=1
                                    {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.data", dzien.Date)} and (ilosc5<>0) {polegrupaprod}
                                  ) ,0)
                      +isnull((select sum(1)
                              from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                              left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  where 1=1
                                    {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.data", dzien.Date)} and (ilosc6<>0) {polegrupaprod}
                                  ) ,0)
                      +isnull((select sum(1)
                              from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                              left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  where 1=1
                                    {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.data", dzien.Date)} and (ilosc7<>0) {polegrupaprod}
                                  ) ,0)
                      +isnull((select sum(1)
                              from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                              left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  where 1=1
                                    {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.data", dzien.Date)} and (ilosc8<>0) {polegrupaprod}
                                  ) ,0)
                      <>
                      isnull((select sum(1)
                                  from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where 1=1
                                    {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}  {polegrupaprod}
                                      ) ,0)  
                      +isnull((select sum(1)
                                  from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where 1=1
                                    {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)} {polegrupaprod}
                                      ) ,0)
                      +isnull((select sum(1)
                                  from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where 1=1
                                    {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)} {polegrupaprod}
                                      ) ,0)
                      +isnull((select sum(1)
                                  from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where 1=1
                                    {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)} {polegrupaprod}
                                      ) ,0)
                      +isnull((select sum(1)
                                  from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where 1=1
                                    {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)} {polegrupaprod}
                                      ) ,0)
                      ";
                }
                else if (tryb.Equals("niewydane_0"))
                {
                    sqlQuary = sqlQuary + $@"
                      nie testowane and isnull((select sum(dzz.ilosc{""})
                              from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                              left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  where dzk.kier_id{""}= t.ID_KierTr
                                    {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.data", dzien.Date)}
                                  ) ,0)<>
                      isnull((select sum(dzz.{polewydanie1})
                                  from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where dz.id_trasy=t.ID_KierTr
                                    and dz.zmiany_nr='{""}' 
                                    {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      ) ,0)  
                      +isnull((select sum(dzz.{polewydanie1})
                                  from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where dz.id_trasy=t.ID_KierTr
                                    and dz.zmiany_nr='{""}' 
                                    {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      ) ,0)
                      +isnull((select sum(dzz.{polewydanie1})
                                  from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where dz.id_trasy=t.ID_KierTr
                                    and dz.zmiany_nr='{""}' 
                                    {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      ) ,0)
                      +isnull((select sum(dzz.{polewydanie1})
                                  from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where dz.id_trasy=t.ID_KierTr
                                    and dz.zmiany_nr='{""}' 
                                    {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      ) ,0)
                      +isnull((select sum(dzz.{polewydanie1})
                                  from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where dz.id_trasy=t.ID_KierTr
                                    and dz.zmiany_nr='{""}' 
                                    {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      ) ,0)
                      ";
                }
                // Sorting the yyyy-mm-dd text also sorts the days by date.
                sqlQuary = sqlQuary + $@" order by substring(convert(nvarchar,data,120),1,10)";


                string[] kolumny = { "dzien" };

                // Returns the single dzien column through the same helper as Wypisz_Kursy.
                return pb1.SQL_Select_ciag_PZ_pusta(user, g,idurzadzenia, sqlQuary, kolumny);




            }
            catch (Exception o)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_Kursy:" + o.ToString());
                return "Błąd";
            }


        }

        [WebMethod]
        public string Wypisz_trasy_nazwa(string user, string g, string idurzadzenia, string kurs, string dzienYYYYMMDD, string tryb)
        {
            // Lists route names from S_trasyzam with ID_KierTr<0 and active=-1, ending with the
            // fixed entry 'Bez Trasy'. Except for tryb 'całość', a route is listed only when
            // orders assigned to it through dok_zam_kierowcy.kier_id{kurs} have a positive
            // ilosc{kurs} on the day under the device filters.
            try
            {
                // Uses the overload of IsTokenOkIU that takes no method name.
                if(!pb1.IsTokenOkIU(user, g, idurzadzenia))
                { return "Błąd"; }
                // kurs must be digits only because it is concatenated below into column names.
                SprawdzKurs(kurs);
                DateTime dzien = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", CultureInfo.InvariantCulture);

                string sqlQuary = "Select t.[nazwa_trasy] from S_trasyzam as t WHERE t.ID_KierTr<0 and t.active=-1 ";
                if (!tryb.Equals("całość"))//tryb -> całość|niewydane|dopisywania
                {



                    // kurs is concatenated here without zmr.ReplaceAmrykany; SprawdzKurs has
                    // already limited it to digits. The sum counts only lines whose ilosc{kurs} is
                    // above 0.
                    sqlQuary = sqlQuary + " and  isnull((select sum(dzz.ilosc" + kurs + ")";
                    sqlQuary += " from [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id = dzz.zam_id";
                    sqlQuary += " left join [dok_zam_kierowcy] as dzk on dz.zam_id = dzk.zam_id";
                    // Ties each order to the route through the driver assigned to it for this
                    // kurs.
                    sqlQuary = sqlQuary + " where dzk.kier_id"+ kurs+ "= t.ID_KierTr";
                    sqlQuary = sqlQuary + " and dzz.ilosc"+kurs+">0";
                    sqlQuary = sqlQuary + " and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date);

                    // Device filters as in Wypisz_Kursy, written as subqueries on the order line's
                    // product. An empty device rodzaj, outside the act_Ewydawka branch, means
                    // rodzaj 'P'.
                    string grupaaso = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                    if (!grupaaso.Equals(""))
                    {
                        if (!grupaaso.Contains("'"))
                        { grupaaso = "'" + grupaaso + "'"; }
                        sqlQuary = sqlQuary + " and (select top 1 1 from Produkty as pp where pp.prod_id=dzz.prod_id and pp.grupa6 in (" + grupaaso + "))=1";
                    }

                    string gprod = SYS_GrupaProd_s_waga(user, g, idurzadzenia);
                    if (!gprod.Equals(""))
                    {
                        if (!gprod.Contains("'"))
                        { gprod = "'" + gprod + "'"; }
                        sqlQuary = sqlQuary + " and (select top 1 1 from produkty as p inner join S_Grupy_Produkcyjne as pp on p.prod_id=dzz.prod_id  where pp.id_grprod=p.id_grprod and Grupa_w_Zam<>'' and Grupa_w_Zam in (" + gprod + "))=1";
                    }

                    if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie").Equals("1"))
                    {
                        sqlQuary = sqlQuary + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=dzz.prod_id and pp.act_Ewydawka<>0)=1";
                        string rodzajaso = SYS_RodzajAso_s_waga(user, g, idurzadzenia);

                        if (!rodzajaso.Equals(""))
                        {
                            if (!rodzajaso.Contains("'"))
                            { rodzajaso = "'" + rodzajaso + "'"; }
                            sqlQuary = sqlQuary + " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.rodzaj in(" + rodzajaso + "))=1";
                        }
                    }
                    else
                    {
                        string rodzajaso = SYS_RodzajAso_s_waga(user, g, idurzadzenia);

                        if (!rodzajaso.Equals(""))
                        {
                            if (!rodzajaso.Contains("'"))
                            { rodzajaso = "'" + rodzajaso + "'"; }
                            sqlQuary = sqlQuary + " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.rodzaj in(" + rodzajaso + "))=1";
                        }
                        else
                        { sqlQuary = sqlQuary + " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.rodzaj='P')=1"; }
                    }

                                        // pma176 and pma177 restrict the product group as
                                        // elsewhere.
                                        string gprd = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma176");
                    string poz = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma177");
                   if (!gprd.Equals(""))
                    {
                        string gprd2 = zms.SYS_GrProdID(user, g, idurzadzenia, gprd);
                        if (poz.Equals("1"))
                        {
                            sqlQuary = sqlQuary + " and (select top 1 1 from Produkty as pp where pp.prod_id=dzz.prod_id and (pp.id_grprod=" + gprd2 + "    or pp.rodzaj='T'))=1";
                        }
                        else
                        {
                            sqlQuary = sqlQuary + " and (select top 1 1 from Produkty as pp where pp.prod_id=dzz.prod_id and (pp.id_grprod=" + gprd2 + "    ))=1";
                        }
                    }

                    // Closes the sum; the route needs a non-zero total.
                    sqlQuary += " ),0)<> 0";

                    // 'niewydane' also requires the number of order lines assigned to the route to
                    // differ from the number of issue lines with this route's id_trasy and
                    // zmiany_nr kurs, across dd, rw, dar, fwe and par.
                    if (tryb.Equals("niewydane"))//tryb -> całość|niewydane|dopisywania
                    {
                        sqlQuary = sqlQuary + $@"
                  and isnull((select sum(1)
                          from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                          left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                              where dzk.kier_id{zmr.ReplaceAmrykany(kurs)}= t.ID_KierTr
                                {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.data", dzien.Date)}
                              ) ,0)<>
                  isnull((select sum(1)
                              from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                              where dz.id_trasy=t.ID_KierTr
                                and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                  ) ,0)  
                  +isnull((select sum(1)
                              from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                              where dz.id_trasy=t.ID_KierTr
                                and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                  ) ,0)
                  +isnull((select sum(1)
                              from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                              where dz.id_trasy=t.ID_KierTr
                                and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                  ) ,0)
                  +isnull((select sum(1)
                              from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                              where dz.id_trasy=t.ID_KierTr
                                and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                  ) ,0)
                  +isnull((select sum(1)
                              from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                              where dz.id_trasy=t.ID_KierTr
                                and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                  ) ,0)
                  ";
                    }
                    else if (tryb.Equals("niewydane_0"))
                    {
                        // 'niewydane_0' compares the ordered quantity in ilosc{kurs} with the
                        // summed polewydanie1 quantities of the route, instead of line counts.
                        sqlQuary = sqlQuary + $@"
                  and isnull((select sum(dzz.ilosc{zmr.ReplaceAmrykany(kurs)})
                          from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                          left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                              where dzk.kier_id{zmr.ReplaceAmrykany(kurs)}= t.ID_KierTr
                                {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.data", dzien.Date)}
                              ) ,0)<>
                  isnull((select sum(dzz.{polewydanie1})
                              from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                              where dz.id_trasy=t.ID_KierTr
                                and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                  ) ,0)  
                  +isnull((select sum(dzz.{polewydanie1})
                              from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                              where dz.id_trasy=t.ID_KierTr
                                and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                  ) ,0)
                  +isnull((select sum(dzz.{polewydanie1})
                              from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                              where dz.id_trasy=t.ID_KierTr
                                and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                  ) ,0)
                  +isnull((select sum(dzz.{polewydanie1})
                              from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                              where dz.id_trasy=t.ID_KierTr
                                and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                  ) ,0)
                  +isnull((select sum(dzz.{polewydanie1})
                              from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                              where dz.id_trasy=t.ID_KierTr
                                and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                  ) ,0)
                  ";
                    }
                }
                // Routes are sorted by name.
                sqlQuary += " order by t.nazwa_trasy";


                string[] kolumny = { "nazwa_trasy" };

                // The route names are joined by SQL_Select_ciag_PZ.
                string cout = pb1.SQL_Select_ciag_PZ(user, g,idurzadzenia, sqlQuary, kolumny);
                // 'Bez Trasy' is appended after a '#' when routes were found, and alone otherwise:
                // no routes gives 'Bez Trasy', and one route R gives 'R#Bez Trasy'.
                if (!cout.Equals(""))
                { cout += "#"; }
                cout += "Bez Trasy";
                return cout;




            }
            catch (Exception o)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_kierowcy_konh_skrot:" + o.ToString());
                return "Błąd";
            }

        }

        //tryb -> całość|niewydane|dopisywania
        [WebMethod]
        public string Wypisz_Produkty_dla_kier(string user, string g, string idurzadzenia, string kurs, string kier_skrot, string tryb, string dzienYYYYMMDD)
        {
            // Lists product short names for a route and kurs. 'zamówione' gives products with a
            // non-zero ordered sum on the day. 'niewydane' gives those whose ordered sum differs
            // from the issued sum over dd, rw, dar, fwe and par. Any other tryb gives every
            // product with prod_on and act_sale non-zero. tryb is compared with ==, so here the
            // match is case-sensitive.
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Produkty_dla_kier"))
                { return "Błąd"; }
                // kurs must be digits only because it becomes part of column names.
                SprawdzKurs(kurs);
                DateTime dzien = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", CultureInfo.InvariantCulture);

                // In this method the subqueries join no Produkty table, so p in the fragments
                // refers to the outer produkty row. The fragment filters therefore test the listed
                // product itself.
                string dolaczenie_aso_sk = "";
                string dolaczenie_aso_sk2 = "";
                string grupaaso = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                if (!grupaaso.Equals(""))
                {
                    if (!grupaaso.Contains("'"))
                    { grupaaso = "'" + grupaaso + "'"; }
                    dolaczenie_aso_sk = dolaczenie_aso_sk + " and p.grupa6 in (" + grupaaso + ")";
                    dolaczenie_aso_sk2 = dolaczenie_aso_sk2 + " and p.grupa6 in (" + grupaaso + ")";
                }
                string gprod = SYS_GrupaProd_s_waga(user, g, idurzadzenia);
                if (!gprod.Equals(""))
                {
                    if (!gprod.Contains("'"))
                    { gprod = "'" + gprod + "'"; }
                    dolaczenie_aso_sk = dolaczenie_aso_sk + " and (select top 1 1 from S_Grupy_Produkcyjne as pp where pp.id_grprod=p.id_grprod and Grupa_w_Zam<>'' and Grupa_w_Zam in (" + gprod + "))=1";
                    dolaczenie_aso_sk2 = dolaczenie_aso_sk2 + " and (select top 1 1 from S_Grupy_Produkcyjne as pp where pp.id_grprod=p.id_grprod and Grupa_w_Zam<>'' and Grupa_w_Zam in (" + gprod + "))=1";
                }

                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie").Equals("1"))
                {
                    dolaczenie_aso_sk = dolaczenie_aso_sk + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";
                    dolaczenie_aso_sk2 = dolaczenie_aso_sk2 + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";
                    string rodzajaso = SYS_RodzajAso_s_waga(user, g, idurzadzenia);

                    if (!rodzajaso.Equals(""))
                    {
                        if (!rodzajaso.Contains("'"))
                        { rodzajaso = "'" + rodzajaso + "'"; }
                        dolaczenie_aso_sk = dolaczenie_aso_sk + " and p.rodzaj in(" + rodzajaso + ")";
                        dolaczenie_aso_sk2 = dolaczenie_aso_sk2 + " and p.rodzaj in(" + rodzajaso + ")";
                    }
                }
                else
                {
                    string rodzajaso = SYS_RodzajAso_s_waga(user, g, idurzadzenia);

                    if (!rodzajaso.Equals(""))
                    {
                        if (!rodzajaso.Contains("'"))
                        { rodzajaso = "'" + rodzajaso + "'"; }
                        dolaczenie_aso_sk = dolaczenie_aso_sk + " and p.rodzaj in(" + rodzajaso + ")";
                        dolaczenie_aso_sk2 = dolaczenie_aso_sk2 + " and p.rodzaj in(" + rodzajaso + ")";
                    }
                }
                string gp = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma176");
                string pozwolnapowlasciwe = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma177");
                if (!gp.Equals(""))
                {
                    string gp2 = zms.SYS_GrProdID(user, g, idurzadzenia, gp);
                    if (pozwolnapowlasciwe.Equals("1"))
                    {
                        dolaczenie_aso_sk = dolaczenie_aso_sk + " and (p.id_grprod=" + gp2 + "   or p.rodzaj='T')";
                        dolaczenie_aso_sk2 = dolaczenie_aso_sk2 + " and (p.id_grprod=" + gp2 + "   or p.rodzaj='T')";
                    }
                    else
                    {
                        dolaczenie_aso_sk = dolaczenie_aso_sk + " and (p.id_grprod=" + gp2 + "   )";
                        dolaczenie_aso_sk2 = dolaczenie_aso_sk2 + " and (p.id_grprod=" + gp2 + "   )";
                    }


                }


                // Route filter: the first fragment goes through the order's driver for this kurs,
                // the second through the issue document's id_trasy.
                if (!kier_skrot.Equals(""))
                {
                    dolaczenie_aso_sk = dolaczenie_aso_sk + " and (select top 1 1 from [S_trasyzam] as kie where dzk.kier_id" + zmr.ReplaceAmrykany(kurs)+ "= kie.ID_KierTr and "+"[NAZWA_TRASY] = '" + zmr.ReplaceAmrykany(kier_skrot) + "')=1";
                    dolaczenie_aso_sk2 = dolaczenie_aso_sk2 + " and (select top 1 1 from [S_trasyzam] as kie where dz.id_trasy= kie.ID_KierTr and " + "[NAZWA_TRASY] = '" + zmr.ReplaceAmrykany(kier_skrot) + "')=1";
                }

                // The tryb is logged so the branch taken can be seen in the log.
                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_Produkty_dla_kier:tryb:"+tryb);



                string SQLText = "";

                // 'zamówione': the product needs a non-zero ordered sum for the day and kurs under
                // the fragment filters.
                if (tryb=="zamówione")
                {
                    SQLText = $@"SELECT 
                            p." + pb1.Pskr() + $@" as prod_naz_skrot 
                        FROM produkty as p  
                        where isnull((select sum(dzz.ilosc{zmr.ReplaceAmrykany(kurs)})
                                from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    where dzz.prod_id=p.prod_id
                                    {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date)}
                                    {dolaczenie_aso_sk}
                                    ) ,0)<>0
                        ";
                }
                else if (tryb=="niewydane")
                {
                    // 'niewydane': the ordered sum must differ from the issued polewydanie1 sum
                    // for this kurs. Ordered 4 and issued 4 hides the product; ordered 4 and
                    // issued 1 lists it.
                    SQLText = $@"SELECT 
                            p." + pb1.Pskr() + $@" as prod_naz_skrot 
                        FROM produkty as p  
                        where isnull((select sum(dzz.ilosc{zmr.ReplaceAmrykany(kurs)})
                                from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    where dzz.prod_id=p.prod_id
                                      {dolaczenie_aso_sk}
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.data", dzien.Date)}
                                    ) ,0)<>
                        isnull((select sum(dzz.{polewydanie1})
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {dolaczenie_aso_sk2}
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                        ) ,0)  
                        +isnull((select sum(dzz.{polewydanie1})
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {dolaczenie_aso_sk2}
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                        ) ,0)
                        +isnull((select sum(dzz.{polewydanie1})
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {dolaczenie_aso_sk2}
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                        ) ,0)
                        +isnull((select sum(dzz.{polewydanie1})
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {dolaczenie_aso_sk2}
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                        ) ,0)
                        +isnull((select sum(dzz.{polewydanie1})
                                    from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {dolaczenie_aso_sk2}
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                        ) ,0)
                        ";
                }
                else
                {
                    // Any other tryb lists the products with prod_on and act_sale non-zero,
                    // regardless of orders.
                    SQLText =$@"SELECT 
                            p." + pb1.Pskr() + $@" as prod_naz_skrot FROM produkty as p  
                        where prod_on<>0 and act_sale<>0 
                     ";
                }



                // Outer product filters are added in every branch: device groups, production
                // groups, act_Ewydawka, rodzaj (default 'P' when the setting is not '1' and the
                // device has none) and pma176 with pma177.
                grupaaso = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                if (!grupaaso.Equals(""))
                {
                    if (!grupaaso.Contains("'"))
                    { grupaaso = "'" + grupaaso + "'"; }
                    SQLText = SQLText + " and p.grupa6 in (" + grupaaso + ")";
                }


                gprod = SYS_GrupaProd_s_waga(user, g, idurzadzenia);
                if (!gprod.Equals(""))
                {
                    if (!gprod.Contains("'"))
                    { gprod = "'" + gprod + "'"; }
                    SQLText = SQLText + " and (select top 1 1 from S_Grupy_Produkcyjne as pp where pp.id_grprod=p.id_grprod and Grupa_w_Zam<>'' and Grupa_w_Zam in (" + gprod + "))=1";
                }
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie").Equals("1"))
                {
                    SQLText += " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";
                    string rodzajaso = SYS_RodzajAso_s_waga(user, g, idurzadzenia);

                    if (!rodzajaso.Equals(""))
                    {
                        if (!rodzajaso.Contains("'"))
                        { rodzajaso = "'" + rodzajaso + "'"; }
                        SQLText = SQLText + " and p.rodzaj in(" + rodzajaso + ")";
                    }
                }
                else
                {
                    string rodzajaso = SYS_RodzajAso_s_waga(user, g, idurzadzenia);

                    if (!rodzajaso.Equals(""))
                    {
                        if (!rodzajaso.Contains("'"))
                        { rodzajaso = "'" + rodzajaso + "'"; }

                        SQLText = SQLText + " and p.rodzaj in(" + rodzajaso + ")";
                    }
                    else { SQLText = SQLText + " and p.rodzaj='P'"; }
                }


                // Reuses gp and pozwolnapowlasciwe read earlier, and calls SYS_GrProdID again for
                // the outer condition.
                if (!gp.Equals(""))
                {

                    if (pozwolnapowlasciwe.Equals("1"))
                    {
                        SQLText = SQLText + " and (select top 1 1 from Produkty as pp where pp.prod_id=p.prod_id and (pp.id_grprod=" + zms.SYS_GrProdID(user, g, idurzadzenia, gp) + " or pp.rodzaj='T'))=1";
                    }
                    else
                    {
                        SQLText = SQLText + " and (select top 1 1 from Produkty as pp where pp.prod_id=p.prod_id and (pp.id_grprod=" + zms.SYS_GrProdID(user, g, idurzadzenia, gp) + " ))=1";
                    }


                }


                // Products come out in prod_numer_id order.
                SQLText =SQLText+ " order by p.prod_numer_id";
                string[] kolumny = { "prod_Naz_skrot" };

                // Returns the single product column through the list helper.
                return pb1.SQL_Select_ciag_PZ_pusta(user, g,idurzadzenia, SQLText, kolumny);



            }
            catch (Exception o)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_Produkty_dla_kier:" + o.ToString());
                return "Błąd";
            }


        }



        //tryb -> całość|niewydane|dopisywania|zamówienia
        [WebMethod]
        public string Wypisz_zam_Kontrahenci_dla_kier(string user, string g, string idurzadzenia, string kurs, string kier_skrot, string tryb, string dzienYYYYMMDD)
        {

            // Lists the day's orders for a kurs, one row per order with its counterparty. Each row
            // has the document kind and a count of issue tables already holding lines for that
            // order. An order (zdz) is listed when its lines, after the product filters, have a
            // non-zero sum in ilosc{kurs}. It is joined to its counterparty and left-joined to its
            // driver assignment.
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_zam_Kontrahenci_dla_kier"))
                { return "Błąd"; }
                // kurs is limited to digits before it is used in column names.
                SprawdzKurs(kurs);
                DateTime dzien = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", CultureInfo.InvariantCulture);

                // Four fragments. dolaczenie_aso_sk tests order lines under the alias zDZZ, inside
                // the sum over dok_zam_zawart as zdzz. dolaczenie_aso_sk2 tests issue lines under
                // DZZ. The two wh fragments restrict the route through dzk.kier_id{kurs} of the
                // outer query and through dz.id_trasy of issue documents.
                string dolaczenie_aso_sk = "";
                string dolaczenie_aso_sk2 = "";
                string whdolaczenie_aso_sk = "";
                string whdolaczenie_aso_sk2 = "";
                // Route filter only when kier_skrot is given. Its issue-side part is used only in
                // the 'niewydane' and 'niewydane_0' conditions, not in bylowydanie.
                if (!kier_skrot.Equals(""))
                {
                    whdolaczenie_aso_sk = whdolaczenie_aso_sk + " and (select top 1 1 from [S_trasyzam] as kie where dzk.kier_id" + zmr.ReplaceAmrykany(kurs) + "= kie.ID_KierTr and " + "[NAZWA_TRASY] = '" + zmr.ReplaceAmrykany(kier_skrot) + "')=1";
                    whdolaczenie_aso_sk2 = whdolaczenie_aso_sk2 + " and (select top 1 1 from [S_trasyzam] as kie where dz.id_trasy= kie.ID_KierTr and " + "[NAZWA_TRASY] = '" + zmr.ReplaceAmrykany(kier_skrot) + "')=1";
                }

                string grupaaso = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                if (!grupaaso.Equals(""))
                {
                    if (!grupaaso.Contains("'"))
                    { grupaaso = "'" + grupaaso + "'"; }
                    // Each device filter is written twice, once with the order-line alias and once
                    // with the issue-line alias, so the same products count on both sides.
                    dolaczenie_aso_sk = dolaczenie_aso_sk + " and (select top 1 1 from Produkty as pp where pp.prod_id=zDZZ.prod_id and pp.grupa6 in (" + grupaaso + "))=1";
                    dolaczenie_aso_sk2 = dolaczenie_aso_sk2 + " and (select top 1 1 from Produkty as pp where pp.prod_id= DZZ.prod_id and pp.grupa6 in (" + grupaaso + "))=1";
                }
                string gprod = SYS_GrupaProd_s_waga(user, g, idurzadzenia);
                if (!gprod.Equals(""))
                {
                    if (!gprod.Contains("'"))
                    { gprod = "'" + gprod + "'"; }
                    dolaczenie_aso_sk = dolaczenie_aso_sk + " and (select top 1 1 from produkty as p inner join S_Grupy_Produkcyjne as pp on p.prod_id=zdzz.prod_id where pp.id_grprod=p.id_grprod and Grupa_w_Zam<>'' and Grupa_w_Zam in (" + gprod + "))=1";
                    dolaczenie_aso_sk2 = dolaczenie_aso_sk2 + " and (select top 1 1 from produkty as p inner join S_Grupy_Produkcyjne as pp on p.prod_id=   dzz.prod_id where pp.id_grprod=p.id_grprod and Grupa_w_Zam<>'' and Grupa_w_Zam in (" + gprod + "))=1";
                }
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie").Equals("1"))
                {
                    dolaczenie_aso_sk = dolaczenie_aso_sk + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=zDZZ.prod_id and pp.act_Ewydawka<>0)=1";
                    dolaczenie_aso_sk2 = dolaczenie_aso_sk2 + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id= DZZ.prod_id and pp.act_Ewydawka<>0)=1";
                    string rodzajaso = SYS_RodzajAso_s_waga(user, g, idurzadzenia);

                    if (!rodzajaso.Equals(""))
                    {
                        if (!rodzajaso.Contains("'"))
                        { rodzajaso = "'" + rodzajaso + "'"; }
                        dolaczenie_aso_sk = dolaczenie_aso_sk + " and (select top 1 1 from Produkty as pp where pp.prod_id=zDZZ.prod_id and pp.rodzaj in(" + rodzajaso + "))=1";
                        dolaczenie_aso_sk2 = dolaczenie_aso_sk2 + " and (select top 1 1 from Produkty as pp where pp.prod_id= DZZ.prod_id and pp.rodzaj in(" + rodzajaso + "))=1";
                    }
                }
                else
                {
                    string rodzajaso = SYS_RodzajAso_s_waga(user, g, idurzadzenia);

                    if (!rodzajaso.Equals(""))
                    {
                        if (!rodzajaso.Contains("'"))
                        { rodzajaso = "'" + rodzajaso + "'"; }
                        dolaczenie_aso_sk = dolaczenie_aso_sk + " and (select top 1 1 from Produkty as pp where pp.prod_id=zDZZ.prod_id and pp.rodzaj in(" + rodzajaso + "))=1";
                        dolaczenie_aso_sk2 = dolaczenie_aso_sk2 + " and (select top 1 1 from Produkty as pp where pp.prod_id= DZZ.prod_id and pp.rodzaj in(" + rodzajaso + "))=1";
                    }
                }
                // pma176 and pma177 give the same group restriction on both sides.
                string gp = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma176");
                string pozwolnapowlasciwe = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma177");
                if (!gp.Equals(""))
                {
                    string gp2 = zms.SYS_GrProdID(user, g, idurzadzenia, gp);
                    if (pozwolnapowlasciwe.Equals("1"))
                    {
                        dolaczenie_aso_sk = dolaczenie_aso_sk + " and (select top 1 1 from Produkty as pp where pp.prod_id=zDZZ.prod_id and (pp.id_grprod=" + gp2 + "    or Pp.rodzaj='T'))=1";
                        dolaczenie_aso_sk2 = dolaczenie_aso_sk2 + " and (select top 1 1 from Produkty as pp where pp.prod_id= DZZ.prod_id and (pp.id_grprod=" + gp2 + "    or Pp.rodzaj='T'))=1";
                    }
                    else
                    {
                        dolaczenie_aso_sk = dolaczenie_aso_sk + " and (select top 1 1 from Produkty as pp where pp.prod_id=zDZZ.prod_id and (pp.id_grprod=" + gp2 + "    ))=1";
                        dolaczenie_aso_sk2 = dolaczenie_aso_sk2 + " and (select top 1 1 from Produkty as pp where pp.prod_id= DZZ.prod_id and (pp.id_grprod=" + gp2 + "    ))=1";
                    }


                }




                // dok maps the order's tryb to a kind, as elsewhere. bylowydanie adds 0 or 1 for
                // each of dd, fak (zbiorcza=0), rw, dar and fwe that has a line for this order,
                // counterparty, kurs and day, giving 0 to 5.
                string sqlquary2 = $@"SELECT 
                    k.konh_naz_skrot ,zdz.zam_id
                    , (case when tryb=0 then 'fak' else (case when tryb=1 then 'dd' else (case when tryb=2 then 'par' else (case when tryb=3 then 'rw' else (case when tryb=4 then 'fwe' else (case when tryb=5 then 'dar' else '???' end) end) end) end) end) end) as dok
                            ,replace(cast(
                            isnull((select top 1 1
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_sk2}
                                    ) ,0)  
                            +isnull((select top 1 1
                                    from  [dok_fak] as dz inner join [dok_fak_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}'  and zbiorcza=0
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_sk2}
                                      ) ,0)
                            +isnull((select top 1 1
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_sk2}
                                      ) ,0)
                            +isnull((select top 1 1
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_sk2}
                                    ) ,0)  
                            +isnull((select top 1 1
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                                      and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                      {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                      {dolaczenie_aso_sk2}
                                    ) ,0) as nvarchar),'.000000','.0') as bylowydanie

                    FROM kontrahenci as k inner join [dok_zam] as zdz on zdz.konh_id=k.konh_id  
                    left join [dok_zam_kierowcy] as dzk on zdz.zam_id=dzk.zam_id  
                    where isnull((select sum(zdzz.ilosc{zmr.ReplaceAmrykany(kurs)}) from [dok_zam_zawart] as zdzz where zdz.zam_id=zdzz.zam_id {dolaczenie_aso_sk}) ,0)<>0
                        {whdolaczenie_aso_sk} {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "zDz.DATA", dzien.Date)}";

                // 'niewydane' keeps an order when its number of lines with a non-zero ilosc{kurs}
                // differs from its number of issue lines across dd, rw, dar, fwe and par. Three
                // ordered lines and two issued lines keep the order; three and three drop it.
                if (tryb=="niewydane")
                {
                    sqlquary2 += $@" 
                    and  isnull((select sum(1) from [dok_zam_zawart] as zdzz where  zdzz.ilosc{zmr.ReplaceAmrykany(kurs)}<>0 and zdz.zam_id=zdzz.zam_id {dolaczenie_aso_sk}) ,0)
                    <>
                    isnull((select sum(1) from [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                      where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                        and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                        {whdolaczenie_aso_sk2}
                        {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                        {dolaczenie_aso_sk2}
                    ) ,0)  
                    +isnull((select sum(1)
                          from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                          where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                            and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                            {whdolaczenie_aso_sk2}
                            {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                            {dolaczenie_aso_sk2}
                          ) ,0)
                    +isnull((select sum(1)
                                from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                                  and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                  {whdolaczenie_aso_sk2}
                                  {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                  {dolaczenie_aso_sk2}
                                ) ,0)
                    +isnull((select sum(1)
                                from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                                  and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                  {whdolaczenie_aso_sk2}
                                  {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                  {dolaczenie_aso_sk2}
                                ) ,0)
                    +isnull((select sum(1)
                                from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                                and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                  {whdolaczenie_aso_sk2}
                                  {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                  {dolaczenie_aso_sk2}
                                ) ,0)
                    ";



                }
                else if (tryb=="niewydane_0")
                {
                    // 'niewydane_0' compares the order's ordered quantity with the summed
                    // polewydanie1 quantities of its issue lines, instead of line counts.
                    sqlquary2 += $@" 
                    and  isnull((select sum(zdzz.ilosc{zmr.ReplaceAmrykany(kurs)}) from [dok_zam_zawart] as zdzz where       zdz.zam_id=zdzz.zam_id  {dolaczenie_aso_sk}) ,0)<>
                    isnull((select sum(dzz.{polewydanie1}) from [dok_dd] as dz inner join [dok_dd_zawart] as dzz on          dz.ddout_id=dzz.ddout_id
                      where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                        and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                        {whdolaczenie_aso_sk2}
                        {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                        {dolaczenie_aso_sk2}
                    ) ,0)  
                    +isnull((select sum(dzz.{polewydanie1})
                          from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                          where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                            and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                            {whdolaczenie_aso_sk2}
                            {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                            {dolaczenie_aso_sk2}
                          ) ,0)
                    +isnull((select sum(dzz.{polewydanie1})
                                from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                                  and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                  {whdolaczenie_aso_sk2}
                                  {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                  {dolaczenie_aso_sk2}
                                ) ,0)
                    +isnull((select sum(dzz.{polewydanie1})
                                from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                                  and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                  {whdolaczenie_aso_sk2}
                                  {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                  {dolaczenie_aso_sk2}
                                ) ,0)
                    +isnull((select sum(dzz.{polewydanie1})
                                from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                                and dz.zmiany_nr='{zmr.ReplaceAmrykany(kurs)}' 
                                  {whdolaczenie_aso_sk2}
                                  {" and " + zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date)}
                                  {dolaczenie_aso_sk2}
                                ) ,0)
                    ";




                }
                // Orders come out in counterparty number order.
                sqlquary2 += $@" order by k.konh_numer ";

                // Output columns, each of which must exist as an alias in the SELECT.
                string[] kolumny = { "konh_naz_skrot", "zam_id","dok", "bylowydanie" };

                // Same separators, '#' and '!@$!', as the other detailed lists.
                return pb1.SQL_SelectStr_pusta(user, g,idurzadzenia, sqlquary2, kolumny,"#","!@$!"); 


            }
            catch (Exception o)
            {
                 // Any exception, including a failed date parse or a non-digit kurs, is logged and
                 // answered with 'Błąd'.
                 pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_zam_Kontrahenci_dla_kier:" + o.ToString());
                return "Błąd";
            }


        }

        /// <summary>
        /// Checks that kurs holds only the ASCII digits 0 to 9 before it is concatenated into
        /// column names such as ilosc{kurs} and kier_id{kurs}. null and the empty string return
        /// without error. Any other character throws FormatException, which the calling web method
        /// catches, logs and answers with 'Błąd'.
        /// </summary>
        private static void SprawdzKurs(string kurs)
        {
            if (kurs == null)
            { return; }
            foreach (char c in kurs)
            {
                // The test compares character codes, so digits from other scripts and signs such
                // as '-' are rejected as well.
                if (c < '0' || c > '9')
                { throw new FormatException("Niepoprawny numer kursu: " + kurs); }
            }
        }

        /// <summary>
        /// Reads the product group list (Grupaaso) stored for the calling device in s_wagi, where
        /// IDwagi is the device id. It is not a web method, so it is reached only from this class's
        /// queries and makes no token check of its own. It returns '' on any exception, and callers
        /// treat that as adding no group filter.
        /// </summary>
        public string SYS_GrupaAso_s_waga(string user, string g, string idurzadzenia)
        {
            // An empty device id is replaced by '0', so the query still has a number after
            // IDwagi=. The replaced value is also used in the log calls below.
            if(idurzadzenia.Equals(""))//błąd przez nierozdzielonych userów
            { idurzadzenia = "0"; }

                               pb1.dologuIU(user, g, idurzadzenia,"SYS_GrupaAso_s_waga:"+idurzadzenia);
            // The id is inserted without quotes, so it is compared as a number. The ?? turns a
            // null result of ReplaceAmrykany into an empty string.
            string sqlquary2 = $@"Select top 1 Grupaaso from s_wagi where IDwagi={zmr.ReplaceAmrykany(idurzadzenia)??""}";

            try
            {
                string[] kolumny = { "Grupaaso" };
                // The first element of SQL_Select's result is taken as the Grupaaso value. An
                // exception from the query or from the indexing goes to the catch.
                string cout = pb1.SQL_Select(user, g, idurzadzenia, sqlquary2, kolumny)[0];
                pb1.dologuIU(user, g, idurzadzenia, "Grupaaso:" + cout);
                return cout;
            }
            
            catch (Exception o)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:SYS_GrupaAso_s_waga:" + o.ToString());
                // After logging, the empty string is returned, so the callers build their queries
                // without this filter.
                return "";
            }
        }


        /// <summary>
        /// Same read as SYS_GrupaAso_s_waga for the device's RodzajAso, which callers place in
        /// p.rodzaj IN (...). An empty value leads some callers to the default rodzaj 'P' and
        /// others to no rodzaj condition.
        /// </summary>
        public string SYS_RodzajAso_s_waga(string user, string g, string idurzadzenia)
        {
            if (idurzadzenia.Equals(""))//błąd przez nierozdzielonych userów
            { idurzadzenia = "0"; }

            
                       pb1.dologuIU(user, g, idurzadzenia,"SYS_RodzajAso_s_waga:"+idurzadzenia);
            string sqlquary2 = $@"Select top 1 RodzajAso from s_wagi where IDwagi={zmr.ReplaceAmrykany(idurzadzenia)??""}";

            try
            {
                string[] kolumny = { "RodzajAso" };
                string cout = pb1.SQL_Select(user, g, idurzadzenia, sqlquary2, kolumny)[0];
                pb1.dologuIU(user, g, idurzadzenia, "SYS_RodzajAso_s_waga:"+cout);
                return cout;
            }
            
            catch (Exception o)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:SYS_RodzajAso_s_waga:"+o.ToString());
                // An error yields '', which some callers turn into the rodzaj 'P' default.
                return "";
            }
        }


        /// <summary>
        /// Same read for the device's GrupaProd, which callers compare with Grupa_w_Zam in
        /// S_Grupy_Produkcyjne. '' on error means no production-group filter.
        /// </summary>
        public string SYS_GrupaProd_s_waga(string user, string g, string idurzadzenia)
        {
            if (idurzadzenia.Equals(""))//błąd przez nierozdzielonych userów
            { idurzadzenia = "0"; }

            
                       pb1.dologuIU(user, g, idurzadzenia,"SYS_GrupaProd_s_waga:"+idurzadzenia);
            string sqlquary2 = $@"Select top 1 GrupaProd from s_wagi where IDwagi={zmr.ReplaceAmrykany(idurzadzenia)??""}";

            try
            {
                string[] kolumny = { "GrupaProd" };
                string cout = pb1.SQL_Select(user, g, idurzadzenia, sqlquary2, kolumny)[0];
                pb1.dologuIU(user, g, idurzadzenia, "SYS_GrupaProd_s_waga:" + cout);
                return cout;
            }
            
            catch (Exception o)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:SYS_GrupaProd_s_waga:" + o.ToString());
                return "";
            }
        }

        /// <summary>
        /// Delegates to zms with the fixed application key ActEWydawka. No token check is made in
        /// this method.
        /// </summary>
        [WebMethod]
        public string SYS_ListaUserow(string user, string g, string idurzadzenia,string stanowisko,string Lokalizacja)
        {

            return zms.SYS_ListaUserow(user, g, idurzadzenia, stanowisko, Lokalizacja,"ActEWydawka");
        }
        /// <summary>
        /// Passes the call straight to zms and returns its text unchanged.
        /// </summary>
        [WebMethod]
        public string SYS_rodzaj_z_ID_urzadzenia(string user, string g, string idurzadzenia)
        {
            return zms.SYS_rodzaj_z_ID_urzadzenia(user, g, idurzadzenia);
        }

        /// <summary>
        /// Logs the device out for the key ActEWydawka and returns zms's reply.
        /// </summary>
        [WebMethod]
        public string SYS_Wyloguj(string user, string g, string idurzadzenia)
        {
            try
            {
                string cout = zms.SYS_Wyloguj_prv(user, g, idurzadzenia, "ActEWydawka");
                // An empty reply is replaced by '!pusta!', so the client never receives an empty
                // string from this method.
                if (cout.Equals(""))
                { cout = "!pusta!"; }
                return cout;
            }
            catch (Exception o)
            {
                // Exceptions are logged under eSYS_Wyloguj and answered with 'Błąd'.
                pb1.dologuBłądIU(user, g, idurzadzenia,"Błąd:eSYS_Wyloguj" + o.ToString());
                return "Błąd";
            }

        }

        /// <summary>
        /// Login check delegated to zms, which receives user, g, stanowisko, Password and the key
        /// ActEWydawka.
        /// </summary>
        [WebMethod]

        public string SYS_CzyLogowanieOk(string user, string g, string idurzadzenia, string stanowisko, string Password)
        {
            return zms.SYS_CzyLogowanieOk_prv(user, g, stanowisko, Password,"ActEWydawka");
        }







    }
}

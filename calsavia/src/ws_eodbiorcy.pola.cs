using System.Web.Services;

namespace calsavia
{
    /// <summary>
    /// Zamówienia odbiorców, inwentaryzacje i zwroty (druga część klasy: atrybuty usługi i pola).
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.None)]
    [System.ComponentModel.ToolboxItem(false)]
    public partial class ws_eodbiorcy
    {
        Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "ewydawka");

        Proste zmr = new Proste();
        getID zmi = new getID();
        ws_sys_procs zms = new ws_sys_procs();
    }
}

/*
 * Declares fields of the ASMX web service ws_wydawka, a partial class, which its methods share: a
 * Polaczenie_Baza logging under module "wydawka", a ws_sys_procs for settings and a getID, all
 * created anew for each service instance.
 */
using System;
using System.ComponentModel;
using System.Web.Services;

namespace cybevex
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public partial class ws_wydawka : System.Web.Services.WebService
    {
        Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "wydawka");
        ws_sys_procs zms = new ws_sys_procs();
        getID zmr = new getID();
        String polewydanie1 = "ilosc";

        // The calling user's settings of these names, read after the caller's token check; "" means no filter
        String SYS_GrupaAso_s_waga(String user, String g, String idurzadzenia)
        {
            // The read runs on the ws_sys_procs connection, so its failures are logged under
            // module "sys".
            return zms.SYS_Setup_uzytkownia_READ_bezzm(user, g, idurzadzenia, "SYS_GrupaAso_s_waga");
        }

        String SYS_GrupaProd_s_waga(String user, String g, String idurzadzenia)
        {
            return zms.SYS_Setup_uzytkownia_READ_bezzm(user, g, idurzadzenia, "SYS_GrupaProd_s_waga");
        }

        String SYS_RodzajAso_s_waga(String user, String g, String idurzadzenia)
        {
            return zms.SYS_Setup_uzytkownia_READ_bezzm(user, g, idurzadzenia, "SYS_RodzajAso_s_waga");
        }
    }
}

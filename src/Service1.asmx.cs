/*
 * Exposes two ASMX SOAP services. ws_ap reads warehouse stock and product images, passes text
 * messages through the KONTRAHENCI_SPRAWY table, keeps one current position per route, stores,
 * lists and deletes files, and moves licence-keyed rows between devices and caller-named tables.
 * ws_sys forwards every call unchanged to a ws_sys_procs instance. Most ws_ap methods first pass
 * user, g and idurzadzenia to pb1.IsTokenOkIU and stop with an error string when it returns false.
 * They then build SQL text, with caller strings passed through zmr.ReplaceAmrykany or bound as @pN
 * parameters, and run it through pb1. Failures are mostly reported as marker strings rather than
 * exceptions, so callers must compare the returned text.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Script.Serialization;
using System.IO;
using System.Text.RegularExpressions;

namespace cybevex
{
    /// <summary>
    /// Result of the stock lookup: Quantity carries the summed amount as text or an error marker,
    /// and Sign is the caller's sign echoed back so a client can pair responses with requests.
    /// </summary>
    public class Product
    {
        public string Quantity { get; set; }
        public string Sign { get; set; }
    }

    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public class ws_ap : System.Web.Services.WebService
    {
        /// <summary>
        /// Every database call in ws_ap goes through this instance, always together with the
        /// caller's user, g and idurzadzenia.
        /// </summary>
        Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "ap");
        /// <summary>
        /// Each caller-supplied string is passed through ReplaceAmrykany before it is formatted
        /// into quoted SQL text.
        /// </summary>
        Proste zmr = new Proste();
        /// <summary>
        /// Second web-method name for the same lookup; it only delegates, so both names return
        /// identical results.
        /// </summary>
        [WebMethod()]
        public Product A_StanMagazynuGlownegoCentrali(string user, string g, string idurzadzenia, string productName, string sign)
        {
            return ReturnWarehouseState(user, g, idurzadzenia, productName, sign);
        }

        [WebMethod()]
        public Product ReturnWarehouseState(string user, string g, string idurzadzenia, string productName, string sign)
        {

            try
            {
                // A false result returns Quantity "Błąd", while an exception returns "Brak", so
                // the client can tell the two failures apart.
                if (!(pb1.IsTokenOkIU(user, g, idurzadzenia)))
                {
                    Product produkt = new Product();
                    produkt.Quantity = "Błąd";
                    produkt.Sign = sign;
                    return produkt;
                }
                      // Sums ILOSC_RAZEM over rows with shop, product group and warehouse all 0,
                      // cast to decimal(19,3); for example quantities 2.5 and 1.25 give "3.750".
                      // Grouping is by PROD_ID, so products sharing a PROD_NAZWA_ID would give
                      // several rows, of which only dana[0] is read below.
                      string komenda = string.Format(@"Select replace(CAST(sum(SM.ILOSC_RAZEM)  AS decimal(19,3)),'.','.') as Ilosc  FROM [STANY_MAGAZYNOWE] as SM
                        inner join  Produkty as P on P.PROD_ID = SM.PROD_ID
                        Where P.PROD_NAZWA_ID = '{0}' and SM.ID_SKLEPU=0  and SM.ID_GRPROD=0 and SM.MAGAZYN_ID=0  group by P.PROD_ID", zmr.ReplaceAmrykany(productName));
                string[] tablica = { "Ilosc" };
                // The names in tablica tell SQL_Select which result columns to read, in that
                // order.
                string[] dana = pb1.SQL_Select(user, g, idurzadzenia, komenda, tablica);
                return new Product() {Quantity= dana[0], Sign=sign };
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:ReturnWarehouseState:" + ex.ToString());
                return new Product() { Quantity = "Brak", Sign = sign };
            }
        }

        /// <summary>
        /// Returns the full-size image bytes from IMGD; the two out values echo znacznik and the
        /// product name unless the name is replaced by a status below.
        /// </summary>
        [WebMethod()]
        public byte[] A_Obrazek_Produkt(string user, string g, string idurzadzenia, string Nazwa_Towaru, string znacznik, out string zw_znacznik, out string Nazwa_Towaru_zw)
        {
            // Starts as a one-byte array, so a failed token check returns length 1 with
            // Nazwa_Towaru_zw left as the requested name.
            byte[] wyn = new byte[1];
            zw_znacznik = znacznik;
            Nazwa_Towaru_zw = Nazwa_Towaru;
            if (pb1.IsTokenOkIU(user, g, idurzadzenia))
            {

                string komenda = string.Format("Select IMGD from PRODUKTY_PARAMETRY where PROD_ID=(Select PROD_ID from produkty Where PROD_NAZWA_ID='{0}')", zmr.ReplaceAmrykany(Nazwa_Towaru));
                string[] tablica = { "IMGD" };
                wyn = pb1.SQL_Select_byte(user, g, idurzadzenia, komenda, tablica);
                // Array lengths 1 and 2 are read as status codes ("Brak" and "Błąd 1010") rather
                // than image data; any other length is returned as the picture.
                switch (wyn.Length)
                {
                    case 1: Nazwa_Towaru_zw = "Brak"; break;
                    case 2: Nazwa_Towaru_zw = "Błąd 1010"; break;

                    default: break;
                }


            }
            return wyn;
        }

        /// <summary>
        /// Thumbnail variant of A_Obrazek_Produkt that reads IMGM; it uses a different error code,
        /// 1011, so a client can tell which image call failed.
        /// </summary>
        [WebMethod()]
        public byte[] A_Obrazek_Produkt_Miniatura(string user, string g, string idurzadzenia, string Nazwa_Towaru, string znacznik, out string zw_znacznik, out string Nazwa_Towaru_zw)
        {
            zw_znacznik = znacznik;
            Nazwa_Towaru_zw = Nazwa_Towaru;
            byte[] wyn = new byte[1];

            if (pb1.IsTokenOkIU(user, g, idurzadzenia))
            {
                var komenda = string.Format("Select IMGM from PRODUKTY_PARAMETRY where PROD_ID=(Select PROD_ID from produkty Where PROD_NAZWA_ID='{0}')", zmr.ReplaceAmrykany(Nazwa_Towaru));
                string[] tablica = { "IMGM" };
                wyn = pb1.SQL_Select_byte(user, g, idurzadzenia, komenda, tablica);
                switch (wyn.Length)
                {
                    case 1: Nazwa_Towaru_zw = "Brak"; break;
                    case 2: Nazwa_Towaru_zw = "Błąd 1011"; break;

                    default: break;
                }

            }
            return wyn;
        }

        /// <summary>
        /// Returns unread messages (data_odczytu null or empty) for the contractor whose KONH_NAZWA
        /// equals kierowca, skipping rows addressed to that same name, and then marks them read.
        /// The query text is built before the token check, but it is only run after the check
        /// passes.
        /// </summary>
        [WebMethod()]
        public string A_SMSToCustomerPOCKET(string user, string g, string idurzadzenia, string kierowca, out string numberOfLetters)
        {
            string komenda = string.Format(@"Select KS.OPIS,KS.DATA,KS.DOKOGO from KONTRAHENCI_SPRAWY KS
                inner join KONTRAHENCI K on K.KONH_ID = KS.KONH_ID
                where DOKOGO != '{0}' and(data_odczytu is null  or data_odczytu = '') and
                K.KONH_NAZWA = '{0}' ", zmr.ReplaceAmrykany(kierowca));
            numberOfLetters = "";
            if (!(pb1.IsTokenOkIU(user, g, idurzadzenia)))
            {
                return "Błąd";
            }
            // Three names select the three-column branch of A_TakeDate, so each message comes out
            // as date, text, separator, recipient.
            string[] tablica = { "Data", "OPIS", "DOKOGO" };
            string suma = A_TakeDate(user, g, idurzadzenia, komenda, out numberOfLetters, tablica);
            // The update runs after the select, so the returned text holds the messages that were
            // unread beforehand. It covers the contractor's non-self rows without the unread
            // condition.
            komenda = string.Format(@"Update KONTRAHENCI_SPRAWY set data_odczytu=getdate() 
                                        Where DOKOGO != '{1}' and KONH_ID = (Select KONH_ID from KONTRAHENCI
                                        WHERE KONH_NAZWA = '{1}')", "", zmr.ReplaceAmrykany(kierowca));
            // The update's result is ignored; suma is returned whether or not the marking
            // succeeded.
            pb1.WykonajUPD(user, g, idurzadzenia, komenda);
            return suma;
        }

        /// <summary>
        /// Flattens SQL_Select's values into one string, reading them in groups of tabela.Length (2
        /// or 3). Each message is prepended, so the output order is the reverse of the row order.
        /// numberOfLetters lists each message's length, semicolon-terminated, in the same order, so
        /// a client can cut the string apart. Example with two columns and dana
        /// {"d1","o1","d2","o2"}: suma "d2o2d1o1" and numberOfLetters "4;4;".
        /// </summary>
        private string A_TakeDate(string user, string g, string idurzadzenia, string komenda, out string numberOfLetters, string[] tabela)
        {
            string wiadomosc;
            numberOfLetters = "";
            string suma = "";
            try
            {

                string[] dana = pb1.SQL_Select(user, g, idurzadzenia, komenda, tabela);
                // Only exactly two names take this branch; any other count is read in groups of
                // three. In either branch, a trailing incomplete group in dana is skipped by the
                // loop bounds.
                if (tabela.Length == 2)
                {
                    for (var i = 1; i < dana.Length; i = i + 2)
                    {
                        wiadomosc = dana[i - 1] + dana[i];
                        suma = wiadomosc + suma;
                        numberOfLetters = wiadomosc.Length + ";" + numberOfLetters;
                    }
                }
                else
                {

                    for (var i = 2; i < dana.Length; i = i + 3)
                    {
                        // The separator is three slashes followed by three backslashes, and it
                        // counts towards the length. For example "d", "o", "k" give "do///\\\k",
                        // which is recorded as 9.
                        wiadomosc = dana[i - 2] + dana[i - 1] + "///\\\\\\" + dana[i];
                        suma = wiadomosc + suma;
                        numberOfLetters = wiadomosc.Length + ";" + numberOfLetters;
                    }
                }
                return suma;
            }
            catch (Exception ex)
            {
                // On an exception the caller gets "Błąd", and numberOfLetters keeps whatever was
                // built before the failure.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:TakeDate" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Stores a message from kierowca to kontrahent. ID_TRASY is looked up by route name equal
        /// to kierowca and KONH_ID by contractor name equal to kontrahent. It returns "Wyslano"
        /// only when WykonajIIN reports exactly "wykonano".
        /// </summary>
        [WebMethod()]
        public string A_SMSToServerPOCKET(string user, string g, string idurzadzenia, string kierowca, string kontrahent, string tresc_sms)
        {
            if (!(pb1.IsTokenOkIU(user, g, idurzadzenia)))
            {
                return "Błąd";
            }
            // data_odczytu is left unset, so the read queries in this class, which filter on null
            // or empty data_odczytu, treat the new row as unread. DATA is DateTime.Now formatted
            // into the text with the server's current culture.
            var komenda = string.Format("Insert into KONTRAHENCI_SPRAWY(ID_TRASY,ODKOGO,DOKOGO,OPIS,DATA,KONH_ID) VALUES((Select ID_TRASY from S_TRASYZAM Where NAZWA_TRASY='{0}'),'{0}','{1}','{2}','{3}',(Select KONH_ID from KONTRAHENCI WHERE KONH_NAZWA='{1}'))", zmr.ReplaceAmrykany(kierowca), zmr.ReplaceAmrykany(kontrahent), zmr.ReplaceAmrykany(tresc_sms), DateTime.Now);
            if (pb1.WykonajIIN(user, g, idurzadzenia, komenda).Equals("wykonano"))
            {

                return "Wyslano";
            }
            else
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SMSToServerPOCKET");
                return "Błąd";
            }
        }

        /// <summary>
        /// Two-column counterpart of A_SMSToCustomerPOCKET: it reads unread rows addressed to
        /// kierowca, and then sets data_odczytu on every row addressed to that name.
        /// </summary>
        [WebMethod()]
        public string A_SMSToDriverPOCKET(string user, string g, string idurzadzenia, string kierowca, out string numberOfLetters)
        {
            numberOfLetters = "";
            if (!(pb1.IsTokenOkIU(user, g, idurzadzenia)))
            {
                return "Błąd";
            }
            var komenda = string.Format("Select OPIS,DATA from KONTRAHENCI_SPRAWY where DOKOGO='{0}' and (data_odczytu is null  or data_odczytu='')", zmr.ReplaceAmrykany(kierowca));

            string[] tablica = { "Data", "OPIS" };
            string suma = A_TakeDate(user, g, idurzadzenia, komenda, out numberOfLetters, tablica);

            komenda = string.Format("Update KONTRAHENCI_SPRAWY set data_odczytu=getdate() Where DOKOGO='{1}'", "", zmr.ReplaceAmrykany(kierowca));
            pb1.WykonajUPD(user, g, idurzadzenia, komenda);
            return suma;
        }

        /// <summary>
        /// Polling call that reports pending work as three comma-separated slots, each "brak" or a
        /// name, for example "SMSToCustomerPOCKET,brak,Kontrahent". It uses the same queries as the
        /// two message-reading methods but through SQL_Select_ciag and with no update, so polling
        /// does not mark anything read.
        /// </summary>
        [WebMethod()]
        public string AP_NoweDanePOCKET(string user, string g, string idurzadzenia, string znacznik, string kierowca)
        {
            if (!(pb1.IsTokenOkIU(user, g, idurzadzenia)))
            {
                return "Błąd";
            }
            string[] tablica = { "brak", "brak", "brak" };
            string komenda = string.Format(@"Select KS.OPIS,KS.DATA,KS.DOKOGO from KONTRAHENCI_SPRAWY KS
                inner join KONTRAHENCI K on K.KONH_ID = KS.KONH_ID
                where DOKOGO != '{0}' and(data_odczytu is null  or data_odczytu = '') and
                K.KONH_NAZWA = '{0}' ", zmr.ReplaceAmrykany(kierowca));
            string[] tabela = { "Data", "OPIS", "DOKOGO" };
            // Any non-empty string from SQL_Select_ciag is taken to mean at least one matching row
            // exists.
            if (pb1.SQL_Select_ciag(user, g, idurzadzenia, komenda, tabela) != "")
            {
                tablica[0] = "SMSToCustomerPOCKET";
            }

            komenda = string.Format("Select OPIS,DATA from KONTRAHENCI_SPRAWY where DOKOGO='{0}' and (data_odczytu is null  or data_odczytu='')", zmr.ReplaceAmrykany(kierowca));
            string[] tabela1 = { "Data", "OPIS" };
            if (pb1.SQL_Select_ciag(user, g, idurzadzenia, komenda, tabela1) != "")
            {
                tablica[1] = "SMSToDriverPOCKET";
            }


            // The third slot is set only when the per-kierowca EXP directory exists and holds at
            // least one file in it or any subdirectory; a missing directory leaves "brak".
            DirectoryInfo dirInfo = new DirectoryInfo(string.Format(@"C:\TALTAVIO_POCKET\{0}\ANDROID\EXP", kierowca));
            if (dirInfo.Exists && dirInfo.GetFiles("*.*", SearchOption.AllDirectories).Count() != 0)
            {
                tablica[2] = "Kontrahent";
            }

            return tablica[0] + "," + tablica[1] + "," + tablica[2];
        }

        /// <summary>
        /// Keeps a single current-position row per route: it deletes the row of the route named
        /// kierowca, then inserts the new pozycja with DateTime.Now. The delete's result is
        /// ignored, and if the insert then fails the route is left with no position row.
        /// </summary>
        [WebMethod()]
        public string A_Monitorowanie_trasy_Pocket(string user, string g, string idurzadzenia, string pozycja, string kierowca)
        {
            if (!(pb1.IsTokenOkIU(user, g, idurzadzenia)))
            {
                return "Błąd";
            }
            string komenda = string.Format("Delete from kierowca_pozycja_aktualna where ID_TRASY=(Select ID_TRASY from S_TRASYZAM Where NAZWA_TRASY='{0}')", zmr.ReplaceAmrykany(kierowca));
            pb1.WykonajDEL(user, g, idurzadzenia, komenda);

            komenda = string.Format("Insert into kierowca_pozycja_aktualna(id_trasy,pozycja,data) values((Select ID_TRASY from S_TRASYZAM Where NAZWA_TRASY='{0}'),'{1}','{2}')", zmr.ReplaceAmrykany(kierowca), zmr.ReplaceAmrykany(pozycja), DateTime.Now);

            if (pb1.WykonajIIN(user, g, idurzadzenia, komenda).Equals("wykonano"))
            {
                return "Wyslano";
            }
            else
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Monitorowanie_trasy_Pocket");
                return "Błąd";
            }

        }



        [WebMethod()]
        public string DB_UploadFile_kolejka(string user, string g, string idurzadzenia, string file, string katalog, string plik, string Utworzyl)
        {
            
            try
            {
                if (!(pb1.IsTokenOkIU(user, g, idurzadzenia)))
                {
                    return "Błąd";
                }

                   string komenda = string.Format(@"Insert into [Wymiana_Kolejka](Serwis,NazwaKatalogu,NazwaPliku,ZawartoscPlik,Utworzył)
                            Values('{0}',@p0,@p1,@p2,@p3)", "pos_in");

                return pb1.WykonajIIN(user, g, idurzadzenia, komenda, katalog, plik, file, Utworzyl) + ":" + plik;

            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:DB_UploadFile_kolejka" + ex.ToString());
                return "Błąd";
            }
        }

        [WebMethod()]
        public string DB_UploadFile(string user, string g, string idurzadzenia, string serwis, string file, string katalog, string plik, string utworzyl)
        {
            try
            {
                if (!(pb1.IsTokenOkIU(user, g, idurzadzenia)))
                {
                    return "Błąd";
                }
                  string komenda = @"Insert into [Wymiana_Katalogi](Serwis,NazwaKatalogu,NazwaPliku,ZawartoscPlik,Utworzył)
                            Values(@p0,@p1,@p2,@p3,@p4)";

                return pb1.WykonajIIN(user, g, idurzadzenia, komenda, serwis, katalog, plik, file, user) + ":" + plik;

            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:DB_UploadFile" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Reads one file's content for a fixed Serwis value. When several rows share the same
        /// directory and name, "top 1 ... order by countt" returns the one with the lowest countt.
        /// </summary>
        [WebMethod()]
        public string DB_Download(string user, string g, string idurzadzenia, string katalog, string plik)
        { 
            try
            {
                if (!(pb1.IsTokenOkIU(user, g, idurzadzenia)))
                {
                    return "Błąd";
                }
                string komenda = string.Format("SELECT top 1 ZawartoscPlik FROM [Wymiana_Katalogi] where Serwis='taltavio_ws' and NazwaKatalogu='{0}' and NazwaPliku='{1}' order by countt", zmr.ReplaceAmrykany(katalog), zmr.ReplaceAmrykany(plik));

                string[] tablica = { "ZawartoscPlik" };
                string[] dana = pb1.SQL_Select(user, g, idurzadzenia, komenda, tablica);
                return dana[0];

            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:DB_Download" + ex.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Deletes every row matching the directory and name under the fixed Serwis, including
        /// duplicates; WykonajDEL_pusta's result string is returned as is.
        /// </summary>
        [WebMethod()]
        public string DB_DelFile(string user, string g, string idurzadzenia, string katalog, string plik)
        {
            try
            {
                if (!(pb1.IsTokenOkIU(user, g, idurzadzenia)))
                {
                    return "Błąd";
                }
                string komenda = string.Format("Delete from [Wymiana_Katalogi] where Serwis='taltavio_ws' and NazwaKatalogu='{0}' and NazwaPliku='{1}'", zmr.ReplaceAmrykany(katalog), zmr.ReplaceAmrykany(plik));

                return pb1.WykonajDEL_pusta(user, g, idurzadzenia, komenda);

            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:DB_DelFile" + ex.ToString());
                return "Błąd";
            }
        }




        /// <summary>
        /// Lists the file names in a directory in countt order, in the string form produced by
        /// SQL_Select_ciag_PZ_pusta. Exceptions are logged under the label FF_UploadFileFromMobile,
        /// not under this method's name.
        /// </summary>
        [WebMethod()]
        public string DB_ListaPlikow(string user, string g, string idurzadzenia, string katalog)
        {
            try
            {
                if (!(pb1.IsTokenOkIU(user, g, idurzadzenia)))
                {
                    return "Błąd";
                }
                string komenda = string.Format("SELECT NazwaPliku FROM [Wymiana_Katalogi] where Serwis='taltavio_ws' and NazwaKatalogu='{0}' order by countt", zmr.ReplaceAmrykany(katalog));

                string[] tablica = { "NazwaPliku" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, komenda, tablica);


            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:FF_UploadFileFromMobile" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Table names cannot be bound as parameters, so they are formatted into the SQL and must
        /// first pass this check. Only non-empty names of letters, digits and underscores are
        /// accepted: "dane_2" passes, while "dbo.x" or "x;y" are rejected.
        /// </summary>
        private static bool IsTableNameOk(string tablica)
        {
            return !string.IsNullOrEmpty(tablica) && Regex.IsMatch(tablica, "^[A-Za-z0-9_]+$");
        }

        /// <summary>
        /// Inserts licence, name, version and data into the caller-named table and returns
        /// "Wyslano" on "wykonano". Its error marker is lowercase "błąd", so clients must not
        /// compare it with the "Błąd" used above.
        /// </summary>
        [WebMethod()]
        public string WyslijDoSerwera(string user, string g, string idurzadzenia, string licencja, string nazwa, string wersja, string dane, string tablica)
        {
            try
            {
                if (!IsTableNameOk(tablica))
                {
                    return "błąd";
                }
                var komenda = string.Format("Insert into {4}(licencja,nazwa,wersja,dane) VALUES('{0}','{1}','{2}','{3}')",  zmr.ReplaceAmrykany(licencja), zmr.ReplaceAmrykany(nazwa), zmr.ReplaceAmrykany(wersja), zmr.ReplaceAmrykany(dane), tablica);


                if (pb1.WykonajIIN(user, g, idurzadzenia, komenda).Equals("wykonano"))
                {

                    return "Wyslano";
                }
                else
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:WyslijDoSerwera:" + tablica);
                    return "błąd";
                }
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:sk_WyslijDoSerwera:" + tablica + ":"+ex.ToString());
                return "błąd";
            }
        }

        /// <summary>
        /// Returns the newest row for a licence, the one with the highest countt. Its four fields
        /// are joined with the separator "!nmjk$12*", for example
        /// "app!nmjk$12*1.2!nmjk$12*data!nmjk$12*57". The returned countt is the value a client
        /// passes back to PobierzDoUrzadzenia_potw.
        /// </summary>
        [WebMethod()]
        public string PobierzDoUrzadzenia(string user, string g, string idurzadzenia, string licencja, string tablica)
        { 
            try
            {
                if (!IsTableNameOk(tablica))
                {
                    return "błąd";
                }
                string komenda = string.Format("Select top 1 nazwa,wersja,dane,countt from {1} where licencja='{0}' order by countt desc", zmr.ReplaceAmrykany(licencja), tablica);
                String[] tabela = { "nazwa", "wersja", "dane", "countt" };
                string[] dana = pb1.SQL_Select(user, g, idurzadzenia, komenda, tabela);

                // "!pusta!" and "błąd" in the first element are read as markers from SQL_Select
                // and returned alone, instead of a joined record.
                if (dana[0].Equals("!pusta!"))
                {
                    return "!pusta!";
                }
                if (dana[0].Equals("błąd"))
                {
                    return "błąd";
                }
                return dana[0] + "!nmjk$12*" + dana[1] + "!nmjk$12*" + dana[2] + "!nmjk$12*" + dana[3];
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "błąd:PobierzDoUrzadzenia:" + tablica + ":" + ex.ToString());
                return "błąd";
            }
        }

        /// <summary>
        /// Confirms receipt of a row by copying it into the matching archive table (for example
        /// "dane" gives "dane_archiwum") and then deleting it by countt. The suffix is added after
        /// validation, so the name still holds only letters, digits and underscores.
        /// </summary>
        [WebMethod()]
        public string PobierzDoUrzadzenia_potw(string user, string g, string idurzadzenia, string licencja, string tablica, string coutt)
        {
            try
            {
                if (!IsTableNameOk(tablica))
                {
                    return "błąd";
                }
                var komenda = string.Format("Insert into {1}_archiwum(licencja,nazwa,wersja,dane) select licencja,nazwa,wersja,dane from {1} where countt='{0}'" , zmr.ReplaceAmrykany(coutt), tablica);

                string ob = pb1.WykonajIIN(user, g, idurzadzenia, komenda);
                // The delete runs only after the copy reports "wykonano", so a row is not removed
                // unless the archive insert succeeded. Any other copy result is passed back to the
                // caller unchanged.
                if (ob.Equals("wykonano"))
                {
                    komenda = string.Format("Delete from {0} where countt=@p0", tablica);
                    // Here countt is bound as @p0, while the archive insert above formats it into
                    // quoted text.
                    if (pb1.WykonajDEL(user, g, idurzadzenia, komenda, coutt).Equals("wykonano"))
                    {
                        return "ok";
                    }
                    else
                    {
                        return "błąd";
                    }

                }else
                {
                    return ob;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged under the PobierzDoUrzadzenia label, the same one the
                // download method uses.
                pb1.dologuBłądIU(user, g, idurzadzenia, "błąd:PobierzDoUrzadzenia:" + tablica + ":" + ex.ToString());
                return "błąd";
            }
        }

    }
}

namespace cybevex
{
    public class SklepProdukt
    {
        public string SKlep { get; set; }
        public string Produkt { get; set; }
        public string Stan { get; set; }
    }   
    /// <summary>
    /// Every web method of this service passes its arguments unchanged to the same-named method of
    /// zms and returns that string.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class ws_sys : System.Web.Services.WebService
    {
        /// <summary>
        /// Created with the same first two arguments as ws_ap's connection, but with "sys" as the
        /// third argument.
        /// </summary>
        Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "sys");
        getID zmr = new getID();
        ws_sys_procs zms = new ws_sys_procs();

        [WebMethod()]
        public string SYS_Wersja(string user, string g, string idurzadzenia)
        {
            return zms.SYS_Wersja(user, g, idurzadzenia);
        }

        [WebMethod()]
        public string SYS_WersjaDta(string user, string g, string idurzadzenia)
        {
            return zms.SYS_WersjaDta(user, g, idurzadzenia); 
        }

        [WebMethod()]
        public string SYS_NumerWersji(string user, string g, string idurzadzenia)
        {
            return zms.SYS_NumerWersji(user, g, idurzadzenia);      
        }

        [WebMethod()]
        public string SYS_MiesiacProgramu(string user, string g, string idurzadzenia)
        {
            return zms.SYS_MiesiacProgramu(user, g, idurzadzenia);
        }

        [WebMethod()]
        public string SYS_Uprawnien(string user, string g, string idurzadzenia)
        {

            return zms.SYS_Uprawnien(user, g, idurzadzenia);
        }

        [WebMethod()]
        public string SYS_NIP(string user, string g, string idurzadzenia)
        {

            return zms.SYS_NIP(user, g, idurzadzenia);
        }

        [WebMethod()]
        public string SYS_BAZA(string user, string g, string idurzadzenia)
        {

            return zms.SYS_BAZA(user, g, idurzadzenia);
        }

        [WebMethod()]
        public string SYS_rodzaj_z_ID_urzadzenia(string user, string g, string idurzadzenia)
        {
            return zms.SYS_rodzaj_z_ID_urzadzenia(user, g, idurzadzenia);
        }

        [WebMethod()]
        public string SYS_Setup_zm_Progr_READ(string user, string g, string idurzadzenia, string NazwaZmiennej)
        {
            return zms.SYS_Setup_zm_Progr_READ(user, g, idurzadzenia, NazwaZmiennej);          
        }

        [WebMethod()]
        public string SYS_Setup_zm_Progr_SAVE(string user, string g, string idurzadzenia, string NazwaZmiennej, string Wartosc)
        {
            return zms.SYS_Setup_zm_Progr_SAVE(user, g, idurzadzenia, NazwaZmiennej, Wartosc);  
        }

        /// <summary>
        /// Takes an explicit lid, while SYS_Setup_uzytkownia_READ below takes none; both forward
        /// exactly what they receive.
        /// </summary>
        [WebMethod()]
        public string SYS_Setup_uzytkownia_READ_ID(string user, string g, string idurzadzenia, int lid, string NazwaZmiennej)
        {    
            return zms.SYS_Setup_uzytkownia_READ_ID(user, g, idurzadzenia, lid, NazwaZmiennej);    
        }

        [WebMethod()]
        public string SYS_Setup_uzytkownia_READ(string user, string g, string idurzadzenia,  string NazwaZmiennej)
        {
            return zms.SYS_Setup_uzytkownia_READ(user, g, idurzadzenia,  NazwaZmiennej);
        }

        [WebMethod()]
        public string SYS_Setup_uzytkownia_READ_BN(string user, string g, string idurzadzenia, string NazwaZmiennej)
        {
            return zms.SYS_Setup_uzytkownia_READ_BN(user, g, idurzadzenia, NazwaZmiennej);
        }

        [WebMethod()]
        public string SYS_Setup_zm_uzytkownia_READ(string user, string g, string idurzadzenia, int lid,  string NazwaZmiennej)
        {
            return zms.SYS_Setup_zm_uzytkownia_READ(user, g, idurzadzenia, lid,  NazwaZmiennej);
        }

        [WebMethod()]
        public string SYS_Setup_zm_uzytownika_SAVE(string user, string g, string idurzadzenia, int lid, string NazwaZmiennej, string Wartosc)
        {
            return zms.SYS_Setup_zm_uzytownika_SAVE(user, g, idurzadzenia, lid, NazwaZmiennej, Wartosc);
        }

        [WebMethod()]
        public string SYS_Setup_stanowisko_READ(string user, string g, string idurzadzenia, int stanowisko, string NazwaZmiennej)
        {
            return zms.SYS_Setup_stanowisko_READ(user, g, idurzadzenia, stanowisko, NazwaZmiennej);
        }

        [WebMethod()]
        public string SYS_Setup_zm_stanowisko_READ(string user, string g, string idurzadzenia, int stanowisko, string NazwaZmiennej)
        {
            return zms.SYS_Setup_zm_stanowisko_READ(user, g, idurzadzenia,stanowisko, NazwaZmiennej);
        }

        [WebMethod()]
        public string SYS_Setup_zm_stanowisko_SAVE(string user, string g, string idurzadzenia, int stanowisko, string NazwaZmiennej, string Wartosc)
        {
            return zms.SYS_Setup_zm_stanowisko_SAVE(user, g, idurzadzenia, stanowisko, NazwaZmiennej, Wartosc);
        }

        /// <summary>
        /// Besides the usual three values, it forwards the caller's computer name and system login.
        /// </summary>
        [WebMethod()]
        public string SYS_Stanowisko(string user, string g, string idurzadzenia, string KomputerName, string systemlogin)
        {
            return zms.SYS_Stanowisko(user, g, idurzadzenia, KomputerName, systemlogin);
        }

        [WebMethod()]
        public string SYS_Setup_Progr_READ(string user, string g, string idurzadzenia, string NazwaZmiennej)
        {
            return zms.SYS_Setup_Progr_READ(user, g, idurzadzenia, NazwaZmiennej);
        }
    }
}

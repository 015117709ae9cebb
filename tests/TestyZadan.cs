/*
 * Tests the ws_ap, ws_sys and ws_wydawka web service methods against a shared test database. Most
 * tests seed rows with Wykonaj or Ustaw, call one service method with the shared User, G and
 * Urzadzenie values from Baza, then check the return string and read table state back through
 * Wartosc. xUnit runs tests in the "baza" collection one after another, not in parallel, so direct
 * table changes such as the rename in SerwisWymiany cannot collide with another test.
 * SerwisWymiany finds the exchange service name by forcing a logged failure and parsing the SQL
 * that was logged.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web.Services;
using Xunit;
using static cybevex.Testy.Baza;

namespace cybevex.Testy
{
    // One test for each job of shared/JOBS.md
    [Collection("baza")]
    public class TestyZadan
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own fresh service
        /// objects.
        /// </summary>
        readonly ws_ap ap = new ws_ap();
        readonly ws_sys sys = new ws_sys();

        [Fact]
        public void StanMagazynuGlownegoCentrali()
        {
            // Only the two ID_SKLEPU 0 rows should be summed: 2.5 + 4 = 6.5. The shop 1 row of 100
            // is left out, and the quantity comes back as a string.
            Wykonaj("insert into STANY_MAGAZYNOWE(PROD_ID,ID_SKLEPU,ID_GRPROD,MAGAZYN_ID,ILOSC_RAZEM) values(2,0,0,0,2.5),(2,0,0,0,4),(2,1,0,0,100)");
            Product stan = ap.A_StanMagazynuGlownegoCentrali(User, G, Urzadzenie, "Bulka", "+");
            Assert.Equal("6.5", stan.Quantity);
            Assert.Equal("+", stan.Sign);
        }

        [Fact]
        public void ObrazekProduktu()
        {
            string znacznik, nazwa;
            // The full image and the thumbnail are expected to return different byte arrays for
            // the same product. The marker out parameter echoes the marker that was passed in,
            // here "z2".
            Assert.Equal(new byte[] { 1, 2, 3 }, ap.A_Obrazek_Produkt(User, G, Urzadzenie, "Chleb", "z1", out znacznik, out nazwa));
            Assert.Equal("Chleb", nazwa);
            Assert.Equal(new byte[] { 9, 8, 7, 6 }, ap.A_Obrazek_Produkt_Miniatura(User, G, Urzadzenie, "Chleb", "z2", out znacznik, out nazwa));
            Assert.Equal("z2", znacznik);
            // For Bulka the expected name is "Brak" instead of the product name.
            ap.A_Obrazek_Produkt(User, G, Urzadzenie, "Bulka", "z3", out znacznik, out nazwa);
            Assert.Equal("Brak", nazwa);
        }

        [Fact]
        public void SMSOdKierowcyDoKontrahenta()
        {
            Assert.Equal("Wyslano", ap.A_SMSToServerPOCKET(User, G, Urzadzenie, "K1", "Sklep Ala", "Jutro o 8"));
            // The count check pins every field of the stored row: route 9, contractor 5, sender,
            // recipient and text. DATA must not be empty.
            Assert.Equal("1", Wartosc("select count(*) as w from KONTRAHENCI_SPRAWY where ID_TRASY=9 and ODKOGO='K1' and DOKOGO='Sklep Ala' and OPIS='Jutro o 8' and KONH_ID=5 and DATA<>''"));
        }

        [Fact]
        public void NieprzeczytaneKierowcy()
        {
            Wykonaj("insert into KONTRAHENCI_SPRAWY(DOKOGO,OPIS,DATA) values('K4','Jedz','d1'),('K4','Wracaj','d2'),('K5','Inny','d3')");
            string litery;
            // Only K4's rows come back, newest first, as DATA followed by OPIS. litery lists each
            // entry's length: "d2Wracaj" is 8 characters and "d1Jedz" is 6.
            Assert.Equal("d2Wracajd1Jedz", ap.A_SMSToDriverPOCKET(User, G, Urzadzenie, "K4", out litery));
            Assert.Equal("8;6;", litery);
            // A second call returns empty, so the first call has marked the messages as read.
            Assert.Equal("", ap.A_SMSToDriverPOCKET(User, G, Urzadzenie, "K4", out litery));
        }

        [Fact]
        public void NieprzeczytaneKontrahenta()
        {
            Wykonaj("insert into KONTRAHENCI_SPRAWY(KONH_ID,DOKOGO,OPIS,DATA) values(6,'biuro','Brak','d1'),(6,'K2','Jest','d2'),(6,'Hurtownia Ola','Do niej','d3')");
            string litery;
            // The row addressed to the customer itself is left out. Each entry is DATA+OPIS, then
            // the six-character separator, then DOKOGO. "d2Jest" (6) + 6 + "K2" (2) gives 14, and
            // "d1Brak" (6) + 6 + "biuro" (5) gives 17.
            Assert.Equal(@"d2Jest///\\\K2d1Brak///\\\biuro", ap.A_SMSToCustomerPOCKET(User, G, Urzadzenie, "Hurtownia Ola", out litery));
            Assert.Equal("14;17;", litery);
            Assert.Equal("", ap.A_SMSToCustomerPOCKET(User, G, Urzadzenie, "Hurtownia Ola", out litery));
        }

        [Fact]
        public void NoweDaneKierowcy()
        {
            // The disposable export folder is tied to the customer. The file added inside it is
            // expected to put "Kontrahent" in the list of new-data sources.
            using (var eksport = new FolderEksportu("Sklep Ela"))
            {
                Wykonaj("insert into KONTRAHENCI_SPRAWY(KONH_ID,DOKOGO,OPIS,DATA) values(7,'biuro','Do biura','d1'),(7,'Sklep Ela','Do sklepu','d2')");
                eksport.DodajPlik();
                Assert.Equal("SMSToCustomerPOCKET,SMSToDriverPOCKET,Kontrahent", ap.AP_NoweDanePOCKET(User, G, Urzadzenie, "z", "Sklep Ela"));
            }
        }

        [Fact]
        public void PozycjaKierowcy()
        {
            Assert.Equal("Wyslano", ap.A_Monitorowanie_trasy_Pocket(User, G, Urzadzenie, "52.1,21.0", "K2"));
            Assert.Equal("Wyslano", ap.A_Monitorowanie_trasy_Pocket(User, G, Urzadzenie, "52.2,21.1", "K2"));
            // Two reports leave one row for route 8 holding the later position, so the current
            // position is overwritten rather than appended.
            Assert.Equal("1;52.2,21.1", Wartosc("select count(*) || ';' || max(pozycja) as w from kierowca_pozycja_aktualna where id_trasy=8"));
        }

        [Fact]
        public void PlikDoKolejki()
        {
            Assert.Equal("wykonano:a.txt", ap.DB_UploadFile_kolejka(User, G, Urzadzenie, "treść pliku", "IN", "a.txt", "Jan Nowak"));
            // The queued row should record service "pos_in", the folder, the content and the
            // creator, joined here for a single comparison.
            Assert.Equal("pos_in;IN;treść pliku;Jan Nowak", Wartosc("select Serwis || ';' || NazwaKatalogu || ';' || ZawartoscPlik || ';' || Utworzył as w from Wymiana_Kolejka where NazwaPliku='a.txt'"));
        }

        [Fact]
        public void KatalogiWymiany()
        {
            // DB_Upload needs the exchange service name, which SerwisWymiany reads from the error
            // log.
            string serwis = SerwisWymiany(ap);
            Assert.Equal("wykonano:a.txt", ap.DB_UploadFile(User, G, Urzadzenie, serwis, "treść a", "katalog", "a.txt", "x"));
            Assert.Equal("wykonano:b.txt", ap.DB_UploadFile(User, G, Urzadzenie, serwis, "treść b", "katalog", "b.txt", "x"));
            // Files are listed with "|" separators, in upload order in this case.
            Assert.Equal("a.txt|b.txt", ap.DB_ListaPlikow(User, G, Urzadzenie, "katalog"));
            Assert.Equal("treść b", ap.DB_Download(User, G, Urzadzenie, "katalog", "b.txt"));
            Assert.Equal("wykonano", ap.DB_DelFile(User, G, Urzadzenie, "katalog", "b.txt"));
            Assert.Equal("a.txt", ap.DB_ListaPlikow(User, G, Urzadzenie, "katalog"));
        }

        [Fact]
        public void DaneUrzadzenia()
        {
            // Reflection checks that PobierzDoUrzadzenia carries [WebMethod], so it is exposed by
            // the service and not only callable from C#.
            Assert.NotNull(typeof(ws_ap).GetMethod("PobierzDoUrzadzenia").GetCustomAttribute<WebMethodAttribute>());
            Assert.Equal("Wyslano", ap.WyslijDoSerwera(User, G, Urzadzenie, "L10", "n1", "v1", "dane 1", "sk_dane_do_serwera"));
            Assert.Equal("Wyslano", ap.WyslijDoSerwera(User, G, Urzadzenie, "L10", "n2", "v2", "dane 2", "sk_dane_do_serwera"));
            string countt = Wartosc("select max(countt) as w from sk_dane_do_serwera where licencja='L10'");
            // The newest row is returned as name, version, data and countt, joined by the
            // "!nmjk$12*" separator. countt is the key that confirmation needs.
            Assert.Equal("n2!nmjk$12*v2!nmjk$12*dane 2!nmjk$12*" + countt, ap.PobierzDoUrzadzenia(User, G, Urzadzenie, "L10", "sk_dane_do_serwera"));
            // Confirming with that countt moves the row to the _archiwum table, so the archive
            // holds only n2 and the next fetch returns n1.
            Assert.Equal("ok", ap.PobierzDoUrzadzenia_potw(User, G, Urzadzenie, "L10", "sk_dane_do_serwera", countt));
            Assert.Equal("n2", Wartosc("select group_concat(nazwa) as w from sk_dane_do_serwera_archiwum where licencja='L10'"));
            Assert.StartsWith("n1!", ap.PobierzDoUrzadzenia(User, G, Urzadzenie, "L10", "sk_dane_do_serwera"));
            // A second table pair with the same layout shows the methods take their table name as
            // a parameter. identity(1,1) makes the first row's countt 1, the value confirmed
            // below.
            Wykonaj("create table dla_urzadzen (countt int identity(1,1) primary key, licencja nvarchar(50), nazwa nvarchar(100), wersja nvarchar(50), dane nvarchar(max))");
            Wykonaj("create table dla_urzadzen_archiwum (countt int identity(1,1) primary key, licencja nvarchar(50), nazwa nvarchar(100), wersja nvarchar(50), dane nvarchar(max))");
            Assert.Equal("Wyslano", ap.WyslijDoSerwera(User, G, Urzadzenie, "L10", "n3", "v3", "dane 3", "dla_urzadzen"));
            Assert.Equal("ok", ap.PobierzDoUrzadzenia_potw(User, G, Urzadzenie, "L10", "dla_urzadzen", "1"));
            // After that single row is confirmed, the archive holds n3 and the now-empty table
            // fetch returns "!pusta!".
            Assert.Equal("n3;!pusta!", Wartosc("select group_concat(nazwa) as w from dla_urzadzen_archiwum") + ";" + ap.PobierzDoUrzadzenia(User, G, Urzadzenie, "L10", "dla_urzadzen"));
        }

        [Fact]
        public void DaneProgramu()
        {
            // Each key is stored as a "progr" setting with id 0 and read back through the matching
            // method, so one loop covers all five.
            var fakty = new Dictionary<string, Func<string, string, string, string>> { { "Wersja", sys.SYS_Wersja }, { "WersjaData", sys.SYS_WersjaDta },
                { "NumerWersji", sys.SYS_NumerWersji }, { "MiesiacProgramu", sys.SYS_MiesiacProgramu }, { "NIP", sys.SYS_NIP } };
            foreach (var fakt in fakty)
            {
                Ustaw("progr", 0, fakt.Key, fakt.Key + ": 3.2");
                Assert.Equal(fakt.Key + ": 3.2", fakt.Value(User, G, Urzadzenie));
            }
            Assert.Equal("testy", sys.SYS_BAZA(User, G, Urzadzenie));
        }

        [Fact]
        public void UprawnieniaUzytkownika()
        {
            // These methods take literal "ewa", "tok2", "d2" instead of the shared User, G and
            // Urzadzenie. The expected answer comes from the fixture's data.
            Assert.Equal("kierowca", sys.SYS_Uprawnien("ewa", "tok2", "d2"));
        }

        [Fact]
        public void RodzajUrzadzenia()
        {
            Assert.Equal("telefon", sys.SYS_rodzaj_z_ID_urzadzenia("ewa", "tok2", "d2"));
        }

        [Fact]
        public void Stanowisko()
        {
            Wykonaj("insert into Stanowiska values(3,'KOMP1','jkowalski'),(4,'KOMP1','anowak')");
            // Both rows share the computer KOMP1, so returning 4 shows that the user is matched
            // too.
            Assert.Equal("4", sys.SYS_Stanowisko(User, G, Urzadzenie, "KOMP1", "anowak"));
        }

        [Fact]
        public void UstawieniaProgramu()
        {
            Ustaw("progr", 0, "Druk", "A4");
            Assert.Equal("A4", sys.SYS_Setup_Progr_READ(User, G, Urzadzenie, "Druk"));
            // An unsaved variable reads as an empty string, not an error.
            Assert.Equal("", sys.SYS_Setup_zm_Progr_READ(User, G, Urzadzenie, "Licznik"));
            Assert.Equal("wykonano", sys.SYS_Setup_zm_Progr_SAVE(User, G, Urzadzenie, "Licznik", "5"));
            Assert.Equal("wykonano", sys.SYS_Setup_zm_Progr_SAVE(User, G, Urzadzenie, "Licznik", "6"));
            // A second save overwrites the first, so the read returns 6.
            Assert.Equal("6", sys.SYS_Setup_zm_Progr_READ(User, G, Urzadzenie, "Licznik"));
        }

        [Fact]
        public void UstawieniaUzytkownika()
        {
            Ustaw("uzytk", 7, "Kolor", "zielony");
            Ustaw("uzytk", 8, "Kolor", "czerwony");
            // The plain read is expected to return user 7's value. READ_BN with "ewa" and READ_ID
            // with 8 both return user 8's value.
            Assert.Equal("zielony", sys.SYS_Setup_uzytkownia_READ(User, G, Urzadzenie, "Kolor"));
            Assert.Equal("czerwony", sys.SYS_Setup_uzytkownia_READ_BN("ewa", "tok2", "d2", "Kolor"));
            Assert.Equal("czerwony", sys.SYS_Setup_uzytkownia_READ_ID(User, G, Urzadzenie, 8, "Kolor"));
            Assert.Equal("wykonano", sys.SYS_Setup_zm_uzytownika_SAVE(User, G, Urzadzenie, 8, "Ostatni", "x1"));
            Assert.Equal("x1", sys.SYS_Setup_zm_uzytkownia_READ(User, G, Urzadzenie, 8, "Ostatni"));
            // A value saved for user 8 is not visible to user 7.
            Assert.Equal("", sys.SYS_Setup_zm_uzytkownia_READ(User, G, Urzadzenie, 7, "Ostatni"));
        }

        [Fact]
        public void UstawieniaStanowiska()
        {
            Ustaw("stan", 3, "Drukarka", "HP");
            Assert.Equal("HP", sys.SYS_Setup_stanowisko_READ(User, G, Urzadzenie, 3, "Drukarka"));
            Assert.Equal("wykonano", sys.SYS_Setup_zm_stanowisko_SAVE(User, G, Urzadzenie, 3, "Kasa", "K2"));
            Assert.Equal("K2", sys.SYS_Setup_zm_stanowisko_READ(User, G, Urzadzenie, 3, "Kasa"));
        }

        [Fact]
        public void ProduktyDlaKierowcy()
        {
            // Products are separated by "|" and fields within a product by ";". Ciasto is expected
            // with 0 in its third field.
            Assert.Equal("Chl;10;5;Chleb|Bul;5;5;Bulka|Cia;6;0;Ciasto", new ws_wydawka().Wypisz_Produkty_dla_kier(User, G, Urzadzenie, "", "", "zamówione", "2026-12-14", ""));
        }

        // The exchange folders' service name, read from the SQL that the log holds when the table is missing
        internal static string SerwisWymiany(ws_ap ap)
        {
            // Renaming the table makes DB_ListaPlikow fail, which writes its SQL, including the
            // Serwis value, to Log_WS.
            Wykonaj("alter table Wymiana_Katalogi rename to Wymiana_Katalogi_x");
            try
            {
                Assert.Equal("błąd", ap.DB_ListaPlikow(User, G, Urzadzenie, "?"));
            }
            finally
            {
                // Restoring in finally puts the table back even if the assertion throws, so later
                // tests still find Wymiana_Katalogi.
                Wykonaj("alter table Wymiana_Katalogi_x rename to Wymiana_Katalogi");
            }
            // The newest error entry is searched for Serwis='...'. If there is no match,
            // Groups[1].Value is an empty string.
            return Regex.Match(Wartosc("select tresc as w from Log_WS where blad=1 order by countt desc limit 1"), "Serwis='([^']*)'").Groups[1].Value;
        }
    }
}

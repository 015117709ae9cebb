/*
 * Tests the token rules, the error and empty markers, quoting of values and the driver product
 * list under various settings, all in the "baza" collection and so on its seeded rows. The
 * settings theory writes its rows into Ustawienia and removes them in a finally block, so other
 * tests see the seeded state. FolderEksportu makes the export folder that AP_NoweDanePOCKET reads.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;
using static cybevex.Testy.Baza;

namespace cybevex.Testy
{
    // The rules and error paths that the jobs rest on
    [Collection("baza")]
    public class TestyRegul
    {
        readonly ws_ap ap = new ws_ap();

        [Fact]
        public void ZlyTokenDajeBlad()
        {
            string litery;
            Assert.Equal("Błąd", ap.A_SMSToDriverPOCKET(User, "zly", Urzadzenie, "K1", out litery));
            // Right token, but device d2 belongs to ewa with tok2, so the triple matches no
            // Urzadzenia row.
            Assert.Equal("Błąd", ap.A_StanMagazynuGlownegoCentrali(User, G, "d2", "Chleb", "+").Quantity);
            Assert.Equal("Błąd", new ws_sys().SYS_Setup_zm_Progr_SAVE("ewa", G, "d2", "Licznik", "1"));
            Assert.Equal("Błąd", new ws_wydawka().Wypisz_Produkty_dla_kier(User, "zly", Urzadzenie, "", "", "zamówione", "2026-12-14", ""));
            // Exactly one refusal row is expected, which holds because the database is rebuilt
            // each run and the other calls of this method use a matching token.
            Assert.Equal("1", Wartosc("select count(*) as w from Log_WS where blad=1 and modul='wydawka' and tresc like 'Odmowa:Wypisz_Produkty_dla_kier%'"));
        }

        [Fact]
        public void PustaIBladOdczytu()
        {
            Assert.Equal("!pusta!", ap.PobierzDoUrzadzenia(User, G, Urzadzenie, "L-brak", "sk_dane_do_serwera"));
            // A missing table makes the query throw, so the answer is "błąd" and the database's
            // message is logged.
            Assert.Equal("błąd", ap.PobierzDoUrzadzenia(User, G, Urzadzenie, "L-brak", "brak_tabeli"));
            Assert.Contains("no such table: brak_tabeli", Wartosc("select tresc as w from Log_WS where blad=1 and modul='ap' order by countt desc limit 1"));
            Assert.Equal("!pusta!", ap.DB_DelFile(User, G, Urzadzenie, "R", "brak.txt"));
        }

        [Fact]
        public void ApostrofWracaBezZmian()
        {
            string serwis = TestyZadan.SerwisWymiany(ap);
            // Apostrophes, a semicolon and a comment marker in the values pass through unchanged,
            // and the file name keeps its apostrophe in the answer.
            Assert.Equal("wykonano:d'Artagnan.txt", ap.DB_UploadFile(User, G, Urzadzenie, serwis, "'; drop table Produkty; --", "R'A", "d'Artagnan.txt", "x"));
            Assert.Equal("'; drop table Produkty; --", ap.DB_Download(User, G, Urzadzenie, "R'A", "d'Artagnan.txt"));
        }

        [Fact]
        public void NoweDaneGdyNicNieCzeka()
        {
            Assert.Equal("brak,brak,brak", ap.AP_NoweDanePOCKET(User, G, Urzadzenie, "z", "K9"));
        }

        // Modes and narrowings; settings "rodzaj:nazwa=wartosc;...", user settings of ewa (8)
        [Theory]
        [InlineData("niewydane", "", "", "", "", "Chl;10;5;Chleb|Cia;6;0;Ciasto")]
        [InlineData("inny", "", "", "", "", "Chl;10;5;Chleb|Bul;5;5;Bulka|Cia;6;0;Ciasto|Tor;0;0;Tort")]
        [InlineData("zamówione", "1", "K2", "", "", "Cia;6;0;Ciasto")]
        [InlineData("zamówione", "", "", "Hurt", "", "Cia;6;0;Ciasto")]
        [InlineData("zamówione", "", "", "", "uzytk:SYS_GrupaAso_s_waga=CUKIER", "Cia;6;0;Ciasto")]
        [InlineData("zamówione", "", "", "", "uzytk:SYS_GrupaAso_s_waga='CUKIER','NABIAL'", "Cia;6;0;Ciasto")]
        [InlineData("zamówione", "", "", "", "uzytk:SYS_GrupaProd_s_waga=PIE", "Chl;10;5;Chleb")]
        [InlineData("zamówione", "", "", "", "uzytk:SYS_RodzajAso_s_waga=T", "Mas;7;0;Maslo")]
        [InlineData("zamówione", "", "", "", "progr:pma176=Cukiernia", "Bul;5;5;Bulka|Cia;6;0;Ciasto")]
        [InlineData("zamówione", "", "", "", "progr:pma176=Cukiernia;progr:pma177=1;uzytk:SYS_RodzajAso_s_waga='P','T'", "Bul;5;5;Bulka|Mas;7;0;Maslo|Cia;6;0;Ciasto")]
        [InlineData("zamówione", "", "", "", "progr:Pokażopcjęaktywnywydawkiandroidprzyasortymencie=1", "Chl;10;5;Chleb")]
        public void ProduktyDlaKierowcyWTrybachIFiltrach(string tryb, string kurs, string kierowca, string grupaKon, string ustawienia, string oczekiwane)
        {
            // Each "rodzaj:nazwa=wartosc" splits on ':' and '=' into three parts:
            // "uzytk:SYS_GrupaAso_s_waga='CUKIER','NABIAL'" gives uzytk, SYS_GrupaAso_s_waga and
            // 'CUKIER','NABIAL'.
            var lista = ustawienia.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(u => u.Split(':', '=')).ToList();
            try
            {
                foreach (string[] u in lista)
                {
                    // User settings belong to ewa, whose Uzytkownicy id is 8; every other kind has
                    // owner 0.
                    Ustaw(u[0], u[0] == "uzytk" ? 8 : 0, u[1], u[2]);
                }
                Assert.Equal(oczekiwane, new ws_wydawka().Wypisz_Produkty_dla_kier("ewa", "tok2", "d2", kurs, kierowca, tryb, "2026-12-14", grupaKon));
            }
            finally
            {
                foreach (string[] u in lista)
                {
                    // A null value only deletes, restoring the seeded state even when the
                    // assertion failed.
                    Ustaw(u[0], u[0] == "uzytk" ? 8 : 0, u[1], null);
                }
            }
        }
    }

    // The export folder that AP_NoweDanePOCKET reads, named by the string constant of that method which ends in \EXP; removed at the end
    public sealed class FolderEksportu : IDisposable
    {
        readonly string sciezka;

        public FolderEksportu(string kierowca)
        {
            MethodInfo metoda = typeof(ws_ap).GetMethod("AP_NoweDanePOCKET");
            byte[] il = metoda.GetMethodBody().GetILAsByteArray();
            // Scans the method's IL bytes for positions whose byte and the byte four places later
            // have the two given values, reads the int starting one byte after as a token,
            // resolves it with Module.ResolveString and keeps the first string ending in \EXP;
            // First throws when none matches, failing the constructor.
            string wzor = Enumerable.Range(0, il.Length - 4).Where(i => il[i] == 0x72 && il[i + 4] == 0x70)
                .Select(i => metoda.Module.ResolveString(BitConverter.ToInt32(il, i + 1))).First(t => t.EndsWith(@"\EXP"));
            sciezka = string.Format(wzor, kierowca);
            Directory.CreateDirectory(sciezka);
        }

        public void DodajPlik()
        {
            File.WriteAllText(Path.Combine(sciezka, "kontrahent.txt"), "");
        }

        public void Dispose()
        {
            // Removes the folder with its contents, including the file from DodajPlik.
            Directory.Delete(sciezka, true);
        }
    }
}

/*
 * Sets up shared test data: BazaKolekcja makes one Baza the fixture of the "baza" collection, so
 * its constructor runs once before that collection's tests. The constructor removes the previous
 * database file and inserts fixed rows through Polaczenie_Baza, and the static helpers run further
 * SQL with the fixed user, token and device. Parallel test runs are off for the whole assembly, so
 * tests never use the shared file at the same time.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace cybevex.Testy
{
    [CollectionDefinition("baza")]
    public class BazaKolekcja : ICollectionFixture<Baza> { }

    // A fresh stand-in database for each run, with the rows that the jobs only read
    public class Baza
    {
        public const string User = "jan", G = "tok1", Urzadzenie = "d1";

        public Baza()
        {
            // File.Delete does nothing when the file is absent, so a first run needs no file.
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "testy.sqlite"));
            Wykonaj(@"insert into Urzadzenia values('d1','jan','tok1','skaner'),('d2','ewa','tok2','telefon');
                insert into Uzytkownicy values(7,'jan','admin'),(8,'ewa','kierowca');
                insert into Produkty values(1,'Chleb','Chl',10,'PIECZ',3,'P',1,1),(2,'Bulka','Bul',20,'PIECZ',4,'P',1,1),(3,'Maslo','Mas',30,'NABIAL',3,'T',1,1),
                    (4,'Ciasto','Cia',40,'CUKIER',4,'P',1,1),(5,'Tort','Tor',50,'CUKIER',4,'P',1,1),(6,'Stary','Sta',60,'CUKIER',4,'P',1,0);
                insert into S_Grupy_Produkcyjne values(3,'Piekarnia','PIE'),(4,'Cukiernia','CUK');
                insert into S_Grupy_Kontrahentow values(1,'Sklepy'),(2,'Hurt');
                insert into KONTRAHENCI values(5,'Sklep Ala',1),(6,'Hurtownia Ola',2),(7,'Sklep Ela',1);
                insert into S_TRASYZAM values(9,'K1',2),(8,'K2',3);
                insert into dok_zam values(1,'2026-12-14',5),(2,'2026-12-14',6),(3,'2026-12-13',5);
                insert into dok_zam_kierowcy(zam_id,kier_id,kier_id1) values(1,2,2),(2,3,3);
                insert into dok_zam_zawart(zam_id,prod_id,ilosc,ilosc1) values(1,1,10,4),(1,2,5,0),(1,3,7,0),(2,4,6,6),(3,1,100,100);
                insert into dok_dd values(1,'2026-12-14','',2,5);
                insert into dok_dd_zawart(ddout_id,prod_id,ilosc) values(1,1,3),(1,2,5);
                insert into dok_rw values(1,'2026-12-14','',2,5);
                insert into dok_rw_zawart(ddout_id,prod_id,ilosc) values(1,1,2);");
            // The two byte arrays go in as parameters @p0 and @p1 instead of being written into
            // the SQL.
            Wykonaj("insert into PRODUKTY_PARAMETRY values(1,@p0,@p1,1)", new byte[] { 1, 2, 3 }, new byte[] { 9, 8, 7, 6 });
        }

        static readonly Polaczenie_Baza pb = new Polaczenie_Baza("mainsub", "SQL_Authentication", "testy");

        public static void Wykonaj(string komenda, params object[] wartosci)
        {
            // Fails the calling test or the fixture on "błąd"; a statement that changed no row
            // still passes.
            Assert.Equal("wykonano", pb.WykonajIIN(User, G, Urzadzenie, komenda, wartosci));
        }

        // The column w of the first row
        public static string Wartosc(string komenda)
        {
            return pb.SQL_Select(User, G, Urzadzenie, komenda, new[] { "w" })[0];
        }

        public static void Ustaw(string rodzaj, int wlasciciel, string nazwa, string wartosc)
        {
            // Deleting first means repeated calls leave one row per key; a null wartosc only
            // deletes, which the tests use to restore the seeded state.
            Wykonaj("delete from Ustawienia where rodzaj=@p0 and wlasciciel=@p1 and nazwa=@p2", rodzaj, wlasciciel, nazwa);
            if (wartosc != null)
            {
                Wykonaj("insert into Ustawienia(rodzaj,wlasciciel,nazwa,wartosc) values(@p0,@p1,@p2,@p3)", rodzaj, wlasciciel, nazwa, wartosc);
            }
        }
    }
}

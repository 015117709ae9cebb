/*
 * Reads and writes rows of Ustawienia, plus lookups in Uzytkownicy, Urzadzenia, Stanowiska and
 * S_Grupy_Produkcyjne, for a caller given as user, token g and device id. Methods that check the
 * token go through Odczyt or Zapisz, which answer "Błąd" when IsTokenOkIU fails and otherwise run
 * the SQL; the _bezzm reads and SYS_GrProdID go straight to Wartosc with no check. Reads give the
 * first row's wartosc column, "" when no row matches and "błąd" when the query failed. Each
 * instance owns a Polaczenie_Baza that logs under module "sys".
 */
namespace cybevex
{
    // Settings (Ustawienia.rodzaj): "progr", "uzytk", "stan" and their variables "progr_zm", "uzytk_zm", "stan_zm";
    // wlasciciel is the user's id or the workstation's number, 0 for the program
    public class ws_sys_procs
    {
        Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "sys");
        /// <summary>
        /// Placeholders bind in the order rodzaj, wlasciciel, nazwa, which is how Ustawienie and
        /// SYS_Setup_Progr_READ_bezzm pass their values.
        /// </summary>
        const string OdczytUstawienia = "Select wartosc from Ustawienia where rodzaj=@p0 and wlasciciel=@p1 and nazwa=@p2";
        const string OdczytUstawieniaUzytkownika = "Select u.wartosc from Ustawienia as u inner join Uzytkownicy as k on k.id=u.wlasciciel where u.rodzaj='uzytk' and k.login=@p0 and u.nazwa=@p1";

        private string Wartosc(string user, string g, string idurzadzenia, string komenda, params object[] wartosci)
        {
            // Only the column named wartosc is read, so every query passed here must alias its
            // column to that name, as the Uzytkownicy, Urzadzenia, Stanowiska and group queries
            // do; only the first row counts.
            string wynik = pb1.SQL_Select(user, g, idurzadzenia, komenda, new[] { "wartosc" }, wartosci)[0];
            // The no-rows marker becomes "", while the failure marker "błąd" is passed on
            // unchanged.
            return wynik.Equals("!pusta!") ? "" : wynik;
        }

        private string Odczyt(string user, string g, string idurzadzenia, string komenda, params object[] wartosci)
        {
            if (!(pb1.IsTokenOkIU(user, g, idurzadzenia)))
            {
                // Capital "Błąd" marks a refused token, apart from the lowercase "błąd" of a
                // failed query; this path writes no refusal to the log.
                return "Błąd";
            }
            return Wartosc(user, g, idurzadzenia, komenda, wartosci);
        }

        private string Ustawienie(string user, string g, string idurzadzenia, string rodzaj, int wlasciciel, string NazwaZmiennej)
        {
            return Odczyt(user, g, idurzadzenia, OdczytUstawienia, rodzaj, wlasciciel, NazwaZmiennej);
        }

        private string Zapisz(string user, string g, string idurzadzenia, string rodzaj, int wlasciciel, string NazwaZmiennej, string Wartosc)
        {
            if (!(pb1.IsTokenOkIU(user, g, idurzadzenia)))
            {
                return "Błąd";
            }
            // The same array serves both statements: @p0 to @p2 pick the row and @p3 is the new
            // value.
            object[] wartosci = { rodzaj, wlasciciel, NazwaZmiennej, Wartosc };
            // Updates first and inserts only when no row changed, so saving an existing key
            // overwrites it; a failed update returns "błąd" with no insert.
            string wynik = pb1.WykonajDEL_pusta(user, g, idurzadzenia, "Update Ustawienia set wartosc=@p3 where rodzaj=@p0 and wlasciciel=@p1 and nazwa=@p2", wartosci);
            if (wynik.Equals("!pusta!"))
            {
                wynik = pb1.WykonajIIN(user, g, idurzadzenia, "Insert into Ustawienia(rodzaj,wlasciciel,nazwa,wartosc) values(@p0,@p1,@p2,@p3)", wartosci);
            }
            return wynik;
        }

        public string SYS_Wersja(string user, string g, string idurzadzenia)
        {
            return SYS_Setup_Progr_READ(user, g, idurzadzenia, "Wersja");
        }

        public string SYS_WersjaDta(string user, string g, string idurzadzenia)
        {
            return SYS_Setup_Progr_READ(user, g, idurzadzenia, "WersjaData");
        }

        public string SYS_NumerWersji(string user, string g, string idurzadzenia)
        {
            return SYS_Setup_Progr_READ(user, g, idurzadzenia, "NumerWersji");
        }

        public string SYS_MiesiacProgramu(string user, string g, string idurzadzenia)
        {
            return SYS_Setup_Progr_READ(user, g, idurzadzenia, "MiesiacProgramu");
        }

        public string SYS_NIP(string user, string g, string idurzadzenia)
        {
            return SYS_Setup_Progr_READ(user, g, idurzadzenia, "NIP");
        }

        public string SYS_BAZA(string user, string g, string idurzadzenia)
        {
            if (!(pb1.IsTokenOkIU(user, g, idurzadzenia)))
            {
                return "Błąd";
            }
            // Baza lets exceptions through, so a connection failure here throws rather than giving
            // "błąd".
            return pb1.Baza();
        }

        public string SYS_Uprawnien(string user, string g, string idurzadzenia)
        {
            return Odczyt(user, g, idurzadzenia, "Select uprawnienia as wartosc from Uzytkownicy where login=@p0", user);
        }

        public string SYS_rodzaj_z_ID_urzadzenia(string user, string g, string idurzadzenia)
        {
            return Odczyt(user, g, idurzadzenia, "Select rodzaj as wartosc from Urzadzenia where id_urzadzenia=@p0", idurzadzenia);
        }

        public string SYS_Stanowisko(string user, string g, string idurzadzenia, string KomputerName, string systemlogin)
        {
            return Odczyt(user, g, idurzadzenia, "Select numer as wartosc from Stanowiska where nazwa_komputera=@p0 and login_systemowy=@p1", KomputerName, systemlogin);
        }

        public string SYS_Setup_Progr_READ(string user, string g, string idurzadzenia, string NazwaZmiennej)
        {
            // Program settings always have owner 0.
            return Ustawienie(user, g, idurzadzenia, "progr", 0, NazwaZmiennej);
        }

        // The program setting without the token check, for callers that checked it already
        public string SYS_Setup_Progr_READ_bezzm(string user, string g, string idurzadzenia, string NazwaZmiennej)
        {
            return Wartosc(user, g, idurzadzenia, OdczytUstawienia, "progr", 0, NazwaZmiennej);
        }

        public string SYS_Setup_zm_Progr_READ(string user, string g, string idurzadzenia, string NazwaZmiennej)
        {
            return Ustawienie(user, g, idurzadzenia, "progr_zm", 0, NazwaZmiennej);
        }

        public string SYS_Setup_zm_Progr_SAVE(string user, string g, string idurzadzenia, string NazwaZmiennej, string Wartosc)
        {
            return Zapisz(user, g, idurzadzenia, "progr_zm", 0, NazwaZmiennej, Wartosc);
        }

        public string SYS_Setup_uzytkownia_READ_ID(string user, string g, string idurzadzenia, int lid, string NazwaZmiennej)
        {
            // Reads by the numeric user id lid, while SYS_Setup_uzytkownia_READ_BN reads the
            // calling user's row by login.
            return Ustawienie(user, g, idurzadzenia, "uzytk", lid, NazwaZmiennej);
        }

        public string SYS_Setup_uzytkownia_READ(string user, string g, string idurzadzenia, string NazwaZmiennej)
        {
            return SYS_Setup_uzytkownia_READ_BN(user, g, idurzadzenia, NazwaZmiennej);
        }

        public string SYS_Setup_uzytkownia_READ_BN(string user, string g, string idurzadzenia, string NazwaZmiennej)
        {
            return Odczyt(user, g, idurzadzenia, OdczytUstawieniaUzytkownika, user, NazwaZmiennej);
        }

        // The calling user's setting without the token check, for callers that checked it already
        public string SYS_Setup_uzytkownia_READ_bezzm(string user, string g, string idurzadzenia, string NazwaZmiennej)
        {
            return Wartosc(user, g, idurzadzenia, OdczytUstawieniaUzytkownika, user, NazwaZmiennej);
        }

        public string SYS_Setup_zm_uzytkownia_READ(string user, string g, string idurzadzenia, int lid, string NazwaZmiennej)
        {
            return Ustawienie(user, g, idurzadzenia, "uzytk_zm", lid, NazwaZmiennej);
        }

        public string SYS_Setup_zm_uzytownika_SAVE(string user, string g, string idurzadzenia, int lid, string NazwaZmiennej, string Wartosc)
        {
            return Zapisz(user, g, idurzadzenia, "uzytk_zm", lid, NazwaZmiennej, Wartosc);
        }

        public string SYS_Setup_stanowisko_READ(string user, string g, string idurzadzenia, int stanowisko, string NazwaZmiennej)
        {
            return Ustawienie(user, g, idurzadzenia, "stan", stanowisko, NazwaZmiennej);
        }

        public string SYS_Setup_zm_stanowisko_READ(string user, string g, string idurzadzenia, int stanowisko, string NazwaZmiennej)
        {
            return Ustawienie(user, g, idurzadzenia, "stan_zm", stanowisko, NazwaZmiennej);
        }

        public string SYS_Setup_zm_stanowisko_SAVE(string user, string g, string idurzadzenia, int stanowisko, string NazwaZmiennej, string Wartosc)
        {
            return Zapisz(user, g, idurzadzenia, "stan_zm", stanowisko, NazwaZmiennej, Wartosc);
        }

        // The id of the production group of that name; "" when there is none
        public string SYS_GrProdID(string user, string g, string idurzadzenia, string NazwaGrupy)
        {
            // No token check here, as in the _bezzm reads; a failed query gives "błąd".
            return Wartosc(user, g, idurzadzenia, "Select id_grprod as wartosc from S_Grupy_Produkcyjne where Grupa_Prod=@p0", NazwaGrupy);
        }
    }
}

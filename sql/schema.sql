-- The tables and columns that the SQL in src/ names, for SQL Server.
-- dok_zam_zawart.ilosc<kurs>, dok_zam_kierowcy.kier_id<kurs> and the dok_*.zmiany_nr hold a driver's runs of a day: none, 1 and 2.

create table Produkty (PROD_ID int primary key, PROD_NAZWA_ID nvarchar(100), prod_naz_skrot nvarchar(50), prod_numer_id int, grupa6 nvarchar(50), id_grprod int, rodzaj nvarchar(1), prod_on bit, act_sale bit);
create table PRODUKTY_PARAMETRY (PROD_ID int primary key, IMGD varbinary(max), IMGM varbinary(max), act_Ewydawka bit);
create table STANY_MAGAZYNOWE (countt int identity(1,1) primary key, PROD_ID int, ID_SKLEPU int, ID_GRPROD int, MAGAZYN_ID int, ILOSC_RAZEM decimal(19,3));
create table S_Grupy_Produkcyjne (id_grprod int primary key, Grupa_Prod nvarchar(50), Grupa_w_Zam nvarchar(50));
create table S_Grupy_Kontrahentow (id_GrKonh int primary key, Grupa_Konh nvarchar(50));
create table KONTRAHENCI (KONH_ID int primary key, KONH_NAZWA nvarchar(100), id_gr_konh int);
create table S_TRASYZAM (ID_TRASY int primary key, NAZWA_TRASY nvarchar(50), ID_KierTr int);
create table KONTRAHENCI_SPRAWY (countt int identity(1,1) primary key, ID_TRASY int, KONH_ID int, ODKOGO nvarchar(100), DOKOGO nvarchar(100), OPIS nvarchar(max), DATA datetime, data_odczytu datetime);
create table kierowca_pozycja_aktualna (countt int identity(1,1) primary key, id_trasy int, pozycja nvarchar(100), data datetime);
create table Wymiana_Kolejka (countt int identity(1,1) primary key, Serwis nvarchar(50), NazwaKatalogu nvarchar(255), NazwaPliku nvarchar(255), ZawartoscPlik nvarchar(max), Utworzył nvarchar(50));
create table Wymiana_Katalogi (countt int identity(1,1) primary key, Serwis nvarchar(50), NazwaKatalogu nvarchar(255), NazwaPliku nvarchar(255), ZawartoscPlik nvarchar(max), Utworzył nvarchar(50));
create table sk_dane_do_serwera (countt int identity(1,1) primary key, licencja nvarchar(50), nazwa nvarchar(100), wersja nvarchar(50), dane nvarchar(max));
create table sk_dane_do_serwera_archiwum (countt int identity(1,1) primary key, licencja nvarchar(50), nazwa nvarchar(100), wersja nvarchar(50), dane nvarchar(max));

create table dok_zam (zam_id int primary key, data date, konh_id int);
create table dok_zam_zawart (countt int identity(1,1) primary key, zam_id int, prod_id int, ilosc decimal(19,3), ilosc1 decimal(19,3), ilosc2 decimal(19,3));
create table dok_zam_kierowcy (zam_id int primary key, kier_id int, kier_id1 int, kier_id2 int);
create table dok_dd (ddout_id int primary key, ddout_data_wyst date, zmiany_nr nvarchar(10), id_trasy int, konh_id int);
create table dok_dd_zawart (countt int identity(1,1) primary key, ddout_id int, prod_id int, ilosc decimal(19,3));
create table dok_rw (ddout_id int primary key, ddout_data_wyst date, zmiany_nr nvarchar(10), id_trasy int, konh_id int);
create table dok_rw_zawart (countt int identity(1,1) primary key, ddout_id int, prod_id int, ilosc decimal(19,3));
create table dok_dar (ddout_id int primary key, ddout_data_wyst date, zmiany_nr nvarchar(10), id_trasy int, konh_id int);
create table dok_dar_zawart (countt int identity(1,1) primary key, ddout_id int, prod_id int, ilosc decimal(19,3));
create table dok_fwe (ddout_id int primary key, ddout_data_wyst date, zmiany_nr nvarchar(10), id_trasy int, konh_id int);
create table dok_fwe_zawart (countt int identity(1,1) primary key, ddout_id int, prod_id int, ilosc decimal(19,3));
create table dok_par (ddout_id int primary key, ddout_data_wyst date, zmiany_nr nvarchar(10), id_trasy int, konh_id int);
create table dok_par_zawart (countt int identity(1,1) primary key, ddout_id int, prod_id int, ilosc decimal(19,3));

-- Users, devices and their tokens, workstations, settings and the log
create table Uzytkownicy (id int primary key, login nvarchar(50), uprawnienia nvarchar(max));
create table Urzadzenia (id_urzadzenia nvarchar(50) primary key, login nvarchar(50), token nvarchar(100), rodzaj nvarchar(50));
create table Stanowiska (numer int primary key, nazwa_komputera nvarchar(100), login_systemowy nvarchar(100));
-- rodzaj: progr, uzytk, stan (settings), progr_zm, uzytk_zm, stan_zm (variables); wlasciciel: the user's id or the workstation's number, 0 for the program
create table Ustawienia (countt int identity(1,1) primary key, rodzaj nvarchar(10), wlasciciel int, nazwa nvarchar(100), wartosc nvarchar(max));
create table Log_WS (countt int identity(1,1) primary key, data datetime, login nvarchar(50), id_urzadzenia nvarchar(50), modul nvarchar(20), blad bit, tresc nvarchar(max));

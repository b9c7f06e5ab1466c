-- Schema of the calsavia database (T-SQL, SQL Server). Every table and column that the web services read or write.
-- Document tables share one layout: dok_dd (issue), dok_rw (issue to own shop, contractors of card KS), dok_dar,
-- dok_fwe, dok_par, dok_fak, DOK_MW (moves to a route), dok_inw (inventory), dok_zwr (returns); each with {table}_zawart lines.

CREATE TABLE Setup_Progr (
    klucz nvarchar(100) NOT NULL PRIMARY KEY,
    wartosc nvarchar(max) NULL
)
GO
CREATE TABLE SYS_Loginy (
    login_id int IDENTITY(1,1) PRIMARY KEY,
    login nvarchar(50) NOT NULL,
    haslo nvarchar(100) NOT NULL DEFAULT '',
    ActEWydawka int NOT NULL DEFAULT 0,
    stanowisko nvarchar(50) NOT NULL DEFAULT '',
    Lokalizacja nvarchar(50) NOT NULL DEFAULT '',
    aktywny int NOT NULL DEFAULT 1
)
GO
CREATE TABLE SYS_Sesje (
    id int IDENTITY(1,1) PRIMARY KEY,
    login nvarchar(50) NOT NULL,
    token nvarchar(200) NOT NULL,
    stanowisko nvarchar(50) NULL,
    aplikacja nvarchar(50) NOT NULL,
    aktywna int NOT NULL DEFAULT 1,
    data_start datetime NULL,
    data_koniec datetime NULL
)
GO
CREATE TABLE s_wagi (
    IDwagi int NOT NULL PRIMARY KEY,
    Rodzaj nvarchar(50) NOT NULL DEFAULT '',
    Grupaaso nvarchar(200) NOT NULL DEFAULT '',
    RodzajAso nvarchar(200) NOT NULL DEFAULT '',
    GrupaProd nvarchar(200) NOT NULL DEFAULT ''
)
GO
CREATE TABLE S_Grupy_Produkcyjne (
    id_grprod int IDENTITY(1,1) PRIMARY KEY,
    Grupa_w_Zam nvarchar(50) NOT NULL DEFAULT ''
)
GO
CREATE TABLE s_magazyny (
    mag_id int IDENTITY(1,1) PRIMARY KEY,
    nazwa nvarchar(50) NOT NULL
)
GO
CREATE TABLE S_trasyzam (
    ID_KierTr int NOT NULL PRIMARY KEY,
    NAZWA_TRASY nvarchar(100) NOT NULL,
    active int NOT NULL DEFAULT -1
)
GO
CREATE TABLE Kontrahenci (
    konh_id int IDENTITY(1,1) PRIMARY KEY,
    konh_naz_skrot nvarchar(100) NOT NULL DEFAULT '',
    konh_kod nvarchar(50) NOT NULL DEFAULT '',
    konh_numer int NOT NULL DEFAULT 0,
    konh_activ int NOT NULL DEFAULT 1,
    kartotekakh nvarchar(20) NOT NULL DEFAULT ''
)
GO
CREATE TABLE Produkty (
    prod_id int IDENTITY(1,1) PRIMARY KEY,
    prod_naz_skrot nvarchar(100) NOT NULL DEFAULT '',
    prod_nazwa_id nvarchar(200) NOT NULL DEFAULT '',
    prod_numer_id int NOT NULL DEFAULT 0,
    prod_kod_ean nvarchar(50) NOT NULL DEFAULT '',
    prod_on int NOT NULL DEFAULT 1,
    act_sale int NOT NULL DEFAULT 1,
    rodzaj nvarchar(10) NOT NULL DEFAULT 'P',
    grupa6 nvarchar(50) NOT NULL DEFAULT '',
    id_grprod int NOT NULL DEFAULT 0,
    wielkosc_opak decimal(18,3) NOT NULL DEFAULT 0
)
GO
CREATE TABLE Produkty_parametry (
    prod_id int NOT NULL PRIMARY KEY,
    act_Ewydawka int NOT NULL DEFAULT 0
)
GO
CREATE TABLE Produkty_parametry2 (
    prod_id int NOT NULL,
    id_parametru int NOT NULL,
    wartoscl decimal(18,6) NOT NULL DEFAULT 0
)
GO
CREATE TABLE dok_zam (
    zam_id int IDENTITY(1,1) PRIMARY KEY,
    konh_id int NOT NULL,
    data datetime NOT NULL,
    id_grprod int NOT NULL DEFAULT 0,
    tryb int NOT NULL DEFAULT 1
)
GO
CREATE TABLE dok_zam_zawart (
    countt int IDENTITY(1,1) PRIMARY KEY,
    zam_id int NOT NULL,
    id_poz int NOT NULL,
    prod_id int NOT NULL,
    ilosc1 decimal(18,6) NOT NULL DEFAULT 0,
    ilosc2 decimal(18,6) NOT NULL DEFAULT 0,
    ilosc3 decimal(18,6) NOT NULL DEFAULT 0,
    ilosc4 decimal(18,6) NOT NULL DEFAULT 0,
    ilosc5 decimal(18,6) NOT NULL DEFAULT 0,
    ilosc6 decimal(18,6) NOT NULL DEFAULT 0,
    ilosc7 decimal(18,6) NOT NULL DEFAULT 0,
    ilosc8 decimal(18,6) NOT NULL DEFAULT 0,
    ilosc9 decimal(18,6) NOT NULL DEFAULT 0,
    ilosc_wds int NOT NULL DEFAULT 0,
    zlogin_id int NOT NULL DEFAULT 0
)
GO
CREATE TABLE dok_zam_kierowcy (
    zam_id int NOT NULL PRIMARY KEY,
    kier_id1 int NOT NULL DEFAULT 0,
    kier_id2 int NOT NULL DEFAULT 0,
    kier_id3 int NOT NULL DEFAULT 0,
    kier_id4 int NOT NULL DEFAULT 0,
    kier_id5 int NOT NULL DEFAULT 0,
    kier_id6 int NOT NULL DEFAULT 0,
    kier_id7 int NOT NULL DEFAULT 0,
    kier_id8 int NOT NULL DEFAULT 0,
    kier_id9 int NOT NULL DEFAULT 0
)
GO
CREATE TABLE dok_zam_komentarze (
    zam_id int NOT NULL,
    prod_id int NOT NULL,
    id_poz int NOT NULL,
    wyjazd int NOT NULL DEFAULT 0,
    OdbiorcaStr1 nvarchar(200) NOT NULL DEFAULT ''
)
GO
CREATE TABLE usunieto (
    poprawiano_id int IDENTITY(1,1) PRIMARY KEY,
    rodzaj nvarchar(50) NOT NULL,
    id_dokumentu int NOT NULL,
    id_kontrahenta int NOT NULL DEFAULT 0,
    data_dokumentu datetime NULL,
    data_usuniecia datetime NULL,
    operacja nvarchar(50) NOT NULL DEFAULT '',
    login_id int NOT NULL DEFAULT 0,
    kto_usunol nvarchar(50) NOT NULL DEFAULT '',
    komp nvarchar(100) NOT NULL DEFAULT '',
    ip nvarchar(50) NOT NULL DEFAULT ''
)
GO
CREATE TABLE usunieto_zawart (
    ddout_ID int NOT NULL,
    poprawiano_id int NOT NULL,
    id_poz int NOT NULL,
    zddout_ilosc decimal(18,6) NULL,
    prod_id int NOT NULL,
    ilosc_wds int NOT NULL DEFAULT 0
)
GO
CREATE TABLE dok_dd (
    DDOUT_ID int IDENTITY(1,1) PRIMARY KEY,
    DDOUT_DATA_WYST datetime NULL,
    DDOUT_DATA_SPRZ datetime NULL,
    KONH_ID int NOT NULL DEFAULT 0,
    id_sklepu int NOT NULL DEFAULT 0,
    STATUS_ID int NOT NULL DEFAULT 0,
    MAGAZYN_ID int NOT NULL DEFAULT 0,
    DDOUT_NUMER nvarchar(50) NULL,
    num_ndok int NOT NULL DEFAULT 0,
    FAKOUT_WYST nvarchar(50) NULL,
    id_grprod int NOT NULL DEFAULT 0,
    kier_id int NOT NULL DEFAULT 0,
    zmiany_nr nvarchar(10) NOT NULL DEFAULT '',
    id_trasy int NOT NULL DEFAULT 0,
    zam_id int NOT NULL DEFAULT 0,
    drukowano bit NOT NULL DEFAULT 0,
    zbiorcza bit NOT NULL DEFAULT 0,
    -- 'Z' plain return, 'B' shortage or surplus; mk_Dodaj_zwr looks documents up by its first letter
    numer_dok_wis nvarchar(50) NOT NULL DEFAULT 'Z'
)
GO
CREATE TABLE dok_dd_zawart (
    ddout_id int NOT NULL,
    id_poz int NOT NULL,
    prod_id int NOT NULL,
    ilosc_zwazona decimal(18,6) NOT NULL DEFAULT 0,
    ilosc_zwazonaszt decimal(18,6) NOT NULL DEFAULT 0
)
GO
CREATE TABLE dok_rw (
    DDOUT_ID int IDENTITY(1,1) PRIMARY KEY,
    DDOUT_DATA_WYST datetime NULL,
    DDOUT_DATA_SPRZ datetime NULL,
    KONH_ID int NOT NULL DEFAULT 0,
    id_sklepu int NOT NULL DEFAULT 0,
    STATUS_ID int NOT NULL DEFAULT 0,
    MAGAZYN_ID int NOT NULL DEFAULT 0,
    DDOUT_NUMER nvarchar(50) NULL,
    num_ndok int NOT NULL DEFAULT 0,
    FAKOUT_WYST nvarchar(50) NULL,
    id_grprod int NOT NULL DEFAULT 0,
    kier_id int NOT NULL DEFAULT 0,
    zmiany_nr nvarchar(10) NOT NULL DEFAULT '',
    id_trasy int NOT NULL DEFAULT 0,
    zam_id int NOT NULL DEFAULT 0,
    drukowano bit NOT NULL DEFAULT 0,
    zbiorcza bit NOT NULL DEFAULT 0,
    -- 'Z' plain return, 'B' shortage or surplus; mk_Dodaj_zwr looks documents up by its first letter
    numer_dok_wis nvarchar(50) NOT NULL DEFAULT 'Z'
)
GO
CREATE TABLE dok_rw_zawart (
    ddout_id int NOT NULL,
    id_poz int NOT NULL,
    prod_id int NOT NULL,
    ilosc_zwazona decimal(18,6) NOT NULL DEFAULT 0,
    ilosc_zwazonaszt decimal(18,6) NOT NULL DEFAULT 0
)
GO
CREATE TABLE dok_dar (
    DDOUT_ID int IDENTITY(1,1) PRIMARY KEY,
    DDOUT_DATA_WYST datetime NULL,
    DDOUT_DATA_SPRZ datetime NULL,
    KONH_ID int NOT NULL DEFAULT 0,
    id_sklepu int NOT NULL DEFAULT 0,
    STATUS_ID int NOT NULL DEFAULT 0,
    MAGAZYN_ID int NOT NULL DEFAULT 0,
    DDOUT_NUMER nvarchar(50) NULL,
    num_ndok int NOT NULL DEFAULT 0,
    FAKOUT_WYST nvarchar(50) NULL,
    id_grprod int NOT NULL DEFAULT 0,
    kier_id int NOT NULL DEFAULT 0,
    zmiany_nr nvarchar(10) NOT NULL DEFAULT '',
    id_trasy int NOT NULL DEFAULT 0,
    zam_id int NOT NULL DEFAULT 0,
    drukowano bit NOT NULL DEFAULT 0,
    zbiorcza bit NOT NULL DEFAULT 0,
    -- 'Z' plain return, 'B' shortage or surplus; mk_Dodaj_zwr looks documents up by its first letter
    numer_dok_wis nvarchar(50) NOT NULL DEFAULT 'Z'
)
GO
CREATE TABLE dok_dar_zawart (
    ddout_id int NOT NULL,
    id_poz int NOT NULL,
    prod_id int NOT NULL,
    ilosc_zwazona decimal(18,6) NOT NULL DEFAULT 0,
    ilosc_zwazonaszt decimal(18,6) NOT NULL DEFAULT 0
)
GO
CREATE TABLE dok_fwe (
    DDOUT_ID int IDENTITY(1,1) PRIMARY KEY,
    DDOUT_DATA_WYST datetime NULL,
    DDOUT_DATA_SPRZ datetime NULL,
    KONH_ID int NOT NULL DEFAULT 0,
    id_sklepu int NOT NULL DEFAULT 0,
    STATUS_ID int NOT NULL DEFAULT 0,
    MAGAZYN_ID int NOT NULL DEFAULT 0,
    DDOUT_NUMER nvarchar(50) NULL,
    num_ndok int NOT NULL DEFAULT 0,
    FAKOUT_WYST nvarchar(50) NULL,
    id_grprod int NOT NULL DEFAULT 0,
    kier_id int NOT NULL DEFAULT 0,
    zmiany_nr nvarchar(10) NOT NULL DEFAULT '',
    id_trasy int NOT NULL DEFAULT 0,
    zam_id int NOT NULL DEFAULT 0,
    drukowano bit NOT NULL DEFAULT 0,
    zbiorcza bit NOT NULL DEFAULT 0,
    -- 'Z' plain return, 'B' shortage or surplus; mk_Dodaj_zwr looks documents up by its first letter
    numer_dok_wis nvarchar(50) NOT NULL DEFAULT 'Z'
)
GO
CREATE TABLE dok_fwe_zawart (
    ddout_id int NOT NULL,
    id_poz int NOT NULL,
    prod_id int NOT NULL,
    ilosc_zwazona decimal(18,6) NOT NULL DEFAULT 0,
    ilosc_zwazonaszt decimal(18,6) NOT NULL DEFAULT 0
)
GO
CREATE TABLE dok_par (
    DDOUT_ID int IDENTITY(1,1) PRIMARY KEY,
    DDOUT_DATA_WYST datetime NULL,
    DDOUT_DATA_SPRZ datetime NULL,
    KONH_ID int NOT NULL DEFAULT 0,
    id_sklepu int NOT NULL DEFAULT 0,
    STATUS_ID int NOT NULL DEFAULT 0,
    MAGAZYN_ID int NOT NULL DEFAULT 0,
    DDOUT_NUMER nvarchar(50) NULL,
    num_ndok int NOT NULL DEFAULT 0,
    FAKOUT_WYST nvarchar(50) NULL,
    id_grprod int NOT NULL DEFAULT 0,
    kier_id int NOT NULL DEFAULT 0,
    zmiany_nr nvarchar(10) NOT NULL DEFAULT '',
    id_trasy int NOT NULL DEFAULT 0,
    zam_id int NOT NULL DEFAULT 0,
    drukowano bit NOT NULL DEFAULT 0,
    zbiorcza bit NOT NULL DEFAULT 0,
    -- 'Z' plain return, 'B' shortage or surplus; mk_Dodaj_zwr looks documents up by its first letter
    numer_dok_wis nvarchar(50) NOT NULL DEFAULT 'Z'
)
GO
CREATE TABLE dok_par_zawart (
    ddout_id int NOT NULL,
    id_poz int NOT NULL,
    prod_id int NOT NULL,
    ilosc_zwazona decimal(18,6) NOT NULL DEFAULT 0,
    ilosc_zwazonaszt decimal(18,6) NOT NULL DEFAULT 0
)
GO
CREATE TABLE dok_fak (
    DDOUT_ID int IDENTITY(1,1) PRIMARY KEY,
    DDOUT_DATA_WYST datetime NULL,
    DDOUT_DATA_SPRZ datetime NULL,
    KONH_ID int NOT NULL DEFAULT 0,
    id_sklepu int NOT NULL DEFAULT 0,
    STATUS_ID int NOT NULL DEFAULT 0,
    MAGAZYN_ID int NOT NULL DEFAULT 0,
    DDOUT_NUMER nvarchar(50) NULL,
    num_ndok int NOT NULL DEFAULT 0,
    FAKOUT_WYST nvarchar(50) NULL,
    id_grprod int NOT NULL DEFAULT 0,
    kier_id int NOT NULL DEFAULT 0,
    zmiany_nr nvarchar(10) NOT NULL DEFAULT '',
    id_trasy int NOT NULL DEFAULT 0,
    zam_id int NOT NULL DEFAULT 0,
    drukowano bit NOT NULL DEFAULT 0,
    zbiorcza bit NOT NULL DEFAULT 0,
    -- 'Z' plain return, 'B' shortage or surplus; mk_Dodaj_zwr looks documents up by its first letter
    numer_dok_wis nvarchar(50) NOT NULL DEFAULT 'Z'
)
GO
CREATE TABLE dok_fak_zawart (
    ddout_id int NOT NULL,
    id_poz int NOT NULL,
    prod_id int NOT NULL,
    ilosc_zwazona decimal(18,6) NOT NULL DEFAULT 0,
    ilosc_zwazonaszt decimal(18,6) NOT NULL DEFAULT 0
)
GO
CREATE TABLE DOK_MW (
    DDOUT_ID int IDENTITY(1,1) PRIMARY KEY,
    DDOUT_DATA_WYST datetime NULL,
    DDOUT_DATA_SPRZ datetime NULL,
    KONH_ID int NOT NULL DEFAULT 0,
    id_sklepu int NOT NULL DEFAULT 0,
    STATUS_ID int NOT NULL DEFAULT 0,
    MAGAZYN_ID int NOT NULL DEFAULT 0,
    DDOUT_NUMER nvarchar(50) NULL,
    num_ndok int NOT NULL DEFAULT 0,
    FAKOUT_WYST nvarchar(50) NULL,
    id_grprod int NOT NULL DEFAULT 0,
    kier_id int NOT NULL DEFAULT 0,
    zmiany_nr nvarchar(10) NOT NULL DEFAULT '',
    id_trasy int NOT NULL DEFAULT 0,
    zam_id int NOT NULL DEFAULT 0,
    drukowano bit NOT NULL DEFAULT 0,
    zbiorcza bit NOT NULL DEFAULT 0,
    -- 'Z' plain return, 'B' shortage or surplus; mk_Dodaj_zwr looks documents up by its first letter
    numer_dok_wis nvarchar(50) NOT NULL DEFAULT 'Z'
)
GO
CREATE TABLE DOK_MW_zawart (
    ddout_id int NOT NULL,
    id_poz int NOT NULL,
    prod_id int NOT NULL,
    ilosc_zwazona decimal(18,6) NOT NULL DEFAULT 0,
    ilosc_zwazonaszt decimal(18,6) NOT NULL DEFAULT 0
)
GO
CREATE TABLE dok_inw (
    DDOUT_ID int IDENTITY(1,1) PRIMARY KEY,
    DDOUT_DATA_WYST datetime NULL,
    DDOUT_DATA_SPRZ datetime NULL,
    KONH_ID int NOT NULL DEFAULT 0,
    id_sklepu int NOT NULL DEFAULT 0,
    STATUS_ID int NOT NULL DEFAULT 0,
    MAGAZYN_ID int NOT NULL DEFAULT 0,
    DDOUT_NUMER nvarchar(50) NULL,
    num_ndok int NOT NULL DEFAULT 0,
    FAKOUT_WYST nvarchar(50) NULL,
    id_grprod int NOT NULL DEFAULT 0,
    kier_id int NOT NULL DEFAULT 0,
    zmiany_nr nvarchar(10) NOT NULL DEFAULT '',
    id_trasy int NOT NULL DEFAULT 0,
    zam_id int NOT NULL DEFAULT 0,
    drukowano bit NOT NULL DEFAULT 0,
    zbiorcza bit NOT NULL DEFAULT 0,
    -- 'Z' plain return, 'B' shortage or surplus; mk_Dodaj_zwr looks documents up by its first letter
    numer_dok_wis nvarchar(50) NOT NULL DEFAULT 'Z'
)
GO
CREATE TABLE dok_inw_zawart (
    ddout_id int NOT NULL,
    id_poz int NOT NULL,
    prod_id int NOT NULL,
    ilosc_zwazona decimal(18,6) NOT NULL DEFAULT 0,
    ilosc_zwazonaszt decimal(18,6) NOT NULL DEFAULT 0
)
GO
CREATE TABLE dok_zwr (
    DDOUT_ID int IDENTITY(1,1) PRIMARY KEY,
    DDOUT_DATA_WYST datetime NULL,
    DDOUT_DATA_SPRZ datetime NULL,
    KONH_ID int NOT NULL DEFAULT 0,
    id_sklepu int NOT NULL DEFAULT 0,
    STATUS_ID int NOT NULL DEFAULT 0,
    MAGAZYN_ID int NOT NULL DEFAULT 0,
    DDOUT_NUMER nvarchar(50) NULL,
    num_ndok int NOT NULL DEFAULT 0,
    FAKOUT_WYST nvarchar(50) NULL,
    id_grprod int NOT NULL DEFAULT 0,
    kier_id int NOT NULL DEFAULT 0,
    zmiany_nr nvarchar(10) NOT NULL DEFAULT '',
    id_trasy int NOT NULL DEFAULT 0,
    zam_id int NOT NULL DEFAULT 0,
    drukowano bit NOT NULL DEFAULT 0,
    zbiorcza bit NOT NULL DEFAULT 0,
    -- 'Z' plain return, 'B' shortage or surplus; mk_Dodaj_zwr looks documents up by its first letter
    numer_dok_wis nvarchar(50) NOT NULL DEFAULT 'Z'
)
GO
CREATE TABLE dok_zwr_zawart (
    ddout_id int NOT NULL,
    id_poz int NOT NULL,
    prod_id int NOT NULL,
    ilosc_zwazona decimal(18,6) NOT NULL DEFAULT 0,
    ilosc_zwazonaszt decimal(18,6) NOT NULL DEFAULT 0
)
GO

-- Example data for the README's example and the tests: one user with the application's right, devices,
-- contractors, products with groups and EANs, routes, and orders on courses 1 and 2 for the day after tomorrow.
INSERT INTO Setup_Progr (klucz, wartosc) VALUES ('NIP', '1111111111');
INSERT INTO Setup_Progr (klucz, wartosc) VALUES ('Pskr', 'prod_naz_skrot');
INSERT INTO Setup_Progr (klucz, wartosc) VALUES ('typnum', 'M');
INSERT INTO Setup_Progr (klucz, wartosc) VALUES ('Set_Ilość_Kursów', '3');
INSERT INTO Setup_Progr (klucz, wartosc) VALUES (N'Pokażopcjęaktywnywydawkiandroidprzyasortymencie', '0');

INSERT INTO SYS_Loginy (login, haslo, ActEWydawka, stanowisko, Lokalizacja) VALUES ('jan', 'tajne', 1, 'W1', 'Magazyn');
INSERT INTO SYS_Loginy (login, haslo, ActEWydawka, stanowisko, Lokalizacja) VALUES ('anna', 'haslo2', 1, 'W1', 'Magazyn');
INSERT INTO SYS_Loginy (login, haslo, ActEWydawka, stanowisko, Lokalizacja) VALUES ('ewa', 'haslo3', 0, 'W1', 'Magazyn');
INSERT INTO SYS_Loginy (login, haslo, ActEWydawka, stanowisko, Lokalizacja) VALUES ('SKLEP1', '', 0, '', '');

INSERT INTO s_wagi (IDwagi, Rodzaj, Grupaaso, RodzajAso, GrupaProd) VALUES (1, 'Terminal', '', '', '');
INSERT INTO s_wagi (IDwagi, Rodzaj, Grupaaso, RodzajAso, GrupaProd) VALUES (2, 'Waga', '', '', 'Ciasta');

INSERT INTO S_Grupy_Produkcyjne (Grupa_w_Zam) VALUES ('Pieczywo');
INSERT INTO S_Grupy_Produkcyjne (Grupa_w_Zam) VALUES ('Ciasta');
INSERT INTO S_Grupy_Produkcyjne (Grupa_w_Zam) VALUES ('wszystkie');

INSERT INTO s_magazyny (nazwa) VALUES (N'główny');

INSERT INTO S_trasyzam (ID_KierTr, NAZWA_TRASY, active) VALUES (-1, 'Trasa A', -1);
INSERT INTO S_trasyzam (ID_KierTr, NAZWA_TRASY, active) VALUES (-2, 'Trasa B', -1);
INSERT INTO S_trasyzam (ID_KierTr, NAZWA_TRASY, active) VALUES (-3, 'Trasa C', 0);

INSERT INTO Kontrahenci (konh_naz_skrot, konh_kod, konh_numer, konh_activ, kartotekakh) VALUES ('SKLEP1', 'K001', 1, 1, '');
INSERT INTO Kontrahenci (konh_naz_skrot, konh_kod, konh_numer, konh_activ, kartotekakh) VALUES ('SKLEP2', 'K002', 2, 1, 'KS');
INSERT INTO Kontrahenci (konh_naz_skrot, konh_kod, konh_numer, konh_activ, kartotekakh) VALUES ('Trasa A', 'KA', 90, 0, 'KIEROWCY');

INSERT INTO Produkty (prod_naz_skrot, prod_nazwa_id, prod_numer_id, prod_kod_ean, rodzaj, id_grprod, wielkosc_opak) VALUES ('CHLEB', 'Chleb wiejski', 1, '5900000000017', 'P', 1, 1);
INSERT INTO Produkty (prod_naz_skrot, prod_nazwa_id, prod_numer_id, prod_kod_ean, rodzaj, id_grprod, wielkosc_opak) VALUES ('BULKA', N'Bułka kajzerka', 2, '5900000000024', 'P', 1, 6);
INSERT INTO Produkty (prod_naz_skrot, prod_nazwa_id, prod_numer_id, prod_kod_ean, rodzaj, id_grprod, wielkosc_opak) VALUES ('SERNIK', 'Sernik', 3, '5900000000031', 'P', 2, 1);
INSERT INTO Produkty (prod_naz_skrot, prod_nazwa_id, prod_numer_id, prod_kod_ean, rodzaj, id_grprod, wielkosc_opak) VALUES ('TORBA', 'Torba', 4, '5900000000048', 'T', 0, 1);

INSERT INTO dok_zam (konh_id, data, id_grprod, tryb) VALUES (1, DATEADD(day, 2, getdate()), 1, 1);
INSERT INTO dok_zam (konh_id, data, id_grprod, tryb) VALUES (2, DATEADD(day, 2, getdate()), 3, 3);
INSERT INTO dok_zam_zawart (zam_id, id_poz, prod_id, ilosc1) VALUES (1, 1, 1, 10);
INSERT INTO dok_zam_zawart (zam_id, id_poz, prod_id, ilosc1) VALUES (1, 2, 2, 12);
INSERT INTO dok_zam_zawart (zam_id, id_poz, prod_id, ilosc1) VALUES (2, 1, 1, 5);
INSERT INTO dok_zam_zawart (zam_id, id_poz, prod_id, ilosc2) VALUES (2, 2, 3, 4);
INSERT INTO dok_zam_kierowcy (zam_id, kier_id1, kier_id2) VALUES (1, -1, 0);
INSERT INTO dok_zam_kierowcy (zam_id, kier_id1, kier_id2) VALUES (2, -1, -2);

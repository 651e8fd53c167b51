-- Stand-in for the older ERP's SQL Server database: a few rows of the tables this project reads and writes,
-- loaded into a new SQLite database (the persistent classes' missing columns are added at the database update).
CREATE TABLE Dovizler (DvzIdent INTEGER PRIMARY KEY, DvzKod TEXT, DvzNam TEXT, DvzYerel INTEGER, DvzTaban REAL);
INSERT INTO Dovizler VALUES (1,'TL','Türk Lirası',1,1),(2,'USD','ABD Doları',0,1),(3,'EUR','Euro',0,1);
CREATE TABLE DovizEvr (EvrIdent INTEGER PRIMARY KEY, EvrTarih TEXT, EvrUpdate TEXT);
INSERT INTO DovizEvr VALUES (1,'2026-12-01 00:00:00.000','2026-12-01 15:30:00.000'),(2,'2026-12-02 00:00:00.000','2026-12-02 15:30:00.000');
CREATE TABLE DovizKur (KurIdent INTEGER PRIMARY KEY, KurEvrId INTEGER, KurDvzId INTEGER, KurTarih TEXT, KurUpdate TEXT, KurDeger REAL, KurTaban REAL);
INSERT INTO DovizKur VALUES (11,1,2,'2026-12-01 00:00:00.000',NULL,42.35,1),(12,1,3,'2026-12-01 00:00:00.000',NULL,49.1,1),
 (21,2,2,'2026-12-02 00:00:00.000',NULL,42.4,1),(22,2,3,'2026-12-02 00:00:00.000',NULL,49.2,1);
CREATE TABLE Kdvler (KdvIdent INTEGER PRIMARY KEY, KdvKod TEXT, KdvOrn REAL, KdvOrnAls REAL);
INSERT INTO Kdvler VALUES (1,'KDV20',20,20),(2,'KDV10',10,10);
CREATE TABLE Cariler (CariIdent INTEGER PRIMARY KEY, CariKod TEXT, CariNam TEXT, CariTip INTEGER, CariKdvIdn INTEGER, CariFytIdn INTEGER, CariIsk REAL);
INSERT INTO Cariler VALUES (101,'M001','Moda Giyim A.Ş.',1,1,NULL,5),(102,'M002','Yıldız Tekstil Ltd.',1,2,1,0),(201,'D01','Merkez Depo',3,0,NULL,0);
CREATE TABLE CariDefaults (CdfIdent INTEGER PRIMARY KEY, CdfDoviz INTEGER);
INSERT INTO CariDefaults VALUES (101,2);
CREATE TABLE CariOzelSart (CosCariKod TEXT, CosStokKod TEXT, CosFytNo INTEGER, CosIsk REAL);
INSERT INTO CariOzelSart VALUES ('M001','',1,0),('M001','P-2001',1,3),('M002','',2,0);
CREATE TABLE FiyatCarpan (FycIdent INTEGER PRIMARY KEY, FycKod TEXT, FycNam TEXT, FycTip INTEGER, FycOran REAL, FycRndTip INTEGER, FycFactor REAL);
INSERT INTO FiyatCarpan VALUES (1,'IND10','Yüzde 10 indirim',0,10,0,0.5);
CREATE TABLE FiyatKod (FytIdent INTEGER PRIMARY KEY, FytNam1 TEXT, FytNam2 TEXT, FytNam3 TEXT, FytNam4 TEXT, FytNam5 TEXT, FytNam6 TEXT, FytNam7 TEXT, FytNam8 TEXT,
 FytDvzId1 INTEGER, FytDvzId2 INTEGER, FytDvzId3 INTEGER, FytDvzId4 INTEGER, FytDvzId5 INTEGER, FytDvzId6 INTEGER, FytDvzId7 INTEGER, FytDvzId8 INTEGER);
INSERT INTO FiyatKod (FytIdent, FytNam1, FytNam2, FytDvzId1, FytDvzId2) VALUES (1,'Toptan','Perakende',2,1);
CREATE TABLE FiyatKodList (Oid INTEGER PRIMARY KEY, FytNo INTEGER, FytNam TEXT, FytDvzId INTEGER);
INSERT INTO FiyatKodList VALUES (1,1,'Toptan',2),(2,2,'Perakende',1);
CREATE TABLE Stoklar (StokIdent INTEGER PRIMARY KEY, StokKod TEXT, StokNam TEXT, StokKdvIdn INTEGER, StokTip INTEGER);
INSERT INTO Stoklar VALUES (1001,'T-1001','Tişört Basic',1,1),(1002,'P-2001','Pantolon Slim',1,1),(1003,'G-3001','Gömlek Klasik',1,1),(1900,'AST-1001','Tişört Basic Asorti S-XL',1,2);
CREATE TABLE FiyatDetay (StokIdent INTEGER PRIMARY KEY, StokFiyat1 REAL, StokFiyat2 REAL, StokFiyat3 REAL, StokFiyat4 REAL, StokFiyat5 REAL, StokFiyat6 REAL, StokFiyat7 REAL, StokFiyat8 REAL);
INSERT INTO FiyatDetay (StokIdent, StokFiyat1, StokFiyat2) VALUES (1001,12.5,400),(1002,20,650),(1003,0,300);
CREATE TABLE BedenDet (StokIdent INTEGER, BedenYat TEXT, BedenDik TEXT);
INSERT INTO BedenDet VALUES (1001,'S',''),(1001,'M',''),(1001,'L',''),(1001,'XL',''),(1002,'38',''),(1002,'40',''),(1002,'42',''),(1002,'44',''),(1003,'S',''),(1003,'M',''),(1003,'L','');
CREATE TABLE StokBarKod (BarCode TEXT PRIMARY KEY, BarStkIdent INTEGER, BarStkYat TEXT, BarStkDik TEXT);
INSERT INTO StokBarKod VALUES ('869000100101',1001,'S',''),('869000100102',1001,'M',''),('869000100103',1001,'L',''),('869000100104',1001,'XL',''),
 ('869000200138',1002,'38',''),('869000200140',1002,'40',''),('869000200142',1002,'42',''),('869000200144',1002,'44',''),
 ('869000300101',1003,'S',''),('869000300102',1003,'M',''),('869000300103',1003,'L',''),('869000190001',1900,'','');
CREATE TABLE StkMixEvr (MxeIdent INTEGER PRIMARY KEY, MxeStkId INTEGER, MxeTekSat INTEGER);
INSERT INTO StkMixEvr VALUES (1,1900,1);
CREATE TABLE StkMixDet (MxdIdent INTEGER PRIMARY KEY, MxdEvrId INTEGER, MxdStkId INTEGER);
INSERT INTO StkMixDet VALUES (11,1,1001);
CREATE TABLE StkMixBdn (MxbIdent INTEGER, MxbYat TEXT, MxbDik TEXT, MxbMiktar REAL);
INSERT INTO StkMixBdn VALUES (11,'S','',1),(11,'M','',2),(11,'L','',2),(11,'XL','',1);
CREATE TABLE BednOzet (BozStokId INTEGER, BozCariId INTEGER, BozYatay TEXT, BozDikey TEXT, BozMiktar REAL, BozType INTEGER);
INSERT INTO BednOzet VALUES (1001,201,'S','',20,0),(1001,201,'M','',30,0),(1001,201,'L','',30,0),(1001,201,'XL','',12,0),
 (1002,201,'38','',10,0),(1002,201,'40','',15,0),(1002,201,'42','',15,0),(1002,201,'44','',5,0),(1003,201,'S','',8,0),(1003,201,'M','',8,0),(1003,201,'L','',4,0),
 (1001,NULL,'S','',25,0),(1001,NULL,'M','',35,0),(1001,NULL,'L','',35,0),(1001,NULL,'XL','',15,0);
CREATE TABLE BedenHareket_Pnd (BdnStok INTEGER, BdnDepo INTEGER, BdnYat TEXT, BdnDik TEXT, BdnMiktar REAL, BdnPolarity INTEGER, BdnIslPolarity INTEGER, BdnMiktType INTEGER);
INSERT INTO BedenHareket_Pnd VALUES (1001,201,'M','',6,1,-1,0);
CREATE TABLE Sezonlar (SznIdent INTEGER PRIMARY KEY, SznKod TEXT, SznNam TEXT);
INSERT INTO Sezonlar VALUES (1,'2026Y','2026 Yaz'),(2,'2026K','2026 Kış');
CREATE TABLE BednSezn (BezStokId INTEGER, BezSeznId INTEGER, BezCariId INTEGER, BezYatay TEXT, BezDikey TEXT, BezMiktar REAL, BezType INTEGER);
INSERT INTO BednSezn VALUES (1001,1,201,'S','',-2,1);
CREATE TABLE SebpKod (SbpKod TEXT, SbpTip INTEGER, SbpStatu TEXT);
INSERT INTO SebpKod VALUES ('IPTAL     ',0,'A'),('IADE',1,'A');
CREATE TABLE PersKod (PerIdent INTEGER PRIMARY KEY, PerKod TEXT, PerNam TEXT, PerTip INTEGER, PerStatu TEXT);
INSERT INTO PersKod VALUES (1,'P01','Ahmet Yılmaz',1,'A'),(2,'P02','Mehmet Demir',5,'A');
CREATE TABLE OdemeKod (OdeIdent INTEGER PRIMARY KEY, OdeKod TEXT, OdeNam TEXT);
INSERT INTO OdemeKod VALUES (1,'PSN','Peşin'),(2,'V30','30 Gün Vadeli');
CREATE TABLE XPObjectType (OID INTEGER PRIMARY KEY AUTOINCREMENT, TypeName TEXT UNIQUE, AssemblyName TEXT);
INSERT INTO XPObjectType VALUES (1,'FENVOTRO.Module.BusinessObjects.SevkEmri','FENVOTRO.Module');
CREATE TABLE Evrak (EvrIdent INTEGER PRIMARY KEY, EvrStatu TEXT, EvrNum TEXT, EvrTip INTEGER, EvrTarih TEXT, EvrCari INTEGER, EvrCariKod TEXT, EvrDepo INTEGER, EvrDepoKod TEXT,
 EvrPersId INTEGER, EvrPers TEXT, EvrSeznId INTEGER, EvrSezn TEXT, EvrOdemId INTEGER, EvrOdeme TEXT, EvrDvzId INTEGER, EvrDvzKod TEXT, EvrDvzKur REAL, EvrMiktar REAL, EvrKdvOrn REAL, ObjectType INTEGER, GCRecord INTEGER);
INSERT INTO Evrak VALUES (5001,'A','0000000001',3,'2026-12-01 00:00:00.000',101,'M001',201,'D01',1,'P01',1,'2026Y',1,'PSN',2,'USD',42.35,10,20,1,NULL);
CREATE TABLE SevkEmri (EvrIdent INTEGER PRIMARY KEY);
INSERT INTO SevkEmri VALUES (5001);
CREATE TABLE StokHareket (SthIdent INTEGER PRIMARY KEY, SthEvrIdent INTEGER, SthStok INTEGER, SthMiktar REAL, SthDvzFiyat REAL, SthDvzId INTEGER, SthFytTip INTEGER, SthDvzKur REAL,
 SthIskOran REAL, SthYrlNetTut REAL, SthKdvOran REAL, SthStatu TEXT, SthIslem TEXT, SthMirror TEXT, SthSatirNo INTEGER, SthTip INTEGER, SthTarih TEXT, SthDepo INTEGER, SthCari INTEGER, GCRecord INTEGER);
INSERT INTO StokHareket VALUES (6001,5001,1001,6,12.5,2,1,42.35,0,3176.25,20,'A','-','A',1,3,'2026-12-01 00:00:00.000',201,101,NULL),
 (6002,5001,1002,4,20,2,1,42.35,0,3388,20,'A','-','A',2,3,'2026-12-01 00:00:00.000',201,101,NULL);
CREATE TABLE BedenHareket (Oid INTEGER PRIMARY KEY, BdnIdent INTEGER, BdnSthTip INTEGER, BdnYat TEXT, BdnDik TEXT, BdnMiktar REAL, BdnStatu TEXT, GCRecord INTEGER);
INSERT INTO BedenHareket VALUES (1,6001,3,'S','',1,'A',NULL),(2,6001,3,'M','',2,'A',NULL),(3,6001,3,'L','',2,'A',NULL),(4,6001,3,'XL','',1,'A',NULL),
 (5,6002,3,'38','',1,'A',NULL),(6,6002,3,'40','',1,'A',NULL),(7,6002,3,'42','',1,'A',NULL),(8,6002,3,'44','',1,'A',NULL);
CREATE TABLE EvrakEk (EvrIdent INTEGER PRIMARY KEY, EvrEkNum TEXT, EvrEkIlk TEXT, EvrEkSon TEXT, EvrEkOnc INTEGER, EvrEkBlk INTEGER, EvrEkEDI INTEGER, EvrEkWeb TEXT, SevkHazIdn INTEGER);
INSERT INTO EvrakEk (EvrIdent, EvrEkNum, SevkHazIdn) VALUES (5001,'',5001);
CREATE TABLE EvrakSum (EvrIdent INTEGER PRIMARY KEY, Sigorta REAL, Nakliye REAL, NakKdvKod TEXT, NakKdv REAL, NakKdvOrn REAL, MsrTop REAL, MsrTopKdv REAL, MsrCar REAL, MsrCarKdv REAL, MsrMal REAL, MsrMalKdv REAL, SumMiktar REAL, SumTutar REAL);
CREATE TABLE EvrakKdv (EvrIdent INTEGER, Oran REAL, Calc REAL, Tutr REAL, Modf INTEGER);
CREATE TABLE StokNameDet (TheIdent INTEGER, TheTip INTEGER, TheSira INTEGER, TheKod TEXT, TheGenel INTEGER);
CREATE TABLE OdemeHareket (OdhEvrIdent INTEGER, OdhTutar REAL);
CREATE TABLE CariHareket (CrhEvrIdent INTEGER, CrhTutar REAL, CrhStatu TEXT, CrhSebp TEXT, CrhDelUsr TEXT);
CREATE TABLE StkBoxHareket (BoxEvrIdent INTEGER, BoxNo INTEGER);
CREATE TABLE StkMixHareket (MxhEvrIdent INTEGER, MxhStkId INTEGER, MxhMiktar REAL);
CREATE TABLE EvrakLog (LogEvrIdent INTEGER, LogCariId INTEGER, LogSezn TEXT, LogDoviz TEXT, LogBrut REAL, LogOdeme TEXT, LogKur REAL, LogTarih TEXT, LogDelUsr TEXT, LogTim TEXT);

/*
 * Exercises the document (Evrak) logic of sales orders, pre-orders and shipment orders through XAF
 * object spaces and controllers, checking results on objects and directly in the SQLite tables.
 * Most tests start from TestApp.SiparisGorunumu, add lines with Satir, run the main window's Save
 * or Delete action and then query the data layer with raw SQL. That way the assertions cover what
 * the save runs in the database as well as the object logic. Barcode lines, size breakdowns,
 * discounts, VAT, exchange rates and merging of duplicate lines are traced with expected numbers.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo.DB;
using FENVOTRO.Module.BusinessObjects;
using Xunit;

namespace FENVOTRO.Tests
{
    public class EvrakTests
    {
        /// <summary>
        /// With AddUserPar called first, a new order is expected to take the user's default
        /// customer, warehouse, staff, currency and discount. Numbers are ten-digit zero-padded.
        /// The second order is created after the first is committed, so it gets the next number.
        /// </summary>
        [Fact]
        public void SatisSiparisKullaniciVarsayilanlariVeSiradakiNumarayiAlir()
        {
            XafApplication application = TestApp.Start();
            TestApp.AddUserPar(application);
            IObjectSpace os = application.CreateObjectSpace();

            SatisSiparis first = os.CreateObject<SatisSiparis>();
            Assert.Equal(E_EvrTip.SatSip, first.EvrTip);
            Assert.Equal("0000000001", first.EvrNum);
            Assert.Equal("M001", first.EvrCari.CariKod);
            Assert.Equal("D01", first.EvrDepo.CariKod);
            Assert.Equal("P01", first.EvrPersId.PerKod);
            Assert.Equal("USD", first.EvrDvzId.DvzKod);
            Assert.Equal(5, first.EvrIskOrn1);
            os.CommitChanges();

            SatisSiparis second = application.CreateObjectSpace().CreateObject<SatisSiparis>();
            Assert.Equal("0000000002", second.EvrNum);
        }

        /// <summary>
        /// One barcode is expected to fill stock, price, currency, the rate for the document date,
        /// assortment and four sizes. The quantity 6 is the size sum 1+2+2+1, and the local net
        /// amount is 6 × 12.5 × 42.35 = 3176.25.
        /// </summary>
        [Fact]
        public void BarkodSatiriStokFiyatAsortiVeBedenleriDoldurur()
        {
            XafApplication application = TestApp.Start();
            TestApp.AddUserPar(application);
            IObjectSpace os = application.CreateObjectSpace();
            SatisSiparis evrak = os.CreateObject<SatisSiparis>();
            evrak.EvrTarih = new DateTime(2026, 12, 1);
            StokHareket satir = os.CreateObject<StokHareket>();
            satir.SthEvrIdent = evrak;

            satir.Barkod = "869000100102";

            Assert.Equal("T-1001", satir.SthStok.StokKod);
            Assert.Equal(12.5, satir.SthDvzFiyat);
            Assert.Equal("USD", satir.SthDvzId.DvzKod);
            Assert.Equal(42.35, satir.SthDvzKur);
            Assert.Equal("AST-1001", satir.AstIdent.StokKod);
            Assert.Equal(new[] { ("S", 1d), ("M", 2d), ("L", 2d), ("XL", 1d) }, satir.BedenDetList.OrderBy(b => Helper.GetBdnSno(b.BdnYat)).Select(b => (b.BdnYat, b.BdnMiktar)));
            Assert.Equal(6, satir.SthMiktar);
            Assert.Equal(20, satir.SthKdvOran);
            Assert.Equal(6 * 12.5 * 42.35, satir.SthYrlNetTut, 6);
            os.CommitChanges();

            // A new object space reads the committed rows back, so the line and its four sizes
            // must have been stored.
            IObjectSpace fresh = application.CreateObjectSpace();
            SatisSiparis okunan = fresh.GetObjectByKey<SatisSiparis>(evrak.EvrIdent);
            StokHareket okunanSatir = Assert.Single(okunan.StokHareketler);
            Assert.Equal(6, okunanSatir.SthMiktar);
            Assert.Equal(4, okunanSatir.BedenDetList.Count);
        }
    

        /// <summary>
        /// Assigns the document before the barcode, so barcode processing runs on a line already
        /// attached to that document.
        /// </summary>
        static StokHareket Satir(IObjectSpace os, Evrak evrak, string barkod)
        {
            StokHareket satir = os.CreateObject<StokHareket>();
            satir.SthEvrIdent = evrak;
            satir.Barkod = barkod;
            return satir;
        }

        [Fact]
        public void KaydetKdvEkBilgiToplamIsimDetayiYazarVeAyniSatirlariBirlestirir()
        {
            var (application, view, evrak) = TestApp.SiparisGorunumu();
            // The first two lines carry the same barcode, so the save is expected to merge them
            // into one line of 12 units.
            Satir(view.ObjectSpace, evrak, "869000100102");
            Satir(view.ObjectSpace, evrak, "869000100102");
            Satir(view.ObjectSpace, evrak, "869000200140").SthMiktar = 4;

            application.MainWindow.GetController<ModificationsController>().SaveAction.DoExecute();

            var db = (SqliteDataLayer)application.DataLayer;
            var e = ("@e", (object)evrak.EvrIdent);
            // The merged line is 12 units at 12.5 and the third line is 4 × 20 × 0.97. The VAT
            // rows are expected to sum to (150 + 77.6) × 42.35 × 0.2 ≈ 1927.772.
            Assert.Equal((12 * 12.5 + 4 * 20 * 0.97) * 42.35 * 0.2, Convert.ToDouble(db.Scalar("SELECT SUM(Tutr) FROM EvrakKdv WHERE EvrIdent = @e", e)), 6);
            // Saving is expected to write exactly one extra-info row for the document, with no
            // shipment-preparation link.
            Assert.Equal(1, db.Scalar("SELECT COUNT(*) FROM EvrakEk WHERE EvrIdent = @e AND SevkHazIdn IS NULL", e));
            // 16 is the total quantity: the 12 merged units plus 4.
            Assert.Equal(16d, db.Scalar("SELECT SumMiktar FROM EvrakSum WHERE EvrIdent = @e", e));
            // Two name-detail rows are expected; the general one comes first because of the
            // descending TheGenel order.
            Assert.Equal(new[] { "Satış Genel", "Satış Siparişi" }, db.Query("SELECT TheKod FROM StokNameDet WHERE TheIdent = @e ORDER BY TheGenel DESC", e).Select(r => (string)r["TheKod"]));
            var okunan = (SatisSiparis)view.CurrentObject;
            // After saving, the view holds a reloaded object, not the instance the test filled in.
            Assert.NotSame(evrak, okunan);
            Assert.Equal(new[] { ("T-1001", 12d), ("P-2001", 4d) }, okunan.StokHareketler.OrderBy(s => s.SthSatirNo).Select(s => (s.SthStok.StokKod, s.SthMiktar)));
            // The merged T-1001 line holds twice the single line's sizes of 1, 2, 2, 1.
            Assert.Equal(new[] { 2d, 4, 4, 2 }, okunan.StokHareketler.First(s => s.SthStok.StokIdent == 1001).BedenDetList.OrderBy(b => Helper.GetBdnSno(b.BdnYat)).Select(b => b.BdnMiktar));

            IObjectSpace os = application.CreateObjectSpace();
            OnSiparis onSiparis = os.CreateObject<OnSiparis>();
            Satir(os, onSiparis, "869000100102");
            // A pre-order saved through its own detail view is expected to get its own non-general
            // name detail.
            application.MainWindow.SetView(application.CreateDetailView(os, onSiparis));
            application.MainWindow.GetController<ModificationsController>().SaveAction.DoExecute();
            Assert.Equal("Satış Ön Sipariş", db.Scalar("SELECT TheKod FROM StokNameDet WHERE TheIdent = @e AND TheGenel = 0", ("@e", onSiparis.EvrIdent)));
        }

        [Fact]
        public void BirlestirmeTekrarSatirinBedenleriniKaybetmez()
        {
            XafApplication application = TestApp.Start();
            var db = (SqliteDataLayer)application.DataLayer;
            // Raw SQL adds a second T-1001 line with sizes M 3 and XXL 1 to document 5001 without
            // going through object logic.
            db.Run("INSERT INTO StokHareket (SthIdent, SthEvrIdent, SthStok, SthMiktar, SthDvzFiyat, SthDvzId, SthFytTip, SthKdvOran, SthYrlNetTut, SthStatu) VALUES (6003, 5001, 1001, 4, 12.5, 2, 1, 20, 2117.5, 'A')");
            db.Run("INSERT INTO BedenHareket (BdnIdent, BdnSthTip, BdnYat, BdnDik, BdnMiktar, BdnStatu) VALUES (6003, 3, 'M', '', 3, 'A'), (6003, 3, 'XXL', '', 1, 'A')");

            ((DevExpress.ExpressApp.Xpo.XPObjectSpace)application.CreateObjectSpace()).Session.ExecuteSproc("FENVOTRO_JoinEvrSatir", new DevExpress.Data.Filtering.OperandParameter("@EvrIdent", 5001));

            Assert.Equal(new[] { ("L", 2d), ("M", 5d), ("S", 1d), ("XL", 1d), ("XXL", 1d) },
                db.Query("SELECT BdnYat, BdnMiktar FROM BedenHareket WHERE BdnIdent = 6001 ORDER BY BdnYat").Select(r => ((string)r["BdnYat"], Convert.ToDouble(r["BdnMiktar"]))));
            Assert.Equal(10d, db.Scalar("SELECT SthMiktar FROM StokHareket WHERE SthIdent = 6001"));
            Assert.Null(db.Scalar("SELECT SthIdent FROM StokHareket WHERE SthIdent = 6003"));
        }

        [Fact]
        public void KaydetEksikAlanlaReddedilir()
        {
            // Clearing the customer makes validation stop the save, and the object space keeps its
            // unsaved changes.
            var (application, view, evrak) = TestApp.SiparisGorunumu();
            evrak.EvrCari = null;

            Assert.Throws<ValidationException>(() => application.MainWindow.GetController<ModificationsController>().SaveAction.DoExecute());
            Assert.True(view.ObjectSpace.IsModified);
        }

        [Fact]
        public void SilEvrakiIptalEderVeEskiSistemSilmeProsedurunuCalistirir()
        {
            // Deletion is expected to mark the document and its lines with status X rather than
            // remove rows. It should also write a log row carrying customer 101, and the document
            // should no longer appear in the sales-order list.
            var (application, view, evrak) = TestApp.SiparisGorunumu();
            Satir(view.ObjectSpace, evrak, "869000100102");
            application.MainWindow.GetController<ModificationsController>().SaveAction.DoExecute();
            int id = evrak.EvrIdent;

            application.MainWindow.GetController<DeleteObjectsViewController>().DeleteAction.DoExecute();

            var db = (SqliteDataLayer)application.DataLayer;
            Assert.Equal("X", db.Scalar("SELECT EvrStatu FROM Evrak WHERE EvrIdent = @e", ("@e", id)));
            Assert.Equal("X", db.Scalar("SELECT DISTINCT SthStatu FROM StokHareket WHERE SthEvrIdent = @e", ("@e", id)));
            Assert.Equal(101, db.Scalar("SELECT LogCariId FROM EvrakLog WHERE LogEvrIdent = @e", ("@e", id)));
            ListView list = application.CreateListView(application.CreateObjectSpace(), typeof(SatisSiparis), true);
            application.MainWindow.SetView(list);
            Assert.Empty(list.CollectionSource.List);
        }
    

        /// <summary>
        /// One pre-order and one sales order are committed here; the shipment-order entry must come
        /// from the starting data. Each list must show exactly one active document, and only of its
        /// own type.
        /// </summary>
        [Fact]
        public void EvrakListeleriYalnizcaKendiTipindekiAktifEvraklariGosterir()
        {
            XafApplication application = TestApp.Start();
            TestApp.AddUserPar(application);
            IObjectSpace os = application.CreateObjectSpace();
            os.CreateObject<OnSiparis>();
            os.CreateObject<SatisSiparis>();
            os.CommitChanges();

            foreach (var (type, tip) in new[] { (typeof(OnSiparis), E_EvrTip.SatOnSip), (typeof(SatisSiparis), E_EvrTip.SatSip), (typeof(SevkEmri), E_EvrTip.SevkEmri) })
            {
                ListView list = application.CreateListView(application.CreateObjectSpace(), type, true);
                application.MainWindow.SetView(list);
                Assert.Equal(tip, ((Evrak)Assert.Single(list.CollectionSource.List)).EvrTip);
            }
        }

        /// <summary>
        /// Picking customer 102 is expected to switch to TL at rate 1 with no discount and 10% VAT.
        /// Picking customer 101 should give USD, a 5% discount, 20% VAT and the stored rate.
        /// Changing the date then reloads the stored rate for that day.
        /// </summary>
        [Fact]
        public void CariSecimiDovizIskontoKdvVeKayitliKuruGetirir()
        {
            var (application, view, evrak) = TestApp.SiparisGorunumu();
            IObjectSpace os = view.ObjectSpace;

            evrak.EvrCari = os.GetObjectByKey<Cariler>(102);
            Assert.Equal("TL", evrak.EvrDvzId.DvzKod);
            Assert.Equal(0, evrak.EvrIskOrn1);
            Assert.Equal(10, evrak.EvrKdvOrn);
            Assert.Equal(1, evrak.EvrDvzKur);

            evrak.EvrCari = os.GetObjectByKey<Cariler>(101);
            Assert.Equal("USD", evrak.EvrDvzId.DvzKod);
            Assert.Equal(5, evrak.EvrIskOrn1);
            Assert.Equal(20, evrak.EvrKdvOrn);
            Assert.Equal(42.35, evrak.EvrDvzKur);

            evrak.EvrTarih = new DateTime(2026, 12, 2);
            Assert.Equal(42.4, evrak.EvrDvzKur);

            Satir(os, evrak, "869000100102");
            // For a date without a stored rate the rate becomes 0, so the net amount and the total
            // come out as 0.
            evrak.EvrTarih = new DateTime(2026, 12, 20);
            Assert.Equal(0, evrak.EvrDvzKur);
            Assert.True(evrak.EvrKdv > 0);
            Assert.Equal((0d, 0d), (evrak.EvrNetTut, evrak.EvrTutar));
        }

        /// <summary>
        /// Customer 102 uses rate 1 and 10% VAT, so the ten units give a gross amount of 5850.
        /// </summary>
        [Fact]
        public void IskontoTipiDuzenlenenAlaniIzlerVeTutarlarYenidenHesaplanir()
        {
            var (application, view, evrak) = TestApp.SiparisGorunumu();
            evrak.EvrCari = view.ObjectSpace.GetObjectByKey<Cariler>(102);
            Satir(view.ObjectSpace, evrak, "869000200140").SthMiktar = 10;
            PropertyEditor Editor(string name) => view.GetItems<PropertyEditor>().Single(e => e.PropertyName == name);
            Assert.Equal(5850, evrak.EvrBrtTut);

            // SetValueFromControl goes through the property editor as user input does. Entering a
            // 10% rate marks discount 1 as a rate and gives 5850 × 0.1 = 585.
            Editor(nameof(Evrak.EvrIskOrn1)).SetValueFromControl(10d);
            Assert.Equal(E_IskTip.Oran, evrak.EvrIskTip1);
            Assert.Equal(585, evrak.EvrIskTop1);

            // Entering an amount marks discount 2 as an amount with rate 0. The net is 5850 − 585
            // − 265 = 5000, VAT at 10% is 500, and the total is 5500.
            Editor(nameof(Evrak.EvrIskTop2)).SetValueFromControl(265d);
            Assert.Equal(E_IskTip.Tutar, evrak.EvrIskTip2);
            Assert.Equal(0, evrak.EvrIskOrn2);
            Assert.Equal(5000, evrak.EvrNetTut, 6);
            Assert.Equal(500, evrak.EvrKdv, 6);
            Assert.Equal(5500, evrak.EvrTutar);

            // 7000 exceeds the 5265 left after the first discount. The test expects discount 2 to
            // reset to zero while discount 1 keeps 10 and 585.
            Editor(nameof(Evrak.EvrIskTop2)).SetValueFromControl(7000d);
            Assert.Equal(new double?[] { 10, 585, 0, 0 }, new[] { evrak.EvrIskOrn1, evrak.EvrIskTop1, evrak.EvrIskOrn2, evrak.EvrIskTop2 });
        }

        /// <summary>
        /// The module's saveAndNewAction is expected to save the nested-space line into the order
        /// and open a new line on the same document in the popup. It should also request
        /// focusEditor, which the recording JS runtime logs.
        /// </summary>
        [Fact]
        public void YeniBarkotSatiriKaydederVeAyniEvrakaYeniSatirAcar()
        {
            var (application, view, evrak) = TestApp.SiparisGorunumu();
            IObjectSpace nested = view.ObjectSpace.CreateNestedObjectSpace();
            StokHareket satir = nested.CreateObject<StokHareket>();
            satir.SthEvrIdent = nested.GetObject<Evrak>(evrak);
            satir.Barkod = "869000100102";
            Window popup = application.CreateWindow(true);
            popup.SetView(application.CreateDetailView(nested, satir, false));

            // The pattern match also requires that the action with that ID is a SimpleAction, and
            // DoExecute must return true.
            Assert.True(popup.GetController<Module.Controllers.NewObjectController>().Actions.Single(a => a.Id == "saveAndNewAction") is DevExpress.ExpressApp.Actions.SimpleAction yeni && yeni.DoExecute());

            var yeniSatir = (StokHareket)popup.View.CurrentObject;
            Assert.NotSame(satir, yeniSatir);
            Assert.Same(evrak, yeniSatir.SthEvrIdent);
            Assert.True(yeniSatir.IsNew);
            Assert.Contains(satir, evrak.StokHareketler);
            Assert.Contains(((DevExpress.ExpressApp.Blazor.RecordingJSRuntime)((DevExpress.ExpressApp.Blazor.BlazorApplication)application).ServiceProvider
                .GetService(typeof(Microsoft.JSInterop.IJSRuntime))).Calls, c => c.identifier == "focusEditor");
        }

        /// <summary>
        /// A subtract-mode line with the T-1001 barcode cancels the T-1001 line on save. Only the
        /// P-2001 line stays active, and its 2 units become the document quantity.
        /// </summary>
        [Fact]
        public void CikarModundakiBarkodDigerSatirlardanDuser()
        {
            var (application, view, evrak) = TestApp.SiparisGorunumu();
            Satir(view.ObjectSpace, evrak, "869000100102");
            Satir(view.ObjectSpace, evrak, "869000200140").SthMiktar = 2;
            StokHareket cikar = view.ObjectSpace.CreateObject<StokHareket>();
            cikar.SthEvrIdent = evrak;
            cikar.BarTaskTip = E_BarTaskTip.Cikar;
            cikar.Barkod = "869000100102";

            application.MainWindow.GetController<ModificationsController>().SaveAction.DoExecute();

            StokHareket kalan = Assert.Single(evrak.StokHareketler, s => s.SthStatu == 'A');
            Assert.Equal("P-2001", kalan.SthStok.StokKod);
            Assert.Equal(2, evrak.EvrMiktar);
        }


        /// <summary>
        /// Right after saving, size M shows zero stock quantity. Opening its detail view
        /// recalculates every size of the line: M becomes stock 24, assortment 2, assortment
        /// quantity 24 and size quantity 2, and S becomes stock 18.
        /// </summary>
        [Fact]
        public void BedenSatiriAcilincaSatirinBedenleriYenidenHesaplanir()
        {
            var (application, view, evrak) = TestApp.SiparisGorunumu();
            Satir(view.ObjectSpace, evrak, "869000100102");
            application.MainWindow.GetController<ModificationsController>().SaveAction.DoExecute();
            IObjectSpace os = application.CreateObjectSpace();
            StokHareket satir = os.GetObjectByKey<SatisSiparis>(evrak.EvrIdent).StokHareketler.Single();
            BedenHareket m = satir.BedenDetList.Single(b => b.BdnYat == "M");
            Assert.Equal(0, m.StkMiktar);

            application.CreateWindow(true).SetView(application.CreateDetailView(os, m, false));

            Assert.Equal((24d, 2d, 24d, 2d), (m.StkMiktar, m.Asorti, m.AstMiktar, m.BdnMiktar));
            Assert.Equal(18, satir.BedenDetList.Single(b => b.BdnYat == "S").StkMiktar);
        }


        [Fact]
        public void KayitliKuruOlmayanTarihinKurlariMerkezBankasindanGeriyeDogruCekilir()
        {
            var (application, view, evrak) = TestApp.SiparisGorunumu();
            // A local exchange-rate server is started from the configured address and kurlar.csv,
            // and it is disposed at the end. For currency 2 the rate 42.45 is expected to be
            // fetched, and a DovizEvr record with the document's date is recorded.
            using var tcmb = TcmbServer.Program.Start(Helper.Configuration["TcmbKurlar"], "kurlar.csv");
            evrak.EvrDvzId = view.ObjectSpace.GetObjectByKey<Dovizler>(2);

            evrak.EvrTarih = new DateTime(2026, 12, 6);

            Assert.Equal(42.45, evrak.EvrDvzKur);
            Assert.Equal(new DateTime(2026, 12, 6), evrak.DovizEvr.EvrTarih);
        }
}
}

/*
 * Tests shipment preparation (SevkHaz) for shipment orders. The list shows active orders with
 * per-stock and per-size summaries. Box (SevkHazOzet) rows take barcodes in add or subtract mode
 * and reject barcodes that do not fit the order. Only the last box may be deleted, and box weights
 * are written back through UpdateKoliData. IkiKoli prepares shipment 5001 with two committed boxes
 * for the later tests.
 */
using DevExpress.ExpressApp;
using DevExpress.Xpo.DB;
using FENVOTRO.Module.BusinessObjects;
using Xunit;

namespace FENVOTRO.Tests
{
    public class SevkHazTests
    {
        [Fact]
        public void SevkHazirlikListesiAktifSevkEmirleriniVeSiparisOzetleriniGosterir()
        {
            XafApplication application = TestApp.Start();
            ListView list = application.CreateListView(application.CreateObjectSpace(), typeof(SevkHaz), true);
            application.MainWindow.SetView(list);

            // The single active shipment order 5001 is expected to summarise 4 P-2001 and 6 T-1001
            // units, across 8 size rows.
            SevkHaz sevkHaz = (SevkHaz)Assert.Single(list.CollectionSource.List);
            Assert.Equal(new[] { ("P-2001", 4d), ("T-1001", 6d) }, sevkHaz.SevkHazStokList.Select(s => (s.StkIdent.StokKod, s.SipMiktar)));
            Assert.Equal(8, sevkHaz.SevkHazBdnStokList.Count);

            ((SqliteDataLayer)application.DataLayer).Run("UPDATE Evrak SET EvrStatu = 'X' WHERE EvrIdent = 5001");
            // A new list over a new object space is needed to see the status change made by raw
            // SQL.
            list = application.CreateListView(application.CreateObjectSpace(), typeof(SevkHaz), true);
            application.MainWindow.SetView(list);
            Assert.Empty(list.CollectionSource.List);
        }

        [Fact]
        public void KoliyeBarkodEklenirCikarilirSevkEmrineUymayanReddedilir()
        {
            XafApplication application = TestApp.Start();
            IObjectSpace os = application.CreateObjectSpace();
            SevkHaz sevkHaz = os.GetObjectByKey<SevkHaz>(5001);
            SevkHazOzet koli = os.CreateObject<SevkHazOzet>();
            koli.SvoEvrIdent = sevkHaz;
            var messages = application.ShowViewStrategy.Messages;

            // This barcode is expected to put 6 units in the box and leave no remaining difference
            // for T-1001 size M.
            koli.Barkod = "869000190001";
            Assert.Equal(6, koli.SvoMiktar);
            Assert.Equal(6, sevkHaz.EvrMiktarH);
            Assert.Equal(0, sevkHaz.SevkHazBdnStokList.Single(s => s.StkIdent.StokKod == "T-1001" && s.BdnYat == "M").SvhFark);

            // Each of the next three barcodes is refused with a message: over the order quantity,
            // not in the order, and not found.
            koli.Barkod = "869000100102";
            Assert.Equal("869000100102 barkodlu ürün sevk emrindeki miktarı aşıyor!", messages.Last().Message);
            koli.Barkod = "869000300101";
            Assert.Equal("869000300101 barkodlu ürün sevk emrinde yok!", messages.Last().Message);
            koli.Barkod = "869000000000";
            Assert.Equal("869000000000 bulunamadı!", messages.Last().Message);

            // In subtract mode each barcode takes units out. M drops to 1 and the box to 5; the S
            // row disappears and the box reaches 4.
            koli.BarTaskTip = E_BarTaskTip.Cikar;
            koli.Barkod = "869000200140";
            Assert.Equal("869000200140 barkodlu ürün kolide yok!", messages.Last().Message);
            koli.Barkod = "869000100102";
            Assert.Equal(5, koli.SvoMiktar);
            Assert.Equal(1, koli.SevkHazDetaylar.Single(d => d.SvhStkYat == "M").SvhMiktar);
            koli.Barkod = "869000100101";
            Assert.DoesNotContain(koli.SevkHazDetaylar, d => d.SvhStkYat == "S");
            Assert.Equal((4d, 4d), (koli.SvoMiktar, sevkHaz.EvrMiktarH));
            // Only the four refusals produced messages; the accepted barcodes added none.
            Assert.Equal(4, messages.Count);
        }
    

        static (XafApplication, IObjectSpace) IkiKoli()
        {
            XafApplication application = TestApp.Start();
            IObjectSpace os = application.CreateObjectSpace();
            SevkHaz sevkHaz = os.GetObjectByKey<SevkHaz>(5001);
            foreach (string barkod in new[] { "869000100101", "869000100102" })
            {
                SevkHazOzet koli = os.CreateObject<SevkHazOzet>();
                // The first box gets key 2 and the second key 1. Assigning SvoEvrIdent adds each
                // box to SevkHazOzetler before the next count is read.
                koli.SvoIdent = 2 - sevkHaz.SevkHazOzetler.Count;
                koli.SvoEvrIdent = sevkHaz;
                koli.Barkod = barkod;
            }
            os.CommitChanges();
            return (application, application.CreateObjectSpace());
        }

        [Fact]
        public void YalnizcaSonKoliSilinebilir()
        {
            var (application, os) = IkiKoli();
            ListView list = application.CreateListView(os, typeof(SevkHazOzet), true);
            application.MainWindow.SetView(list);
            // Sorted by box number, so index 1 is the last box.
            var koliler = os.GetObjectByKey<SevkHaz>(5001).SevkHazOzetler.OrderBy(k => k.SvoKoliNo).ToList();
            var delete = application.MainWindow.GetController<DevExpress.ExpressApp.SystemModule.DeleteObjectsViewController>().DeleteAction;

            list.CurrentObject = koliler[0];
            delete.DoExecute();
            // Deleting the earlier box is refused with a message, and both boxes remain stored.
            Assert.Equal("Yalnızca son koliler silinebilir!", application.ShowViewStrategy.Messages.Last().Message);
            Assert.Equal(2, application.CreateObjectSpace().GetObjectByKey<SevkHaz>(5001).SevkHazOzetler.Count);

            list.CurrentObject = koliler[1];
            delete.DoExecute();
            // Deleting the last box succeeds and leaves only the first one.
            Assert.Equal(koliler[0].SvoIdent, Assert.Single(application.CreateObjectSpace().GetObjectByKey<SevkHaz>(5001).SevkHazOzetler).SvoIdent);
        }

        [Fact]
        public void KoliNumarasiSecilinceBilgileriGelirGuncellemeKoliyeYazilir()
        {
            var (application, os) = IkiKoli();
            SevkHaz sevkHaz = os.GetObjectByKey<SevkHaz>(5001);
            int son = sevkHaz.SevkHazOzetler.Max(k => k.SvoKoliNo);

            // With the last box selected, a gross of 12.5 and a tare of 0.5 are expected to write
            // a net of 12 into that box.
            sevkHaz.SvoKoliNo = son;
            sevkHaz.SvkKoliBrut = 12.5;
            sevkHaz.SvkKoliDara = 0.5;
            sevkHaz.UpdateKoliData(sevkHaz);

            SevkHazOzet koli = sevkHaz.SevkHazOzetler.Single(k => k.SvoKoliNo == son);
            Assert.Equal(12, koli.SvkKoliNet);
            Assert.Equal($"{son} numaralı koli güncellendi.", application.ShowViewStrategy.Messages.Last().Message);

            // Selecting a missing box number clears the gross weight, and the update then reports
            // box 99 as not found.
            sevkHaz.SvoKoliNo = 99;
            Assert.Null(sevkHaz.SvkKoliBrut);
            sevkHaz.UpdateKoliData(sevkHaz);
            Assert.Equal("99 numaralı koli bulunamadı!", application.ShowViewStrategy.Messages.Last().Message);
        }
}
}

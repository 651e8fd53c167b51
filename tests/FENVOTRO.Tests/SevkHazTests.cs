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

            SevkHaz sevkHaz = (SevkHaz)Assert.Single(list.CollectionSource.List);
            Assert.Equal(new[] { ("P-2001", 4d), ("T-1001", 6d) }, sevkHaz.SevkHazStokList.Select(s => (s.StkIdent.StokKod, s.SipMiktar)));
            Assert.Equal(8, sevkHaz.SevkHazBdnStokList.Count);

            ((SqliteDataLayer)application.DataLayer).Run("UPDATE Evrak SET EvrStatu = 'X' WHERE EvrIdent = 5001");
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

            koli.Barkod = "869000190001";
            Assert.Equal(6, koli.SvoMiktar);
            Assert.Equal(6, sevkHaz.EvrMiktarH);
            Assert.Equal(0, sevkHaz.SevkHazBdnStokList.Single(s => s.StkIdent.StokKod == "T-1001" && s.BdnYat == "M").SvhFark);

            koli.Barkod = "869000100102";
            Assert.Equal("869000100102 barkodlu ürün sevk emrindeki miktarı aşıyor!", messages.Last().Message);
            koli.Barkod = "869000300101";
            Assert.Equal("869000300101 barkodlu ürün sevk emrinde yok!", messages.Last().Message);
            koli.Barkod = "869000000000";
            Assert.Equal("869000000000 bulunamadı!", messages.Last().Message);

            koli.BarTaskTip = E_BarTaskTip.Cikar;
            koli.Barkod = "869000200140";
            Assert.Equal("869000200140 barkodlu ürün kolide yok!", messages.Last().Message);
            koli.Barkod = "869000100102";
            Assert.Equal(5, koli.SvoMiktar);
            Assert.Equal(1, koli.SevkHazDetaylar.Single(d => d.SvhStkYat == "M").SvhMiktar);
            Assert.Equal(4, messages.Count);
        }
    }
}

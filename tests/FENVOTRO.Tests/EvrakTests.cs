using DevExpress.ExpressApp;
using FENVOTRO.Module.BusinessObjects;
using Xunit;

namespace FENVOTRO.Tests
{
    public class EvrakTests
    {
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
            Assert.Equal("TL", first.EvrDvzId.DvzKod);
            Assert.Equal(1, first.EvrDvzKur);
            Assert.Equal(5, first.EvrIskOrn1);
            os.CommitChanges();

            SatisSiparis second = application.CreateObjectSpace().CreateObject<SatisSiparis>();
            Assert.Equal("0000000002", second.EvrNum);
        }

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

            IObjectSpace fresh = application.CreateObjectSpace();
            SatisSiparis okunan = fresh.GetObjectByKey<SatisSiparis>(evrak.EvrIdent);
            StokHareket okunanSatir = Assert.Single(okunan.StokHareketler);
            Assert.Equal(6, okunanSatir.SthMiktar);
            Assert.Equal(4, okunanSatir.BedenDetList.Count);
        }
    }
}

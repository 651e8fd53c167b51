/*
 * Checks that Helper.GetBdnSno orders sizes from the loaded appsettings, accepts "S " with a
 * trailing space and returns -1 for an unlisted size.
 */
using FENVOTRO.Module.BusinessObjects;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace FENVOTRO.Tests
{
    public class HelperTests
    {
        [Fact]
        public void BedenSirasiAyarlardakiBedenOrderstanGelir()
        {
            Helper.Configuration = new ConfigurationBuilder().AddJsonFile("appsettings.json").Build();

            Assert.Equal(2, Helper.GetBdnSno("S "));
            Assert.Equal(10, Helper.GetBdnSno("38"));
            Assert.Equal(-1, Helper.GetBdnSno("ZZ"));
        }
    }
}

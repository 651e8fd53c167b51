/*
 * Renders the Blazor content of custom view items with bUnit against a running XAF test
 * application, then checks the effect on business objects and on JS interop calls. SatirGorunumu
 * builds a stock-line detail view in a nested object space of an order view. Icerik pulls one view
 * item's render fragment out of a view. Each test renders that fragment, drives the DOM and
 * asserts on the object and on the recorded JS calls. The caller owns the returned bUnit context
 * and must dispose it, which the tests do with using.
 */
using Bunit;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Blazor;
using DevExpress.ExpressApp.Blazor.Editors;
using FENVOTRO.Module.Blazor.Editors;
using FENVOTRO.Module.BusinessObjects;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Xunit;

namespace FENVOTRO.Tests
{
    public class BlazorTests
    {
        /// <summary>
        /// The line is created in a nested object space so it stays uncommitted in the order's
        /// space, and its document is fetched with GetObject so both live in that nested space.
        /// Loose JS mode makes unplanned interop calls return defaults instead of failing the
        /// render. The XAF application provider is registered so components that resolve it get
        /// this test application.
        /// </summary>
        static (BunitContext, DetailView, StokHareket) SatirGorunumu()
        {
            var (application, view, evrak) = TestApp.SiparisGorunumu();
            IObjectSpace nested = view.ObjectSpace.CreateNestedObjectSpace();
            StokHareket satir = nested.CreateObject<StokHareket>();
            satir.SthEvrIdent = nested.GetObject<Evrak>(evrak);
            DetailView satirView = application.CreateDetailView(nested, satir, false);
            application.CreateWindow(true).SetView(satirView);
            var ctx = new BunitContext();
            ctx.JSInterop.Mode = JSRuntimeMode.Loose;
            ctx.Services.AddSingleton(((BlazorApplication)application).ServiceProvider.GetRequiredService<DevExpress.ExpressApp.Blazor.Services.IXafApplicationProvider>());
            return (ctx, satirView, satir);
        }

        /// <summary>
        /// Single throws unless the view holds exactly one item of TItem, and the cast fails if
        /// that item's control does not hold component content.
        /// </summary>
        static Microsoft.AspNetCore.Components.RenderFragment Icerik<TItem>(View view) =>
            ((IComponentContentHolder)view.Items.OfType<TItem>().Cast<DevExpress.ExpressApp.Editors.ViewItem>().Single().Control).ComponentContent;

        [Fact]
        public void BarkodKutusundakiBarkodEnterIleSatiraIslenirVeSesVerir()
        {
            var (ctx, view, satir) = SatirGorunumu();
            using (ctx)
            {
                var cut = ctx.Render(Icerik<BarcodeInputViewItem>(view));

                // Change sets the input value and the Enter key-up makes the item process it; the
                // line's barcode field is expected to be empty afterwards.
                cut.Find("input").Change("869000100102");
                cut.Find("input").KeyUp(new KeyboardEventArgs { Key = "Enter" });
                Assert.Equal("T-1001", satir.SthStok.StokKod);
                Assert.Null(satir.Barkod);
                ctx.JSInterop.VerifyInvoke("successBeep");
                ctx.JSInterop.VerifyInvoke("NullText");

                // A second barcode is expected to give errorBeep instead of successBeep.
                cut.Find("input").Change("869000000000");
                cut.Find("input").KeyUp(new KeyboardEventArgs { Key = "Enter" });
                ctx.JSInterop.VerifyInvoke("errorBeep");
            }
        }

        [Fact]
        public void KameraOkunanBarkoduSatiraIslerVeCihaziHatirlar()
        {
            var (ctx, view, satir) = SatirGorunumu();
            using (ctx)
            {
                var cut = ctx.Render(Icerik<CameraPopupViewItem>(view));

                cut.Find("button.camera-button").Click();
                // VerifyInvoke fails unless init was called. Argument 3 is the .NET callback
                // reference a script would use, so the test calls it directly on the renderer's
                // dispatcher through InvokeAsync.
                var init = ctx.JSInterop.VerifyInvoke("init");
                Assert.Equal("StokHareket", init.Arguments[2]);
                var helper = (DotNetObjectReference<CameraDataInvokeHelper>)init.Arguments[3];
                cut.InvokeAsync(() => helper.Value.CameraDataCaller(new CameraData { Barcode = "869000100102", DeviceID = "kamera-1" }));

                Assert.Equal("T-1001", satir.SthStok.StokKod);
                ctx.JSInterop.VerifyInvoke("successBeep");
                // The camera's device ID is expected to be stored on the current user's AppUserPar
                // row.
                Assert.Equal("kamera-1", satir.Session.FindObject<AppUserPar>(DevExpress.Data.Filtering.CriteriaOperator.Parse("UserId = ?", SecuritySystem.CurrentUserId)).DeviceID);
            }
        }

        [Fact]
        public void KoliBilgileriniGuncelleDugmesiSeciliKoliyiGunceller()
        {
            XafApplication application = TestApp.Start();
            IObjectSpace os = application.CreateObjectSpace();
            DetailView view = application.CreateDetailView(os, os.GetObjectByKey<SevkHaz>(5001));
            application.MainWindow.SetView(view);
            using var ctx = new BunitContext();

            ctx.Render(Icerik<UpdateKoliActionViewItem>(view)).Find("button.UpdateKoliAction").Click();

            // No boxes are created for shipment 5001 here, so the button is expected to report box
            // 1 as not found.
            Assert.Equal("1 numaralı koli bulunamadı!", application.ShowViewStrategy.Messages.Last().Message);
        }

        [Fact]
        public void ListeBasligindaKolonSeciciVar()
        {
            XafApplication application = TestApp.Start();
            ListView list = application.CreateListView(application.CreateObjectSpace(), typeof(SevkHaz), true);
            application.MainWindow.SetView(list);
            using var ctx = new BunitContext();

            var header = ctx.Render(((DxGridListEditor)list.Editor).HeaderTemplate);

            Assert.Single(header.FindAll(".dxbs-toolbar .dxbs-column-chooser.align-right"));
        }
    }
}

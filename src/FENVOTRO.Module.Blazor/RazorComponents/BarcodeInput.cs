/*
 * Renders a DevExpress text box that takes a barcode for a view showing a StokHareket or
 * SevkHazOzet object. When certain keys are released, the entered text is copied into the current
 * object's Barkod property. A success or error beep is then requested through JavaScript,
 * depending on Helper.IsBarcodeOK, and the JavaScript NullText function is called. After the first
 * render, JavaScript calls style and focus the editor, or hide it for an existing StokHareket.
 * Create lets a host place the component with its View parameter set.
 */
using System;
using System.Threading.Tasks;

using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using DevExpress.Blazor;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Blazor;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Xpo;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using FENVOTRO.Module.BusinessObjects;

namespace FENVOTRO.Module.Blazor.RazorComponents
{
    public class BarcodeInput : ComponentBase, IDisposable
    {
        /// <summary>
        /// Released in Dispose when it is not null.
        /// </summary>
        private IObjectSpace objectSpace;


        /// <summary>
        /// Builds the markup: a style block, then a DxTextBox whose text is two-way bound to
        /// TextValue, with a key-up handler and a label as its child content.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<style>\r\n    label {\r\n        font-weight: 600;\r\n    }\r\n</style>\r\n");
            __builder.OpenComponent<DxTextBox>(1);
            __builder.AddAttribute(2, "id", "InputBarkod");
            __builder.AddAttribute(3, "name", "InputBarkod");
            __builder.AddAttribute(4, "CssClass", "my-text-box");
            __builder.AddAttribute(5, "ClearButtonDisplayMode", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(DataEditorClearButtonDisplayMode.Never));
            __builder.AddAttribute(6, "NullText", "Barkod giriniz");
            // With OnLostFocus, the box pushes its text into TextValue through TextChanged when it
            // loses focus, not on each keystroke.
            __builder.AddAttribute(7, "BindValueMode", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(BindValueMode.OnLostFocus));
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(8, "onkeyup", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, new Action<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this.OnKeyUp)));
            __builder.AddAttribute(9, "Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(this.TextValue));
            __builder.AddAttribute<string>(10, "TextChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<string>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => this.TextValue = __value, this.TextValue))));
            __builder.AddAttribute(11, "TextExpression", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Expression<Func<string>>>((() => this.TextValue)));
            __builder.AddAttribute(12, "ChildContent", (RenderFragment)((__builder2) =>
            {
                __builder2.AddMarkupContent(13, "<label class=\"col-form-label barkodLabel\">Barkod</label>");
            }
            ));
            __builder.CloseComponent();
        }

        /// <summary>
        /// Host view whose ObjectTypeInfo and CurrentObject decide which business object receives
        /// the barcode. It must be set before NullText or the first render runs, because both read
        /// it without a null check.
        /// </summary>
        [Parameter]
        public View View { get; set; }
        private string TextValue { get; set; } = string.Empty;
        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        protected void OnKeyUp(KeyboardEventArgs e)
        {
            // Only these key values trigger processing; any other key, including ordinary
            // characters, leaves the object untouched.
            if (e.Key == "Enter" || e.Key == "Tab" || e.Key == "Exit" || e.Key == "NavigateNext" || e.Key == "NavigatePrevious" || e.Key == "NavigateOut")
            {
                NullText();
            }
        }
        private void NullText()
        {
            // Does nothing if the JS runtime is not injected or the view has no type info. Empty
            // text also skips all work, so Barkod is never overwritten with an empty value.
            if (JSRuntime != null && View.ObjectTypeInfo != null)
            {


                if (!string.IsNullOrEmpty(TextValue))
                {
                    // The view's object type picks the cast. For any other type the text is not
                    // stored and no beep sounds, but the JS NullText function is still invoked.
                    if (View.ObjectTypeInfo.Type == typeof(StokHareket))
                    {
                        var currentObj = (StokHareket)View.CurrentObject;
                        currentObj.Barkod = TextValue;
                        // Called only after Barkod is assigned, so Helper.IsBarcodeOK is read once
                        // the new value is in place.
                        CheckBarcode();
                    }
                    else if (View.ObjectTypeInfo.Type == typeof(SevkHazOzet))
                    {
                        var currentObj = (SevkHazOzet)View.CurrentObject;
                        currentObj.Barkod = TextValue;
                        CheckBarcode();
                    }
                    // The returned task is discarded, so the handler neither waits for the
                    // JavaScript call nor sees whether it fails.
                    _ = JSRuntime.InvokeVoidAsync("NullText");
                }

            }
        }

        private void CheckBarcode()
        {
            // The static flag picks the beep; in either branch the JS call's task is discarded.
            if (Helper.IsBarcodeOK)
            {
                _ = JSRuntime.InvokeVoidAsync("successBeep");

            }
            else
            {
                _ = JSRuntime.InvokeVoidAsync("errorBeep");
            }
        }

        protected override void OnInitialized()
        {

            NullText();
        }

        protected void OnFocusOut(FocusEventArgs e)
        {
            NullText();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Runs only on the first render; later re-renders skip the styling, focus and hide
            // calls.
            if (firstRender)
            {
                if (View.ObjectTypeInfo.Type == typeof(StokHareket))
                {
                    var currentObj = (StokHareket)View.CurrentObject;
                    // A new StokHareket gets the styled, focused editor and an existing one has it
                    // hidden, while a SevkHazOzet view always gets it styled and focused.
                    if (currentObj.IsNew)
                    {
                        await JSRuntime.InvokeAsync<string>("addBarkodCssClass");
                        await JSRuntime.InvokeAsync<string>("focusEditor");
                    }
                    else
                    {
                        await JSRuntime.InvokeAsync<string>("hide");
                    }

                }
                else if (View.ObjectTypeInfo.Type == typeof(SevkHazOzet))
                {
                    await JSRuntime.InvokeAsync<string>("addBarkodCssClass");
                    await JSRuntime.InvokeAsync<string>("focusEditor");
                }
            }
        }

        void IDisposable.Dispose()
        {
            objectSpace?.Dispose();
        }

        /// <summary>
        /// Returns a fragment that renders one BarcodeInput with the given view as its View
        /// parameter, for hosts that build UI from RenderFragments.
        /// </summary>
        public static RenderFragment Create(View view)
        {
            return delegate (RenderTreeBuilder __builder2)
            {
                __builder2.OpenComponent<BarcodeInput>(14);
                __builder2.AddAttribute(15, "View", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<View>(view));
                __builder2.CloseComponent();
            };
        }

    }

}

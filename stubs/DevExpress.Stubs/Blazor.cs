// Stand-in for DevExpress Blazor (DevExpress.Blazor) and XAF Blazor (DevExpress.ExpressApp.Blazor.*): the components
// render as plain HTML with the parameters passed; BlazorApplication carries a ServiceProvider whose IJSRuntime,
// with no browser behind it, keeps the calls made to it; the Blazor system, validation and reports modules are empty.
using System.Linq.Expressions;
using DevExpress.ExpressApp;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace DevExpress.Blazor
{
    public enum ButtonRenderStyle { Primary, Secondary, Link }
    public enum DataEditorClearButtonDisplayMode { Auto, Never }
    public enum BindValueMode { OnLostFocus, OnInput, OnDelayedInput }
    public enum ToolbarItemAlignment { Left, Right }

    public class DxButton : ComponentBase
    {
        [Parameter] public string CssClass { get; set; }
        [Parameter] public string IconCssClass { get; set; }
        [Parameter] public string Text { get; set; }
        [Parameter] public ButtonRenderStyle RenderStyle { get; set; }
        [Parameter] public EventCallback<MouseEventArgs> Click { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", $"dxbs-button {CssClass} {RenderStyle}".Trim());
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => Click.InvokeAsync(e)));
            if (IconCssClass != null) { builder.OpenElement(3, "span"); builder.AddAttribute(4, "class", IconCssClass); builder.CloseElement(); }
            builder.AddContent(5, Text);
            builder.CloseElement();
        }
    }

    public class PopupClosingEventArgs : EventArgs { public bool Cancel { get; set; } }

    public class PopupContext
    {
        public PopupContext(EventCallback closeCallback) { CloseCallback = closeCallback; }
        public EventCallback CloseCallback { get; }
    }

    public class DxPopup : ComponentBase
    {
        [Parameter] public string HeaderText { get; set; }
        [Parameter] public string CssClass { get; set; }
        [Parameter] public bool CloseOnOutsideClick { get; set; }
        [Parameter] public bool Visible { get; set; }
        [Parameter] public EventCallback<bool> VisibleChanged { get; set; }
        [Parameter] public RenderFragment<PopupContext> BodyContentTemplate { get; set; }
        [Parameter] public RenderFragment<PopupContext> FooterContentTemplate { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // CloseOnOutsideClick is kept but nothing reads it, and no overlay is rendered, so the
            // popup hides only when the parent sets Visible to false, for example through the
            // context's CloseCallback; in DevExpress a click outside closes it when that parameter
            // is true.
            if (!Visible) return;
            var context = new PopupContext(EventCallback.Factory.Create(this, () => VisibleChanged.InvokeAsync(false)));
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", $"dxbs-popup {CssClass}".Trim());
            builder.OpenElement(2, "div"); builder.AddAttribute(3, "class", "dx-popup-title"); builder.AddContent(4, HeaderText); builder.CloseElement();
            builder.AddContent(5, BodyContentTemplate?.Invoke(context));
            builder.AddContent(6, FooterContentTemplate?.Invoke(context));
            builder.CloseElement();
        }
    }

    public class DxTextBox : ComponentBase
    {
        [Parameter] public string CssClass { get; set; }
        [Parameter] public string NullText { get; set; }
        [Parameter] public DataEditorClearButtonDisplayMode ClearButtonDisplayMode { get; set; }
        [Parameter] public BindValueMode BindValueMode { get; set; }
        [Parameter] public string Text { get; set; }
        [Parameter] public EventCallback<string> TextChanged { get; set; }
        [Parameter] public Expression<Func<string>> TextExpression { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddContent(0, ChildContent);
            builder.OpenElement(1, "input");
            builder.AddMultipleAttributes(2, Attributes);
            builder.AddAttribute(3, "class", CssClass);
            builder.AddAttribute(4, "placeholder", NullText);
            builder.AddAttribute(5, "value", Text);
            // OnDelayedInput is handled like OnInput, so TextChanged fires on every input event
            // with no delay, unlike DevExpress, which waits for a pause in typing;
            // ClearButtonDisplayMode is ignored and no clear button is drawn.
            builder.AddAttribute(6, BindValueMode == BindValueMode.OnLostFocus ? "onchange" : "oninput",
                EventCallback.Factory.Create<ChangeEventArgs>(this, e => TextChanged.InvokeAsync(e.Value?.ToString())));
            builder.CloseElement();
        }
    }

    public class DxToolbar : ComponentBase
    {
        [Parameter] public RenderFragment ChildContent { get; set; }
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "dxbs-toolbar");
            builder.AddContent(2, ChildContent);
            builder.CloseElement();
        }
    }

    public class DxDataGridColumnChooserToolbarItem : ComponentBase
    {
        [Parameter] public ToolbarItemAlignment Alignment { get; set; }
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Renders only a labelled button with no click handler, so it never opens a column
            // chooser as the DevExpress grid item does.
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", $"dxbs-column-chooser align-{Alignment.ToString().ToLowerInvariant()}");
            builder.AddContent(2, "Column Chooser");
            builder.CloseElement();
        }
    }
}

namespace DevExpress.ExpressApp.Blazor
{
    public interface IComponentContentHolder
    {
        RenderFragment ComponentContent { get; }
    }

    /// <summary>No browser stands behind it: every call is kept in Calls, and the result is the type's default.</summary>
    public class RecordingJSRuntime : IJSRuntime
    {
        public List<(string identifier, object[] args)> Calls { get; } = new();
        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object[] args) { Calls.Add((identifier, args)); return ValueTask.FromResult(default(TValue)); }
        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object[] args) => InvokeAsync<TValue>(identifier, args);
    }

    public class BlazorApplication : XafApplication
    {
        public BlazorApplication()
        {
            ServiceProvider = new ServiceCollection().AddSingleton<IJSRuntime, RecordingJSRuntime>()
                .AddSingleton<Services.IXafApplicationProvider>(new XafApplicationProvider(this)).BuildServiceProvider();
        }
        public IServiceProvider ServiceProvider { get; set; }
        protected override DevExpress.ExpressApp.Editors.ListEditor CreateListEditor() => new Editors.DxGridListEditor();
    }

    class XafApplicationProvider : Services.IXafApplicationProvider
    {
        readonly XafApplication application;
        public XafApplicationProvider(XafApplication application) { this.application = application; }
        public XafApplication GetApplication() => application;
    }
}

namespace DevExpress.ExpressApp.Blazor.Editors
{
    /// <summary>The grid of a list view; only its header template is kept (nothing is rendered).</summary>
    public class DxGridListEditor : DevExpress.ExpressApp.Editors.ListEditor
    {
        public RenderFragment HeaderTemplate { get; set; }
    }
}

namespace DevExpress.ExpressApp.Blazor.Services
{
    public interface IXafApplicationProvider
    {
        XafApplication GetApplication();
    }
}

namespace DevExpress.ExpressApp.Blazor.SystemModule
{
    public sealed class SystemBlazorModule : ModuleBase { }
}

namespace DevExpress.ExpressApp.Validation.Blazor
{
    public sealed class ValidationBlazorModule : ModuleBase { }
}

namespace DevExpress.ExpressApp.ReportsV2.Blazor
{
    public sealed class ReportsBlazorModuleV2 : ModuleBase { }
}

using DevExpress.ExpressApp.Model;

namespace FENVOTRO.Module.Blazor.Editors
{
    /// <summary>
    /// Empty marker node, so a view item can be registered against it in the application model.
    /// </summary>
    public interface IModelCameraPopupViewItem : IModelViewItem { }
}

using System;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Blazor;
using Microsoft.AspNetCore.Components;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Editors;

namespace FENVOTRO.Module.Blazor.Editors
{
    public interface IModelUpdateKoliActionViewItem : IModelViewItem { }

    /// <summary>
    /// Binds this item to the model node above, so the item appears wherever a view layout contains
    /// such a node.
    /// </summary>
    [ViewItem(typeof(IModelUpdateKoliActionViewItem))]
    public class UpdateKoliActionViewItem : ViewItem
    {
        public UpdateKoliActionViewItem(IModelViewItem model, Type objectType) : base(objectType, model.Id) { }

        protected override object CreateControlCore()
        {
            // The holder gets the whole view, not its current object, so the component reads
            // whatever the view holds when it renders.
            return new DxButtonHolder(View);
        }
        public class DxButtonHolder : IComponentContentHolder
        {
            private readonly View currentView;

            public DxButtonHolder(View _currentView)
            {
                this.currentView = _currentView;
            }

            RenderFragment IComponentContentHolder.ComponentContent
            {
                get
                {
                    // A new render fragment is built on every read of ComponentContent.
                    return RazorComponents.UpdateKoliAction.Create(currentView);
                }
            }
        }
    }
}

/*
 * Puts a Razor camera popup component into an XAF view layout. The attribute binds the item to its
 * model node type, and CreateControlCore returns a content holder. The renderer reads that
 * holder's ComponentContent, which CameraPopup.Create builds from the view captured when the
 * control was made.
 */
using System;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Blazor;
using Microsoft.AspNetCore.Components;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Editors;
using FENVOTRO.Module.BusinessObjects;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Xpo;
using DevExpress.ExpressApp.Security;
using FENVOTRO.Module.Blazor.RazorComponents;

namespace FENVOTRO.Module.Blazor.Editors
{
    [ViewItem(typeof(IModelCameraPopupViewItem))]
    public class CameraPopupViewItem : ViewItem
    {
        /// <summary>
        /// The model node's Id becomes this item's Id, and the object type passes straight to the
        /// base.
        /// </summary>
        public CameraPopupViewItem(IModelViewItem model, Type objectType) : base(objectType, model.Id) { }

        protected override object CreateControlCore()
        {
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
                    // A new fragment is built on each read, always for the view stored at
                    // construction.
                    return FENVOTRO.Module.Blazor.RazorComponents.CameraPopup.Create(currentView);
                }
            }
        }
    }
}

/*
 * Keeps Evrak detail views in step with object space events and sets discount type flags from user
 * edits. On activation it forwards save and delete notifications to the affected document objects'
 * PrxSaved and PrxDeleted. It also refreshes the view after a commit for joined documents. Once
 * controls exist, it watches four discount editors. Editing a rate field marks that discount level
 * as a rate, and editing an amount field marks it as an amount.
 */
using System;
using DevExpress.ExpressApp;
using DevExpress.Xpo;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.SystemModule;
using FENVOTRO.Module.BusinessObjects;

namespace FENVOTRO.Module.Controllers {
    public partial class EvrakController : ViewController<DetailView> {
        public EvrakController() {
            InitializeComponent();
            TargetObjectType = typeof(Evrak);
        }
        protected override void OnActivated() {
            base.OnActivated();
            View.ControlsCreated += View_ControlsCreated;
            View.ObjectSpace.Committed += ObjectSpace_Committed;
            View.ObjectSpace.ObjectSaved += ObjectSpace_ObjectSaved;
            View.ObjectSpace.ObjectDeleted += ObjectSpace_ObjectDeleted;

        }
        void ObjectSpace_Committed(object sender, EventArgs e) {
            // The refresh runs only when the current document has IsJoin set, and it re-reads the
            // view after every commit of this object space.
            if (View.CurrentObject != null && ((Evrak)View.CurrentObject).IsJoin) {
                Frame.GetController<RefreshController>().RefreshAction.DoExecute();
            }
        }
        void ObjectSpace_ObjectDeleted(object? sender, ObjectsManipulatingEventArgs e) {
            foreach (Object _object in e.Objects) {
                // IsSubclassOf is false for Evrak itself, so only objects whose types derive from
                // Evrak get PrxDeleted; other deleted objects in the batch are skipped.
                if (_object.GetType().IsSubclassOf(typeof(Evrak))) {
                    ((Evrak)_object).PrxDeleted();
                }
            }

        }
        void ObjectSpace_ObjectSaved(object sender, ObjectManipulatingEventArgs e) {
            // Same derived-type rule as for deletions: each saved object whose type derives from
            // Evrak gets PrxSaved.
            if(e.Object.GetType().IsSubclassOf(typeof(Evrak))) {
                ((Evrak)e.Object).PrxSaved();
            }
        }
        protected override void OnDeactivated() {
            View.ControlsCreated -= View_ControlsCreated;
            View.ObjectSpace.ObjectSaved -= ObjectSpace_ObjectSaved;
            View.ObjectSpace.ObjectDeleted -= ObjectSpace_ObjectDeleted;
            View.ObjectSpace.Committed -= ObjectSpace_Committed;
            // Editor handlers are removed here as well, since they were attached to individual
            // editors rather than through the view's own events.
            UnSubscribeEvents();
            base.OnDeactivated();
        }

        /// <summary>
        /// Editor subscription waits for ControlsCreated, because ControlValueChanged notifications
        /// depend on the editors' controls.
        /// </summary>
        void View_ControlsCreated(object sender, EventArgs e) {
            SubscribeEvents();
        }
        private void SubscribeEvents() {
            foreach (PropertyEditor editor in View.GetItems<PropertyEditor>()) {
                if (editor != null && (editor.PropertyName == "EvrIskOrn1" || editor.PropertyName == "EvrIskOrn2" || editor.PropertyName == "EvrIskTop1" || editor.PropertyName == "EvrIskTop2")) {
                    // An editor whose control already exists is hooked directly; otherwise hooking
                    // waits for its ControlCreated event.
                    if (editor.Control != null) {
                        editor.ControlValueChanged += PropertyEditor_ControlValueChanged;
                    } else {
                        editor.ControlCreated += PropertyEditor_ControlCreated;
                    }
                }
            }
        }

        private void UnSubscribeEvents() {
            foreach (PropertyEditor editor in View.GetItems<PropertyEditor>()) {
                if (editor != null && (editor.PropertyName == "EvrIskOrn1" || editor.PropertyName == "EvrIskOrn2" || editor.PropertyName == "EvrIskTop1" || editor.PropertyName == "EvrIskTop2")) {
                    if (editor.Control != null) {
                        editor.ControlValueChanged -= PropertyEditor_ControlValueChanged;
                    } else {
                        editor.ControlCreated -= PropertyEditor_ControlCreated;
                    }
                }
            }
        }
        void PropertyEditor_ControlCreated(object sender, EventArgs e) {
            var propertyEditor = sender as PropertyEditor;
            // ControlCreated is unhooked first, so a recreated control does not attach a second
            // value-changed handler.
            propertyEditor.ControlCreated -= PropertyEditor_ControlCreated;
            if (propertyEditor != null) {
                propertyEditor.ControlValueChanged += PropertyEditor_ControlValueChanged;
            }
        }
        void PropertyEditor_ControlValueChanged(object sender, System.EventArgs e) {
            var propertyEditor = sender as PropertyEditor;
            UpdateVeriDegisimTipi(propertyEditor.PropertyName, (Evrak)View.CurrentObject);
        }

        /// <summary>
        /// Maps the edited field to the discount type of its level. For example, a change in
        /// EvrIskOrn1 sets EvrIskTip1 to Oran, and one in EvrIskTop2 sets EvrIskTip2 to Tutar. Any
        /// other property name leaves the document unchanged.
        /// </summary>
        private void UpdateVeriDegisimTipi(string propertyName, Evrak evrak) {
            switch (propertyName) {
                case "EvrIskOrn1":
                    evrak.EvrIskTip1 = E_IskTip.Oran;
                    break;
                case "EvrIskOrn2":
                    evrak.EvrIskTip2 = E_IskTip.Oran;
                    break;
                case "EvrIskTop1":
                    evrak.EvrIskTip1 = E_IskTip.Tutar;
                    break;
                case "EvrIskTop2":
                    evrak.EvrIskTip2 = E_IskTip.Tutar;
                    break;
            }
        }
    }
}

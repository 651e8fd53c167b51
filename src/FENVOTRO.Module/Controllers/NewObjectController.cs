/*
 * Adds a save-and-new action to detail views of StokHareket and SevkHazOzet and saves or discards
 * the edited record around it. Before the action runs, a filled-in record is committed and an
 * empty one is dropped from the modified objects. The action then opens a fresh record for the
 * same parent in a nested object space of the main window's view. In a dialog, accepting follows
 * the same keep-or-discard rule, committing only when validation does not report Invalid. Each
 * view change asks the browser to focus an editor, and in StokHareket views editing SthDvzFiyat
 * resets SthFytTip to 0.
 */
using System;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Blazor;
using FENVOTRO.Module.BusinessObjects;
using Microsoft.JSInterop;
using Microsoft.Extensions.DependencyInjection;
using DevExpress.Persistent.Validation;
using System.Linq;

namespace FENVOTRO.Module.Controllers {
    public partial class NewObjectController : ViewController<DetailView> {
        /// <summary>
        /// The frame's dialog controller, kept from activation; it stays null when the frame has
        /// none.
        /// </summary>
        DialogController dialogController;
        public NewObjectController() {
            InitializeComponent();
            RegisterActions(components);
        }
        protected override void OnActivated() {
            base.OnActivated();
            // The keyed Active vote is cleared first, so the action shows only for the two
            // supported types; SevkHazOzet views also get the caption "Yeni Koli".
            saveAndNewAction.Active["Active"] = false;
            if (View.ObjectTypeInfo.Type == typeof(StokHareket)) {
                saveAndNewAction.Active["Active"] = true;
                View.ControlsCreated += View_ControlsCreated;
            } else if (View.ObjectTypeInfo.Type == typeof(SevkHazOzet)) {
                saveAndNewAction.Active["Active"] = true;
                saveAndNewAction.Caption = "Yeni Koli";
            }
            if (this.View.ObjectTypeInfo.Type == typeof(StokHareket) || this.View.ObjectTypeInfo.Type == typeof(SevkHazOzet)) {
                Frame.ViewChanged+= Frame_ViewChanged;
                dialogController = Frame.GetController<DialogController>();
                if (dialogController != null) {
                    dialogController.Accepting += DialogController_Accepting;
                    // The dialog saves on accept; before that, the Accepting handler below either
                    // drops an empty record from the modified objects or commits a valid one.
                    dialogController.SaveOnAccept = true;
                }
            }
        }


        protected override void OnDeactivated() {
            if (this.View.ObjectTypeInfo.Type == typeof(StokHareket) || this.View.ObjectTypeInfo.Type == typeof(SevkHazOzet)) {
                View.ControlsCreated -= View_ControlsCreated;
                Frame.ViewChanged -= Frame_ViewChanged;
                var dialogController = Frame.GetController<DialogController>();
                if (dialogController != null) {
                    dialogController.Accepting -= DialogController_Accepting;
                }
            }
            // Only StokHareket views attach editor handlers, so only they unhook them.
            if (this.View.ObjectTypeInfo.Type == typeof(StokHareket)) {
                UnSubscribeEvents();
            }
            base.OnDeactivated();
        }
        void View_ControlsCreated(object sender, EventArgs e) {
            SubscribeEvents();
        }
        /// <summary>
        /// Calls the browser-side JavaScript function focusEditor through the Blazor application's
        /// IJSRuntime; the returned task is not awaited.
        /// </summary>
        void Frame_ViewChanged(object sender, ViewChangedEventArgs e) {
            ((BlazorApplication)Application).ServiceProvider.GetRequiredService<IJSRuntime>().InvokeAsync<string>("focusEditor");
        }
        void SaveAndNewAction_Executing(object sender, System.ComponentModel.CancelEventArgs e) {
            var objectSpace = View.ObjectSpace;
            // A record is saved or discarded only when there is a current object in edit mode;
            // otherwise pending changes are left untouched.
            if (this.View.CurrentObject != null && this.View.ViewEditMode == DevExpress.ExpressApp.Editors.ViewEditMode.Edit) {
                if (View.ObjectTypeInfo.Type == typeof(StokHareket)) {
                    // A StokHareket counts as filled in once SthStok is set, and a SevkHazOzet
                    // once SvoMiktar is nonzero. An empty record is removed from the modified
                    // objects instead of being committed.
                    if (((StokHareket)View.CurrentObject).SthStok != null) {
                        objectSpace.CommitChanges();
                    } else {
                        objectSpace.RemoveFromModifiedObjects(View.CurrentObject);
                    }
                } else if (View.ObjectTypeInfo.Type == typeof(SevkHazOzet)) {
                    if (((SevkHazOzet)View.CurrentObject).SvoMiktar != 0) {
                        objectSpace.CommitChanges();
                    } else {
                        objectSpace.RemoveFromModifiedObjects(View.CurrentObject);
                    }
                }
            }
        }
        void SaveAndNewAction_Execute(object sender, SimpleActionExecuteEventArgs e) {
            // The nested object space comes from the main window's view, not from this view, so
            // the new record is created alongside the objects that window is editing.
            IObjectSpace nestedObjectSpace = this.Application.MainWindow.View.ObjectSpace.CreateNestedObjectSpace();
            if (View.ObjectTypeInfo.Type == typeof(StokHareket)) {
                Evrak evrak = ((StokHareket)View.CurrentObject).SthEvrIdent;
                StokHareket stokHareket = nestedObjectSpace.CreateObject<StokHareket>();
                // GetObject brings the parent document into the nested space, so the new record
                // links to that space's copy.
                stokHareket.SthEvrIdent = nestedObjectSpace.GetObject<Evrak>(evrak);
                DetailView detailView = this.Application.CreateDetailView(nestedObjectSpace, stokHareket, false);
                // The frame's current view is cleared first; the new detail view is set only when
                // that call returns true.
                if (this.Frame.SetView(null, true, null, false)) {
                    this.Frame.SetView(detailView);
                }
            }
            if (View.ObjectTypeInfo.Type == typeof(SevkHazOzet)) {
                SevkHaz evrak = ((SevkHazOzet)View.CurrentObject).SvoEvrIdent;
                SevkHazOzet sevkHazOzet = nestedObjectSpace.CreateObject<SevkHazOzet>();
                sevkHazOzet.SvoEvrIdent = nestedObjectSpace.GetObject<SevkHaz>(evrak);
                // The box number is the count of the parent's SevkHazOzetler collection in the
                // nested space, read after the parent is assigned.
                sevkHazOzet.SvoKoliNo = sevkHazOzet.SvoEvrIdent.SevkHazOzetler.Count;
                DetailView detailView = this.Application.CreateDetailView(nestedObjectSpace, sevkHazOzet, false);
                if (Frame.SetView(null, true, null, false)) {
                    Frame.SetView(detailView);
                }
            }           
        }
        void DialogController_Accepting(object sender, DialogControllerAcceptingEventArgs e) {
            if (View.ObjectTypeInfo.Type == typeof(StokHareket)) {
                // Same keep-or-discard rule as SaveAndNewAction_Executing, plus validation in the
                // Save context; an Invalid result leaves the changes uncommitted.
                if (((StokHareket)View.CurrentObject).SthStok == null) {
                    this.View.ObjectSpace.RemoveFromModifiedObjects(this.View.CurrentObject);
                } else if (Validator.RuleSet.ValidateTarget(View.ObjectSpace, View.CurrentObject, DefaultContexts.Save).State != DevExpress.Persistent.Validation.ValidationState.Invalid) {
                    View.ObjectSpace.CommitChanges();
                }
            }
            if (View.ObjectTypeInfo.Type == typeof(SevkHazOzet)) {
                if (((SevkHazOzet)View.CurrentObject).SvoMiktar == 0) {
                    View.ObjectSpace.RemoveFromModifiedObjects(View.CurrentObject);
                    // For an empty box, this also finds the SevkHaz selected in the main window's
                    // detail view and sets SvoMiktar and SvoParca to zero on its box with the same
                    // SvoIdent.
                    var sevkHaz = (((BlazorApplication)Frame.Application).MainWindow.View as DetailView)?.SelectedObjects.OfType<SevkHaz>().FirstOrDefault();
                    if (sevkHaz != null) {
                        var sevkHazOzet = sevkHaz.SevkHazOzetler.FirstOrDefault(x => x.SvoIdent == ((SevkHazOzet)View.CurrentObject).SvoIdent);
                        if (sevkHazOzet != null) {
                            sevkHazOzet.SvoMiktar = 0;
                            sevkHazOzet.SvoParca = 0;
                        }
                    }
                } else if (Validator.RuleSet.ValidateTarget(View.ObjectSpace, View.CurrentObject, DefaultContexts.Save).State != DevExpress.Persistent.Validation.ValidationState.Invalid) {
                    View.ObjectSpace.CommitChanges();
                }
            }
        }
        /// <summary>
        /// Value changes are hooked once the editor's control exists; ControlCreated is unhooked
        /// first, so a recreated control does not add a second handler.
        /// </summary>
        void PropertyEditor_ControlCreated(object sender, EventArgs e) {
            var propertyEditor = sender as PropertyEditor;
            propertyEditor.ControlCreated -= PropertyEditor_ControlCreated;
            if (propertyEditor != null) {
                propertyEditor.ControlValueChanged += PropertyEditor_ControlValueChanged;
            }
        }
        void PropertyEditor_ControlValueChanged(object sender, EventArgs e) {
            var propertyEditor = sender as PropertyEditor;
            UpdateFiyatTipi(propertyEditor, (StokHareket)View.CurrentObject);
        }
        private void SubscribeEvents() {
            foreach (PropertyEditor editor in View.GetItems<PropertyEditor>()) {
                // Only the SthDvzFiyat editor is watched.
                if (editor != null && editor.PropertyName == "SthDvzFiyat") {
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
                if (editor != null && editor.PropertyName == "SthDvzFiyat") {
                    if (editor.Control != null) {
                        editor.ControlValueChanged -= PropertyEditor_ControlValueChanged;
                    } else {
                        editor.ControlCreated -= PropertyEditor_ControlCreated;
                    }
                }
            }
        }
        /// <summary>
        /// Any edit of SthDvzFiyat sets SthFytTip to 0; any other property name falls through with
        /// no change.
        /// </summary>
        private void UpdateFiyatTipi(PropertyEditor propertyEditor, StokHareket stokHareket) {
            switch (propertyEditor.PropertyName) {
                case "SthDvzFiyat":
                    stokHareket.SthFytTip = 0;
                    break;
            }
        }


    }
}

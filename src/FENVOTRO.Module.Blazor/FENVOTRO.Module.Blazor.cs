/*
 * Registers the Blazor-side XAF module. It declares which modules must load with it and
 * contributes no database updaters. On setup it sends per-user model differences to a database
 * store.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Blazor.SystemModule;
using DevExpress.ExpressApp.Updating;
using DevExpress.ExpressApp.ReportsV2.Blazor;
using DevExpress.ExpressApp.Validation.Blazor;
using DevExpress.Persistent.BaseImpl;


namespace FENVOTRO.Module.Blazor {
    [ToolboxItemFilter("Xaf.Platform.Blazor")]
    public sealed class FENVOTROBlazorModule : ModuleBase {
        private IContainer components;
        /// <summary>
        /// Handles the application's custom user model difference store event. Setting Handled
        /// makes XAF use this ModelDifference-backed database store, tagged "Blazor", in place of
        /// its default store.
        /// </summary>
        private void Application_CreateCustomUserModelDifferenceStore(object sender, CreateCustomModelDifferenceStoreEventArgs e) {
            e.Store = new ModelDifferenceDbStore((XafApplication)sender, typeof(ModelDifference), false, "Blazor");
            e.Handled = true;
        }
        public FENVOTROBlazorModule() {
            // XAF loads every type added here as a dependency of this module, so the shared
            // business module and the Blazor system, validation and reports modules are present
            // alongside it.
            var requiredModuleTypes = this.RequiredModuleTypes;
            requiredModuleTypes.Add(typeof(FENVOTROModule));
            requiredModuleTypes.Add(typeof(SystemBlazorModule));
            requiredModuleTypes.Add(typeof(ValidationBlazorModule));
            requiredModuleTypes.Add(typeof(ReportsBlazorModuleV2));
        }
        public override IEnumerable<ModuleUpdater> GetModuleUpdaters(IObjectSpace objectSpace, Version versionFromDB) {
            // Returning the empty set means this module contributes no schema or data updates when
            // the database version is checked.
            return ModuleUpdater.EmptyModuleUpdaters;
        }
        public override void Setup(XafApplication application) {
            base.Setup(application);
            // The handler is attached in Setup so it is bound to this application instance.
            application.CreateCustomUserModelDifferenceStore += Application_CreateCustomUserModelDifferenceStore;
        }
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}

namespace FENVOTRO.Module.Controllers {
    partial class NewObjectController {
        private System.ComponentModel.IContainer components;
        private DevExpress.ExpressApp.Actions.SimpleAction saveAndNewAction;

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.saveAndNewAction = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            this.saveAndNewAction.ImageName = "Shopping_Barcode";
            this.saveAndNewAction.PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.CaptionAndImage;
            this.saveAndNewAction.Caption = "Yeni Barkot";
            this.saveAndNewAction.Category = ((DevExpress.Persistent.Base.PredefinedCategory)21).ToString();
            this.saveAndNewAction.Id = "saveAndNewAction";
            this.saveAndNewAction.Executing += new System.ComponentModel.CancelEventHandler(this.SaveAndNewAction_Executing);
            this.saveAndNewAction.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.SaveAndNewAction_Execute);
            this.TargetViewType = DevExpress.ExpressApp.ViewType.DetailView;
        }
    }
}

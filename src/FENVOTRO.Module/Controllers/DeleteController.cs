/*
 * Guards deletion of SevkHazOzet boxes. When only some boxes of a shipment are deleted, they must
 * be the highest-numbered ones; otherwise an error message is shown and the delete is cancelled.
 * The controller hooks the standard delete controller's Deleting event on activation and unhooks
 * it on deactivation.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Editors;
using DevExpress.Xpo;
using FENVOTRO.Module.BusinessObjects;

namespace FENVOTRO.Module.Controllers {
    public partial class DeleteController : ViewController {
        public DeleteController() {
            InitializeComponent();
            TargetObjectType = typeof(SevkHazOzet);
        }
        protected override void OnActivated() {
            base.OnActivated();
            Frame.GetController<DeleteObjectsViewController>().Deleting += DeleteController_Deleting;
        }
        protected override void OnDeactivated() {
            Frame.GetController<DeleteObjectsViewController>().Deleting -= DeleteController_Deleting;
            base.OnDeactivated();
        }

        private void DeleteController_Deleting(object? sender, DeletingEventArgs e) {
            var sevkHazOzet = (SevkHazOzet)e.Objects[0];
            // The check runs only when some boxes of the parent remain, so deleting every box
            // skips it. The first selected object's parent stands for all of them. For example,
            // with boxes 1–5 and boxes 4 and 5 selected, box 5 and then box 4 each match the
            // current last box and are removed, so the delete goes ahead. Selecting box 3 alone is
            // cancelled, because the last box is 5.
            if (sevkHazOzet.SvoEvrIdent.SevkHazOzetler.Count > e.Objects.Count) {
                var silinecekler = new List<SevkHazOzet>();
                foreach (SevkHazOzet item in e.Objects) {
                    silinecekler.Add(item);
                }

                var kalanlar = new List<SevkHazOzet>();
                kalanlar.AddRange(sevkHazOzet.SvoEvrIdent.SevkHazOzetler.OrderBy(x => x.SvoKoliNo));
                foreach (var item in silinecekler.OrderByDescending(x=>x.SvoKoliNo)) {
                    if(kalanlar.Last().SvoKoliNo == item.SvoKoliNo) {
                        kalanlar.Remove(item);
                    } else {
                        var message = Helper.GetLocalized("SonKolilerSilinebilir");
                        Helper.Message(InformationType.Error, message);
                        e.Cancel = true;
                        break;
                    }
                    
                }
                    

            }
        }
    }
}

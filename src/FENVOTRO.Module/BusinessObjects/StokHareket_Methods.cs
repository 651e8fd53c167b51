/*
 * Works out the size-level data of a stock line. It resolves a barcode into a stock or Asorti,
 * loads Asorti ratios and per-size warehouse stock through stored procedures, and merges them into
 * BedenHareket rows. It also fetches the price, exchange rate and KDV rate. The in-memory
 * BedenStokList and AsortiDetList are shared between the loaders and UpdateBedenDetList, which
 * reloads warehouse stock when its list is empty and relies on UpdateAsortiDetList having filled
 * the ratios. CustomDeleteObjects handles removal by offsetting this line's size quantities
 * against the document's other active lines of the same stock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Utils;
using DevExpress.Xpo;
using System.Data;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.Editors;
using DevExpress.Persistent.Validation;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp.Model;
using DevExpress.Xpo.DB;

namespace FENVOTRO.Module.BusinessObjects
{
    public partial class StokHareket : XPCustomObject
    {
        /// <summary>
        /// For each active size row of this line, rows with the same BdnYat and BdnDik on other
        /// active lines of the same stock are consumed in turn until this row's quantity is used
        /// up.
        /// </summary>
        public void CustomDeleteObjects(bool message = true)
        {
            if (this.SthEvrIdent != null)
            {
                //sipariş stoklarına ters miktar decagaktır
                List<StokHareket> shsHare = this.SthEvrIdent.StokHareketler.Where(x => x.SthStok == this.SthStok
                && x.SthStatu == 'A' && x.SthIdent != this.SthIdent).ToList();

                // Only positive, active size rows of the other lines take part in the offset.
                List<BedenHareket> shsBdnHare = new List<BedenHareket>();
                foreach (StokHareket item in shsHare)
                {
                    shsBdnHare.AddRange(item.BedenDetList.Where(x => x.BdnMiktar > 0 && x.BdnStatu == 'A'));
                }
                if (shsBdnHare.Count > 0)
                {
                    /* 
                    * Miktarlardan yüksek olana en yakın olana göre böl, 
                    * istenilen miktar o miktardan küçükse alana bu miktarı fazlaysa oransal bölüyor 
                    */
                    foreach (BedenHareket delBdn in BedenDetList.Where(x => x.BdnMiktar > 0 && x.BdnStatu == 'A'))
                    {
                        foreach (BedenHareket shsBdn in shsBdnHare.Where(x => x.BdnStatu == 'A' && x.BdnYat.Trim() == delBdn.BdnYat.Trim() && x.BdnDik.Trim() == delBdn.BdnDik.Trim()))
                        {
                            // Whichever side is smaller is zeroed and subtracted from the other.
                            // If another line has 4 and this one 6, this becomes 2 and the other
                            // 0. If the other has 10 and this 6, the other becomes 4 and this 0.
                            if (shsBdn.BdnMiktar != 0 && delBdn.BdnMiktar != 0)
                            {
                                if (shsBdn.BdnMiktar - delBdn.BdnMiktar <= 0)
                                {
                                    delBdn.BdnMiktar -= shsBdn.BdnMiktar;
                                    shsBdn.BdnMiktar = 0;
                                }
                                else
                                {
                                    shsBdn.BdnMiktar -= delBdn.BdnMiktar;
                                    delBdn.BdnMiktar = 0;
                                }
                            }
                        }
                    }
                    //Gitmiş olan miktarlardan 0 olanları sil
                    foreach (BedenHareket del in shsBdnHare.Where(x => x.BdnStatu == 'A' && x.BdnMiktar == 0))
                    {
                        // Size rows on other lines that were used up are marked 'X' and deleted.
                        del.BdnStatu = 'X';
                        this.Session.Delete(del);
                    }

                    //miktarları sıfır beden miktar toplamları sıfır olanlar siliniyor
                    foreach (StokHareket del in shsHare.Where(x => x.SthStatu == 'A' && x.BedenDetList.Sum(y => y.BdnMiktar) <= 0))
                    {
                        // Other lines whose size rows now sum to 0 or less are marked 'X', deleted
                        // and removed from the parent's collection.
                        del.SthStatu = 'X';
                        this.Session.Delete(del);
                        this.SthEvrIdent.StokHareketler.Remove(del);
                    }
                }
                else if (message)
                {
                    // No matching size rows were found on other lines, so the SiparisteYok message
                    // is shown with the stock code.
                    string msg = Helper.GetLocalized("SiparisteYok", this.SthStok.StokKod);
                    Helper.Message(InformationType.Error, msg);
                }

                // This line and its size rows are only marked 'X' here; the Session.Delete calls
                // above apply to the other lines.
                this.SthStatu = 'X';
                foreach (BedenHareket item in this.BedenDetList)
                {
                    item.BdnStatu = 'X';
                }

                // Every line of the document then recalculates SthMiktar from its active size
                // rows.
                foreach (StokHareket item in this.SthEvrIdent.StokHareketler)
                {
                    item.UpdateTotal(true);
                }
            }
        }

        /// <summary>
        /// Writes the backing field directly, so the SthMiktar setter's net and parent-total
        /// updates do not run; raising OnChanged is optional. A null or empty size list leaves
        /// SthMiktar unchanged. Active rows of 2 and 3 plus an 'X' row of 4 give 5.
        /// </summary>
        public void UpdateTotal(bool forceChangeEvents)
        {
            if (BedenDetList != null)
            {
                if (BedenDetList.Count > 0)
                {
                    double oldValue = _SthMiktar;
                    _SthMiktar = BedenDetList.Where(s => s.BdnStatu == 'A').Select(s => s.BdnMiktar).Sum();

                    if (forceChangeEvents)
                    {
                        OnChanged("SthMiktar", oldValue, _SthMiktar);
                    }
                }
            }
        }
        public void UpdateEvrData(Evrak sthEvrIdent)
        {
            SthTip = sthEvrIdent.EvrTip;
            SthTarih = sthEvrIdent.EvrTarih;
            SthDepo = sthEvrIdent.EvrDepo;
            SthCari = sthEvrIdent.EvrCari;

            if (Session.IsNewObject(this))
            {
                // For new lines only, the operation sign comes from the document type. If no row
                // number is set yet, it becomes one past the active line count (3 active lines
                // give 4).
                SthIslem = Helper.GetSthIslem(sthEvrIdent.EvrTip);

                if (SthSatirNo == 0)
                {
                    SthSatirNo = sthEvrIdent.StokHareketler.Count(s => s.SthStatu == 'A') + 1;
                }
            }
        }

        /// <summary>
        /// Barkoda göre stok ve asorti bilgilerini yerine doldurur 
        /// </summary>
        /// <param name="barkod"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool GetSthStokData(string barkod, out string msg)
        {
            msg = String.Empty;
            // Reset before each lookup; only the Asorti branch sets it to true.
            AstBarVar = false; //astarıysa true yapıyoruz
            if (String.IsNullOrEmpty(barkod))
            {
                // An empty barcode counts as success and changes nothing.
                return true;
            }

            if (!String.IsNullOrEmpty(barkod))
            {
                // Cuts the scan to the configured length, so a 15-character scan with length 13
                // keeps the first 13. A length of 0 keeps the scan as it is.
                int barcodeLength = Helper.GetBarLength(this.Session, this.GetUserPar());
                if (barcodeLength != 0)
                {
                    if (barkod.Length >= barcodeLength)
                    {
                        //Ek olarak okutulan kırkmayı engeller..
                        barkod = barkod.Substring(0, barcodeLength);
                    }
                }

                // The barcode is passed as a query parameter. Column 0 of the result is the stock
                // ident and column 1 its StokTip.
                string sStokBarKod = "select BarStkIdent,StokTip from StokBarKod a join Stoklar b on a.BarStkIdent=b.StokIdent where BarCode = @barkod ";
                SelectedData sprocData = this.Session.ExecuteQuery(sStokBarKod, new string[] { "@barkod" }, new object[] { barkod });

                if (sprocData != null && sprocData.ResultSet[0].Rows.Count() > 0)
                {
                    bool result = false;
                    E_StokTip stkTip = (E_StokTip)Convert.ToByte(sprocData.ResultSet[0].Rows[0].Values[1]);
                    // A Ticari stock becomes SthStok directly. An Asorti stock becomes AstIdent,
                    // and its component stock is read from StkMixEvr and StkMixDet using the first
                    // value ExecuteScalar returns. AstIdent is set before SthStok, so the SthStok
                    // setter, with AstBarVar true, keeps it and builds the size rows for it.
                    if (stkTip == E_StokTip.Ticari)
                    {
                        AstBarVar = false;
                        SthStok = Session.GetObjectByKey<Stoklar>(sprocData.ResultSet[0].Rows[0].Values[0]);
                        result = true;
                    }
                    else if (stkTip == E_StokTip.Asorti)
                    {
                        AstBarVar = true;
                        AstIdent = Session.GetObjectByKey<Stoklar>(sprocData.ResultSet[0].Rows[0].Values[0]);
                        if (AstIdent != null)
                        {
                            string sStokBarKod1 = $"select b.MxdStkId from StkMixEvr a join StkMixDet b on a.MxeIdent = b.MxdEvrId " +
                                            $"where a.MxeStkId = {AstIdent.StokIdent} ";
                            object idn = Session.ExecuteScalar(sStokBarKod1);
                            if (idn != null)
                            {
                                SthStok = Session.GetObjectByKey<Stoklar>(idn);
                                result = true;
                            }
                            else
                            {
                                msg = Helper.GetLocalized("Bulunamadi", CaptionHelper.GetMemberCaption(this.GetType(), nameof(SthStok)));
                                result = false;
                            }
                        }
                        else
                        {
                            msg = Helper.GetLocalized("Bulunamadi", CaptionHelper.GetMemberCaption(this.GetType(), nameof(AstIdent)));
                            result = false;
                        }
                    }
                    // A StokTip other than Ticari or Asorti returns false with an empty message.
                    return result;
                }
                else
                {
                    // Unknown barcode: stock, Asorti, quantities and price are cleared before the
                    // failure is reported.
                    SthStok = null;
                    AstIdent = null;
                    AstMiktar = 0;
                    SatStkMiktar = 0;
                    SthDvzFiyat = 0;
                    msg = Helper.GetLocalized("Bulunamadi", CaptionHelper.GetMemberCaption(this.GetType(), nameof(SthStok)));
                    return false;
                }
            }
            else
            {
                msg = Helper.GetLocalized("GecersizBarkod", barkod);
                return false;
            }
        }

        void UpdateAsortiList()
        {
            if (IsSaving || IsLoading)
            {
                return;
            }
            if (Session != null && SthStok != null)
            {
                if (AsortiList == null)
                {
                    AsortiList = new List<Stoklar>();
                }
                else
                {
                    AsortiList.Clear();
                }

                // Unless the Asorti came from a barcode, the list is loaded through
                // FENVOTRO_AsrStkIdSel2. On a new line the first row also becomes AstIdent, and
                // stocks already in the list are skipped.
                if (!AstBarVar)
                {
                    SelectedData sprocData = this.Session.ExecuteSproc("FENVOTRO_AsrStkIdSel2", new OperandValue[]
                        {
                        new OperandParameter("@StokId", SthStok.StokIdent)});

                    int i = 0;
                    foreach (SelectStatementResultRow item in sprocData.ResultSet[0].Rows)
                    {
                        Stoklar asorti = this.Session.GetObjectByKey<Stoklar>(Convert.ToInt32(item.Values[0]));
                        if (i == 0 && Session.IsNewObject(this))
                        {
                            AstIdent = asorti;
                        }
                        if (!AsortiList.Any(x => x.StokIdent == asorti.StokIdent))
                        {
                            AsortiList.Add(asorti);
                        }
                        i++;
                    }
                }

                // With an Asorti chosen, ratios and size rows are refreshed. Without one the list
                // is dropped and both set counts go to 0.
                if (AstIdent != null)
                {
                    UpdateAsortiDetList();
                    UpdateBedenDetList();
                }
                else
                {
                    AsortiList = null;
                    AstMiktar = 0;
                    SatStkMiktar = 0;
                }
            }
        }
        void UpdateAsortiDetList()
        {
            if (IsSaving || IsLoading)
            {
                return;
            }
            if (AsortiDetList == null)
            {
                AsortiDetList = new List<AsortiDet>();
            }
            else
            {
                AsortiDetList.Clear();
            }
            if (AstIdent != null)
            {
                SelectedData sprocData = Session.ExecuteSproc("FENVOTRO_GetAsrDet", new OperandValue[]
                                {
                                    new OperandParameter("@AsrStkId", AstIdent.StokIdent)
                                });

                foreach (SelectStatementResultRow item in sprocData.ResultSet[0].Rows)
                {
                    // Columns 1 and 2 are the size keys, trimmed for later matching, and column 3
                    // is the ratio.
                    AsortiDetList.Add(new AsortiDet() { BdnYat = item.Values[1].ToString().Trim(), BdnDik = item.Values[2].ToString().Trim(), Asorti = Convert.ToDouble(item.Values[3]) });
                }
            }
        }

        void UpdateBedenStokList()
        {
            if (IsSaving || IsLoading)
            {
                return;
            }
            if (BedenStokList == null)
            {
                BedenStokList = new List<BedenStok>();
            }
            else
            {
                BedenStokList.Clear();
            }

            if (Session != null && SthStok != null)
            {
                // @Depo is null when TumDepolar is set, so stock from all warehouses is requested;
                // otherwise only the line's warehouse is used. The season comes from the parent
                // document.
                bool TumDepolar = GetUserPar().TumDepolar;
                SelectedData sprocData = Session.ExecuteSproc("FENVOTRO_GetSatStok", new OperandValue[]
                    {
                            new OperandParameter("@Stok", SthStok?.StokIdent),
                            new OperandParameter("@Depo", (!TumDepolar)?SthDepo?.CariIdent: null),
                            new OperandParameter("@Sezon", SthEvrIdent?.EvrSezn)
                    });

                foreach (SelectStatementResultRow item in sprocData.ResultSet[0].Rows)
                {
                    BedenStokList.Add(new BedenStok() { BdnYat = item.Values[0].ToString().Trim(), BdnDik = item.Values[1].ToString().Trim(), StkMiktar = Convert.ToDouble(item.Values[2]) });
                }
            }
        }

        /// <summary>
        /// Merges ratios, warehouse stock and existing BedenHareket rows. updAst reloads the ratios
        /// first if they are empty. updAstMiktar0 forces the BdnMiktar of existing rows to 0 when
        /// AstMiktar is 0 or null.
        /// </summary>
        public void UpdateBedenDetList(bool updAst = false, bool updAstMiktar0 = false)
        {
            if (this.Session != null)
            {
                if (AstIdent != null)
                {
                    if (updAst)
                    {
                        if (AsortiDetList == null || AsortiDetList.Count == 0)
                        {
                            UpdateAsortiDetList();
                        }
                    }
                    // Warehouse stock is reloaded only when the list is empty, so cached data is
                    // reused until the stock changes.
                    if (BedenStokList == null || BedenStokList.Count == 0)
                    {
                        UpdateBedenStokList();
                    }
                    if (BedenStokList != null && BedenStokList.Count > 0)
                    {
                        foreach (AsortiDet astDet in AsortiDetList)
                        {
                            BedenStok bdnStok = BedenStokList.FirstOrDefault(x => x.BdnYat.Trim() == astDet.BdnYat.Trim() && x.BdnDik.Trim() == astDet.BdnDik.Trim());
                            if (bdnStok != null)
                            {
                                // Whole sets available per size are floor(stock / ratio): 17 in
                                // stock at ratio 3 gives 5. Sizes that are in the ratio list but
                                // not in stock are added with 0 stock.
                                bdnStok.Asorti = astDet.Asorti;
                                bdnStok.AstMiktar = (bdnStok.StkMiktar != 0) ? Math.Floor(bdnStok.StkMiktar / bdnStok.Asorti) : 0;
                            }
                            else
                            {
                                //depoda yoksa 0
                                bdnStok = new BedenStok();
                                bdnStok.BdnYat = astDet.BdnYat;
                                bdnStok.BdnDik = astDet.BdnDik;
                                bdnStok.Asorti = astDet.Asorti;
                                bdnStok.AstMiktar = 0;
                                bdnStok.StkMiktar = 0;
                                BedenStokList.Add(bdnStok);
                            }
                        }

                        foreach (BedenStok bdn in BedenStokList)
                        {
                            // Sizes in stock that are not part of the Asorti get ratio 0, which
                            // leaves them out of the minimum below.
                            if (!AsortiDetList.Any(x => x.BdnYat.Trim() == bdn.BdnYat.Trim() && x.BdnDik.Trim() == bdn.BdnDik.Trim()))
                            {
                                bdn.Asorti = 0;
                                bdn.AstMiktar = 0;
                            }
                        }
                        // The line's available sets are limited by the scarcest size, less the
                        // sets already taken: sizes giving 5, 8 and 6 with AstMiktar 2 leave 3.
                        SatStkMiktar = BedenStokList.Where(x => x.Asorti > 0).Min(x => x.AstMiktar);

                        if (AstMiktar != null)
                        {
                            SatStkMiktar -= (double)AstMiktar;
                        }
                    }
                }
                else
                {
                    if (BedenStokList != null)
                    {
                        foreach (BedenStok item in BedenStokList)
                        {
                            // Without an Asorti, all ratios are cleared, AstMiktar is set to 0,
                            // and SatStkMiktar becomes the summed stock of the active size rows.
                            item.Asorti = 0;
                            item.AstMiktar = 0;
                        }

                        AstMiktar = 0;
                        SatStkMiktar = BedenDetList.Where(x => x.BdnStatu == 'A').Select(x => x.StkMiktar).Sum();
                        if (AstMiktar != null)
                        {
                            SatStkMiktar -= (double)AstMiktar;
                        }
                    }
                }

                if (BedenStokList != null)
                {
                    foreach (BedenStok bdnStok in BedenStokList)
                    {
                        // Each stock size is matched to an active BedenHareket by trimmed BdnYat
                        // and BdnDik; sizes without a match get a new row.
                        BedenHareket bdn = BedenDetList.FirstOrDefault(x => x.BdnStatu == 'A' && x.BdnYat.Trim() == bdnStok.BdnYat.Trim() && x.BdnDik.Trim() == bdnStok.BdnDik.Trim());

                        if (bdn == null)
                        {
                            bdn = new BedenHareket(this.Session);
                            bdn.BdnIdent = this;
                            bdn.BdnSthTip = this.SthTip;
                            bdn.BdnYat = bdnStok.BdnYat; //depodaki yat miktarı...
                            bdn.BdnDik = bdnStok.BdnDik; //depodaki dik miktarı...
                            // For a new row with stock 17, ratio 3, AstMiktar 2 and SatStkMiktar
                            // 3, BdnMiktar is 6, AstMiktar is 9 and KirikMiktar is 17 − (9 + 6) =
                            // 2.
                            bdn.BdnMiktar = ((AstMiktar != null) && (AstMiktar > 0)) ? (double)AstMiktar * bdnStok.Asorti : 0;
                            bdn.StkMiktar = bdnStok.StkMiktar; //depodaki miktar...
                            bdn.AstMiktar = this.SatStkMiktar * bdnStok.Asorti;
                            bdn.KirikMiktar = bdnStok.StkMiktar - (bdn.AstMiktar + bdn.BdnMiktar);
                            bdn.Asorti = bdnStok.Asorti;
                            BedenDetList.Add(bdn);
                        }
                        else
                        {
                            bdn.BdnIdent = this;
                            bdn.StkMiktar = bdnStok.StkMiktar;

                            //BdnMiktar= Asortiler; Birim Astortisine Satış Miktarının Katsayısı
                            bdn.AstMiktar = this.SatStkMiktar * bdnStok.Asorti;
                            bdn.Asorti = bdnStok.Asorti;
                            // Existing rows get BdnMiktar rewritten only when an Asorti is set. It
                            // becomes ratio times a positive AstMiktar, or 0 when updAstMiktar0 is
                            // set or AstMiktar is 0 with UpdBdnMiktar off; otherwise it is kept.
                            if (AstIdent != null)
                            {
                                //asorti miktarını değiştirince diğer satırlarda tekrar 0 oluyordu
                                //o yüzden bunu sadece ast'ı seçince yapıyoruz...
                                if (AstMiktar != null && AstMiktar > 0)
                                {
                                    bdn.BdnMiktar = bdn.Asorti * (double)AstMiktar;
                                }
                                else
                                {
                                    if (updAstMiktar0)
                                    {
                                        bdn.BdnMiktar = 0;
                                    }
                                    else if (AstMiktar != null && AstMiktar == 0 && !UpdBdnMiktar)
                                    {
                                        bdn.BdnMiktar = 0;
                                    }
                                }
                            }

                            // KirikMiktar is recomputed after BdnMiktar so it reflects the final
                            // quantity.
                            bdn.KirikMiktar = bdnStok.StkMiktar - (bdn.AstMiktar + bdn.BdnMiktar);
                        }
                    }
                }
            }
        }


        private void UpdateDvzKur(Dovizler dvz)
        {
            if (dvz != null)
            {
                // A local currency uses rate 1. Otherwise the rate valid for SthTarih from
                // Helper.GetDovizKur is used, and the current rate stays when none matches the
                // currency.
                if (SthDvzId != null && SthDvzId.DvzYerel)
                {
                    SthDvzKur = 1;
                }
                else
                {
                    DovizEvr dovizEvr = Helper.GetDovizKur(this.Session, SthTarih);
                    if (dovizEvr != null)
                    {
                        if (dovizEvr.DovizKurlar != null)
                        {
                            if (dovizEvr.DovizKurlar.Any(x => x.KurDvzId == SthDvzId))
                            {
                                SthDvzKur = dovizEvr.DovizKurlar.FirstOrDefault(x => x.KurDvzId == SthDvzId).KurDeger;
                            }
                        }
                    }
                }
            }
        }


        public void UpdateYrlNetTut()
        {
            // Gross minus the percentage discount, with a null discount counting as 0: 1500 at 10
            // gives 1350. It is written through the setter, so change notification fires.
            SthYrlNetTut = SthYrlBrtTut - (SthYrlBrtTut * (SthIskOran == null ? 0d : ((double)SthIskOran) / 100));
        }

        private void UpdateKdvOran()
        {
            // Runs only with KdvUygula on; otherwise SthKdvOran keeps its value. The customer's
            // KDV record takes precedence over the stock's. '-' selects KdvOrn and anything else
            // KdvOrnAls, and a missing record gives 0.
            if (GetUserPar().KdvUygula)
            {
                double kdvOran = 0;
                Kdvler kdv;
                if (SthCari != null)
                {
                    kdv = Session.GetObjectByKey<Kdvler>(SthCari.CariKdvIdn);
                    if (kdv != null)
                    {
                        if (SthIslem == '-')
                        {
                            kdvOran = kdv.KdvOrn;
                        }
                        else
                        {
                            kdvOran = kdv.KdvOrnAls;
                        }
                    }
                }
                else if (SthStok != null)
                {
                    kdv = Session.GetObjectByKey<Kdvler>(SthStok.StokKdvIdn);
                    if (kdv != null)
                    {
                        if (SthIslem == '-')
                        {
                            kdvOran = kdv.KdvOrn;
                        }
                        else
                        {
                            kdvOran = kdv.KdvOrnAls;
                        }
                    }
                }
                SthKdvOran = kdvOran;
            }
        }

        private void GetStokFiyat(Stoklar sthStok)
        {
            if (sthStok != null)
            {
                // FENVOTRO_GetFiyat is called with the customer and the stock, and nulls for the
                // other parameters. Row 0 supplies the currency (column 2), price type (0), price
                // (4) and discount (5). Each setter runs its own update: the currency triggers a
                // rate lookup, and price and discount recompute the net amount.
                SelectedData sprocData = Session.ExecuteSproc("FENVOTRO_GetFiyat", new OperandValue[]
                        {
                            new OperandParameter("@CariId", SthCari.CariIdent),
                            new OperandParameter("@StokId", sthStok.StokIdent),
                            new OperandParameter("@FytNo", null),
                            new OperandParameter("@DvzIdn", null),
                            new OperandParameter("@DvzKod", null),
                            new OperandParameter("@Fiyat", null),
                            new OperandParameter("@CalcFiyat", null),
                            new OperandParameter("@StokIsk", null)
                        });

                if (sprocData != null)
                {
                    SthDvzId = Session.GetObjectByKey<Dovizler>(sprocData.ResultSet[0].Rows[0].Values[2]);
                    if (SthDvzId != null)
                    {
                        UpdateDvzKur(SthDvzId);
                    }
                    SthFytTip = Convert.ToInt16(sprocData.ResultSet[0].Rows[0].Values[0]);
                    SthDvzFiyat = Convert.ToDouble(sprocData.ResultSet[0].Rows[0].Values[4]);
                    SthIskOran = Convert.ToDouble(sprocData.ResultSet[0].Rows[0].Values[5]);
                    //Cari için tanımlı bir fiyat yok ise kullanıcının fiyat koduna göre bakıyoruz...
                    if (SthDvzFiyat == 0 && GetUserPar().FytKodId != null)
                    {
                        // When no price came back and the user has a price code, its FytNo picks
                        // the columns to read. FytNo 2, for example, reads FytDvzId2 from FiyatKod
                        // and StokFiyat2 from FiyatDetay for this stock. A price found this way
                        // also sets SthFytTip to that number.
                        short fiyatNo = GetUserPar().FytKodId.FytNo;
                        if (fiyatNo != 0)
                        {
                            //Fiyat kodundaki varsayılan döviz...
                            object objDvz = Session.ExecuteScalar($"SELECT FytDvzId{fiyatNo} FROM FiyatKod WHERE FytIdent=1");
                            if (objDvz != null)
                            {
                                SthDvzId = Session.GetObjectByKey<Dovizler>(objDvz);
                                UpdateDvzKur(SthDvzId);
                            }

                            object objFiyat = Session.ExecuteScalar($"SELECT StokFiyat{fiyatNo} FROM FiyatDetay WHERE StokIdent={sthStok.StokIdent}");
                            if (objFiyat != null)
                            {
                                SthDvzFiyat = Convert.ToDouble(objFiyat);
                                SthFytTip = fiyatNo;
                            }
                        }
                    }

                    // The final price is rounded to 4 decimals, whichever source supplied it.
                    SthDvzFiyat = Math.Round(SthDvzFiyat, 4);
                }
            }
        }
    }
}

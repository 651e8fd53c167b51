/*
 * Gathers static helpers used across the module: a size order read from configuration, random
 * keys, invariant number parsing, fetching daily currency rates into DovizEvr and DovizKur
 * objects, current-user lookups, barcode lengths, the stock sign of a document type, and UI
 * messages and localized text. Configuration and ApplicationHelper.Instance must be set before the
 * methods that read them run. BdnOrder and Kdvler are declared here too.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Templates;
using DevExpress.ExpressApp.Utils;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data.Filtering;
using System.Net;
using Microsoft.Extensions.Configuration;
using System.Globalization;

namespace FENVOTRO.Module.BusinessObjects
{
    [NonPersistent]
    public class BdnOrder
    {
        public int Sno { get; set; }
        public string Bdn { get; set; }
    }

    public static class Helper
    {
        /// <summary>
        /// These properties are static, so one value is shared by every user and session in the
        /// process.
        /// </summary>
        public static Boolean IsBarcodeOK { get; set; }
        public static int? SvoKoliEn { get; set; }
        public static int? SvkKoliDik { get; set; }
        public static int? SvkKoliBoy { get; set; }
        public static double? SvkKoliDara { get; set; }
        public static double? SvkKoliBrut { get; set; }
        public static double? SvkKoliNet { get; set; }
        public static int UserLimit { get; set; } 
        public static IConfiguration Configuration { get; set; }


        /// <summary>
        /// Returns the 1-based position of Bdn in the comma-separated BedenOrders setting, or -1
        /// when the setting is empty or the code is absent; e.g. "S,M,L" gives 2 for "M " and -1
        /// for "XL". Only the argument is trimmed, and a duplicate entry resolves to its first
        /// position.
        /// </summary>
        public static int GetBdnSno(string Bdn)
        {
            int res = -1;
            List<BdnOrder> bdnorders = new List<BdnOrder>();
            string Bdns = Configuration.GetSection("BedenOrders").Value;
            if (!string.IsNullOrEmpty(Bdns))
            {
                foreach (string bdn in Bdns.Split(','))
                {
                    BdnOrder bdnorder = new BdnOrder();
                    bdnorder.Sno = bdnorders.Count + 1;
                    bdnorder.Bdn = bdn;
                    bdnorders.Add(bdnorder);
                }
                BdnOrder order = bdnorders.FirstOrDefault(x => x.Bdn == Bdn.Trim());
                if(order != null)
                {
                    res = order.Sno;
                }


            }
            return res;
        }
        /// <summary>
        /// Uses a fresh Random per call and returns 100000000 up to Int32.MaxValue - 1, so every
        /// key has nine or ten digits.
        /// </summary>
        public static int GetNewIdent()
        {
            return new Random().Next(100000000, Int32.MaxValue);
        }
        public static String GetEnumString(object enumValue)
        {
            return Enum.GetName(enumValue.GetType(), enumValue);
        }
        /// <summary>
        /// Parses with en-US rules, so '.' is the decimal point whatever the server culture;
        /// NumberStyles.Float allows a sign and exponent but no thousands separator, so "1.25"
        /// gives 1.25 while "1,250.5", empty or null text give 0.
        /// </summary>
        public static double DovizDoubleParse(this string text)
        {
            double value;
            IFormatProvider provider = CultureInfo.CreateSpecificCulture("en-US");
            if (string.IsNullOrEmpty(text))
            {
                value = 0;
            }
            else if (!double.TryParse(text, NumberStyles.Float, provider, out value))
            {
                value = 0;
            }

            return value;

        }
        /// <summary>
        /// Any response that comes back without a WebException counts as existing; error status
        /// codes and timeouts, given in milliseconds, raise WebException and give false.
        /// </summary>
        public static bool IsFileExists(Uri uri, int timeout)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(uri);
                request.Timeout = timeout;
                request.Proxy = WebRequest.DefaultWebProxy;
                var response = (HttpWebResponse)request.GetResponse();
                response.Close();
                return true;
            }
            catch (WebException)
            {
                return false;
            }
        }

        /// <summary>
        /// Tries the file for tarih and then each earlier day, at most seven in all, and turns the
        /// first file found into a new DovizEvr holding one DovizKur per code that has a Dovizler
        /// record. Returns null for a null session or when no file turns up; nothing here commits
        /// the new objects.
        /// </summary>
        public static DovizEvr MBDovizCek(Session session, DateTime tarih)
        {
            DovizEvr dovizkur = null;
            if (session != null)
            {
                DateTime newTarih = tarih.Date;
                for (int i = 0; i < 7; i++)
                {
                    Uri Url;
                    // Today's file has a fixed name; other days use {yyyyMM}/{ddMMyyyy}.xml under
                    // the TcmbKurlar base URL.
                    if (newTarih == DateTime.Today)
                    {
                        Url = new Uri($"{Configuration["TcmbKurlar"]}/today.xml");
                    }
                    else
                    {
                        string tstr = newTarih.ToString("yyyyMM");
                        string dstr = newTarih.ToString("ddMMyyyy");                      
                        Url = new Uri($"{Configuration["TcmbKurlar"]}/{tstr}/{dstr}.xml");
                    }
                    if (IsFileExists(Url, 10000))
                    {
                        System.Xml.XmlDocument xmldoc = GetXmlDocument(Url);                      
                        if (xmldoc != null)
                        {
                            System.Xml.XmlNodeList nodeList = xmldoc.SelectNodes("/Tarih_Date/Currency");
                            System.Xml.XmlNodeList nodeListKod = xmldoc.SelectNodes("/Tarih_Date/Currency/@Kod");                           
                            System.Xml.XmlNodeList nodeListFB = xmldoc.SelectNodes("/Tarih_Date/Currency/ForexBuying");
                            dovizkur = new DovizEvr(session);
                            // EvrTarih and every KurTarih keep the requested date even when the
                            // file came from an earlier day.
                            dovizkur.EvrTarih = tarih.Date;
                            dovizkur.EvrUpdate = DateTime.Now;

                            // Codes and ForexBuying values are paired by position j; codes with no
                            // Dovizler record are skipped.
                            for (int j = 0; j < nodeList.Count; j++)
                            {
                                Dovizler d = session.FindObject<Dovizler>(CriteriaOperator.Parse("DvzKod = ?", nodeListKod.Item(j).InnerText.Trim()));
                                if(d != null)
                                {
                                    DovizKur kur = new DovizKur(session);
                                    kur.KurTarih = tarih.Date;
                                    kur.KurDvzId = d;
                                    kur.KurTaban = d.DvzTaban;
                                    kur.KurDeger = DovizDoubleParse(nodeListFB.Item(j).InnerText);
                                    dovizkur.DovizKurlar.Add(kur);
                                }
                                  
                                
                            }

                            return dovizkur;
                        }
                    }
                    newTarih = newTarih.AddDays(-1);
                }
            }
            return dovizkur;
        }
        /// <summary>
        /// Loads the whole response into memory and reads it as text, StreamReader choosing the
        /// encoding from a byte-order mark or falling back to UTF-8.
        /// </summary>
        private static System.Xml.XmlDocument GetXmlDocument(Uri uri)
        {
            
            using WebClient client = new WebClient();           
            System.IO.MemoryStream ms = new System.IO.MemoryStream(client.DownloadData(uri));
            System.IO.StreamReader sr = new System.IO.StreamReader(ms);           
            System.Xml.XmlDocument xmldoc = new System.Xml.XmlDocument();
            xmldoc.LoadXml(sr.ReadToEnd());
            ms.Close();
            sr.Close();
            return xmldoc;
        }

        /// <summary>
        /// Returns the DovizEvr already stored for exactly tarih and calls MBDovizCek only when
        /// none exists; a null session or default DateTime gives null.
        /// </summary>
        public static DovizEvr GetDovizKur(Session session, DateTime tarih)
        {
            if (session != null)
            {

                if (tarih != default(DateTime))
                {
                    DovizEvr dovizkur = session.FindObject<DovizEvr>(CriteriaOperator.Parse("EvrTarih = ?", tarih));
                    if(dovizkur == null)
                    {
                        dovizkur = MBDovizCek(session, tarih);
                    }
                    return dovizkur;
                    
                }
            }
            return null;
        }
        public static string GetPrxUser(Session session)
        {
            if (session != null)
            {
                ApplicationUser user = session.GetObjectByKey<ApplicationUser>(SecuritySystem.CurrentUserId);
                if (user != null)
                {
                    return user.PrxUserKod;
                }
            }
            return null;
        }
        /// <summary>
        /// With no userPar passed, the current user's AppUserPar is looked up, so session is needed
        /// then. EAN_8 gives 8; CODE_39, CODE_128 and EAN_13 give 12; QR_CODE, any other type or no
        /// record give 0.
        /// </summary>
        public static int GetBarLength(Session session, AppUserPar userPar)
        {
            if(userPar == null)
            {
                userPar = session.FindObject<AppUserPar>(CriteriaOperator.Parse("UserId = ?", SecuritySystem.CurrentUserId));
            }
            if (userPar != null)
            {
                switch (userPar.BarcodeType)
                {
                    case E_BarcodeType.CODE_39:
                        return 12;
                    case E_BarcodeType.CODE_128:
                        return 12;
                    case E_BarcodeType.EAN_8:
                        return 8;
                    case E_BarcodeType.EAN_13:
                        return 12;
                    case E_BarcodeType.QR_CODE:
                        return 0;                    
                }
            }
            return 0;
        }
        public static char GetSthIslem(E_EvrTip evrTip)
        {
            // SatOnSip, SatSip, SevkEmri, SevkIrs and SatFat get '-', and every other document
            // type gets '+'.
            if (evrTip == E_EvrTip.SatOnSip || evrTip == E_EvrTip.SatSip || evrTip == E_EvrTip.SevkEmri || evrTip == E_EvrTip.SevkIrs || evrTip == E_EvrTip.SatFat)
            {
                return '-';
            }
            else
                return '+';
        }

        /// <summary>
        /// Errors stay 3000 ms and all other types 500 ms; on the web the message sits at the top
        /// and closes on any click.
        /// </summary>
        public static void Message(InformationType type, string msg)

        {
            MessageOptions options = new MessageOptions();

            options.Duration = type == InformationType.Error ? 3000 : 500;

            options.Message = msg;

            options.Type = type;

            options.Web.Position = InformationPosition.Top;

            options.Win.Caption = ApplicationHelper.Instance.Application.Title;

            options.Web.CanCloseOnClick = true;

            options.Web.CanCloseOnOutsideClick = true;

            ApplicationHelper.Instance.Application.ShowViewStrategy.ShowMessage(options);
        }

        public static string GetLocalized(string name)
        {

            // Reads the entry from the CustomLocalizer group of the application model's
            // localization.
            return CaptionHelper.GetLocalizedText(@"CustomLocalizer", name);

        }
        public static string GetLocalized(string name, params string[] parameter)
        {

            return CaptionHelper.GetLocalizedText(@"CustomLocalizer", name, parameter);

        }
    }
    /// <summary>
    /// Persisted record keyed by a random integer assigned on creation; KdvKod is trimmed only when
    /// read.
    /// </summary>
    [DefaultClassOptions]
    [NavigationItem(false)]
    [XafDisplayName("Kdvler")]
    [DefaultProperty("KdvKod")]

    public class Kdvler : XPCustomObject
    {
        public Kdvler(Session session)
            : base(session)
        {

        }
        private int _KdvIdent;
        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        [Key(true)]
        public int KdvIdent
        {
            get => _KdvIdent;
            set => SetPropertyValue(nameof(KdvIdent), ref _KdvIdent, value);
        }
        private string _KdvKod;
        [XafDisplayName("Kdv Kod")]
        [Size(15)]
        public string KdvKod
        {
            get => _KdvKod?.Trim();
            set => SetPropertyValue(nameof(KdvKod), ref _KdvKod, value);
        }
        private double _KdvOrn;
        [XafDisplayName("Kdv Satış")]
        public double KdvOrn
        {
            get => _KdvOrn;
            set => SetPropertyValue(nameof(KdvOrn), ref _KdvOrn, value);
        }

        private double _KdvOrnAls;
        [XafDisplayName("Kdv Alış")]
        public double KdvOrnAls
        {
            get => _KdvOrnAls;
            set => SetPropertyValue(nameof(KdvOrnAls), ref _KdvOrnAls, value);
        }
        /// <summary>
        /// XPO calls AfterConstruction only for newly created objects, so loaded records keep their
        /// stored KdvIdent.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            this.KdvIdent = Helper.GetNewIdent();
        }
    }
}

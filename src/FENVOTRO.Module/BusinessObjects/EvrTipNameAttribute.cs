/*
 * Attaches one display label to a class, fixed when the attribute is applied and read back through
 * EvrTipName; OnSiparis, SatisSiparis and SevkEmri each carry one.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using System;

namespace FENVOTRO.Module.BusinessObjects
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class EvrTipNameAttribute : System.Attribute
    {
        private  string _EvrTipName;
        public EvrTipNameAttribute(string value)
        {
            _EvrTipName = value;
        }
        public string EvrTipName
        {
            get
            {
                return _EvrTipName;
            }
        }
    }
   
}

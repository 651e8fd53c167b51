/*
 * Registers GETPERSID as a criteria function that yields the PerIdent of the PersKod linked to the
 * signed-in user's AppUserPar, or -1 when that record or link is absent. Evaluate serves in-memory
 * evaluation and Format serves SQL generation, and both call the same static lookup.
 */
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using System;

namespace FENVOTRO.Module.BusinessObjects
{
    public class FunctionGETPERSID : ICustomFunctionOperatorFormattable
    {      
        /// <summary>
        /// Queries the logon object space on every call with no caching, so each evaluation costs
        /// one lookup.
        /// </summary>
        public static int GETPERSID()
        {
            AppUserPar par = SecuritySystem.LogonObjectSpace.FindObject<AppUserPar>
                         (CriteriaOperator.Parse("UserId = ?", SecuritySystem.CurrentUserId));

            if (par != null && par.PerIdent != null)
            {
                return par.PerIdent.PerIdent;
            }
            else
                return -1;
            
        }
        Type ICustomFunctionOperator.ResultType(params Type[] operands)
        {
            return typeof(Int32);
        }
        object ICustomFunctionOperator.Evaluate(params object[] operands)
        {
            return FunctionGETPERSID.GETPERSID();
        }
        /// <summary>
        /// Inlines the current value as a plain literal such as 123456789 or -1 rather than a SQL
        /// expression; the operands are ignored here, as in Evaluate.
        /// </summary>
        public String Format(Type providerType, params string[] operands)
        {
            return FunctionGETPERSID.GETPERSID().ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        string ICustomFunctionOperator.Name
        {
            get
            {
                return "GETPERSID";
            }
        }
        public String Description
        {
            get
            {
                return Helper.GetLocalized("GETPERSID");
            }
        }
        public FunctionCategory Category
        {
            get
            {
                return FunctionCategory.All;
            }
        }
    }
}

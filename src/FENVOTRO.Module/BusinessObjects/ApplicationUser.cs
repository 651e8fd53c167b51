using System.Collections.Generic;
using System.Linq;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Security;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;
using DevExpress.Xpo;

namespace FENVOTRO.Module.BusinessObjects
{
    /// <summary>
    /// Stored in the PermissionPolicyUser base table, so PrxUserKod becomes an extra column there
    /// rather than a separate table.
    /// </summary>
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DefaultProperty(nameof(UserName))]
    [XafDisplayName("Kullanıcılar")]
    public class ApplicationUser : PermissionPolicyUser, ISecurityUserWithLoginInfo
    {
        public ApplicationUser(Session session) : base(session) { }

        /// <summary>
        /// The column is limited to 15 characters.
        /// </summary>
        private string _PrxUserKod;
        [XafDisplayName("Prx Kullanıcı")]
        [Size(15)]
        public string PrxUserKod
        {
            get { return _PrxUserKod; }
            set { SetPropertyValue(nameof(PrxUserKod), ref _PrxUserKod, value); }
        }

        /// <summary>
        /// Aggregated: login records belong to the user and are deleted with it. They are hidden
        /// from the UI.
        /// </summary>
        [Browsable(false)]
        [Aggregated, Association("User-LoginInfo")]
        public XPCollection<ApplicationUserLoginInfo> LoginInfo
        {
            get { return GetCollection<ApplicationUserLoginInfo>(nameof(LoginInfo)); }
        }

        IEnumerable<ISecurityUserLoginInfo> ISecurityUserWithLoginInfo.UserLogins => LoginInfo.OfType<ISecurityUserLoginInfo>();

        /// <summary>
        /// The record is created in the user's own session and linked back to this user. It is
        /// stored only when that session is committed.
        /// </summary>
        ISecurityUserLoginInfo ISecurityUserWithLoginInfo.CreateUserLoginInfo(string loginProviderName, string providerUserKey)
        {
            ApplicationUserLoginInfo result = new ApplicationUserLoginInfo(Session);
            result.LoginProviderName = loginProviderName;
            result.ProviderUserKey = providerUserKey;
            result.User = this;
            return result;
        }
    }

    /// <summary>
    /// Rows are removed physically on delete rather than marked. The explicit table name keeps this
    /// class mapped to PermissionPolicyUserLoginInfo.
    /// </summary>
    [DeferredDeletion(false)]
    [Persistent("PermissionPolicyUserLoginInfo")]
    public class ApplicationUserLoginInfo : BaseObject, ISecurityUserLoginInfo
    {
        public ApplicationUserLoginInfo(Session session) : base(session) { }

        private string _LoginProviderName;
        public string LoginProviderName
        {
            get { return _LoginProviderName; }
            set { SetPropertyValue(nameof(LoginProviderName), ref _LoginProviderName, value); }
        }

        private string _ProviderUserKey;
        public string ProviderUserKey
        {
            get { return _ProviderUserKey; }
            set { SetPropertyValue(nameof(ProviderUserKey), ref _ProviderUserKey, value); }
        }

        private ApplicationUser _User;
        [Association("User-LoginInfo")]
        public ApplicationUser User
        {
            get { return _User; }
            set { SetPropertyValue(nameof(User), ref _User, value); }
        }

        /// <summary>
        /// The interface exposes the typed user as object.
        /// </summary>
        object ISecurityUserLoginInfo.User => User;
    }
}

// Stand-in for DevExpress XAF's data side: object spaces over XPO sessions (DevExpress.ExpressApp,
// DevExpress.ExpressApp.Xpo), module updaters, security (DevExpress.ExpressApp.Security, users and roles of
// DevExpress.Persistent.BaseImpl.PermissionPolicy), validation rules (DevExpress.Persistent.Validation)
// and the stored model differences (DevExpress.Persistent.BaseImpl).
using System.Linq.Expressions;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Xpo;

namespace DevExpress.ExpressApp
{
    public class ObjectManipulatingEventArgs : EventArgs { public ObjectManipulatingEventArgs(object obj) { Object = obj; } public object Object { get; } }
    public class ObjectsManipulatingEventArgs : EventArgs { public ObjectsManipulatingEventArgs(System.Collections.ICollection objects) { Objects = objects; } public System.Collections.ICollection Objects { get; } }

    public interface IObjectSpace : IDisposable
    {
        event EventHandler Committed;
        event EventHandler<ObjectManipulatingEventArgs> ObjectSaved;
        event EventHandler<ObjectsManipulatingEventArgs> ObjectDeleted;
        bool IsModified { get; }
        T CreateObject<T>();
        object CreateObject(Type type);
        T GetObject<T>(T obj);
        T GetObjectByKey<T>(object key);
        T FirstOrDefault<T>(Expression<Func<T, bool>> criteria);
        T FindObject<T>(CriteriaOperator criteria);
        IList<T> GetObjects<T>(CriteriaOperator criteria = null);
        System.Collections.IList GetObjects(Type type, CriteriaOperator criteria);
        void Delete(object obj);
        void CommitChanges();
        void Refresh();
        void RemoveFromModifiedObjects(object obj);
        IObjectSpace CreateNestedObjectSpace();
        string GetKeyValueAsString(object obj);
        IEnumerable<object> ModifiedObjects { get; }
    }

    /// <summary>The logged-on user, as XAF's security system tells it.</summary>
    public static class SecuritySystem
    {
        public static object CurrentUserId { get; private set; }
        public static string CurrentUserName { get; private set; }
        public static IObjectSpace LogonObjectSpace { get; private set; }
        internal static void SetUser(object userId, string userName, IObjectSpace logonObjectSpace)
        {
            CurrentUserId = userId;
            CurrentUserName = userName;
            LogonObjectSpace = logonObjectSpace;
        }
    }
}

namespace DevExpress.ExpressApp.Xpo
{
    public class XPObjectSpace : IObjectSpace
    {
        readonly XPObjectSpace parent;

        public XPObjectSpace(Session session) { Session = session; }
        /// <summary>
        /// A nested object space here reuses its parent's Session instead of getting its own nested
        /// unit of work as in XAF, so every edit made through it lands in the parent's session at
        /// once and can't be dropped on its own.
        /// </summary>
        XPObjectSpace(XPObjectSpace parent) : this(parent.Session) { this.parent = parent; }

        public Session Session { get; }
        public bool IsNested => parent != null;
        public event EventHandler Committed;
        public event EventHandler<ObjectManipulatingEventArgs> ObjectSaved;
        public event EventHandler<ObjectsManipulatingEventArgs> ObjectDeleted;

        public bool IsModified => Session.GetObjectsToSave().Any();
        public IEnumerable<object> ModifiedObjects => Session.GetObjectsToSave();
        public T CreateObject<T>() => (T)CreateObject(typeof(T));
        public object CreateObject(Type type) => Activator.CreateInstance(type, Session);
        public T GetObject<T>(T obj) => obj is XPBaseObject o && o.Session != Session ? (T)Session.GetObjectByKey(o.GetType(), o.Session.GetKeyValue(o)) : obj;
        public T GetObjectByKey<T>(object key) => Session.GetObjectByKey<T>(key);
        public T FirstOrDefault<T>(Expression<Func<T, bool>> criteria) => Session.GetObjects<T>().FirstOrDefault(criteria.Compile());
        public T FindObject<T>(CriteriaOperator criteria) => Session.FindObject<T>(criteria);
        public IList<T> GetObjects<T>(CriteriaOperator criteria = null) => Session.GetObjects<T>(criteria).ToList();
        public System.Collections.IList GetObjects(Type type, CriteriaOperator criteria) => Session.GetObjects(type, criteria);

        public void Delete(object obj)
        {
            Session.Delete(obj);
            ObjectDeleted?.Invoke(this, new ObjectsManipulatingEventArgs(new[] { obj }));
        }

        /// <summary>A nested object space hands its changes to its parent, which writes them; a root one writes them and raises ObjectSaved for each, then Committed.</summary>
        public void CommitChanges()
        {
            // A nested commit here only raises Committed. Its changes already sit in the shared
            // session, and the parent's CommitChanges writes them to the database.
            if (IsNested) { Committed?.Invoke(this, EventArgs.Empty); return; }
            var saved = Session.GetObjectsToSave().Where(o => !o.IsDeleted).ToList();
            Session.CommitChanges();
            foreach (object o in saved) ObjectSaved?.Invoke(this, new ObjectManipulatingEventArgs(o));
            Committed?.Invoke(this, EventArgs.Empty);
        }

        public void Refresh() => Session.RollbackChanges();
        public void RemoveFromModifiedObjects(object obj) => Session.RemoveFromChanges(obj);
        public IObjectSpace CreateNestedObjectSpace() => new XPObjectSpace(this);
        public string GetKeyValueAsString(object obj) => Convert.ToString(Session.GetKeyValue(obj));
        /// <summary>
        /// Dispose does nothing in this stub, so the Session is left open; XAF's XPObjectSpace
        /// disposes the session it works on.
        /// </summary>
        public void Dispose() { }
    }
}

namespace DevExpress.ExpressApp.Updating
{
    public abstract class ModuleUpdater
    {
        public static readonly IEnumerable<ModuleUpdater> EmptyModuleUpdaters = Array.Empty<ModuleUpdater>();
        protected ModuleUpdater(IObjectSpace objectSpace, Version currentDBVersion) { ObjectSpace = objectSpace; CurrentDBVersion = currentDBVersion; }
        public IObjectSpace ObjectSpace { get; }
        public Version CurrentDBVersion { get; }
        public virtual void UpdateDatabaseBeforeUpdateSchema() { }
        public virtual void UpdateDatabaseAfterUpdateSchema() { }
    }
}

namespace DevExpress.ExpressApp.Security
{
    public static class SecurityDefaults { public const string PasswordAuthentication = "Password"; }
    public static class SecurityOperations
    {
        public const string Read = "Read";
        public const string Write = "Write";
        public const string Create = "Create";
        public const string Navigate = "Navigate";
        public const string ReadWriteAccess = "Read;Write";
    }
    public enum SecurityPermissionState { Allow, Deny }

    public interface ISecurityUserLoginInfo
    {
        string LoginProviderName { get; }
        string ProviderUserKey { get; }
        object User { get; }
    }

    public interface ISecurityUserWithLoginInfo
    {
        IEnumerable<ISecurityUserLoginInfo> UserLogins { get; }
        ISecurityUserLoginInfo CreateUserLoginInfo(string loginProviderName, string providerUserKey);
    }

    /// <summary>The criteria function that stands for the logged-on user's id.</summary>
    public class CurrentUserIdOperator : ICustomFunctionOperator
    {
        public static object CurrentUserId() => SecuritySystem.CurrentUserId;
        public string Name => "CurrentUserId";
        public object Evaluate(params object[] operands) => SecuritySystem.CurrentUserId;
        public Type ResultType(params Type[] operands) => typeof(object);
    }

    public class AuthenticationException : Exception { public AuthenticationException(string userName) : base($"Login failed for '{userName}'. Make sure your user name and password are correct.") { } }
}

namespace DevExpress.Persistent.BaseImpl
{
    /// <summary>A persistent object keyed by a new Guid.</summary>
    [NonPersistent]
    public abstract class BaseObject : XPCustomObject
    {
        Guid oid;
        protected BaseObject(Session session) : base(session) { }
        [Key(false)]
        public Guid Oid { get => oid; set => SetPropertyValue(nameof(Oid), ref oid, value); }
        public override void AfterConstruction() { base.AfterConstruction(); Oid = Guid.NewGuid(); }
    }

    /// <summary>One user's (or the shared) stored model differences for a context such as "Blazor".</summary>
    public class ModelDifference : BaseObject
    {
        string userId, contextId;
        public ModelDifference(Session session) : base(session) { }
        public string UserId { get => userId; set => SetPropertyValue(nameof(UserId), ref userId, value); }
        public string ContextId { get => contextId; set => SetPropertyValue(nameof(ContextId), ref contextId, value); }
        [Association("ModelDifference-Aspects"), Aggregated]
        public XPCollection<ModelDifferenceAspect> Aspects => GetCollection<ModelDifferenceAspect>(nameof(Aspects));
    }

    public class ModelDifferenceAspect : BaseObject
    {
        string name, xml;
        ModelDifference owner;
        public ModelDifferenceAspect(Session session) : base(session) { }
        public string Name { get => name; set => SetPropertyValue(nameof(Name), ref name, value); }
        public string Xml { get => xml; set => SetPropertyValue(nameof(Xml), ref xml, value); }
        [Association("ModelDifference-Aspects")]
        public ModelDifference Owner { get => owner; set => SetPropertyValue(nameof(Owner), ref owner, value); }
    }
}

namespace DevExpress.Persistent.BaseImpl.PermissionPolicy
{
    using DevExpress.ExpressApp.Security;

    public class PermissionPolicyUser : DevExpress.Persistent.BaseImpl.BaseObject
    {
        string userName, storedPassword;
        bool isActive = true, changePasswordOnFirstLogon;
        public PermissionPolicyUser(Session session) : base(session) { }
        public string UserName { get => userName; set => SetPropertyValue(nameof(UserName), ref userName, value); }
        public bool IsActive { get => isActive; set => SetPropertyValue(nameof(IsActive), ref isActive, value); }
        public bool ChangePasswordOnFirstLogon { get => changePasswordOnFirstLogon; set => SetPropertyValue(nameof(ChangePasswordOnFirstLogon), ref changePasswordOnFirstLogon, value); }
        public string StoredPassword { get => storedPassword; set => SetPropertyValue(nameof(StoredPassword), ref storedPassword, value); }
        [Association("PermissionPolicyUsers-PermissionPolicyRoles")]
        public XPCollection<PermissionPolicyRole> Roles => GetCollection<PermissionPolicyRole>(nameof(Roles));

        static string Hash(string salt, string password) => Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(salt + (password ?? ""))));

        public void SetPassword(string password)
        {
            string salt = Convert.ToBase64String(RandomNumberGenerator.GetBytes(12));
            StoredPassword = salt + ":" + Hash(salt, password);
        }

        public bool ComparePassword(string password)
        {
            string[] parts = (StoredPassword ?? "").Split(':');
            return parts.Length == 2 && parts[1] == Hash(parts[0], password);
        }
    }

    /// <summary>A role; the permissions added to it are stored (as text rows), not enforced.</summary>
    public class PermissionPolicyRole : DevExpress.Persistent.BaseImpl.BaseObject
    {
        string name;
        bool isAdministrative;
        public PermissionPolicyRole(Session session) : base(session) { }
        public string Name { get => name; set => SetPropertyValue(nameof(Name), ref name, value); }
        public bool IsAdministrative { get => isAdministrative; set => SetPropertyValue(nameof(IsAdministrative), ref isAdministrative, value); }
        [Association("PermissionPolicyUsers-PermissionPolicyRoles")]
        public XPCollection<PermissionPolicyUser> Users => GetCollection<PermissionPolicyUser>(nameof(Users));
        [Association("PermissionPolicyRole-Permissions"), Aggregated]
        public XPCollection<PermissionPolicyPermission> Permissions => GetCollection<PermissionPolicyPermission>(nameof(Permissions));

        void Add(string kind, string target, string operations, string criteria, SecurityPermissionState state) =>
            Permissions.Add(new PermissionPolicyPermission(Session) { Kind = kind, Target = target, Operations = operations, Criteria = criteria, State = state });

        public void AddObjectPermissionFromLambda<T>(string operations, Expression<Func<T, bool>> criteria, SecurityPermissionState state) =>
            Add("Object", typeof(T).FullName, operations, criteria.ToString(), state);
        public void AddMemberPermissionFromLambda<T>(string operations, string members, Expression<Func<T, bool>> criteria, SecurityPermissionState state) =>
            Add("Member", typeof(T).FullName + "." + members, operations, criteria.ToString(), state);
        public void AddNavigationPermission(string itemPath, SecurityPermissionState state) => Add("Navigation", itemPath, SecurityOperations.Navigate, null, state);
        /// <summary>
        /// Only one row is stored, for T itself; XAF also applies the permission to the types
        /// derived from T.
        /// </summary>
        public void AddTypePermissionsRecursively<T>(string operations, SecurityPermissionState state) => Add("Type", typeof(T).FullName, operations, null, state);
    }

    public class PermissionPolicyPermission : DevExpress.Persistent.BaseImpl.BaseObject
    {
        string kind, target, operations, criteria;
        SecurityPermissionState state;
        PermissionPolicyRole role;
        public PermissionPolicyPermission(Session session) : base(session) { }
        public string Kind { get => kind; set => SetPropertyValue(nameof(Kind), ref kind, value); }
        public string Target { get => target; set => SetPropertyValue(nameof(Target), ref target, value); }
        public string Operations { get => operations; set => SetPropertyValue(nameof(Operations), ref operations, value); }
        public string Criteria { get => criteria; set => SetPropertyValue(nameof(Criteria), ref criteria, value); }
        public SecurityPermissionState State { get => state; set => SetPropertyValue(nameof(State), ref state, value); }
        [Association("PermissionPolicyRole-Permissions")]
        public PermissionPolicyRole Role { get => role; set => SetPropertyValue(nameof(Role), ref role, value); }
    }
}

namespace DevExpress.Persistent.Validation
{
    public enum DefaultContexts { Save, Delete }
    public enum ValueComparisonType { Equals, NotEquals, GreaterThan, GreaterThanOrEqual, LessThan, LessThanOrEqual }
    public enum ValidationResultType { Error, Warning, Information }
    public enum ValidationState { Valid, Invalid, Skipped }

    public abstract class RuleBaseAttribute : Attribute
    {
        protected RuleBaseAttribute(string id, DefaultContexts context) { Id = id; Context = context; }
        public string Id { get; }
        public DefaultContexts Context { get; }
        public string CustomMessageTemplate { get; set; }
        public string TargetCriteria { get; set; }
        public bool SkipNullOrEmptyValues { get; set; } = true;
        public ValidationResultType ResultType { get; set; }
        internal abstract bool IsValid(object value);
        internal abstract string DefaultMessage(string member);
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class RuleRequiredFieldAttribute : RuleBaseAttribute
    {
        public RuleRequiredFieldAttribute(DefaultContexts context) : base(null, context) { SkipNullOrEmptyValues = false; }
        public RuleRequiredFieldAttribute(string id, DefaultContexts context) : base(id, context) { SkipNullOrEmptyValues = false; }
        internal override bool IsValid(object value) => value != null && !(value is string s && string.IsNullOrWhiteSpace(s));
        internal override string DefaultMessage(string member) => $"\"{member}\" must not be empty.";
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class RuleValueComparisonAttribute : RuleBaseAttribute
    {
        public RuleValueComparisonAttribute(string id, DefaultContexts context, ValueComparisonType operatorType, object rightOperand) : base(id, context)
        { OperatorType = operatorType; RightOperand = rightOperand; }
        public ValueComparisonType OperatorType { get; }
        public object RightOperand { get; }
        internal override bool IsValid(object value)
        {
            int? c = Values.Compare(value, RightOperand);
            return OperatorType switch
            {
                ValueComparisonType.Equals => Values.AreEqual(value, RightOperand),
                ValueComparisonType.NotEquals => !Values.AreEqual(value, RightOperand),
                ValueComparisonType.GreaterThan => c > 0,
                ValueComparisonType.GreaterThanOrEqual => c >= 0,
                ValueComparisonType.LessThan => c < 0,
                _ => c <= 0,
            };
        }
        internal override string DefaultMessage(string member) => $"\"{member}\" must be {OperatorType} {RightOperand}.";
    }

    public class RuleSetValidationResult
    {
        public ValidationState State => Messages.Count > 0 ? ValidationState.Invalid : ValidationState.Valid;
        public List<string> Messages { get; } = new();
    }

    public class ValidationException : Exception { public ValidationException(RuleSetValidationResult result) : base(string.Join(Environment.NewLine, result.Messages)) { Result = result; } public RuleSetValidationResult Result { get; } }

    public class RuleSet
    {
        /// <summary>Checks the Rule* attributes of the object's members for the context.</summary>
        public RuleSetValidationResult ValidateTarget(DevExpress.ExpressApp.IObjectSpace objectSpace, object target, DefaultContexts context)
        {
            var result = new RuleSetValidationResult();
            foreach (PropertyInfo pi in target.GetType().GetProperties())
                foreach (RuleBaseAttribute rule in pi.GetCustomAttributes<RuleBaseAttribute>(true).Where(r => r.Context == context))
                {
                    if (rule.TargetCriteria != null && !CriteriaOperator.Fit(CriteriaOperator.Parse(rule.TargetCriteria), target)) continue;
                    object value = pi.GetValue(target);
                    // Only null values are skipped here; XAF's SkipNullOrEmptyValues also skips
                    // empty strings, so an empty string still reaches IsValid.
                    if (value == null && rule.SkipNullOrEmptyValues) continue;
                    if (!rule.IsValid(value))
                        result.Messages.Add(rule.CustomMessageTemplate ?? rule.DefaultMessage(DevExpress.ExpressApp.Utils.CaptionHelper.GetMemberCaption(target.GetType(), pi.Name)));
                }
            return result;
        }
    }

    public static class Validator
    {
        public static RuleSet RuleSet { get; } = new RuleSet();
    }
}

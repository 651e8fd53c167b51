// Stand-in for DevExpress XPO's attributes and metadata (DevExpress.Xpo, DevExpress.Xpo.Metadata):
// how a persistent class maps to its table(s), key, columns and associations, read from this project's attributes.
using System.Collections.Concurrent;
using System.Reflection;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
    public enum MapInheritanceType { ParentTable, OwnTable }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class DeferredDeletionAttribute : Attribute { public DeferredDeletionAttribute(bool enabled = true) { Enabled = enabled; } public bool Enabled { get; } }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class PersistentAttribute : Attribute { public PersistentAttribute() { } public PersistentAttribute(string mapTo) { MapTo = mapTo; } public string MapTo { get; } }
    [AttributeUsage(AttributeTargets.All)]
    public sealed class NonPersistentAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class KeyAttribute : Attribute { public KeyAttribute(bool autoGenerate = false) { AutoGenerate = autoGenerate; } public bool AutoGenerate { get; } }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class SizeAttribute : Attribute { public SizeAttribute(int size) { Size = size; } public int Size { get; } }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class AssociationAttribute : Attribute
    {
        public AssociationAttribute(string name) { Name = name; }
        public AssociationAttribute(string name, Type elementType) : this(name) { ElementType = elementType; }
        public string Name { get; }
        public Type ElementType { get; }
    }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class AggregatedAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class DbTypeAttribute : Attribute { public DbTypeAttribute(string dbColumnTypeName) { DbColumnTypeName = dbColumnTypeName; } public string DbColumnTypeName { get; } }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class NoForeignKeyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PersistentAliasAttribute : Attribute { public PersistentAliasAttribute(string aliasExpression) { AliasExpression = aliasExpression; } public string AliasExpression { get; } }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class MapInheritanceAttribute : Attribute { public MapInheritanceAttribute(MapInheritanceType mapType) { MapType = mapType; } public MapInheritanceType MapType { get; } }
    [AttributeUsage(AttributeTargets.All)]
    public sealed class MemberDesignTimeVisibilityAttribute : Attribute { public MemberDesignTimeVisibilityAttribute(bool isVisible) { IsVisible = isVisible; } public bool IsVisible { get; } }
}

namespace DevExpress.Xpo.Metadata
{
    public class XPTypeInfo
    {
        public XPTypeInfo(Type classType) { ClassType = classType; }
        public Type ClassType { get; }
        public Attribute GetAttributeInfo(Type attributeType) => (Attribute)ClassType.GetCustomAttributes(attributeType, true).FirstOrDefault();
    }

    /// <summary>A persistent member: a column of one table of the class.</summary>
    public class XPMemberInfo
    {
        public PropertyInfo Property { get; init; }
        public string Name => Property.Name;
        public string ColumnName { get; init; }
        public Type MemberType => Property.PropertyType;
        public bool IsReference => typeof(XPBaseObject).IsAssignableFrom(MemberType);
        public string Association { get; init; }
    }

    /// <summary>An association collection of the class: one-to-many (ReferenceMember set) or many-to-many (OtherCollection set).</summary>
    public class XPCollectionInfo
    {
        public PropertyInfo Property { get; init; }
        public Type ElementType { get; init; }
        public bool Aggregated { get; init; }
        public XPMemberInfo ReferenceMember { get; set; }
        public PropertyInfo OtherCollection { get; set; }
        public string LinkTable { get; set; }
        public bool OwnerIsFirst { get; set; }
    }

    public class XPClassInfo : XPTypeInfo
    {
        static readonly ConcurrentDictionary<Type, XPClassInfo> cache = new();
        static readonly Type[] xpoBases = { typeof(XPBaseObject), typeof(XPCustomObject), typeof(XPObject) };

        /// <summary>
        /// Class infos live in one static, process-wide cache keyed by type. In XPO, by contrast,
        /// each XPDictionary holds its own XPClassInfo objects, and there is no dictionary or
        /// session in this stub.
        /// </summary>
        public static XPClassInfo Get(Type type) => cache.GetOrAdd(type, t => new XPClassInfo(t));

        public static bool IsPersistentType(Type type) =>
            typeof(XPBaseObject).IsAssignableFrom(type) && !IsTableless(type);

        static bool IsTableless(Type type) => xpoBases.Contains(type) || type.GetCustomAttribute<NonPersistentAttribute>(false) != null;

        XPClassInfo(Type type) : base(type)
        {
            Type baseType = type.BaseType;
            BaseClass = baseType != null && IsPersistentType(baseType) ? Get(baseType) : null;
            Root = BaseClass?.Root ?? this;
            var map = type.GetCustomAttribute<MapInheritanceAttribute>(false);
            OwnsTable = BaseClass == null || map?.MapType == MapInheritanceType.OwnTable;
            TableOwner = OwnsTable ? this : BaseClass.TableOwner;
            TableName = type.GetCustomAttribute<PersistentAttribute>(false)?.MapTo ?? type.Name;
            DeferredDeletion = type.GetCustomAttribute<DeferredDeletionAttribute>(true)?.Enabled ?? typeof(XPCustomObject).IsAssignableFrom(type);

            // members declared in this class (and in table-less bases, for the root)
            var declaring = new List<Type> { type };
            if (BaseClass == null) for (Type t = baseType; t != null && t != typeof(object); t = t.BaseType) declaring.Add(t);
            foreach (Type t in declaring)
            {
                // Only properties are scanned here, so public fields never become members, whereas
                // XPO persists public fields by default.
                foreach (PropertyInfo pi in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (pi.GetIndexParameters().Length > 0 || pi.GetCustomAttribute<NonPersistentAttribute>() != null) continue;
                    if (pi.PropertyType.IsGenericType && pi.PropertyType.GetGenericTypeDefinition() == typeof(XPCollection<>))
                    {
                        var assoc = pi.GetCustomAttribute<AssociationAttribute>();
                        if (assoc != null)
                            Collections.Add(new XPCollectionInfo { Property = pi, ElementType = pi.PropertyType.GetGenericArguments()[0], Aggregated = pi.GetCustomAttribute<AggregatedAttribute>() != null });
                        continue;
                    }
                    if (pi.SetMethod == null || !pi.SetMethod.IsPublic || !IsStorable(pi.PropertyType)) continue;
                    // A member records only its property, column name and association. The Size,
                    // DbType, NoForeignKey and PersistentAlias attributes declared above are not
                    // read when building it, whereas XPO's member info also carries the column
                    // size and database type.
                    var member = new XPMemberInfo
                    {
                        Property = pi,
                        ColumnName = pi.GetCustomAttribute<PersistentAttribute>()?.MapTo ?? pi.Name,
                        Association = pi.GetCustomAttribute<AssociationAttribute>()?.Name,
                    };
                    var key = pi.GetCustomAttribute<KeyAttribute>();
                    if (key != null && KeyMember == null) { KeyMember = member; KeyAutoGenerate = key.AutoGenerate; }
                    else TableOwner.ownColumns.Add(member);
                    AllMembersList.Add(member);
                }
            }
            if (BaseClass != null)
            {
                KeyMember = BaseClass.KeyMember;
                KeyAutoGenerate = BaseClass.KeyAutoGenerate;
                AllMembersList.InsertRange(0, BaseClass.AllMembersList);
                Collections.InsertRange(0, BaseClass.Collections);
            }
            if (KeyMember == null) throw new InvalidOperationException($"{type.Name} has no key");
        }

        static bool IsStorable(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(Guid) || t == typeof(byte[]) || IsPersistentType(t);
        }

        readonly List<XPMemberInfo> ownColumns = new();
        internal readonly List<XPMemberInfo> AllMembersList = new();
        public XPClassInfo BaseClass { get; }
        public XPClassInfo Root { get; }
        public bool OwnsTable { get; }
        public XPClassInfo TableOwner { get; }
        public string TableName { get; }
        public bool DeferredDeletion { get; }
        public XPMemberInfo KeyMember { get; private set; }
        public bool KeyAutoGenerate { get; private set; }
        public List<XPCollectionInfo> Collections { get; } = new();
        public IReadOnlyList<XPMemberInfo> Members => AllMembersList;
        /// <summary>The columns (key left out) that the table of this class holds, when it owns one.</summary>
        public IReadOnlyList<XPMemberInfo> TableColumns => ownColumns;

        /// <summary>The classes owning a table for this class, root first.</summary>
        public IEnumerable<XPClassInfo> TableChain
        {
            get
            {
                var chain = new List<XPClassInfo>();
                for (XPClassInfo c = this; c != null; c = c.BaseClass) if (c.OwnsTable) chain.Insert(0, c);
                return chain;
            }
        }

        public XPMemberInfo FindMember(string name) => AllMembersList.FirstOrDefault(m => m.Name == name);

        public XPCollectionInfo GetCollectionInfo(string propertyName)
        {
            XPCollectionInfo info = Collections.First(c => c.Property.Name == propertyName);
            if (info.ReferenceMember == null && info.OtherCollection == null)
            {
                string name = info.Property.GetCustomAttribute<AssociationAttribute>().Name;
                XPClassInfo element = Get(info.ElementType);
                info.ReferenceMember = element.Members.FirstOrDefault(m => m.Association == name);
                if (info.ReferenceMember == null)
                {
                    info.OtherCollection = element.Collections.First(c => c.Property.GetCustomAttribute<AssociationAttribute>().Name == name).Property;
                    info.LinkTable = "XPLink_" + new string(name.Select(ch => char.IsLetterOrDigit(ch) ? ch : '_').ToArray());
                    info.OwnerIsFirst = string.CompareOrdinal(Root.TableName, element.Root.TableName) <= 0;
                }
            }
            return info;
        }
    }
}

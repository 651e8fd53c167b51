// Stand-in for DevExpress XPO (DevExpress.Xpo): persistent objects, sessions (one object per key,
// commit with OnSaving/OnSaved, deferred deletion) and association collections, stored through SqliteDataLayer.
using System.Collections;
using System.Reflection;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
    /// <summary>
    /// Tracks persistent objects for one session and reads and writes them through a SQLite data
    /// layer. The session keeps a map of one object per root type and key, plus lists of new,
    /// modified and deleted objects and of pending many-to-many link changes. Objects are built
    /// from rows with IsLoading set, so their property setters neither mark them modified nor touch
    /// collections. Association collections load lazily and stay in step with the element's
    /// reference property: setting the reference updates both owners' collections, and adding to a
    /// collection sets the reference. CommitChanges calls OnSaving again and again until no further
    /// objects turn up, writes everything in one call to the layer, then updates the key map,
    /// clears the lists and calls OnSaved.
    /// </summary>
    public interface IDataLayer : IDisposable { }

    public class XPBaseObject
    {
        readonly Dictionary<string, object> collections = new();

        public XPBaseObject(Session session)
        {
            Session = session;
            if (session != null && !session.IsObjectsLoading)
            {
                session.RegisterNew(this);
                AfterConstruction();
            }
        }

        [NonPersistent] public Session Session { get; }
        [NonPersistent] public XPClassInfo ClassInfo => XPClassInfo.Get(GetType());
        [NonPersistent] public bool IsLoading { get; internal set; }
        [NonPersistent] public bool IsSaving { get; internal set; }
        [NonPersistent] public bool IsDeleted { get; internal set; }

        internal event EventHandler ObjectChanged;

        public virtual void AfterConstruction() { }
        protected internal virtual void OnSaving() { }
        protected internal virtual void OnSaved() { }
        protected internal virtual void OnLoaded() { }
        protected internal virtual void OnDeleting() { }
        protected internal virtual void OnDeleted() { }

        public void Delete() => Session.Delete(this);

        protected bool SetPropertyValue<T>(string propertyName, ref T propertyValueHolder, T newValue)
        {
            if (EqualityComparer<T>.Default.Equals(propertyValueHolder, newValue)) return false;
            T oldValue = propertyValueHolder;
            propertyValueHolder = newValue;
            if (!IsLoading && Session != null && (oldValue is XPBaseObject || newValue is XPBaseObject))
                Session.OnReferenceChanged(this, propertyName, oldValue as XPBaseObject, newValue as XPBaseObject);
            OnChanged(propertyName, oldValue, newValue);
            return true;
        }

        protected virtual void OnChanged(string propertyName, object oldValue, object newValue)
        {
            if (IsLoading) return;
            Session?.MarkModified(this);
            ObjectChanged?.Invoke(this, EventArgs.Empty);
        }

        protected XPCollection<T> GetCollection<T>(string propertyName) where T : class
        {
            if (!collections.TryGetValue(propertyName, out object c))
                collections[propertyName] = c = new XPCollection<T>(this, ClassInfo.GetCollectionInfo(propertyName));
            return (XPCollection<T>)c;
        }

        internal IXPAssociationList FindLoadedCollection(string propertyName) =>
            collections.TryGetValue(propertyName, out object c) ? (IXPAssociationList)c : null;
        internal IXPAssociationList GetAssociationList(PropertyInfo property) => (IXPAssociationList)property.GetValue(this);
    }

    [DeferredDeletion(true)]
    public class XPCustomObject : XPBaseObject
    {
        public XPCustomObject(Session session) : base(session) { }
    }

    public class XPObject : XPCustomObject
    {
        int oid;
        public XPObject(Session session) : base(session) { }
        [Key(true)]
        public int Oid { get => oid; set => SetPropertyValue(nameof(Oid), ref oid, value); }
    }

    internal interface IXPAssociationList
    {
        XPCollectionInfo Info { get; }
        bool IsLoaded { get; }
        void AddFromSync(XPBaseObject item);
        void RemoveFromSync(XPBaseObject item);
        IEnumerable<XPBaseObject> Items { get; }
    }

    /// <summary>The objects of one association of an owner; kept in step with the element's reference at once, either side.</summary>
    public class XPCollection<T> : ICollection<T>, IXPAssociationList where T : class
    {
        readonly XPBaseObject owner;
        readonly XPCollectionInfo info;
        List<T> items;

        internal XPCollection(XPBaseObject owner, XPCollectionInfo info) { this.owner = owner; this.info = info; }

        public event ListChangedEventHandler ListChanged;

        List<T> Items
        {
            get
            {
                if (items == null)
                {
                    items = new List<T>();
                    foreach (XPBaseObject o in owner.Session.LoadAssociation(owner, info)) Attach((T)(object)o);
                }
                return items;
            }
        }

        XPCollectionInfo IXPAssociationList.Info => info;
        bool IXPAssociationList.IsLoaded => items != null;
        IEnumerable<XPBaseObject> IXPAssociationList.Items => Items.Cast<XPBaseObject>();

        void Attach(T item)
        {
            items.Add(item);
            ((XPBaseObject)(object)item).ObjectChanged += Item_Changed;
        }

        void Item_Changed(object sender, EventArgs e) => ListChanged?.Invoke(this, new ListChangedEventArgs(ListChangedType.ItemChanged, items.IndexOf((T)sender)));

        void IXPAssociationList.AddFromSync(XPBaseObject item)
        {
            if (Items.Contains((T)(object)item)) return;
            Attach((T)(object)item);
            ListChanged?.Invoke(this, new ListChangedEventArgs(ListChangedType.ItemAdded, items.Count - 1));
        }

        void IXPAssociationList.RemoveFromSync(XPBaseObject item)
        {
            if (items == null) return;
            int index = items.IndexOf((T)(object)item);
            if (index < 0) return;
            items.RemoveAt(index);
            item.ObjectChanged -= Item_Changed;
            ListChanged?.Invoke(this, new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
        }

        public void Add(T item)
        {
            if (Items.Contains(item)) return;
            if (info.ReferenceMember != null) info.ReferenceMember.Property.SetValue(item, owner);
            else owner.Session.Link(owner, info, (XPBaseObject)(object)item, true);
            if (!items.Contains(item)) ((IXPAssociationList)this).AddFromSync((XPBaseObject)(object)item);
        }

        public bool Remove(T item)
        {
            if (!Items.Contains(item)) return false;
            ((IXPAssociationList)this).RemoveFromSync((XPBaseObject)(object)item);
            if (info.ReferenceMember != null)
            {
                if (info.ReferenceMember.Property.GetValue(item) == owner) info.ReferenceMember.Property.SetValue(item, null);
            }
            else owner.Session.Link(owner, info, (XPBaseObject)(object)item, false);
            return true;
        }

        public int Count => Items.Count;
        public T this[int index] => Items[index];
        public bool IsReadOnly => false;
        public void Clear() { foreach (T item in Items.ToList()) Remove(item); }
        public bool Contains(T item) => Items.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) => Items.CopyTo(array, arrayIndex);
        public IEnumerator<T> GetEnumerator() => Items.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Here a plain Session queues new, changed and deleted objects and writes them all on
    /// CommitChanges, as a UnitOfWork does in XPO; in XPO, a plain Session outside an explicit
    /// transaction writes an object only when its Save is called.
    /// </summary>
    public class Session : IDisposable
    {
        readonly Dictionary<(Type, object), XPBaseObject> identityMap = new();
        readonly List<XPBaseObject> newObjects = new();
        readonly List<XPBaseObject> modified = new();
        readonly List<XPBaseObject> deleted = new();
        readonly List<(XPCollectionInfo info, object owner, object item, bool add)> linkChanges = new();
        bool committing;

        public Session(IDataLayer dataLayer) { DataLayer = dataLayer; }

        public IDataLayer DataLayer { get; }
        internal SqliteDataLayer Layer => (SqliteDataLayer)DataLayer;
        public bool IsObjectsLoading { get; private set; }

        internal void RegisterNew(XPBaseObject obj) => newObjects.Add(obj);
        internal void MarkModified(XPBaseObject obj) { if (!newObjects.Contains(obj) && !modified.Contains(obj)) modified.Add(obj); }

        public bool IsNewObject(object theObject) => newObjects.Contains(theObject as XPBaseObject);
        public IEnumerable<XPBaseObject> GetObjectsToSave() => newObjects.Concat(modified).Concat(deleted).Distinct().ToList();

        /// <summary>Forgets the unsaved changes of one object (a new one is dropped and taken out of its collections).</summary>
        public void RemoveFromChanges(object theObject)
        {
            var obj = (XPBaseObject)theObject;
            modified.Remove(obj);
            deleted.Remove(obj);
            if (newObjects.Remove(obj))
            {
                foreach (XPMemberInfo m in obj.ClassInfo.Members.Where(m => m.IsReference && m.Association != null))
                    if (m.Property.GetValue(obj) is XPBaseObject parent) OnReferenceChanged(obj, m.Name, parent, null);
            }
        }

        public object GetKeyValue(object theObject)
        {
            if (theObject is not XPBaseObject obj) return null;
            return obj.ClassInfo.KeyMember.Property.GetValue(obj);
        }

        public T GetObjectByKey<T>(object id) => (T)GetObjectByKey(typeof(T), id);

        public object GetObjectByKey(Type type, object id)
        {
            if (id == null || id is DBNull) return null;
            XPClassInfo ci = XPClassInfo.Get(type);
            object key = SqliteDataLayer.FromDb(id, ci.KeyMember.MemberType, null);
            if (identityMap.TryGetValue((ci.Root.ClassType, key), out XPBaseObject known))
                return type.IsInstanceOfType(known) ? known : null;
            XPBaseObject created = newObjects.FirstOrDefault(o => type.IsInstanceOfType(o) && Equals(GetKeyValue(o), key));
            if (created != null) return created;
            Dictionary<string, object> row = Layer.ReadRow(ci.Root, key);
            return row == null ? null : Materialize(ci, key, row);
        }

        object Materialize(XPClassInfo requested, object key, Dictionary<string, object> rootRow)
        {
            Type concrete = Layer.ResolveObjectType(rootRow, requested.ClassType);
            if (concrete == null || !requested.ClassType.IsAssignableFrom(concrete)) return null;
            XPClassInfo ci = XPClassInfo.Get(concrete);
            XPBaseObject obj;
            IsObjectsLoading = true;
            try { obj = (XPBaseObject)Activator.CreateInstance(concrete, this); }
            finally { IsObjectsLoading = false; }
            obj.IsLoading = true;
            identityMap[(ci.Root.ClassType, key)] = obj;
            try
            {
                ci.KeyMember.Property.SetValue(obj, key);
                foreach (XPClassInfo table in ci.TableChain)
                {
                    Dictionary<string, object> row = table == ci.Root ? rootRow : Layer.ReadRow(table, key) ?? new Dictionary<string, object>();
                    foreach (XPMemberInfo m in table.TableColumns)
                    {
                        if (!m.Property.DeclaringType.IsAssignableFrom(concrete) || !row.TryGetValue(m.ColumnName, out object value)) continue;
                        m.Property.SetValue(obj, SqliteDataLayer.FromDb(value, m.MemberType, this));
                    }
                }
                obj.OnLoaded();
            }
            finally { obj.IsLoading = false; }
            return obj;
        }

        /// <summary>Every live object of the type (stored and new) that meets the criteria.</summary>
        public IEnumerable<T> GetObjects<T>(CriteriaOperator criteria = null) => GetObjects(typeof(T), criteria).Cast<T>();

        public List<object> GetObjects(Type type, CriteriaOperator criteria)
        {
            XPClassInfo ci = XPClassInfo.Get(type);
            var result = new List<object>();
            foreach (Dictionary<string, object> row in Layer.ReadRows(ci.Root))
            {
                object key = SqliteDataLayer.FromDb(row[ci.KeyMember.ColumnName], ci.KeyMember.MemberType, null);
                object obj = identityMap.TryGetValue((ci.Root.ClassType, key), out XPBaseObject known) ? (type.IsInstanceOfType(known) ? known : null) : Materialize(ci, key, row);
                if (obj != null) result.Add(obj);
            }
            foreach (XPBaseObject o in newObjects) if (type.IsInstanceOfType(o) && !result.Contains(o)) result.Add(o);
            return result.Where(o => !((XPBaseObject)o).IsDeleted && CriteriaOperator.Fit(criteria, o)).ToList();
        }

        /// <summary>
        /// Finds matches in memory, among stored objects and unsaved new ones, and leaves out
        /// objects marked deleted; by default, XPO's FindObject with only a criteria argument
        /// queries the stored data as it stood before the current transaction's changes.
        /// </summary>
        public T FindObject<T>(CriteriaOperator criteria) => GetObjects<T>(criteria).FirstOrDefault();

        internal IEnumerable<XPBaseObject> LoadAssociation(XPBaseObject owner, XPCollectionInfo info)
        {
            var result = new List<XPBaseObject>();
            object ownerKey = GetKeyValue(owner);
            if (info.ReferenceMember != null)
            {
                if (!IsNewObject(owner))
                {
                    XPClassInfo element = XPClassInfo.Get(info.ElementType);
                    XPClassInfo table = XPClassInfo.Get(info.ReferenceMember.Property.DeclaringType).TableOwner;
                    foreach (object key in Layer.ReadKeys(table, element.KeyMember.ColumnName, info.ReferenceMember.ColumnName, ownerKey))
                        if (GetObjectByKey(info.ElementType, key) is XPBaseObject o && info.ReferenceMember.Property.GetValue(o) == owner) result.Add(o);
                }
                foreach (XPBaseObject o in identityMap.Values.Concat(newObjects))
                    if (info.ElementType.IsInstanceOfType(o) && !result.Contains(o) && info.ReferenceMember.Property.GetValue(o) == owner) result.Add(o);
            }
            else
            {
                if (!IsNewObject(owner))
                    foreach (object key in Layer.ReadLinks(info, ownerKey))
                        if (GetObjectByKey(info.ElementType, key) is XPBaseObject o) result.Add(o);
                foreach (var change in linkChanges.Where(c => c.info == info && c.owner == owner))
                {
                    if (change.add && !result.Contains((XPBaseObject)change.item)) result.Add((XPBaseObject)change.item);
                    if (!change.add) result.Remove((XPBaseObject)change.item);
                }
            }
            return result;
        }

        internal void OnReferenceChanged(XPBaseObject child, string propertyName, XPBaseObject oldOwner, XPBaseObject newOwner)
        {
            XPMemberInfo member = child.ClassInfo.FindMember(propertyName);
            if (member?.Association == null) return;
            foreach (XPBaseObject o in new[] { oldOwner, newOwner })
            {
                if (o == null) continue;
                foreach (XPCollectionInfo c in o.ClassInfo.Collections)
                {
                    XPCollectionInfo info = o.ClassInfo.GetCollectionInfo(c.Property.Name);
                    if (info.ReferenceMember?.Association != member.Association) continue;
                    if (o == oldOwner) o.FindLoadedCollection(c.Property.Name)?.RemoveFromSync(child);
                    else o.GetAssociationList(c.Property).AddFromSync(child);
                }
            }
        }

        internal void Link(XPBaseObject owner, XPCollectionInfo info, XPBaseObject item, bool add)
        {
            linkChanges.Add((info, owner, item, add));
            IXPAssociationList other = item.FindLoadedCollection(info.OtherCollection.Name);
            if (add) other?.AddFromSync(owner); else other?.RemoveFromSync(owner);
            MarkModified(owner);
        }

        public void Delete(object theObject)
        {
            var obj = (XPBaseObject)theObject;
            if (obj.IsDeleted) return;
            obj.OnDeleting();
            obj.IsDeleted = true;
            if (!deleted.Contains(obj)) deleted.Add(obj);
            foreach (XPCollectionInfo c in obj.ClassInfo.Collections.Where(c => c.Aggregated))
                foreach (XPBaseObject child in obj.GetAssociationList(c.Property).Items.ToList()) Delete(child);
            obj.OnDeleted();
        }

        /// <summary>Writes every new, changed and deleted object: OnSaving (until no more objects are added), the writes in one transaction, then OnSaved.</summary>
        public virtual void CommitChanges()
        {
            if (committing) return;
            committing = true;
            var processed = new List<XPBaseObject>();
            try
            {
                List<XPBaseObject> pending;
                while ((pending = GetObjectsToSave().Where(o => !processed.Contains(o)).ToList()).Count > 0)
                    foreach (XPBaseObject o in pending)
                    {
                        processed.Add(o);
                        o.IsSaving = true;
                        o.OnSaving();
                    }
                Layer.Write(this, processed.Where(o => !(o.IsDeleted && newObjects.Contains(o))), newObjects, linkChanges);
                foreach (XPBaseObject o in processed)
                {
                    if (o.IsDeleted) identityMap.Remove((o.ClassInfo.Root.ClassType, GetKeyValue(o)));
                    else identityMap[(o.ClassInfo.Root.ClassType, GetKeyValue(o))] = o;
                }
                newObjects.Clear(); modified.Clear(); deleted.Clear(); linkChanges.Clear();
                foreach (XPBaseObject o in processed) { o.IsSaving = false; o.OnSaved(); }
            }
            finally
            {
                foreach (XPBaseObject o in processed) o.IsSaving = false;
                committing = false;
            }
        }

        public void RollbackChanges()
        {
            foreach (XPBaseObject o in newObjects.ToList()) RemoveFromChanges(o);
            newObjects.Clear(); modified.Clear(); deleted.Clear(); linkChanges.Clear();
            identityMap.Clear();
        }

        public object ExecuteScalar(string sql) => Layer.ExecuteScalar(this, sql, null);
        public object ExecuteScalar(string sql, QueryParameterCollection parameters) => Layer.ExecuteScalar(this, sql, parameters);
        public int ExecuteNonQuery(string sql) => Layer.ExecuteNonQuery(this, sql, null);
        public int ExecuteNonQuery(string sql, QueryParameterCollection parameters) => Layer.ExecuteNonQuery(this, sql, parameters);
        public SelectedData ExecuteQuery(string sql) => Layer.ExecuteQuery(this, sql, null, null);
        public SelectedData ExecuteQuery(string sql, string[] parameterNames, object[] parameterValues) => Layer.ExecuteQuery(this, sql, parameterNames, parameterValues);
        public SelectedData ExecuteSproc(string sprocName, params OperandValue[] parameters) => Layer.ExecuteSproc(this, sprocName, parameters);

        public void Dispose() { }
    }

    public class UnitOfWork : Session
    {
        public UnitOfWork(IDataLayer dataLayer) : base(dataLayer) { }
    }
}

// Stand-in for DevExpress XAF, the host program (DevExpress.ExpressApp and its Actions, Editors, SystemModule,
// Utils namespaces): the application with its modules, database update, logon and main window; frames and
// views whose controllers are activated by TargetObjectType/TargetViewType; actions; property editors and view
// items; the system controllers this project names. Nothing is rendered: messages are kept and printed.
using System.Collections;
using System.Reflection;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Updating;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;

namespace DevExpress.ExpressApp
{
    public abstract class ModuleBase : Component
    {
        public List<Type> RequiredModuleTypes { get; } = new();
        public XafApplication Application { get; private set; }
        public virtual IEnumerable<ModuleUpdater> GetModuleUpdaters(IObjectSpace objectSpace, Version versionFromDB) => ModuleUpdater.EmptyModuleUpdaters;
        public virtual void Setup(XafApplication application) { Application = application; }
        public virtual void ExtendModelInterfaces(ModelInterfaceExtenders extenders) { }
    }

    public class MessageOptions
    {
        public class WebOptions { public InformationPosition Position { get; set; } public bool CanCloseOnClick { get; set; } public bool CanCloseOnOutsideClick { get; set; } }
        public class WinOptions { public string Caption { get; set; } }
        public int Duration { get; set; }
        public string Message { get; set; }
        public InformationType Type { get; set; }
        public WebOptions Web { get; } = new();
        public WinOptions Win { get; } = new();
    }

    /// <summary>Shows nothing: each message is kept (Messages) and printed.</summary>
    public class ShowViewStrategyBase
    {
        public List<MessageOptions> Messages { get; } = new();
        public void ShowMessage(MessageOptions options)
        {
            Messages.Add(options);
            Console.WriteLine($"[{options.Type}] {options.Message}");
        }
    }

    public class ApplicationHelper
    {
        public static ApplicationHelper Instance { get; } = new();
        public XafApplication Application { get; set; }
    }

    public class CreateCustomModelDifferenceStoreEventArgs : EventArgs
    {
        public ModelStoreBase Store { get; set; }
        public bool Handled { get; set; }
    }

    public abstract class ModelStoreBase
    {
        public abstract void Load(ApplicationModel model);
        public abstract void SaveDifference(ApplicationModel model);
    }

    /// <summary>Keeps the logged-on user's model differences in the ModelDifference table, per context.</summary>
    public class ModelDifferenceDbStore : ModelStoreBase
    {
        readonly XafApplication application;
        readonly Type differenceType;
        readonly bool isShared;
        readonly string contextId;

        public ModelDifferenceDbStore(XafApplication application, Type differenceType, bool isShared, string contextId)
        { this.application = application; this.differenceType = differenceType; this.isShared = isShared; this.contextId = contextId; }

        (IObjectSpace, ModelDifferenceAspect) Aspect()
        {
            IObjectSpace os = application.CreateObjectSpace();
            string userId = isShared ? null : Convert.ToString(SecuritySystem.CurrentUserId);
            var diff = (ModelDifference)os.GetObjects(differenceType, null).Cast<ModelDifference>().FirstOrDefault(d => d.UserId == userId && d.ContextId == contextId);
            if (diff == null)
            {
                diff = (ModelDifference)os.CreateObject(differenceType);
                diff.UserId = userId;
                diff.ContextId = contextId;
            }
            ModelDifferenceAspect aspect = diff.Aspects.FirstOrDefault(a => string.IsNullOrEmpty(a.Name));
            if (aspect == null) diff.Aspects.Add(aspect = new ModelDifferenceAspect(((XPObjectSpace)os).Session) { Name = "" });
            return (os, aspect);
        }

        public override void Load(ApplicationModel model)
        {
            var (os, aspect) = Aspect();
            model.SetUserLayer(aspect.Xml);
            os.CommitChanges();
        }

        public override void SaveDifference(ApplicationModel model)
        {
            var (os, aspect) = Aspect();
            aspect.Xml = model.UserLayerXml;
            os.CommitChanges();
        }
    }

    public class NavigationItemInfo
    {
        public string Id { get; init; }
        public string Caption { get; init; }
        public Type ObjectType { get; init; }
    }

    public class XafApplication : IDisposable
    {
        readonly List<ModuleBase> modules = new();
        ModelStoreBase userModelStore;

        public XafApplication() { ApplicationHelper.Instance.Application = this; }

        public string Title { get; set; } = "FENVOTRO";
        public string ConnectionString { get; set; }
        public ApplicationModel Model { get; } = new();
        public ShowViewStrategyBase ShowViewStrategy { get; } = new();
        public Window MainWindow { get; private set; }
        public IDataLayer DataLayer { get; private set; }
        public event EventHandler<CreateCustomModelDifferenceStoreEventArgs> CreateCustomUserModelDifferenceStore;

        public void AddModule(ModuleBase module) { if (!modules.Any(m => m.GetType() == module.GetType())) modules.Add(module); }

        IEnumerable<Assembly> Assemblies => modules.Select(m => m.GetType().Assembly).Append(typeof(XafApplication).Assembly).Distinct();
        internal IEnumerable<Type> ExportedTypes => Assemblies.SelectMany(a => a.GetTypes());

        /// <summary>Adds the required modules (each before the module that needs it), sets each up, reads their model and opens the database.</summary>
        public void Setup()
        {
            var ordered = new List<ModuleBase>();
            void Visit(ModuleBase m)
            {
                if (ordered.Any(o => o.GetType() == m.GetType())) return;
                foreach (Type required in m.RequiredModuleTypes) Visit(modules.FirstOrDefault(x => x.GetType() == required) ?? (ModuleBase)Activator.CreateInstance(required));
                ordered.Add(m);
            }
            foreach (ModuleBase m in modules.ToList()) Visit(m);
            modules.Clear();
            modules.AddRange(ordered);
            foreach (ModuleBase m in modules)
            {
                m.Setup(this);
                m.ExtendModelInterfaces(Model.Extenders);
                foreach (string resource in m.GetType().Assembly.GetManifestResourceNames().Where(r => r.EndsWith("Model.DesignedDiffs.xafml")))
                    using (var reader = new StreamReader(m.GetType().Assembly.GetManifestResourceStream(resource)))
                        Model.AddLayer(reader.ReadToEnd());
            }
            // Every connection string goes to SQLite, so it must be one SQLite accepts, unlike
            // XAF, which opens the XPO provider the string names, such as SQL Server.
            DataLayer = new SqliteDataLayer(ConnectionString);
        }

        public IObjectSpace CreateObjectSpace() => new XPObjectSpace(new UnitOfWork(DataLayer));

        /// <summary>Creates the missing tables and columns, then runs every module's updaters.</summary>
        public void UpdateDatabase()
        {
            ((SqliteDataLayer)DataLayer).UpdateSchema(ExportedTypes);
            foreach (ModuleBase m in modules)
            {
                IObjectSpace os = CreateObjectSpace();
                // The database version passed in is always 0.0, and each updater's Before and
                // After steps run back to back after UpdateSchema, unlike XAF, which passes the
                // stored module version and runs the Before step ahead of the schema update.
                foreach (ModuleUpdater updater in m.GetModuleUpdaters(os, new Version(0, 0)))
                {
                    updater.UpdateDatabaseBeforeUpdateSchema();
                    updater.UpdateDatabaseAfterUpdateSchema();
                }
                os.CommitChanges();
            }
        }

        /// <summary>Logs on with a user name and password (refused with AuthenticationException), then loads the user's model differences.</summary>
        public void Logon(string userName, string password)
        {
            IObjectSpace os = CreateObjectSpace();
            PermissionPolicyUser user = os.GetObjects<PermissionPolicyUser>().FirstOrDefault(u => u.UserName == userName);
            if (user == null || !user.IsActive || !user.ComparePassword(password)) throw new AuthenticationException(userName);
            SecuritySystem.SetUser(user.Oid, user.UserName, os);
            var args = new CreateCustomModelDifferenceStoreEventArgs();
            CreateCustomUserModelDifferenceStore?.Invoke(this, args);
            userModelStore = args.Handled ? args.Store : null;
            userModelStore?.Load(Model);
        }

        public void SaveModelChanges() => userModelStore?.SaveDifference(Model);

        /// <summary>The navigation items: the classes with DefaultClassOptions that are not marked NavigationItem(false).</summary>
        public IList<NavigationItemInfo> NavigationItems =>
            ExportedTypes.Where(t => !t.IsAbstract && t.GetCustomAttribute<DefaultClassOptionsAttribute>(false) != null
                                     && t.GetCustomAttribute<NavigationItemAttribute>(false)?.IsNavigationItem != false)
                .Select(t => new NavigationItemInfo { Id = t.Name, Caption = CaptionHelper.GetClassCaption(t), ObjectType = t }).ToList();

        public Window ShowMainWindow()
        {
            MainWindow = CreateWindow(false);
            NavigationItemInfo first = NavigationItems.FirstOrDefault();
            // The first navigation item in type order is opened, where XAF opens the startup
            // navigation item set in the model.
            if (first != null) MainWindow.SetView(CreateListView(CreateObjectSpace(), first.ObjectType, true));
            return MainWindow;
        }

        public Window CreateWindow(bool isPopup) => new Window(this, isPopup);

        public DetailView CreateDetailView(IObjectSpace objectSpace, object obj, bool isRoot = true) =>
            new DetailView(this, objectSpace, obj, Model.GetViewNode<IModelDetailView>(obj.GetType().Name + "_DetailView", "DetailView"), isRoot);

        public ListView CreateListView(IObjectSpace objectSpace, Type objectType, bool isRoot) =>
            new ListView(this, objectSpace, objectType, Model.GetViewNode<IModelListView>(objectType.Name + "_ListView", "ListView"), isRoot) { Editor = CreateListEditor() };

        protected virtual ListEditor CreateListEditor() => null;

        internal IEnumerable<Type> ControllerTypes =>
            ExportedTypes.Where(t => typeof(Controller).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters && t.GetConstructor(Type.EmptyTypes) != null)
                .OrderBy(t => t.Assembly == typeof(XafApplication).Assembly ? 0 : 1);

        public virtual void Dispose() { }
    }

    public class ViewChangedEventArgs : EventArgs { public ViewChangedEventArgs(View view) { View = view; } public View View { get; } }

    public class Frame
    {
        readonly List<Controller> controllers = new();

        internal Frame(XafApplication application, bool isPopup)
        {
            Application = application;
            IsPopup = isPopup;
            foreach (Type t in application.ControllerTypes)
            {
                if (t == typeof(DialogController) && !isPopup) continue;
                var c = (Controller)Activator.CreateInstance(t);
                c.SetFrame(this);
                controllers.Add(c);
            }
        }

        public XafApplication Application { get; }
        public bool IsPopup { get; }
        public View View { get; private set; }
        public event EventHandler<ViewChangedEventArgs> ViewChanged;

        public T GetController<T>() where T : Controller => controllers.OfType<T>().FirstOrDefault();

        /// <summary>Shows a view in the frame: the controllers of the old view are deactivated, those of the new one activated, its controls created.</summary>
        public bool SetView(View view, bool updateControllers = true, Frame sourceFrame = null, bool disposeOldView = true)
        {
            foreach (Controller c in controllers) c.DeactivateView();
            View = view;
            if (view != null)
            {
                foreach (Controller c in controllers) c.ActivateView(view);
                view.CreateControls();
                foreach (ViewController c in controllers.OfType<ViewController>().Where(c => c.Active)) c.ViewControlsCreated();
            }
            ViewChanged?.Invoke(this, new ViewChangedEventArgs(view));
            return true;
        }
    }

    public class Window : Frame
    {
        internal Window(XafApplication application, bool isPopup) : base(application, isPopup) { }
    }

    public abstract class Controller : Component
    {
        public Frame Frame { get; private set; }
        public XafApplication Application => Frame?.Application;
        public List<ActionBase> Actions { get; } = new();
        public BoolList Active { get; } = new();
        internal void SetFrame(Frame frame) => Frame = frame;
        protected void RegisterActions(IContainer container)
        {
            foreach (ActionBase a in container.Components.OfType<ActionBase>()) { a.Controller = this; Actions.Add(a); }
        }
        internal virtual void ActivateView(View view) { }
        internal virtual void DeactivateView() { }
    }

    public class ViewController : Controller
    {
        public Type TargetObjectType { get; set; }
        public ViewType TargetViewType { get; set; } = ViewType.Any;
        public View View { get; private set; }
        protected virtual Type RequiredViewType => typeof(View);
        bool activated;

        internal override void ActivateView(View view)
        {
            bool fits = RequiredViewType.IsInstanceOfType(view)
                && (TargetObjectType == null || TargetObjectType.IsAssignableFrom(view.ObjectTypeInfo.Type))
                && (TargetViewType == ViewType.Any || TargetViewType == ViewType.DetailView == view is DetailView);
            // Only the View reason is set and checked here, so a controller already made inactive
            // by another reason in Active still gets OnActivated, though its OnViewControlsCreated
            // is then skipped; in XAF any false reason keeps the controller from activating.
            Active["View"] = fits;
            if (!fits) return;
            View = view;
            activated = true;
            OnActivated();
        }

        internal override void DeactivateView()
        {
            if (activated) OnDeactivated();
            activated = false;
            View = null;
        }

        internal void ViewControlsCreated() => OnViewControlsCreated();
        protected virtual void OnActivated() { }
        protected virtual void OnDeactivated() { }
        protected virtual void OnViewControlsCreated() { }
    }

    public class ViewController<TView> : ViewController where TView : View
    {
        public new TView View => (TView)base.View;
        protected override Type RequiredViewType => typeof(TView);
    }

    public abstract class View : IDisposable
    {
        readonly List<ViewItem> items = new();

        protected View(XafApplication application, IObjectSpace objectSpace, Type objectType, IModelView model, bool isRoot)
        {
            Application = application;
            ObjectSpace = objectSpace;
            ObjectTypeInfo = new DC.TypeInfo(objectType);
            Model = model;
            IsRoot = isRoot;
        }

        public XafApplication Application { get; }
        public string Id => Model.Id;
        public IObjectSpace ObjectSpace { get; }
        public ITypeInfo ObjectTypeInfo { get; }
        public IModelView Model { get; }
        public bool IsRoot { get; }
        public virtual object CurrentObject { get; set; }
        public virtual IList SelectedObjects => CurrentObject == null ? new object[0] : new[] { CurrentObject };
        public IList<ViewItem> Items => items;
        public event EventHandler ControlsCreated;

        public IEnumerable<T> GetItems<T>() => items.OfType<T>();

        protected void AddItem(ViewItem item) { item.View = this; items.Add(item); }

        public void CreateControls()
        {
            foreach (ViewItem item in items) item.CreateControl();
            ControlsCreated?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose() { }
    }

    public class DetailView : View
    {
        public DetailView(XafApplication application, IObjectSpace objectSpace, object obj, IModelDetailView model, bool isRoot)
            : base(application, objectSpace, obj.GetType(), model, isRoot)
        {
            CurrentObject = obj;
            // Items are one PropertyEditor per public non-indexed property not marked
            // VisibleInDetailView(false), plus the model's extra view items, in place of XAF's
            // layout built from the model, so hiding or reordering editors in the model changes
            // nothing here.
            foreach (PropertyInfo pi in obj.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0 && p.GetCustomAttribute<VisibleInDetailViewAttribute>()?.Value != false))
                AddItem(new PropertyEditor(obj.GetType(), pi.Name));
            foreach (var (kind, id) in application.Model.GetViewItems(Id))
            {
                Type itemType = application.ExportedTypes.FirstOrDefault(t => typeof(ViewItem).IsAssignableFrom(t)
                    && t.GetCustomAttribute<ViewItemAttribute>()?.ModelType.Name == "IModel" + kind);
                if (itemType == null) continue;
                IModelViewItem itemModel = application.Model.GetViewNode<IModelViewItem>(id, kind);
                AddItem((ViewItem)Activator.CreateInstance(itemType, itemModel, obj.GetType()));
            }
        }

        public ViewEditMode ViewEditMode { get; set; } = ViewEditMode.Edit;
        public new IModelDetailView Model => (IModelDetailView)base.Model;
    }

    public class CollectionSource
    {
        readonly IObjectSpace objectSpace;
        readonly Type objectType;
        public CollectionSource(IObjectSpace objectSpace, Type objectType) { this.objectSpace = objectSpace; this.objectType = objectType; }
        public Dictionary<string, CriteriaOperator> Criteria { get; } = new();
        /// <summary>The objects that meet every criteria of the source.</summary>
        public IList List => objectSpace.GetObjects(objectType, CriteriaOperator.And(Criteria.Values.ToArray()));
    }

    public class ListView : View
    {
        public ListView(XafApplication application, IObjectSpace objectSpace, Type objectType, IModelListView model, bool isRoot)
            : base(application, objectSpace, objectType, model, isRoot)
        {
            CollectionSource = new CollectionSource(objectSpace, objectType);
        }
        public CollectionSource CollectionSource { get; }
        public ListEditor Editor { get; internal set; }
        public new IModelListView Model => (IModelListView)base.Model;
    }
}

namespace DevExpress.ExpressApp.Utils
{
    /// <summary>A set of named reasons; true when every reason is true.</summary>
    public class BoolList
    {
        readonly Dictionary<string, bool> items = new();
        public bool this[string key] { get => !items.TryGetValue(key, out bool v) || v; set => items[key] = value; }
        public void RemoveItem(string key) => items.Remove(key);
        public bool ResultValue => items.Values.All(v => v);
        public static implicit operator bool(BoolList list) => list.ResultValue;
    }

    public static class CaptionHelper
    {
        static ApplicationModel Model => ApplicationHelper.Instance.Application?.Model;

        public static string GetLocalizedText(string groupPath, string itemName) => Model?.GetLocalizedText(groupPath, itemName) ?? itemName;
        public static string GetLocalizedText(string groupPath, string itemName, params object[] args) => string.Format(GetLocalizedText(groupPath, itemName), args);

        /// <summary>
        /// Without XafDisplayName the caption is the bare name (OrderDate stays OrderDate), and
        /// GetClassCaption does the same for class names, while XAF splits such names into words
        /// (Order Date) and reads captions from the model.
        /// </summary>
        public static string GetMemberCaption(Type type, string memberName) =>
            type.GetProperty(memberName)?.GetCustomAttribute<XafDisplayNameAttribute>()?.DisplayName ?? memberName;

        public static string GetClassCaption(Type type) => type.GetCustomAttribute<XafDisplayNameAttribute>(false)?.DisplayName ?? type.Name;
    }
}

namespace DevExpress.ExpressApp.Editors
{
    /// <summary>Shows a list view's objects; the platform gives its own kind.</summary>
    public abstract class ListEditor { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ViewItemAttribute : Attribute { public ViewItemAttribute(Type modelType) { ModelType = modelType; } public Type ModelType { get; } }

    public abstract class ViewItem
    {
        protected ViewItem(Type objectType, string id) { ObjectType = objectType; Id = id; }
        public Type ObjectType { get; }
        public string Id { get; }
        public View View { get; internal set; }
        public object CurrentObject => View?.CurrentObject;
        public object Control { get; private set; }
        public event EventHandler ControlCreated;
        protected abstract object CreateControlCore();
        public void CreateControl()
        {
            Control = CreateControlCore();
            ControlCreated?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Edits one property; a value typed into it (SetValueFromControl) sets the property and raises ControlValueChanged.</summary>
    public class PropertyEditor : ViewItem
    {
        public PropertyEditor(Type objectType, string propertyName) : base(objectType, propertyName) { PropertyName = propertyName; }
        public string PropertyName { get; }
        public event EventHandler ControlValueChanged;
        protected override object CreateControlCore() => new object();

        public void SetValueFromControl(object value)
        {
            PropertyInfo pi = CurrentObject.GetType().GetProperty(PropertyName);
            Type t = Nullable.GetUnderlyingType(pi.PropertyType) ?? pi.PropertyType;
            pi.SetValue(CurrentObject, value == null || t.IsInstanceOfType(value) ? value : Convert.ChangeType(value, t, System.Globalization.CultureInfo.CurrentCulture));
            ControlValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace DevExpress.ExpressApp.Actions
{
    public abstract class ActionBase : Component
    {
        protected ActionBase(IContainer container) { container?.Add(this); }
        public string Id { get; set; }
        public string Caption { get; set; }
        public string Category { get; set; }
        public string ImageName { get; set; }
        public DevExpress.ExpressApp.Templates.ActionItemPaintStyle PaintStyle { get; set; }
        public Controller Controller { get; internal set; }
        public BoolList Active { get; } = new();
        public BoolList Enabled { get; } = new();
        public event CancelEventHandler Executing;

        protected bool RaiseExecuting()
        {
            var args = new CancelEventArgs();
            Executing?.Invoke(this, args);
            return !args.Cancel;
        }
    }

    public class SimpleActionExecuteEventArgs : EventArgs
    {
        public SimpleActionExecuteEventArgs(ActionBase action, object currentObject) { Action = action; CurrentObject = currentObject; }
        public ActionBase Action { get; }
        public object CurrentObject { get; }
    }

    public delegate void SimpleActionExecuteEventHandler(object sender, SimpleActionExecuteEventArgs e);

    public class SimpleAction : ActionBase
    {
        public SimpleAction(IContainer container) : base(container) { }
        public SimpleAction() : base(null) { }
        public event SimpleActionExecuteEventHandler Execute;

        /// <summary>Runs the action as a click does: nothing while it is inactive or disabled; Executing may cancel it.</summary>
        public bool DoExecute()
        {
            if (!Active || !Enabled || !RaiseExecuting()) return false;
            Execute?.Invoke(this, new SimpleActionExecuteEventArgs(this, (Controller as ViewController)?.View?.CurrentObject));
            return true;
        }
    }
}

namespace DevExpress.ExpressApp.SystemModule
{
    public class DeletingEventArgs : CancelEventArgs { public DeletingEventArgs(IList objects) { Objects = objects; } public IList Objects { get; } }

    public class DialogControllerAcceptingEventArgs : CancelEventArgs { }

    /// <summary>Save: validates the objects to save, then commits.</summary>
    public class ModificationsController : ViewController
    {
        public ModificationsController()
        {
            SaveAction = new SimpleAction { Id = "Save", Caption = "Save", Controller = this };
            SaveAction.Execute += (s, e) => Save();
            Actions.Add(SaveAction);
        }
        public SimpleAction SaveAction { get; }

        void Save()
        {
            var result = new RuleSetValidationResult();
            foreach (object o in View.ObjectSpace.ModifiedObjects.Where(o => !((XPBaseObject)o).IsDeleted).Append(View.CurrentObject).Where(o => o != null).Distinct())
                result.Messages.AddRange(Validator.RuleSet.ValidateTarget(View.ObjectSpace, o, DefaultContexts.Save).Messages);
            if (result.State == ValidationState.Invalid) throw new ValidationException(result);
            View.ObjectSpace.CommitChanges();
        }
    }

    /// <summary>Delete: Deleting may cancel; otherwise the selected objects are deleted and committed.</summary>
    public class DeleteObjectsViewController : ViewController
    {
        public DeleteObjectsViewController()
        {
            DeleteAction = new SimpleAction { Id = "Delete", Caption = "Delete", Controller = this };
            DeleteAction.Execute += (s, e) => Delete(View.SelectedObjects);
            Actions.Add(DeleteAction);
        }
        public SimpleAction DeleteAction { get; }
        public event EventHandler<DeletingEventArgs> Deleting;

        void Delete(IList objects)
        {
            var args = new DeletingEventArgs(objects);
            Deleting?.Invoke(this, args);
            if (args.Cancel) return;
            // No confirmation is asked before deleting, unlike XAF's Delete action, which asks the
            // user first.
            foreach (object o in objects) View.ObjectSpace.Delete(o);
            View.ObjectSpace.CommitChanges();
        }
    }

    public class RefreshController : ViewController
    {
        public RefreshController()
        {
            RefreshAction = new SimpleAction { Id = "Refresh", Caption = "Refresh", Controller = this };
            RefreshAction.Execute += (s, e) => Refresh();
            Actions.Add(RefreshAction);
        }
        public SimpleAction RefreshAction { get; }

        /// <summary>Drops the unsaved changes and reloads the view's object from the database.</summary>
        void Refresh()
        {
            object current = View.CurrentObject;
            View.ObjectSpace.Refresh();
            if (current is XPBaseObject o && View is DetailView)
                View.CurrentObject = ((XPObjectSpace)View.ObjectSpace).Session.GetObjectByKey(o.GetType(), o.Session.GetKeyValue(o));
        }
    }

    /// <summary>Opens the current row of a list view in a detail view, unless the action is disabled.</summary>
    public class ListViewProcessCurrentObjectController : ViewController<ListView>
    {
        public ListViewProcessCurrentObjectController()
        {
            ProcessCurrentObjectAction = new SimpleAction { Id = "ListViewShowObject", Caption = "Open", Controller = this };
            ProcessCurrentObjectAction.Execute += (s, e) =>
            {
                IObjectSpace os = Application.CreateObjectSpace();
                object obj = ((XPObjectSpace)os).Session.GetObjectByKey(View.CurrentObject.GetType(), ((XPBaseObject)View.CurrentObject).Session.GetKeyValue(View.CurrentObject));
                Frame.SetView(Application.CreateDetailView(os, obj));
            };
            Actions.Add(ProcessCurrentObjectAction);
        }
        public SimpleAction ProcessCurrentObjectAction { get; }
    }

    /// <summary>The OK of a popup window: Accepting may cancel; with SaveOnAccept the view's changes are committed.</summary>
    public class DialogController : ViewController
    {
        public DialogController()
        {
            AcceptAction = new SimpleAction { Id = "DialogOK", Caption = "OK", Controller = this };
            AcceptAction.Execute += (s, e) =>
            {
                var args = new DialogControllerAcceptingEventArgs();
                Accepting?.Invoke(this, args);
                // The popup window is not closed after OK, unlike XAF's DialogController, which
                // closes it once accepting is not cancelled.
                if (!args.Cancel && SaveOnAccept) View.ObjectSpace.CommitChanges();
            };
            Actions.Add(AcceptAction);
        }
        public SimpleAction AcceptAction { get; }
        public bool SaveOnAccept { get; set; }
        public event EventHandler<DialogControllerAcceptingEventArgs> Accepting;
    }

    public sealed class SystemModule : ModuleBase { }
}

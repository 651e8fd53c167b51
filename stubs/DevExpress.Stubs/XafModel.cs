// Stand-in for DevExpress XAF's application model (DevExpress.ExpressApp.Model): the modules' Model.DesignedDiffs.xafml
// (localization groups, view options, custom view items) with the user's differences on top, and model nodes that
// answer through their interfaces, extensions such as IModelListViewEx included.
using System.Reflection;
using System.Reflection.Emit;
using System.Xml.Linq;

namespace DevExpress.ExpressApp.Model
{
    /// <summary>
    /// Keeps the model as XElement layers read in order, with the added xafml first and the user
    /// layer last, so GetLocalizedText and GetViewAttribute take the last match and user entries
    /// win. GetViewNode wraps the requested interface, merged with every extension registered for
    /// it or a base of it, in a DispatchProxy. The merged interface type is emitted once per name
    /// and cached under a lock. ModelNodeProxy answers Id with the view id and sends setters to the
    /// user layer. Getters read the layers, else the property's DefaultValue, else the type's
    /// default.
    /// </summary>
    public interface IModelNode { string Id { get; } }
    public interface IModelView : IModelNode { }
    public interface IModelListView : IModelView { }
    public interface IModelDetailView : IModelView { }
    public interface IModelViewItem : IModelNode { }

    public class ModelInterfaceExtenders
    {
        internal readonly List<(Type target, Type extension)> Extenders = new();
        public void Add<TTarget, TExtension>() => Extenders.Add((typeof(TTarget), typeof(TExtension)));
    }

    /// <summary>The application model: layers of xafml (the modules' designed differences, then the user's).</summary>
    public class ApplicationModel
    {
        readonly List<XElement> layers = new();
        internal XElement UserLayer { get; private set; } = new XElement("Application");
        internal ModelInterfaceExtenders Extenders { get; } = new();
        static readonly ModuleBuilder moduleBuilder = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("XafModelNodes"), AssemblyBuilderAccess.Run).DefineDynamicModule("XafModelNodes");
        static readonly Dictionary<string, Type> combined = new();

        public void AddLayer(string xml) => layers.Add(XElement.Parse(xml));
        internal void SetUserLayer(string xml) => UserLayer = string.IsNullOrEmpty(xml) ? new XElement("Application") : XElement.Parse(xml);
        internal string UserLayerXml => UserLayer.ToString();

        IEnumerable<XElement> AllLayers => layers.Append(UserLayer);

        public string GetLocalizedText(string group, string name) =>
            AllLayers.SelectMany(l => l.Elements("Localization").Elements("LocalizationGroup"))
                .Where(g => (string)g.Attribute("Name") == group)
                .SelectMany(g => g.Elements("LocalizationItem"))
                .LastOrDefault(i => (string)i.Attribute("Name") == name)?.Attribute("Value")?.Value;

        /// <summary>The custom view items the model adds to a view: (element name, Id, attributes).</summary>
        public IEnumerable<(string kind, string id)> GetViewItems(string viewId) =>
            ViewElements(viewId).SelectMany(v => v.Elements("Items").Elements()).Select(e => (e.Name.LocalName, (string)e.Attribute("Id")));

        IEnumerable<XElement> ViewElements(string viewId) =>
            AllLayers.SelectMany(l => l.Elements("Views").Elements()).Where(v => (string)v.Attribute("Id") == viewId);

        internal string GetViewAttribute(string viewId, string name) =>
            ViewElements(viewId).Select(v => (string)v.Attribute(name)).LastOrDefault(v => v != null);

        internal void SetViewAttribute(string viewId, string kind, string name, string value)
        {
            XElement views = UserLayer.Element("Views") ?? new XElement("Views");
            if (views.Parent == null) UserLayer.Add(views);
            XElement view = views.Elements().FirstOrDefault(v => (string)v.Attribute("Id") == viewId);
            if (view == null) views.Add(view = new XElement(kind, new XAttribute("Id", viewId)));
            view.SetAttributeValue(name, value);
        }

        /// <summary>The node of a view, answering through its model interface and every extension added for it.</summary>
        public T GetViewNode<T>(string viewId, string kind) where T : class, IModelNode
        {
            var interfaces = new List<Type> { typeof(T) };
            interfaces.AddRange(Extenders.Extenders.Where(e => e.target.IsAssignableFrom(typeof(T))).Select(e => e.extension));
            Type nodeType = interfaces.Count == 1 ? typeof(T) : Combine(interfaces);
            var node = (ModelNodeProxy)DispatchProxy.Create(nodeType, typeof(ModelNodeProxy));
            node.Model = this; node.ViewId = viewId; node.Kind = kind;
            return (T)(object)node;
        }

        static Type Combine(List<Type> interfaces)
        {
            string name = "Node_" + string.Join("_", interfaces.Select(i => i.FullName.Replace('.', '_')));
            lock (combined)
            {
                if (!combined.TryGetValue(name, out Type t))
                {
                    TypeBuilder tb = moduleBuilder.DefineType(name, TypeAttributes.Public | TypeAttributes.Interface | TypeAttributes.Abstract, null, interfaces.ToArray());
                    combined[name] = t = tb.CreateType();
                }
                return t;
            }
        }
    }

    /// <summary>A view's model node: its properties read the xafml attributes, else the [DefaultValue] of the interface; writes go to the user's layer.</summary>
    public class ModelNodeProxy : DispatchProxy
    {
        internal ApplicationModel Model;
        internal string ViewId, Kind;

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            string name = targetMethod.Name.Substring(4);
            if (name == "Id") return ViewId;
            if (targetMethod.Name.StartsWith("set_")) { Model.SetViewAttribute(ViewId, Kind, name, Convert.ToString(args[0], System.Globalization.CultureInfo.InvariantCulture)); return null; }
            Type type = targetMethod.ReturnType;
            string value = Model.GetViewAttribute(ViewId, name);
            if (value != null) return type == typeof(string) ? value : Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, System.Globalization.CultureInfo.InvariantCulture);
            PropertyInfo pi = targetMethod.DeclaringType.GetProperty(name);
            object def = pi?.GetCustomAttribute<DefaultValueAttribute>()?.Value;
            return def ?? (type.IsValueType ? Activator.CreateInstance(type) : null);
        }
    }
}

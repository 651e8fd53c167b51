// Stand-in for the attributes and small types of DevExpress XAF (DevExpress.Persistent.Base, DevExpress.ExpressApp.DC,
// .Model, .Editors, .ConditionalAppearance, .Templates) that this project's classes are marked with.
using System.Reflection;
using System.Text.RegularExpressions;

namespace DevExpress.Persistent.Base
{
    /// <summary>
    /// Declares XAF attributes as plain holders of their constructor arguments and properties,
    /// along with enums, a TypeInfo that wraps a Type, and ObjectFormatter.Format. Format splits
    /// the format on {Path} tokens and fills each token through OperandProperty.GetValue. Under
    /// RemoveDelimiterWhenEntryIsEmpty, an empty token also drops the literal text before it.
    /// Leading spaces are trimmed off the first written text, and trailing text is kept only if
    /// something was written.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)] public sealed class DefaultClassOptionsAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)] public sealed class VisibleInListViewAttribute : Attribute { public VisibleInListViewAttribute(bool value) { Value = value; } public bool Value { get; } }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)] public sealed class VisibleInDetailViewAttribute : Attribute { public VisibleInDetailViewAttribute(bool value) { Value = value; } public bool Value { get; } }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)] public sealed class VisibleInLookupListViewAttribute : Attribute { public VisibleInLookupListViewAttribute(bool value) { Value = value; } public bool Value { get; } }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)] public sealed class ImmediatePostDataAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)] public sealed class DataSourceCriteriaAttribute : Attribute { public DataSourceCriteriaAttribute(string value) { Value = value; } public string Value { get; } }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)] public sealed class DataSourcePropertyAttribute : Attribute { public DataSourcePropertyAttribute(string value) { Value = value; } public string Value { get; } }
    [AttributeUsage(AttributeTargets.All)] public sealed class ImageNameAttribute : Attribute { public ImageNameAttribute(string imageName) { ImageName = imageName; } public string ImageName { get; } }
    [AttributeUsage(AttributeTargets.All)] public sealed class ToolTipAttribute : Attribute { public ToolTipAttribute(string toolTip) { ToolTip = toolTip; } public string ToolTip { get; } }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class)] public sealed class NonCloneableAttribute : Attribute { }

    /// <summary>
    /// XAF's PredefinedCategory also names categories such as Edit and View, but this stub has only
    /// Unspecified.
    /// </summary>
    public enum PredefinedCategory { Unspecified }
    public enum EmptyEntriesMode { Default, RemoveDelimiterWhenEntryIsEmpty }

    public static class ObjectFormatter
    {
        /// <summary>Fills each {Path} of the format with that member's value; an empty entry takes the text before it along when asked.</summary>
        public static string Format(string format, object obj, EmptyEntriesMode mode)
        {
            var parts = Regex.Split(format, @"(\{[^}]+\})");
            var result = new System.Text.StringBuilder();
            string pending = "";
            foreach (string part in parts)
            {
                if (part.StartsWith("{"))
                {
                    string value = Convert.ToString(DevExpress.Data.Filtering.OperandProperty.GetValue(obj, part.Trim('{', '}')), System.Globalization.CultureInfo.CurrentCulture);
                    if (string.IsNullOrEmpty(value) && mode == EmptyEntriesMode.RemoveDelimiterWhenEntryIsEmpty) { pending = ""; continue; }
                    result.Append(result.Length > 0 ? pending : pending.TrimStart()).Append(value);
                    pending = "";
                }
                else pending += part;
            }
            return result.Append(result.Length > 0 ? pending : "").ToString();
        }
    }
}

namespace DevExpress.ExpressApp.DC
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public sealed class NavigationItemAttribute : Attribute
    {
        public NavigationItemAttribute(bool isNavigationItem) { IsNavigationItem = isNavigationItem; }
        public bool IsNavigationItem { get; }
    }
    [AttributeUsage(AttributeTargets.All)] public sealed class XafDisplayNameAttribute : Attribute { public XafDisplayNameAttribute(string displayName) { DisplayName = displayName; } public string DisplayName { get; } }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)] public sealed class DomainComponentAttribute : Attribute { }

    public interface ITypeInfo
    {
        Type Type { get; }
        string Name { get; }
    }

    public class TypeInfo : ITypeInfo
    {
        public TypeInfo(Type type) { Type = type; }
        public Type Type { get; }
        public string Name => Type.Name;
    }
}

namespace DevExpress.ExpressApp.Model
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class ModelDefaultAttribute : Attribute
    {
        public ModelDefaultAttribute(string propertyName, string propertyValue) { PropertyName = propertyName; PropertyValue = propertyValue; }
        public string PropertyName { get; }
        public string PropertyValue { get; }
    }
    public enum NewItemRowPosition { None, Top, Bottom }
}

namespace DevExpress.ExpressApp.Editors
{
    public enum ViewEditMode { View, Edit }
    public enum ViewItemVisibility { Show, Hide, ShowEmptySpace }
}

namespace DevExpress.ExpressApp.Templates
{
    public enum ActionItemPaintStyle { Default, Caption, Image, CaptionAndImage }
}

namespace DevExpress.ExpressApp.ConditionalAppearance
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = true)]
    public sealed class AppearanceAttribute : Attribute
    {
        public AppearanceAttribute(string id) { Id = id; }
        public string Id { get; }
        public string AppearanceItemType { get; set; }
        public string TargetItems { get; set; }
        public string Criteria { get; set; }
        public bool Enabled { get; set; } = true;
        public DevExpress.ExpressApp.Editors.ViewItemVisibility Visibility { get; set; }
    }
}

namespace DevExpress.ExpressApp
{
    public enum MasterDetailMode { ListViewOnly, ListViewAndDetailView }
    /// <summary>
    /// XAF's ViewType also has DashboardView, which this stub leaves out.
    /// </summary>
    public enum ViewType { Any, DetailView, ListView }
    public enum InformationType { Info, Warning, Error, Success }
    public enum InformationPosition { Top, Bottom, Left, Right }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultListViewOptionsAttribute : Attribute
    {
        public DefaultListViewOptionsAttribute(MasterDetailMode masterDetailMode, bool allowEdit) : this(masterDetailMode, allowEdit, Model.NewItemRowPosition.None) { }
        public DefaultListViewOptionsAttribute(MasterDetailMode masterDetailMode, bool allowEdit, Model.NewItemRowPosition newItemRowPosition)
        { MasterDetailMode = masterDetailMode; AllowEdit = allowEdit; NewItemRowPosition = newItemRowPosition; }
        public MasterDetailMode MasterDetailMode { get; }
        public bool AllowEdit { get; }
        public Model.NewItemRowPosition NewItemRowPosition { get; }
    }

    /// <summary>A plain object shown in views without being stored.</summary>
    public abstract class NonPersistentBaseObject { }

}
